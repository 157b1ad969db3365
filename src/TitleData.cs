/*
 * Loads the game's tuning tables once from Resources/TitleData.json and serves them through static
 * fields and small lookup methods. The static constructor parses the JSON into TitleDataFile, and
 * Load copies each section into the public statics. Along the way, Load turns weapon rows of
 * strings into WeaponSettings, text curves into AnimationCurves and VIP percents into obscured
 * fractions. Until a load succeeds, the fields keep their initial values (one-element zero arrays,
 * empty arrays or defaults), and the lookups fall back to neutral answers such as a 1 multiplier,
 * 0 HP bonus or free-for-all.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

/// <summary>
/// The title data the game gets from its server, shipped as Resources/TitleData.json and read once,
/// on first use.
/// </summary>
public static class TitleData
{
    [Serializable]
    public struct DropChance
    {
        public float money;
        public float fuel;
        public float diamond;
        public int maxFuel;
        public int maxDiamond;
        public int maxVip;
    }

    // The file as stored: plain values and the server's own JSON forms.
    [Serializable]
    class TitleDataFile
    {
        /// <summary>
        /// Each entry's w string array is one weapon row, read by ParseWeapon in the same order.
        /// </summary>
        public WDat[] weapons;
        public UIStats maxStatValues;
        /// <summary>
        /// Each entry's u array becomes one attacker row of the attacker-by-defender damage table.
        /// </summary>
        public UpgradeData[] damageBonus;
        public VehicleCaps vehicleCaps;
        public MatchMakingInfo matchMaking;
        public MyLeagueStruct league;
        public XPPositionStruct xpPosition;
        public LevelTableStruct levels;
        public LevelTableRewards levelRewards;
        public PlayerHPBonus hpBonus;
        public NPCParamsJson npcParams;
        public float matchHideTime;
        public float legionMatchHideTime;
        public int kaijuGoldDrop;
        public SquadSettings squadSettings;
        public VIPData vipData;
        public ResultXpMultiplier xpMulti;
        public DropChance dropChance;
        public NotificationRewardsStruct[] facebookRewards;
        public GameEventsJson events;
        public MapsArray maps;
        /// <summary>
        /// Kept as raw text and handed unparsed to PickUps.Set.
        /// </summary>
        public string pickups;
        public int cloudScriptRevision;
    }

    /// <summary>
    /// Set only after Load returns without an exception. If Load throws part way, the statics it
    /// already assigned keep their new values, while the rest keep their defaults.
    /// </summary>
    public static bool loaded;

    /// <summary>
    /// Private, and only handed out as a fresh array by GetWeaponSettings.
    /// </summary>
    static WeaponSettings[] weaponSettings = new WeaponSettings[0];
    public static UIStats MaxStatValues;
    static float[][] damageBonus;
    public static VehicleCaps vehicleCaps;

    public static MatchMakingInfo matchMaking;
    /// <summary>League XP at which each division starts; division 0 starts at 0.</summary>
    public static ulong[] division = { 0 };
    public static string[] divisionName = { string.Empty };
    /// <summary>Money every match pays, by division.</summary>
    public static int[] bonus = { 0 };
    /// <summary>League XP for each leaderboard place, plus a bonus for a won team match.</summary>
    public static XPPositionStruct xpPosition;
    public static ulong[] levelTable = { 0 };
    public static ulong[] rankTable = { 0 };
    public static ulong[] vipTable = { 0 };
    /// <summary>Diamonds, and whether the tank is filled, for reaching each level (index 0 is level 1).</summary>
    public static LevelTableRewards levelRewards;
    /// <summary>
    /// While empty, GetHPBonus returns 0 for any battle count.
    /// </summary>
    static int[] hpBonus = new int[0];

    public static NPCParamsOnline npcParams;
    public static float matchHideTime;
    public static float legionMatchHideTime;
    public static int kaijuGoldDrop;
    public static SquadSettings squadSettings;

    public static ObscuredVIPData vipData;
    public static ResultXpMultiplier xpMulti;
    public static DropChance dropChance;
    public static NotificationRewardsStruct[] facebookRewards;
    static GameEventJson[] events = new GameEventJson[0];
    public static TitleDataMap[] titleDataMaps = new TitleDataMap[0];
    public static int cloudScriptRevision;

    /// <summary>
    /// The runtime runs this once, before any static member of TitleData is first used, so the
    /// first read of any field triggers the file load.
    /// </summary>
    static TitleData()
    {
        TextAsset file = Resources.Load<TextAsset>("TitleData");
        // A missing asset is only logged; loaded stays false and every field keeps its default.
        if (file == null)
        {
            Debug.LogError("TitleData: Resources/TitleData.json not found");
            return;
        }
        try
        {
            // Any exception from parsing or from Load is caught below and logged with its message,
            // so a bad file leaves loaded false instead of stopping the caller.
            Load(JsonUtility.FromJson<TitleDataFile>(file.text));
            loaded = true;
        }
        catch (Exception e)
        {
            Debug.LogError("TitleData: " + e.Message);
        }
    }

    static void Load(TitleDataFile d)
    {
        weaponSettings = new WeaponSettings[d.weapons.Length];
        for (int i = 0; i < d.weapons.Length; i++) weaponSettings[i] = ParseWeapon(d.weapons[i].w);
        MaxStatValues = d.maxStatValues;
        damageBonus = Array.ConvertAll(d.damageBonus, r => r.u);
        vehicleCaps = d.vehicleCaps;

        matchMaking = d.matchMaking;
        // division, divisionName and bonus are parallel arrays indexed by division number.
        division = d.league.division;
        divisionName = d.league.name;
        bonus = d.league.bonus;
        xpPosition = d.xpPosition;
        levelTable = d.levels.levelTable;
        rankTable = d.levels.rankTable;
        vipTable = d.levels.vipTable;
        levelRewards = d.levelRewards;
        // Falls back to an empty array so GetHPBonus still has a length to compare against.
        hpBonus = d.hpBonus.bonus ?? new int[0];

        NPCParamsJson n = d.npcParams;
        // Only the skill curve needs parsing; every other NPC value is copied as it is.
        npcParams = new NPCParamsOnline
        {
            npcSkill = ParseCurve(n.curve),
            visionRange = n.visionRange,
            attackLoopDelay = n.attackLoopDelay,
            startAttackDelay = n.startAttackDelay,
            secondaryWeaponToPrimaryDelay = n.secondaryWeaponToPrimaryDelay,
            randomStopShot = n.randomStopShot,
            randomMovement = n.randomMovement,
            chanceToChangeWeaponOnStart = n.chanceToChangeWeaponOnStart,
            turretRotationSpeed = n.turretRotationSpeed,
            movementLoopDelay = n.movementLoopDelay,
            chanceToPickup = n.chanceToPickup,
            chanceToRun = n.chanceToRun,
            upgradesActivation = n.upgradesActivation,
            decalActivation = n.decalActivation,
            patternActivation = n.patternActivation,
            autoSkillActivation = n.autoSkillActivation
        };
        matchHideTime = d.matchHideTime;
        legionMatchHideTime = d.legionMatchHideTime;
        kaijuGoldDrop = d.kaijuGoldDrop;
        squadSettings = d.squadSettings;

        // The VIP table keeps the extras as whole percents; the game multiplies by (1 + fraction).
        vipData = new ObscuredVIPData
        {
            extraFuel = Array.ConvertAll(d.vipData.extraFuel, v => (ObscuredInt)v),
            fuelSpeed = Array.ConvertAll(d.vipData.fuelSpeed, v => (ObscuredFloat)(v / 100f)),
            extraMn = Array.ConvertAll(d.vipData.extraMn, v => (ObscuredFloat)(v / 100f)),
            extraDm = Array.ConvertAll(d.vipData.extraDm, v => (ObscuredFloat)(v / 100f)),
            upgradeSpeed = Array.ConvertAll(d.vipData.upgradeSpeed, v => (ObscuredFloat)(v / 100f))
        };
        xpMulti = d.xpMulti;
        dropChance = d.dropChance;
        facebookRewards = d.facebookRewards;
        events = d.events.events ?? new GameEventJson[0];
        titleDataMaps = d.maps.maps ?? new TitleDataMap[0];
        cloudScriptRevision = d.cloudScriptRevision;
        // Runs last, so pickups are set only when every earlier section has loaded.
        PickUps.Set(d.pickups);
    }

    /// <summary>
    /// One weapon row of strings in the JsonWeaponIndex slots. delay, burst and wait are curves
    /// over fire speed ("time:value" points separated by commas), the rest numbers or names.
    /// </summary>
    static WeaponSettings ParseWeapon(string[] w)
    {
        // Each field comes from the slot named in JsonWeaponIndex. Enum names match regardless of
        // case. An unknown name, a short row or a bad number throws, which aborts the whole load.
        return new WeaponSettings
        {
            type = (WeaponType)Enum.Parse(typeof(WeaponType), w[JsonWeaponIndex.type], true),
            delayCurve = ParseCurve(w[JsonWeaponIndex.delay]),
            damage = F(w[JsonWeaponIndex.damage]),
            speed = F(w[JsonWeaponIndex.speed]),
            minSpeed = F(w[JsonWeaponIndex.minSpeed]),
            maxSpeed = F(w[JsonWeaponIndex.maxSpeed]),
            speedError = F(w[JsonWeaponIndex.speedError]),
            acceleration = F(w[JsonWeaponIndex.acceleration]),
            burstCurve = ParseCurve(w[JsonWeaponIndex.burst]),
            waitCurve = ParseCurve(w[JsonWeaponIndex.wait]),
            minError = F(w[JsonWeaponIndex.minError]),
            maxError = F(w[JsonWeaponIndex.maxError]),
            errorTime = F(w[JsonWeaponIndex.errorTime]),
            lifeTime = F(w[JsonWeaponIndex.lifeTime]),
            autoAimRange = F(w[JsonWeaponIndex.autoAimRange]),
            autoAimDistance = F(w[JsonWeaponIndex.autoAimDistance]),
            shootOnRelease = bool.Parse(w[JsonWeaponIndex.shootOnRelease]),
            sound = (SoundName)Enum.Parse(typeof(SoundName), w[JsonWeaponIndex.sound], true)
        };
    }

    static float F(string s)
    {
        // Invariant culture makes "0.5" parse the same on every device locale.
        return float.Parse(s, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// A curve from "t:v,t:v,..." (a bare number is a flat curve), linear between the points.
    /// </summary>
    static AnimationCurve ParseCurve(string s)
    {
        // A null string is read as "0", which gives one key at (0, 0): a flat zero curve.
        string[] parts = (s ?? "0").Split(',');
        var t = new float[parts.Length];
        var v = new float[parts.Length];
        for (int i = 0; i < parts.Length; i++)
        {
            string[] p = parts[i].Split(':');
            // A part without a colon takes its index as its time, so "3" becomes the key (0, 3).
            t[i] = p.Length > 1 ? F(p[0]) : i;
            v[i] = F(p[p.Length - 1]);
        }
        var keys = new Keyframe[parts.Length];
        for (int i = 0; i < keys.Length; i++)
        {
            // Each tangent is the slope of the adjacent segment, which keeps the curve straight
            // between points. For example, "0:1,10:2" gives a slope of 0.1 leaving the first key
            // and entering the second, while the outer ends stay flat at 0.
            float inSlope = i > 0 ? (v[i] - v[i - 1]) / (t[i] - t[i - 1]) : 0f;
            float outSlope = i < keys.Length - 1 ? (v[i + 1] - v[i]) / (t[i + 1] - t[i]) : 0f;
            keys[i] = new Keyframe(t[i], v[i], inSlope, outSlope);
        }
        return new AnimationCurve(keys);
    }

    public static WeaponSettings[] GetWeaponSettings()
    {
        // Callers get a new array, so replacing its entries leaves the stored table as it was.
        return (WeaponSettings[])weaponSettings.Clone();
    }

    /// <summary>Damage multiplier of an attacker's vehicle type against a defender's.</summary>
    public static float GetDamageBonus(VehicleType attacker, VehicleType defender)
    {
        // The table is indexed by the enum's integer values. Before load, or for a type beyond the
        // table's rows or columns, the multiplier is a neutral 1.
        if (damageBonus == null || (int)attacker >= damageBonus.Length || (int)defender >= damageBonus[(int)attacker].Length)
            return 1f;
        return damageBonus[(int)attacker][(int)defender];
    }

    /// <summary>Extra HP (percent) for a player's first battles, by battles played.</summary>
    public static int GetHPBonus(ulong battles)
    {
        // With hpBonus {50, 30}, battle 0 gets 50, battle 1 gets 30, and 2 or more get 0.
        return battles < (ulong)hpBonus.Length ? hpBonus[battles] : 0;
    }

    // NPCs start using decals, patterns, upgrades and auto skills from the player's rank given
    // by their activation values.
    static bool NpcActive(int activationRank)
    {
        // Without a loaded profile this is false. Otherwise it compares the rank derived from the
        // profile's xp against the threshold.
        return MyProfile.Instance && MyProfile.Instance.profile != null && Utils.GetRank(MyProfile.Instance.profile.xp) >= activationRank;
    }

    public static bool NPCUseDecal { get { return NpcActive(npcParams.decalActivation); } }
    public static bool NPCUsePattern { get { return NpcActive(npcParams.patternActivation); } }
    public static bool NPCUseUpgrade { get { return NpcActive(npcParams.upgradesActivation); } }
    public static bool NPCUseAutoSkill { get { return NpcActive(npcParams.autoSkillActivation); } }

    // An event runs for duration seconds from start, then again after every cooldown.
    static bool IsActive(GameEventJson e, long now)
    {
        // Times are Unix seconds; before start the event is never active.
        if (now < (long)e.start) return false;
        ulong cycle = e.duration + e.cooldown;
        ulong elapsed = (ulong)(now - (long)e.start);
        // Example: start 1000, duration 60, cooldown 240 gives a 300-second cycle. At now 1350 the
        // elapsed time is 350, and 350 % 300 = 50 < 60, so it is active; at 1400 the remainder is
        // 100, so it is not. With cooldown 0, the event runs once for duration seconds, or forever
        // if duration is also 0.
        return e.cooldown == 0 ? elapsed < e.duration || e.duration == 0 : elapsed % cycle < e.duration;
    }

    /// <summary>Ids of the events running now on the map.</summary>
    public static int[] GetActiveEvents(string map)
    {
        // If several maps share the name, the last one wins. An unknown name leaves -1, so only
        // events whose map is -1 match.
        int mapId = -1;
        for (int i = 0; i < titleDataMaps.Length; i++)
        {
            if (titleDataMaps[i].name == map) mapId = titleDataMaps[i].id;
        }
        var list = new List<int>();
        // Uses UTC wall-clock seconds, the same units as each event's start.
        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        for (int i = 0; i < events.Length; i++)
        {
            if (events[i].map == mapId && IsActive(events[i], now)) list.Add(events[i].id);
        }
        return list.ToArray();
    }

    static int FindEvent(int eventId)
    {
        for (int i = 0; i < events.Length; i++)
        {
            if (events[i].id == eventId) return i;
        }
        return -1;
    }

    public static MatchType GetEventMatchType(int eventId)
    {
        int i = FindEvent(eventId);
        // An unknown id yields freeForAll. Otherwise the stored integer type is cast straight to
        // MatchType.
        return i < 0 ? MatchType.freeForAll : (MatchType)events[i].type;
    }

    /// <summary>The winner's reward of the event being played (NetworkManager.eventId), if any.</summary>
    public static int GetEventReward(out RewardType type)
    {
        // Reads the event id held statically on NetworkManager, not one passed in.
        int i = FindEvent(NetworkManager.eventId);
        if (i < 0)
        {
            type = RewardType.None;
            return 0;
        }
        type = events[i].reward;
        return events[i].amount;
    }

    /// <summary>Indices into titleDataMaps of the maps that unlock at this level.</summary>
    public static int[] GetUnlockedMaps(int level)
    {
        var list = new List<int>();
        for (int i = 0; i < titleDataMaps.Length; i++)
        {
            // Compares each map's tier with the level and collects array positions, not map ids.
            if (titleDataMaps[i].tier == level) list.Add(i);
        }
        return list.ToArray();
    }
}
