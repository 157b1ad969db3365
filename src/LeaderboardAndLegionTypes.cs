/*
 * Data shapes for leaderboard and legion screens: a weekly board with its reset timestamp, three
 * top-five lists, ranking values for each user, and a player's legion membership and role.
 */
using System;
using UnityEngine;

/// <summary>
/// Role-change actions held until they are confirmed; they are numbered 0 to 5 in order, so
/// reordering them changes any stored values.
/// </summary>
public enum WaitEditRoleConfirmation
{
    promote,
    member,
    coLeader,
    recruter,
    demote,
    kick
}

[Serializable]
public struct WeeklyLeaderBoard {
    public LeaderboardUser[] weeklyLeaderboard;
    public ulong resetTimestamp;
}

[Serializable]
public struct Top5Leaderboard
{
    public Top5User[] top5Leaderboard;
    public Top5User[] top5Weekly;
    public Top5User[] top5Division;

}

[Serializable]
public struct Top5User
{
    public string id;
    public string name;
    public string country;
    public uint position;
    public ulong xp;
    public ulong weeklyXP;
    public ulong leagueXP;
}

public enum Top5LbType
{
    Global,
    Weekly,
    MyLeague
}

public struct UserLegionInfo
{
    public string legionId;
    public string legion;
    public bool isLeader;
    public int simpleBadge;
    public int legionRole;
    public bool kicked;
}
