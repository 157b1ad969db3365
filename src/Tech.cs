/*
 * Tech definitions: an offensive or defensive category, eleven tech kinds, obscured stats with
 * currency and price, a sprite for each kind, and owned items tracked by id, count and instance.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using UnityEngine;

public enum TechCategory { offensive, defensive }

public enum Tech
{
    nuke,
    defenseTurret,
    godzilla,
    shield,
    medkit,
    abaddon,
    emp,
    ignis,
    mine,
    droneMedic,
    droneSuicide
}

[System.Serializable]
public struct TechData
{
    public string name;
    public ObscuredUInt tier;
    public ObscuredInt attack;
    public ObscuredFloat fireSpeed;
    public ObscuredInt armor;
    public ObscuredFloat movement;
    public ObscuredInt lifeTime;
    public ObscuredInt baseWeapon;
    public string currency;
    public ObscuredUInt price;
    public ObscuredUInt coolDown;
    public ObscuredInt amount;
}

[System.Serializable]
public struct TechIcons
{
    public Tech type;
    public Sprite sprite;
}

public struct TechItem
{
    /// <summary>
    /// Unlike TechJson, whose id is a string, the id here is an obscured int.
    /// </summary>
    public ObscuredInt id;
    public ObscuredInt count;
    public ObscuredString instanceId;
}
