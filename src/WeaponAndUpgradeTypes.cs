/// <summary>
/// Weapon kinds fall into three explicitly numbered bands: vehicle weapons from LMG at 0 to shield
/// at 11, explosiveBarrel at 100 followed by nuke through droneSuicide at 101 to 107, and volcano
/// at 120. Upgrade types run from firePower at 0 to none at 5. Sixteen index constants, 0 to 15,
/// group two delivery entries first and then the stat and cost entries for each upgrade kind.
/// </summary>
public enum WeaponType
{
    LMG,
    MMG,
    HMG,
    flameThrower,
    flakCannon,
    cannon,
    missile,
    homingMissile,
    grenadeLauncher,
    lightCannon,
    lightMissile,
    shield,
    explosiveBarrel = 100,
    nuke,
    defenseTurret,
    godzilla,
    abaddon,
    ignis,
    mine,
    droneSuicide,
    volcano = 120,
}

public enum UpgradeType {
	firePower,
	supply,
	hull,
	engine,
	mobility,
    none,
}

public struct UpgradesIndex
{
    public const int DELIVERY_TIME = 0;
    public const int DELIVERY_COST = 1;
    public const int FIREPOWER_ATTACK = 2;
    public const int FIREPOWER_FIRESPEED = 3;
    public const int FIREPOWER_COST = 4;
    public const int SUPPLY_ATTACK = 5;
    public const int SUPPLY_FIRESPEED = 6;
    public const int SUPPLY_COST = 7;
    public const int HULL_ARMOR = 8;
    public const int HULL_MOVEMENT = 9;
    public const int HULL_COST = 10;
    public const int ENGINE_MOVEMENT = 11;
    public const int ENGINE_COST = 12;
    public const int MOBILITY_ARMOR = 13;
    public const int MOBILITY_MOVEMENT = 14;
    public const int MOBILITY_COST = 15;
}
