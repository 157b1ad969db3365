/*
 * VIP bonus tables, each an int array, for extra fuel, fuel speed, extraMn, extraDm and upgrade
 * speed.
 */
using UnityEngine;

[System.Serializable]
public struct VIPData
{
    public int[] extraFuel;
    public int[] fuelSpeed;
    public int[] extraMn;
    public int[] extraDm;
    public int[] upgradeSpeed;
}
