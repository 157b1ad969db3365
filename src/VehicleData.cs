/*
 * Runtime vehicle definitions: enums for location and movement type, a vehicle record whose stats,
 * price, tier and jagged upgrade table use obscured types, and a title-data map entry with a
 * chance.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using System;

public enum VehicleLocation
{
    none,
    storePack
}

public enum VehicleType
{
    ground,
    water,
    sky
}

[Serializable]
public struct VehicleData
{
    public string name;
    public VehicleType vehicleType;
    public ObscuredBool amphibian;
    public ObscuredFloat typePenalty;
    public WeaponType primaryWeapon;
    public WeaponType secondaryWeapon;
    public VehicleLocation location;
    public ObscuredUInt displayOrder;
    public ObscuredUInt tier;
    public string currency;
    public ObscuredUInt price;
    public string description;

    /// <summary>
    /// Jagged table with one ObscuredFloat row per upgrade entry; unlike VehicleJsonData, it uses
    /// no wrapper struct.
    /// </summary>
    public ObscuredFloat[][] upgrades;
    public ObscuredUInt[] attr;
    public ObscuredUInt armor;
    public ObscuredUInt attack;
    public ObscuredFloat movement;
    public ObscuredFloat fireSpeed;
    public bool tracks;
}

[Serializable]
public struct TitleDataMap {
    public int id;
    public int tier;
    public string name;
    public int chance;
}
