/*
 * Enums for networking and sync, plus reward data. Reward bundles keep their item id lists and
 * amounts in anti-cheat obscured types, alongside reward status, reward kinds, task categories and
 * league XP tables.
 */
using System;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine.UI;

public enum ViewSynchronization { Off, ReliableDeltaCompressed, Unreliable, UnreliableOnChange }

public enum SynchType { FromServer, FromClient }

public enum ServerConnection { MasterServer, GameServer, NameServer }

/// <summary>
/// The obscured fields store their values encoded in memory and convert implicitly to and from int,
/// uint and bool when read or assigned.
/// </summary>
[Serializable]
public struct Reward
{
    public ObscuredInt[] decals;
    public ObscuredInt[] patterns;
    public ObscuredInt[] vehicles;
    public ObscuredUInt mn;
    public ObscuredUInt dm;
    public ObscuredUInt day;
    public ObscuredBool mystery;
}

public enum RewardStatus
{
    none,
    pending,
    collected
}

[Serializable]
public struct RewardStruct
{
    public int type;
    public int amount;
}

/// <summary>
/// None is 0, so a zero-valued field means no reward kind; the values run in order up to dropTable
/// at 11.
/// </summary>
public enum RewardType
{
    None,
    Diamonds,
    Fuel,
    Money,
    Pattern,
    Decal,
    Vehicle,
    Xp,
    Tech,
    Vp,
    Map,
    dropTable
}

public enum TasksCategory
{
    Tasks,
    Achievements,
    DailyRewards
}

[Serializable]
public struct XPPositionStruct
{
    public int[] leagueXP;
    public int teamBonus;
}
