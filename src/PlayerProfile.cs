/*
 * Holds the player's profile as obscured values in memory and converts it to and from
 * PlayerProfileData, its plain serializable form. FromData builds a profile from loaded data,
 * ToData builds the data form back, and the pair must stay field-for-field symmetric so a saved
 * profile reloads unchanged. Vehicle ids are kept as strings in the data form and as unsigned
 * integers here, and upgrade states as enum names and as enum values. Vehicle strength is found by
 * asking the catalogue for the upgraded stats and scoring them with MyProfile.CombatStrength.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// The player's profile as the game holds it (obscured values). PlayerProfileData is its plain
/// JSON form, kept in the local save.
/// </summary>
public class PlayerProfile
{
    public string name;
    public string country;
    public string legion;
    public string legionId;
    public ObscuredInt division;
    public ObscuredULong xp;
    public ulong leagueXP;
    public ObscuredULong vp;
    public ObscuredULong money;
    public ObscuredULong diamond;
    public ObscuredInt fuel;
    public ObscuredInt fuelMax;
    public ObscuredULong battles;
    public ObscuredULong kills;
    public ObscuredULong deaths;
    public ObscuredULong assistedKills;
    public ObscuredULong shots;
    public ObscuredULong hits;
    public ObscuredULong drivenDistance;
    public uint activeVehicle;
    public ObscuredInt activeDecal;
    public ObscuredInt activePattern;
    public ObscuredInt activeOffensive;
    public ObscuredInt activeDefensive;
    public ObscuredInt tutorialStep;
    /// <summary>Unix time in milliseconds when VIP ends.</summary>
    public ulong vipTime;
    /// <summary>Unix time in milliseconds of the last Facebook invite refill.</summary>
    public ulong fbInviteTime;
    /// <summary>
    /// One entry per owned vehicle; lookups take the first entry whose id matches.
    /// </summary>
    public List<ObscuredPlayerVehicle> vehicles = new List<ObscuredPlayerVehicle>();
    /// <summary>Rewards waiting to be collected.</summary>
    public List<ObscuredReward> rewards = new List<ObscuredReward>();

    /// <summary>The combat strength of the strongest vehicle the player owns.</summary>
    public int GetStrongestVehicle()
    {
        // Starting at 0 means an empty vehicle list, or one whose scores are all negative, yields
        // 0.
        int best = 0;
        for (int i = 0; i < vehicles.Count; i++)
        {
            ObscuredPlayerVehicle v = vehicles[i];
            // Stats depend on the vehicle's five upgrade levels, so two copies of one vehicle can
            // score differently.
            UIStats s = Catalog.Instance.GetVehicleStats((int)(uint)v.id, v.firePower, v.supply, v.hull, v.engine, v.mobility);
            best = Math.Max(best, MyProfile.CombatStrength(s));
        }
        return best;
    }

    /// <summary>An owned vehicle by catalogue id; -1 is the active vehicle. Unowned gives a bare vehicle.</summary>
    public ObscuredPlayerVehicle GetVehicleData(int id)
    {
        // -1 means the active vehicle; for example, with activeVehicle 7, GetVehicleData(-1) and
        // GetVehicleData(7) return the same entry.
        uint wanted = id == -1 ? (uint)activeVehicle : (uint)id;
        for (int i = 0; i < vehicles.Count; i++)
        {
            if (vehicles[i].id == wanted) return vehicles[i];
        }
        // The bare vehicle is not added to the list, so callers that want to own it must add it
        // themselves, as NewProfile does.
        return new ObscuredPlayerVehicle { id = wanted, currentUpgrade = UpgradeType.none };
    }

    /// <summary>
    /// Plain values convert implicitly into their obscured counterparts as they are copied.
    /// </summary>
    public static PlayerProfile FromData(PlayerProfileData d)
    {
        var p = new PlayerProfile
        {
            name = d.name,
            country = d.country,
            legion = d.legion,
            legionId = d.legionId,
            division = d.division,
            xp = d.xp,
            leagueXP = d.leagueXP,
            vp = d.vp,
            money = d.money,
            diamond = d.diamond,
            fuel = d.fuel,
            fuelMax = d.fuelMax,
            battles = d.battles,
            kills = d.kills,
            deaths = d.deaths,
            assistedKills = d.assistedKills,
            shots = d.shots,
            hits = d.hits,
            drivenDistance = d.drivenDistance,
            activeVehicle = d.activeVehicle,
            activeDecal = d.activeDecal,
            activePattern = d.activePattern,
            activeOffensive = d.activeOffensive,
            activeDefensive = d.activeDefensive,
            tutorialStep = d.tutorialStep,
            vipTime = d.vipTime,
            fbInviteTime = d.fbInviteTime
        };
        // A missing vehicles or rewards array in the data is read as empty rather than failing.
        foreach (PlayerVehicle v in d.vehicles ?? new PlayerVehicle[0])
        {
            UpgradeType upgrade;
            // An unknown or empty upgrade name falls back to none instead of throwing.
            if (!Enum.TryParse(v.currentUpgrade, out upgrade)) upgrade = UpgradeType.none;
            // uint.Parse throws on an id that is not a non-negative decimal number, so saved ids
            // must stay in the form ToData writes.
            p.vehicles.Add(new ObscuredPlayerVehicle
            {
                id = uint.Parse(v.id),
                firePower = v.firePower,
                supply = v.supply,
                hull = v.hull,
                engine = v.engine,
                mobility = v.mobility,
                vipLevel = v.vipLevel,
                currentUpgrade = upgrade,
                currentUpgradeTime = v.currentUpgradeTime,
                battles = v.battles
            });
        }
        foreach (JsonReward r in d.rewards ?? new JsonReward[0])
        {
            p.rewards.Add(new ObscuredReward { id = uint.Parse(r.id), instanceId = r.instanceId });
        }
        return p;
    }

    public PlayerProfileData ToData()
    {
        // fuel and fuelMax are narrowed to a byte here, so only values from 0 to 255 survive a
        // save and reload.
        var d = new PlayerProfileData
        {
            name = name,
            country = country,
            legion = legion,
            legionId = legionId,
            division = division,
            xp = xp,
            leagueXP = leagueXP,
            vp = vp,
            money = money,
            diamond = diamond,
            fuel = (byte)(int)fuel,
            fuelMax = (byte)(int)fuelMax,
            battles = battles,
            kills = kills,
            deaths = deaths,
            assistedKills = assistedKills,
            shots = shots,
            hits = hits,
            drivenDistance = drivenDistance,
            activeVehicle = activeVehicle,
            activeDecal = activeDecal,
            activePattern = activePattern,
            activeOffensive = activeOffensive,
            activeDefensive = activeDefensive,
            tutorialStep = tutorialStep,
            vipTime = vipTime,
            fbInviteTime = fbInviteTime,
            vehicles = new PlayerVehicle[vehicles.Count],
            rewards = new JsonReward[rewards.Count]
        };
        for (int i = 0; i < vehicles.Count; i++)
        {
            ObscuredPlayerVehicle v = vehicles[i];
            // The id is written as a decimal string and the upgrade as its enum name, the forms
            // FromData parses back.
            d.vehicles[i] = new PlayerVehicle
            {
                id = ((uint)v.id).ToString(),
                firePower = v.firePower,
                supply = v.supply,
                hull = v.hull,
                engine = v.engine,
                mobility = v.mobility,
                vipLevel = v.vipLevel,
                currentUpgrade = v.currentUpgrade.ToString(),
                currentUpgradeTime = v.currentUpgradeTime,
                battles = v.battles
            };
        }
        for (int i = 0; i < rewards.Count; i++)
        {
            // Reward ids get the same decimal-string form as vehicle ids, for the uint.Parse in
            // FromData.
            d.rewards[i] = new JsonReward { id = ((uint)rewards[i].id).ToString(), instanceId = rewards[i].instanceId };
        }
        return d;
    }
}
