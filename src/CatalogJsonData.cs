/*
 * Serializable value types that mirror catalog JSON. Vehicle weapon and type codes are plain ints,
 * tier and stats are unsigned, each upgrade is a float row, and a tech entry is an id, a count and
 * an instance id.
 */
using System;
using UnityEngine;

[Serializable]
public struct VehicleJsonData
{
    public int vehicleType;
    public int primaryWeapon;
    public int secondaryWeapon;
    public uint tier;
    public uint displayOrder;
    public bool amphibian;
    public float typePenalty;
    public uint armor;
    public uint attack;
    public float movement;
    public float firespeed;
    public uint[] attr;
    public bool tracks;
    /// <summary>
    /// Each element wraps one float array in u, so the jagged table is stored as an array of
    /// objects with one row each.
    /// </summary>
    public UpgradeData[] upgrades;
    public VehicleLocation location;
}

[Serializable]
public struct UpgradeData
{
    public float[] u;
}

[Serializable]
public struct TechJsonData
{
    public uint tier;
    public int attack;
    public float fireSpeed;
    public int armor;
    public float movement;
    public int lifeTime;
    public int baseWeapon;
    public uint coolDown;
}

[Serializable]
public struct TechJson
{
    public string id;
    public int count;
    public string instanceId;
}
