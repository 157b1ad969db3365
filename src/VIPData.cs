using UnityEngine;

/// <summary>
/// Each array holds one value per VIP level.
/// </summary>
public struct VIPData
{
    public int[] extraFuel;
    public int[] fuelSpeed;
    public int[] extraMn;
    public int[] extraDm;
    public int[] upgradeSpeed;
}
