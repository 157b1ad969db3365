using System;
using System.Collections.Generic;
using System.Text;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Holds the player's profile across scenes, kept in PlayerPrefs, and talks to the backend
/// through CloudScript.
/// </summary>
public class MyProfile : MonoBehaviour
{
    public static MyProfile Instance;
    /// <summary>Analytics values of the current match.</summary>
    public static EpValues epValues;
    /// <summary>The link code made on this device for moving the account to another one.</summary>
    public static string customLinkId;

    const string ProfileKey = "profile";
    const ulong InviteCooldownMs = 24UL * 60 * 60 * 1000;

    public PlayerProfile profile;
    public InGameData inGameData = new InGameData();
    public bool Effects = true;
    public bool Props = true;
    /// <summary>False once this account has been linked with another device.</summary>
    public bool canLinkWithOther = true;
    /// <summary>A backend call is pending; the waiting overlay shows until it clears.</summary>
    public bool waiting;
    /// <summary>A queued action's screen is open; the next action waits until it is cleared.</summary>
    public bool queueActionIsActive { get; set; }
    public Queue<Action> actionQueue = new Queue<Action>();

    UIManager queueScreen;

    static ulong NowMs { get { return (ulong)DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); } }

    public bool VIPEnabled { get { return profile != null && profile.vipTime > NowMs; } }
    /// <summary>The first match after the tutorial is played alone against bots.</summary>
    public bool firstMatch { get { return profile != null && (ulong)profile.battles == 0 && (int)profile.tutorialStep > 0; } }
    public bool SocialLinked { get { return Facebook.Unity.FB.IsLoggedIn; } }
    /// <summary>A Facebook invite can refill the tank once a day.</summary>
    public bool CanInvite { get { return profile != null && NowMs >= profile.fbInviteTime + InviteCooldownMs; } }
    /// <summary>Milliseconds until the daily reward renews at midnight UTC.</summary>
    public double NextReward { get { return (DateTime.UtcNow.Date.AddDays(1) - DateTime.UtcNow).TotalMilliseconds; } }

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
        string saved = PlayerPrefs.GetString(ProfileKey, string.Empty);
        profile = string.IsNullOrEmpty(saved) ? NewProfile() : PlayerProfile.FromData(JsonUtility.FromJson<PlayerProfileData>(saved));
    }

    /// <summary>A new player's profile: the first vehicle of the catalogue and some currency.</summary>
    static PlayerProfile NewProfile()
    {
        var p = new PlayerProfile
        {
            name = "Player" + Random.Range(1000, 10000),
            country = "US",
            legion = "null",
            legionId = "null",
            money = 1000UL,
            diamond = 20UL,
            fuel = 5,
            fuelMax = 5,
            activeVehicle = (uint)Catalog.Instance.GetFirstVehicle(),
            activeDecal = -1,
            activePattern = -1,
            activeOffensive = (int)Tech.nuke,
            activeDefensive = (int)Tech.shield
        };
        p.vehicles.Add(p.GetVehicleData(-1));
        return p;
    }

    void Save()
    {
        PlayerPrefs.SetString(ProfileKey, JsonUtility.ToJson(profile.ToData()));
        PlayerPrefs.Save();
    }

    void Update()
    {
        // Queued actions run in the menu, one at a time; a new menu scene ends the previous one.
        if (!UIManager.Instance) return;
        if (queueScreen != UIManager.Instance)
        {
            queueScreen = UIManager.Instance;
            queueActionIsActive = false;
        }
        if (!queueActionIsActive && actionQueue.Count > 0)
        {
            queueActionIsActive = true;
            actionQueue.Dequeue()();
        }
    }

    public void EnqueueFirst(Action a)
    {
        var rest = actionQueue.ToArray();
        actionQueue.Clear();
        actionQueue.Enqueue(a);
        foreach (Action r in rest) actionQueue.Enqueue(r);
    }

    /// <summary>The combat strength of a set of stats, as the rooms' "strength" compares it.</summary>
    public static int CombatStrength(UIStats s)
    {
        return Mathf.RoundToInt((s.attack + s.armor + s.fireSpeed + s.movement) * 10f);
    }

    /// <summary>Combat strength of a vehicle with the upgrades of v. Decals and patterns are cosmetic.</summary>
    public int GetCombatStrength(int vehicleId, int decal, int pattern, PlayerVehicle v)
    {
        return CombatStrength(Catalog.Instance.GetVehicleStats(vehicleId, v.firePower, v.supply, v.hull, v.engine, v.mobility));
    }

    /// <summary>
    /// End of match: adds the match's xp, league xp, currencies and statistics to the profile,
    /// queues the level-up popup, saves, and reports the match to the backend.
    /// </summary>
    public void MatchOverCall()
    {
        InGameData d = inGameData;
        ResultXpMultiplier m = TitleData.xpMulti;
        int level = Utils.GetLevel(profile.xp);
        int rank = Utils.GetRank(profile.xp);
        int oldDivision = profile.division;

        float xpGain = d.kill * m.kills + d.dobleKill * m.dobleKill + d.tripleKill * m.tripleKill
            + d.megaKill * m.megaKill + d.payback * m.paybacks + d.suicide * m.suicide;
        profile.xp = (ulong)profile.xp + (ulong)Mathf.Max(0, Mathf.RoundToInt(xpGain));

        int leagueGain = 0;
        int[] byPlace = TitleData.xpPosition.leagueXP;
        if (byPlace != null && d.leaderboardPosition >= 1 && d.leaderboardPosition <= byPlace.Length)
            leagueGain = byPlace[d.leaderboardPosition - 1];
        if (d.result == MatchResult.win && (d.matchType == MatchType.teamDeathMatch || d.matchType == MatchType.domination))
            leagueGain += TitleData.xpPosition.teamBonus;
        long league = (long)(ulong)profile.leagueXP + leagueGain;
        profile.leagueXP = (ulong)Math.Max(0L, league);
        int division = 0;
        while (division + 1 < TitleData.division.Length && TitleData.division[division + 1] <= (ulong)profile.leagueXP) division++;
        profile.division = division;
        ResultScreen.leagueXP = leagueGain;

        profile.money = (ulong)profile.money + (ulong)Mathf.Max(0, d.money);
        profile.diamond = (ulong)profile.diamond + (ulong)Mathf.Max(0, d.diamond);
        profile.fuel = Mathf.Min(profile.fuelMax, profile.fuel + d.fuel);
        profile.battles = (ulong)profile.battles + 1;
        profile.kills = (ulong)profile.kills + (ulong)(int)d.kill;
        profile.deaths = (ulong)profile.deaths + (ulong)(int)d.death;
        profile.assistedKills = (ulong)profile.assistedKills + (ulong)(int)d.assistedKill;
        profile.hits = (ulong)profile.hits + (ulong)(int)d.hit;
        profile.shots = (ulong)profile.shots + (ulong)(int)d.shot;
        for (int i = 0; i < profile.vehicles.Count; i++)
        {
            if (profile.vehicles[i].id == profile.activeVehicle)
            {
                AddVehicleBattle(i);
            }
        }

        int newLevel = Utils.GetLevel(profile.xp);
        int newRank = Utils.GetRank(profile.xp);
        bool queued = newLevel > level || newRank > rank;
        if (queued)
        {
            UILevelUp.data = new LevelUpResponse
            {
                levelUp = newLevel > level,
                level = newLevel,
                rankUp = newRank > rank,
                rank = newRank,
                leagueXP = profile.leagueXP,
                division = division,
                promotion = division > oldDivision,
                demotion = division < oldDivision,
                levelRewards = LevelRewards(level, newLevel),
                success = true
            };
            UILevelUp.isRankUp = newRank > rank;
            QueueLevelUp();
        }
        Save();

        // The backend's answer, when it comes with a level or rank gain, is the level-up the popup shows.
        CallCloudScript("matchOver", new Dictionary<string, object>
        {
            { "result", d.result.ToString() }, { "matchType", d.matchType.ToString() },
            { "kills", (int)d.kill }, { "deaths", (int)d.death }, { "money", (int)d.money },
            { "diamond", (int)d.diamond }, { "position", (int)d.leaderboardPosition }
        }, json =>
        {
            LevelUpResponse r = JsonUtility.FromJson<LevelUpResponse>(json);
            if (!r.levelUp && !r.rankUp) return;
            UILevelUp.data = r;
            UILevelUp.isRankUp = r.rankUp;
            if (!queued) QueueLevelUp();
        }, null);
    }

    /// <summary>The title data's rewards for the levels reached above level: their diamonds, and a full tank if one gives it.</summary>
    CurrencyResponse LevelRewards(int level, int newLevel)
    {
        LevelTableRewards t = TitleData.levelRewards;
        var c = new CurrencyResponse();
        for (int i = level; i < newLevel && i < t.dm.Length; i++)
        {
            c.dm += (int)t.dm[i];
            if (t.fl[i]) c.fl = profile.fuelMax;
        }
        return c;
    }

    /// <summary>In the menu, the level-up's rewards go to the profile and its popup opens.</summary>
    void QueueLevelUp()
    {
        actionQueue.Enqueue(() =>
        {
            AddRewards(UILevelUp.data.levelRewards);
            AddRewards(UILevelUp.data.rankRewards);
            Save();
            if (UITopBar.Instance) UITopBar.Instance.UpdateInfo();
            if (UILevelUp.Instance) UILevelUp.Instance.gameObject.SetActive(true);
            else queueActionIsActive = false;
        });
    }

    void AddRewards(CurrencyResponse c)
    {
        profile.diamond = (ulong)profile.diamond + (ulong)Mathf.Max(0, c.dm);
        profile.money = (ulong)profile.money + (ulong)Mathf.Max(0, c.mn);
        profile.fuel = Mathf.Min(profile.fuelMax, profile.fuel + Mathf.Max(0, c.fl));
        profile.vp = (ulong)profile.vp + (ulong)Mathf.Max(0, c.vp);
    }

    void AddVehicleBattle(int index)
    {
        ObscuredPlayerVehicle v = profile.vehicles[index];
        v.battles++;
        profile.vehicles[index] = v;
    }

    /// <summary>The tutorial match is over: the next match is the first real one.</summary>
    public void InGameTutorialEnd()
    {
        profile.tutorialStep = 1;
        Save();
    }

    /// <summary>Match diamonds spent on a respawn; the backend keeps the match's diamond count.</summary>
    public void SubstractDiamond(int n)
    {
        if (n <= 0) return;
        CallCloudScript("substractDiamond", new Dictionary<string, object> { { "amount", n } }, null, null);
    }

    /// <summary>A Facebook invite out of its cooldown fills the tank and starts the cooldown (one within it
    /// gives nothing); otherwise one unit.</summary>
    public void AddFuel(bool invite)
    {
        if (invite)
        {
            if (!CanInvite) return;
            profile.fuel = profile.fuelMax;
            profile.fbInviteTime = NowMs;
        }
        else
        {
            profile.fuel = Mathf.Min(profile.fuelMax, profile.fuel + 1);
        }
        Save();
    }

    /// <summary>
    /// Makes a link code ("XXXX-XXXX", see Utils.ValidateCustomId) and registers it with the backend
    /// as this account's; onDone runs once it is registered. On failure the waiting overlay closes.
    /// </summary>
    public void GenerateCustomLink(Action onDone)
    {
        var code = new StringBuilder(9);
        for (int i = 0; i < 8; i++)
        {
            if (i == 4) code.Append('-');
            code.Append(Utils.CustomIdAlphabet[Random.Range(0, Utils.CustomIdAlphabet.Length)]);
        }
        string id = code.ToString();
        waiting = true;
        CallCloudScript("generateCustomLink", new Dictionary<string, object> { { "customId", id } }, json =>
        {
            if (JsonUtility.FromJson<SimpleResponse>(json).status != "OK")
            {
                waiting = false;
                return;
            }
            customLinkId = id;
            if (onDone != null) onDone();
        }, () => waiting = false);
    }

    /// <summary>
    /// Signs in to the account that made the link code: the backend answers with that account's
    /// profile, which replaces this device's one.
    /// </summary>
    public void LoginWithThisCustomId(string id)
    {
        waiting = true;
        CallCloudScript("loginWithCustomId", new Dictionary<string, object> { { "customId", id.Trim().ToUpperInvariant() } }, json =>
        {
            waiting = false;
            profile = PlayerProfile.FromData(JsonUtility.FromJson<PlayerProfileData>(json));
            canLinkWithOther = false;
            Save();
            if (LoaderScreen.Instance) LoaderScreen.Instance.LoadScene(2);
        }, () => waiting = false);
    }

    public static void SetCloudScriptRevision(ref ExecuteCloudScriptRequest request)
    {
        if (TitleData.cloudScriptRevision > 0)
        {
            request.RevisionSelection = CloudScriptRevisionOption.Specific;
            request.SpecificRevision = TitleData.cloudScriptRevision;
        }
        else
        {
            request.RevisionSelection = CloudScriptRevisionOption.Live;
        }
    }

    static void CallCloudScript(string function, Dictionary<string, object> args, Action<string> onResult, Action onError)
    {
        var request = new ExecuteCloudScriptRequest { FunctionName = function, FunctionParameter = args };
        SetCloudScriptRevision(ref request);
        PlayFabClientAPI.ExecuteCloudScript(request, result =>
        {
            if (result.FunctionResult != null)
            {
                if (onResult != null) onResult(result.FunctionResult.ToString());
            }
            else if (onError != null) onError();
        }, error =>
        {
            Debug.LogWarning("CloudScript " + function + " failed: " + error.ErrorMessage);
            if (onError != null) onError();
        });
    }
}
