using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// The room's shared clock, after PUN's InRoomTime utility: the master client stores the start
/// (PhotonNetwork.ServerTimestamp) as a room property and every client counts from it. isOk says
/// the clock may drive the match: other clients get it with the start time, the master client
/// confirms it with SetIsOk.
/// </summary>
public class InRoomTime : MonoBehaviour
{
    const string StartTimeKey = "#rt";

    int roomStartTimestamp;
    public bool isOk;

    public bool IsRoomTimeSet { get; private set; }

    /// <summary>Seconds since the room's start.</summary>
    public float RoomTime
    {
        get { return PhotonNetwork.inRoom ? (uint)(PhotonNetwork.ServerTimestamp - roomStartTimestamp) / 1000f : 0f; }
    }

    void OnJoinedRoom()
    {
        ReadStartTime();
        if (!IsRoomTimeSet && PhotonNetwork.isMasterClient) ResetTimestamp();
    }

    void OnMasterClientSwitched(PhotonPlayer newMasterClient)
    {
        if (!IsRoomTimeSet && PhotonNetwork.isMasterClient) ResetTimestamp();
    }

    void OnPhotonCustomRoomPropertiesChanged(Hashtable propertiesThatChanged)
    {
        ReadStartTime();
    }

    void ReadStartTime()
    {
        if (!PhotonNetwork.inRoom) return;
        object start = PhotonNetwork.room.CustomProperties[StartTimeKey];
        if (start == null) return;
        roomStartTimestamp = (int)start;
        IsRoomTimeSet = true;
        if (!PhotonNetwork.isMasterClient) isOk = true;
    }

    public void SetIsOk()
    {
        isOk = true;
    }

    /// <summary>Starts the room clock now.</summary>
    public void ResetTimestamp()
    {
        ResetTimestamp(PhotonNetwork.ServerTimestamp);
    }

    /// <summary>Sets the room's start to the given server timestamp, for every client.</summary>
    public void ResetTimestamp(int serverTimestamp)
    {
        roomStartTimestamp = serverTimestamp;
        IsRoomTimeSet = true;
        if (PhotonNetwork.inRoom)
        {
            PhotonNetwork.room.SetCustomProperties(new Hashtable { { StartTimeKey, serverTimestamp } });
        }
    }
}
