using UnityEngine;

/// <summary>
/// Turns UI stat values into playing values with TitleData's vehicle caps: HP is armour times
/// hpFactor, speed runs from speedMin to speedMax as movement goes from 0 to its maximum.
/// </summary>
public class VehicleUpgradeTransform
{
    public static readonly VehicleUpgradeTransform Instance = new VehicleUpgradeTransform();

    public VehicleStat GetTransformedStats(UIStats stats)
    {
        VehicleCaps caps = TitleData.vehicleCaps;
        float maxMovement = TitleData.MaxStatValues.movement;
        float t = maxMovement > 0f ? Mathf.Clamp01(stats.movement / maxMovement) : 0f;
        return new VehicleStat
        {
            hp = stats.armor * caps.hpFactor,
            speed = Mathf.Lerp(caps.speedMin, caps.speedMax, t)
        };
    }
}
