using UnityEngine;

/// <summary>
/// The "WinnerVehicle" scene object made at match end: shows the model of NetworkRoomManager.winner
/// with its pattern and decal.
/// </summary>
public class WinnerVehicle : Photon.MonoBehaviour
{
    void Start()
    {
        MatchEndedPlayer winner = NetworkRoomManager.winner;
        if (string.IsNullOrEmpty(winner.vehicleName)) return;
        AssetsDownloader.Instance.LoadGameVehicle(winner.vehicleName, transform);
        InGameVehicleData data = GetComponentInChildren<InGameVehicleData>();
        if (!data) return;
        data.SetPattern(winner.patternId);
        data.SetDecal(winner.decallId, winner.type);
    }
}
