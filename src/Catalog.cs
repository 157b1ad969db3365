using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// The store catalogue of vehicles, techs, decals and patterns, shipped as Resources/Catalog.json.
/// Vehicle, decal and pattern ids are their indices; techs are indexed by the Tech enum.
/// </summary>
public class Catalog
{
    [Serializable]
    class VehicleItem
    {
        public string name;
        public VehicleJsonData data;
    }

    [Serializable]
    class CosmeticItem
    {
        public string name;
        public int tier;
    }

    class CatalogFile
    {
        public UpgradeData[] upgrades;
        public VehicleItem[] vehicles;
        public TechJsonData[] techs;
        public CosmeticItem[] decals;
        public CosmeticItem[] patterns;
    }

    static Catalog instance;

    public static Catalog Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new Catalog(Resources.Load<TextAsset>("Catalog").text);
            }
            return instance;
        }
    }

    readonly VehicleData[] vehicles;
    readonly TechData[] techs;
    readonly CosmeticItem[] decals;
    readonly CosmeticItem[] patterns;

    Catalog(string json)
    {
        CatalogFile file = JsonUtility.FromJson<CatalogFile>(json);
        vehicles = new VehicleData[file.vehicles.Length];
        for (int i = 0; i < vehicles.Length; i++)
        {
            VehicleItem item = file.vehicles[i];
            VehicleJsonData d = item.data;
            // A vehicle without its own upgrade table uses the shared one.
            UpgradeData[] rows = d.upgrades != null && d.upgrades.Length > 0 ? d.upgrades : file.upgrades;
            var upgrades = new ObscuredFloat[rows.Length][];
            for (int r = 0; r < rows.Length; r++) upgrades[r] = Array.ConvertAll(rows[r].u, v => (ObscuredFloat)v);
            vehicles[i] = new VehicleData
            {
                name = item.name,
                vehicleType = (VehicleType)d.vehicleType,
                amphibian = d.amphibian,
                primaryWeapon = (WeaponType)d.primaryWeapon,
                secondaryWeapon = (WeaponType)d.secondaryWeapon,
                displayOrder = d.displayOrder,
                tier = d.tier,
                upgrades = upgrades,
                armor = d.armor,
                attack = d.attack,
                movement = d.movement,
                fireSpeed = d.firespeed
            };
        }
        techs = new TechData[file.techs.Length];
        for (int i = 0; i < techs.Length; i++)
        {
            TechJsonData t = file.techs[i];
            techs[i] = new TechData
            {
                tier = t.tier,
                attack = t.attack,
                fireSpeed = t.fireSpeed,
                armor = t.armor,
                movement = t.movement,
                lifeTime = t.lifeTime,
                baseWeapon = t.baseWeapon,
                coolDown = t.coolDown
            };
        }
        decals = file.decals ?? new CosmeticItem[0];
        patterns = file.patterns ?? new CosmeticItem[0];
    }

    /// <summary>An unknown id gives the first vehicle.</summary>
    public VehicleData GetVehicle(int id)
    {
        return id >= 0 && id < vehicles.Length ? vehicles[id] : vehicles[GetFirstVehicle()];
    }

    public VehicleType GetVehicleType(int vehicleId)
    {
        return GetVehicle(vehicleId).vehicleType;
    }

    public int VehicleCount { get { return vehicles.Length; } }

    public string GetVehicleName(int id)
    {
        return GetVehicle(id).name;
    }

    /// <summary>The starting vehicle: the one shown first in the store.</summary>
    public int GetFirstVehicle()
    {
        int first = 0;
        for (int i = 1; i < vehicles.Length; i++)
        {
            if ((uint)vehicles[i].displayOrder < (uint)vehicles[first].displayOrder) first = i;
        }
        return first;
    }

    /// <summary>A bot's vehicle: any vehicle unlocked at the local player's rank.</summary>
    public int GetRandomVehicle()
    {
        int rank = MyProfile.Instance && MyProfile.Instance.profile != null ? Utils.GetRank(MyProfile.Instance.profile.xp) : 1;
        var pool = new List<int>();
        for (int i = 0; i < vehicles.Length; i++)
        {
            if ((uint)vehicles[i].tier <= rank) pool.Add(i);
        }
        return pool.Count == 0 ? GetFirstVehicle() : pool[Random.Range(0, pool.Count)];
    }

    public int GetRandomDecal()
    {
        return Random.Range(0, decals.Length);
    }

    public int GetRandomPattern()
    {
        return Random.Range(0, patterns.Length);
    }

    public string GetDecalName(int id)
    {
        return id >= 0 && id < decals.Length ? decals[id].name : string.Empty;
    }

    public string GetPatternName(int id)
    {
        return id >= 0 && id < patterns.Length ? patterns[id].name : string.Empty;
    }

    /// <summary>Number of upgrade levels a vehicle part can take (the rows of the upgrade table).</summary>
    public int GetVehicleMaxLevelUpgrade()
    {
        int max = 0;
        for (int i = 0; i < vehicles.Length; i++) max = Mathf.Max(max, vehicles[i].upgrades.Length);
        return max;
    }

    /// <summary>
    /// The highest base armour among the vehicles of the local player's tier (the highest tier
    /// the player owns).
    /// </summary>
    public float GetStrongestArmorInTier()
    {
        uint tier = 1;
        if (MyProfile.Instance && MyProfile.Instance.profile != null)
        {
            foreach (ObscuredPlayerVehicle v in MyProfile.Instance.profile.vehicles)
                tier = Math.Max(tier, (uint)GetVehicle((int)(uint)v.id).tier);
        }
        float armor = 0f;
        for (int i = 0; i < vehicles.Length; i++)
        {
            if ((uint)vehicles[i].tier == tier) armor = Mathf.Max(armor, (uint)vehicles[i].armor);
        }
        return armor;
    }

    /// <summary>
    /// A vehicle's stats with its parts upgraded to the given levels. Row l of the upgrade table
    /// holds what level l of each part adds (row 0 is the bare part): fire power and supply raise
    /// attack and fire speed, hull and mobility armour and movement, engine movement.
    /// </summary>
    public UIStats GetVehicleStats(int vehicleId, uint firePower, uint supply, uint hull, uint engine, uint mobility)
    {
        VehicleData d = GetVehicle(vehicleId);
        ObscuredFloat[][] u = d.upgrades;
        return new UIStats
        {
            attack = (uint)d.attack + Up(u, firePower, UpgradesIndex.FIREPOWER_ATTACK) + Up(u, supply, UpgradesIndex.SUPPLY_ATTACK),
            fireSpeed = d.fireSpeed + Up(u, firePower, UpgradesIndex.FIREPOWER_FIRESPEED) + Up(u, supply, UpgradesIndex.SUPPLY_FIRESPEED),
            armor = (uint)d.armor + Up(u, hull, UpgradesIndex.HULL_ARMOR) + Up(u, mobility, UpgradesIndex.MOBILITY_ARMOR),
            movement = d.movement + Up(u, hull, UpgradesIndex.HULL_MOVEMENT) + Up(u, engine, UpgradesIndex.ENGINE_MOVEMENT) + Up(u, mobility, UpgradesIndex.MOBILITY_MOVEMENT)
        };
    }

    static float Up(ObscuredFloat[][] u, uint level, int index)
    {
        return u != null && level < u.Length && index < u[level].Length ? (float)u[level][index] : 0f;
    }

    public TechData GetTech(int techIndex)
    {
        return techIndex >= 0 && techIndex < techs.Length ? techs[techIndex] : default(TechData);
    }

    public int[] GetUnlockedVehicles(int rank)
    {
        return Unlocked(vehicles.Length, i => (int)(uint)vehicles[i].tier, rank);
    }

    public int[] GetUnlockedTech(int rank)
    {
        return Unlocked(techs.Length, i => (int)(uint)techs[i].tier, rank);
    }

    public int[] GetUnlockedDecals(int rank)
    {
        return Unlocked(decals.Length, i => decals[i].tier, rank);
    }

    public int[] GetUnlockedPatterns(int rank)
    {
        return Unlocked(patterns.Length, i => patterns[i].tier, rank);
    }

    // Ids of the items whose tier is this rank.
    static int[] Unlocked(int count, Func<int, int> tier, int rank)
    {
        var list = new List<int>();
        for (int i = 0; i < count; i++)
        {
            if (tier(i) == rank) list.Add(i);
        }
        return list.ToArray();
    }
}
