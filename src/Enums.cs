/*
 * Shared game-wide enums and one pose snapshot: a rotation axis, sound identifiers, kill-streak
 * strikes, team sides and placeholders for medal and progress text.
 */
using UnityEngine;

public enum RotationAxis
{
    x,
    y,
    z
}

[System.Serializable]
public struct Trans
{ //struct for copying the Transform of gameObjects

    public Vector3 position;
    public Quaternion rotation;
    public Vector3 scale;
    /// <summary>
    /// Keeps the source object next to its captured pose; Vector3 and Quaternion are structs, so
    /// position, rotation and scale are copies that do not follow later moves.
    /// </summary>
    public GameObject reference;
}

/// <summary>
/// Values are implicit, starting at 0 in declaration order, so inserting or reordering a name
/// shifts every later number, including numbers already saved in serialized SoundInfo entries.
/// </summary>
public enum SoundName
{
    tap,
    goToBattle,
    pickup_money,
    changeWeapon,
    nukeExplotion,
    loadingBattle,
    tallyScreen,
    xpPosition,
    weapon_machineGun,
    weapon_cannon,
    weapon_flakCannon,
    weapon_flameThrower,
    weapon_missileLaunch,
    countDown,
    pickup_diamond,
    pickup_fuel,
    powerup_shield,
    powerup_health,
    powerup_extraDamage,
    powerup_fireRate,
    powerup_speed,
    superweapon_nuke,
    superweapon_defenseTurret,
    superweapon_tap,
    win_particles,
    win_position,
    armory_upgrade,
    fill_fuel,
    garage_motorLoop,
    garage_sparks,
    button_click,
    generic_explotion,
    strike_doubleKill,
    strike_tripleKill,
    strike_megaKill,
    strike_payback,
    strike_firstBlood,
    nuke_siren,
    ricochet,
    cannonHit,
    mineBounce,
    weapon_mineLauncher,
    stealth_plane,
    weapon_missileExplode,
    heliRotor,
    vehicleCrash,
    movementTank,
    movementBoat,
    movementCars,
    ramplToWater,
    ramplToGround,
    motor,
    powerup_emp,
    abaddon_siren,
    ignis_siren,
    ignisExplosion,
    abaddonExplosion,
    mysteryBox,
    completeBar,
    animationReward,
    newMessage,
    weaponFullRecharge
}

/// <summary>
/// Numbered 0 to 4 in order, from doubleKill to firstBlood.
/// </summary>
public enum Strikes
{
    doubleKill,
    tripleKill,
    megaKill,
    payBack,
    firstBlood
}

/// <summary>
/// none is 0, so an unset Team field reads as none rather than red or blue.
/// </summary>
public enum Team
{
    none,
    red,
    blue
}

/// <summary>
/// Numbered from 0 in order, so Medals_Normal is 0 and Progress_ShotsFired is 13.
/// </summary>
public enum TextReplaceType
{
    Medals_Normal,
    Legion_Score,
    Medals_Silver,
    Medals_Bronze,
    Medals_Gold,
    Medals_Platinum,
    Progress_TotalBattles,
    Progress_ShotAccuracy,
    Progress_Deaths,
    Progress_AssistedKills,
    Progress_Kills,
    Progress_DrivenDistance,
    Progress_CriticalHit,
    Progress_ShotsFired
}
