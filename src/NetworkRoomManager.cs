/*
 * Keeps the scoreboard and clock for a Photon multiplayer vehicle match and ends the match when
 * the clock runs out. A static table keyed by id holds one Player row per human, NPC or kaiju, and
 * it outlives the component so a reconnect can keep it. Each physics step reads the shared room
 * time to drive the timer, hide the room and, on the master, pass the master role to a human with
 * a clearly lower ping. At zero, a coroutine computes rewards, tears down networked objects and
 * runs the end screens. The master sends a full snapshot to each joiner through SendInfo and
 * UpdateInfo, while AddPlayer, ChangePlayerTeam and GetPing change single rows.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using ExitGames.Client.Photon;
using I2.Loc;
using UnityEngine;

/// <summary>
/// One scoreboard row. lastKiller holds the id of whoever last killed this player, or 250 once that
/// debt was paid back. iKilled and killedMe are only counted for duels that involve the local
/// player.
/// </summary>
[Serializable]
public class Player
{
    public string name;
    public string legionName;
    public ObscuredInt deads;
    public ObscuredInt kills;
    public ObscuredInt xp;
    public ObscuredInt killStrikeCount;
    public ObscuredInt lastKiller;
    public int killedMe;
    public int iKilled;
    public string countryCode;
    public int ping;
    public int rank;
    public Team team;
}
public class NetworkRoomManager : Photon.MonoBehaviour
{
    /// <summary>
    /// Id of the sole highest-xp row, or -1 when there is a tie at the top, the table is empty or
    /// nobody has xp of at least zero.
    /// </summary>
    public static int bestPlayer = -1;

    /// <summary>
    /// Keys below 100 are Photon player ids. Keys from 100 up to Const.KaijuId are NPCs, named by
    /// id % 100, and Const.KaijuId is the kaiju.
    /// </summary>
    public static Dictionary<ObscuredInt, Player> matchInfo = new Dictionary<ObscuredInt, Player>();
    public static bool firstBlood = false;
    /// <summary>
    /// Realtime at Awake; FixedUpdate uses it to allow a clock reset only in the first 10 seconds.
    /// </summary>
    private float timeDobleCheck;
    private int matchTime;
    private float pingCheckTime;
    /// <summary>
    /// Handle of the running NPC filler, kept so RestartNPC can stop it before starting a new one.
    /// </summary>
    private System.Collections.IEnumerator addingNpc;
    public static NetworkRoomManager Instance = null;
    public static MatchEndedPlayer winner;
    /// <summary>
    /// Raised after every first-place recompute, whether or not the leader changed.
    /// </summary>
    public Action LeaderBoardUpdate;
    [Header("NetworkRoom Manager")]
    [SerializeField] private uint maxTime = 300;
    [SerializeField] private int maxNpcCount = 8;

    void Awake()
    {
        Instance = this;
        // On a reconnect the scoreboard, first-blood flag and match-over flag are kept so that the
        // match resumes as it was.
        if (!NetworkManager.reconnect)
        {
            matchInfo.Clear();
            firstBlood = false;
            NetworkManager.matchOver = false;
        }
        timeDobleCheck = Time.realtimeSinceStartup;
        pingCheckTime = Time.time;
    }
    void Start()
    {
        // Shows the time left before the first physics step. For example, 300 - 45 elapsed gives
        // 255 s, shown as "04:15".
        TimeSpan t = TimeSpan.FromSeconds(maxTime - NetworkManager.Instance.roomTime.RoomTime);
        TopBar.Instance.matchTimer.text = string.Format("{0:D2}:{1:D2}", t.Minutes, t.Seconds);
        if (PhotonNetwork.isMasterClient && !NetworkManager.reconnect)
            NetworkManager.Instance.SpawnBarrels();
        // Clears earlier coroutines and the ping invoke so only one NPC filler and one ping loop
        // run: a ping 1 s after start, then every 5 s.
        StopAllCoroutines();
        CancelInvoke("SendPing");
        StartCoroutine(addingNpc = AddingNpc());
        InvokeRepeating("SendPing", 1, 5);
    }

    private void FixedUpdate()
    {
        // Nothing runs until the room start time is known and the server clock is available.
        if (!NetworkManager.Instance.roomTime.IsRoomTimeSet || PhotonNetwork.ServerTimestamp == 0)
            return;
        // Clients wait for the master to mark the room time as valid; the master does that itself
        // further down.
        if (!PhotonNetwork.isMasterClient && !NetworkManager.Instance.roomTime.isOk)
            return;
        matchTime = (int)(maxTime - NetworkManager.Instance.roomTime.RoomTime);
        TopBar.Instance.SetTime(matchTime);
        // In the last 28 seconds the music switches to the end track. A fresh master within 10 s
        // of Awake instead resets the room timestamp, so a clock it finds nearly spent on arrival
        // is restarted, and the rest of this step is skipped.
        if (matchTime <= 28)
        {
            if (!NetworkManager.reconnect && timeDobleCheck + 10 > Time.realtimeSinceStartup && PhotonNetwork.isMasterClient)
            {
                NetworkManager.Instance.roomTime.ResetTimestamp();
                return;
            }
            if (MusicScript.Instance != null && MusicScript.Instance.currentTrack != Track.end)
            {
                MusicScript.Instance.Change(Track.end);
            }
        }

        if (PhotonNetwork.isMasterClient)
        {
            if (!NetworkManager.Instance.roomTime.isOk)
                NetworkManager.Instance.roomTime.SetIsOk();
            // Closes the room to new players once the elapsed time passes the hide threshold,
            // which differs for legion team deathmatch.
            if (PhotonNetwork.room.IsOpen && ((!NetworkManager.IsLegionTeamDeathMatch && NetworkManager.Instance.roomTime.RoomTime > TitleData.matchHideTime) || (NetworkManager.IsLegionTeamDeathMatch && NetworkManager.Instance.roomTime.RoomTime > TitleData.legionMatchHideTime)))
                HideMatch();
        }
        if (matchTime <= 0)
        {
            // Disabling the component stops FixedUpdate, so MatchEnded is started only once.
            StartCoroutine(MatchEnded());
            enabled = false;
            return;
        }
        // The master-transfer check runs at most once every 10 seconds.
        if (Time.time - pingCheckTime > 10f)
        {
            pingCheckTime = Time.time;
            CheckAndTransferMaster();
        }
        // Inside FixedUpdate Unity's deltaTime is the fixed step, so this adds the physics
        // interval each step.
        MyProfile.epValues.matchmaking_time += Time.deltaTime;
    }

    /// <summary>
    /// Waits 2 s, then checks every 2 s. In legion team deathmatch it only polls every 5 s while
    /// the room is open or visible. Only the master adds NPCs, but every client loops until the
    /// vehicle count reaches the cap, which is one lower in boss mode (8 gives 7). After it exits,
    /// only RestartNPC starts it again.
    /// </summary>
    private System.Collections.IEnumerator AddingNpc()
    {
        yield return new WaitForSeconds(2);
        while (true)
        {
            if (NetworkManager.IsLegionTeamDeathMatch && (PhotonNetwork.room.IsOpen || PhotonNetwork.room.IsVisible))
            {
                yield return new WaitForSeconds(5);
                continue;
            }
            if (GamePool.Instance.vehicles.Count < maxNpcCount - (NetworkManager.matchType == MatchType.boss ? 1 : 0))
            {
                if (PhotonNetwork.isMasterClient)
                    NetworkManager.Instance.AddNpc();
            }
            else
            {
                break;
            }
            yield return new WaitForSeconds(2);
        }
    }

    /// <summary>
    /// The equal flag reflects only the last row that matched or beat the running best. With xp 10,
    /// 10, 20 the third row clears the tie and wins. With 20, 10, 10 the lower rows never pass the
    /// test, so 20 wins. A single row with 0 xp compares equal to the starting 0 and gives -1.
    /// </summary>
    void UpdateFirstPlace()
    {
        int bestXp = 0;
        int player = -1;
        bool equal = false;
        foreach (var item in matchInfo)
        {
            if (item.Value.xp >= bestXp)
            {
                equal = (item.Value.xp == bestXp);
                bestXp = item.Value.xp;
                player = item.Key;
            }
        }
        if (equal)
            player = -1;
        bestPlayer = player;
        if (LeaderBoardUpdate != null)
            LeaderBoardUpdate();
    }

    /// <summary>
    /// Finds the lowest-ping human row below 500. If that row is not the master's own, it must beat
    /// the master's ping by more than 50 ms: 120 against 200 transfers, because 170 &lt; 200, while
    /// 120 against 160 does not. The role goes to the owner of that player's unpaused, non-NPC
    /// tank; if no such tank is found, nothing changes.
    /// </summary>
    void CheckAndTransferMaster()
    {
        if (!PhotonNetwork.isMasterClient)
            return;

        int id = -1;
        int ping = 500;
        foreach (var item in matchInfo)
        {
            if (item.Value.ping < ping)
            {
                if (item.Key < 100)
                {
                    ping = item.Value.ping;
                    id = item.Key;
                }
            }
        }
        if (id == PhotonNetwork.player.ID || id == -1)
            return;
        if (ping + 50 < PhotonNetwork.GetPing())
        {
            for (int i = 0; i < GamePool.Instance.networkTank.Count; i++)
            {
                var nw = GamePool.Instance.networkTank[i];
                if (!nw.userPaused && nw.photonView.ownerId == id && !nw.tankController.npc)
                {
                    PhotonNetwork.SetMasterClient(nw.photonView.owner);
                    break;
                }
            }
        }
    }

    void SendPing()
    {
        var p = PhotonNetwork.GetPing();
        TopBar.Instance.CheckConnection(p);
        // The id is sent as a byte and the ping as a short. The RPC targets all clients including
        // this one, so the sender's own row is updated through GetPing too.
        photonView.RPC("GetPing", PhotonTargets.All, new object[] { (byte)PhotonNetwork.player.ID, (short)p });
    }

    /// <summary>
    /// The clamp keeps level - 1 inside the VIP arrays for levels above their length. For example,
    /// cash 100 with extraMn 0.2 gives 120 money, and the division bonus is scaled by the same
    /// factor and added. A win also adds the event reward, scaled by the bonus for its currency.
    /// </summary>
    void CalculateRewards()
    {
        var extraMn = 0f;
        var extraDm = 0f;
        if (MyProfile.Instance.VIPEnabled)
        {
            var level = (int)Utils.GetVipLevel(MyProfile.Instance.profile.vp);
            if (level > TitleData.vipData.extraMn.Length)
                level = TitleData.vipData.extraMn.Length;
            extraMn = TitleData.vipData.extraMn[level - 1];
            extraDm = TitleData.vipData.extraDm[level - 1];
        }
        MyProfile.Instance.inGameData.money = Mathf.RoundToInt((CashCounter.cash) * (1 + extraMn));
        MyProfile.Instance.inGameData.diamond = Mathf.RoundToInt((DiamondCounter.diamond) * (1 + extraDm));
        MyProfile.Instance.inGameData.money += Mathf.RoundToInt((1 + extraMn) * TitleData.bonus[(int)MyProfile.Instance.profile.division]);
        if (MyProfile.Instance.inGameData.result == MatchResult.win)
        {
            RewardType rewardType;
            var eventReward = TitleData.GetEventReward(out rewardType);
            switch (rewardType)
            {
            case RewardType.Diamonds:
                MyProfile.Instance.inGameData.diamond += Mathf.RoundToInt((1 + extraDm) * eventReward);
                break;
            case RewardType.Money:
                MyProfile.Instance.inGameData.money += Mathf.RoundToInt((1 + extraMn) * eventReward);
                break;
            default:
                break;
            }
        }
    }

    /// <summary>
    /// The order matters. The match is flagged over and pings stop, the HUD is hidden, rewards are
    /// computed and copied for the result screen, and then the end screen opens. Networked objects
    /// are destroyed only after the overlay has fully covered the scene. The leaderboard then stays
    /// up until 5 s pass or the hurry button is pressed.
    /// </summary>
    System.Collections.IEnumerator MatchEnded()
    {
        if (AirStrikeCamera.Instance.cam.enabled)
            AirStrikeCamera.Instance.Disable();
        NetworkManager.matchOver = true;
        CancelInvoke("SendPing");
        if (EmojiButtons.Instance)
            EmojiButtons.Instance.gameObject.SetActive(false);
        for (int i = 0; i < GamePool.Instance.lifeBars.Length; i++)
        {
            GamePool.Instance.lifeBars[i].player = null;
            GamePool.Instance.lifeBars[i].gameObject.SetActive(false);
        }
        GameOverScript.Instance.Hide();
        KillMessage.Instance.gameObject.SetActive(false);
        PowerUpUI.Instance.gameObject.SetActive(false);
        MatchNotification.Instance.gameObject.SetActive(false);
        TouchJoystick.Instance.gameObject.SetActive(false);
        TopBar.Instance.gameObject.SetActive(false);
        GameLeaderboard.Instance.ShowLeaderBoardInfo(true);
        CalculateRewards();
        // The copy is taken after CalculateRewards, so the result screen gets the reward figures.
        // It is also taken before MatchOverCall, whose exceptions are swallowed so the end screen
        // still opens.
        ResultScreen.data = MyProfile.Instance.inGameData.Clone();
        try
        {
            MyProfile.Instance.MatchOverCall();
        }
        catch
        {
        }
        CanvasScript.Instance.matchOverScreen.gameObject.SetActive(true);
        CanvasScript.Instance.hurryButton.SetActive(true);
        if (PhotonNetwork.isMasterClient)
        {
            // Only the master creates the WinnerVehicle scene object, so exactly one exists for
            // the room.
            PhotonNetwork.InstantiateSceneObject("WinnerVehicle", Vector3.zero, Quaternion.identity, 0, null);
        }
        while (!CanvasScript.Instance.matchOverScreen.overlayComplete)
            yield return null;
        DestroyAllNetworkObjects();
        while (CanvasScript.Instance.matchOverScreen.gameObject.activeSelf)
            yield return null;
        HurryButton.Instance.HurryReset();
        float tim = Time.time;
        while (true)
        {
            if (Time.time - tim > 5f || HurryButton.hurryUp)
                break;
            yield return null;
        }
        EmojiManager.Instance.StopAll();
        GameLeaderboard.Instance.ShowLeaderBoardInfo(false);
    }

    /// <summary>
    /// Objects whose PhotonView this client owns are destroyed across the network; all others are
    /// only deactivated locally. Each list is walked through an array copy rather than the live
    /// pool list, and null entries are skipped.
    /// </summary>
    void DestroyAllNetworkObjects()
    {
        var barrels = GamePool.Instance.barrels.ToArray();
        for (int i = 0; i < barrels.Length; i++)
        {
            if (barrels[i] == null)
                continue;
            if (barrels[i].GetPhotonView() != null && barrels[i].GetPhotonView().isMine)
                PhotonNetwork.Destroy(barrels[i]);
            else
                barrels[i].SetActive(false);
        }
        var supports = GamePool.Instance.superWeapons.ToArray();
        for (int i = 0; i < supports.Length; i++)
        {
            if (supports[i] == null)
                continue;
            if (supports[i].GetPhotonView() != null && supports[i].GetPhotonView().isMine)
                PhotonNetwork.Destroy(supports[i]);
            else
                supports[i].SetActive(false);
        }
        var vehicles = GamePool.Instance.vehicles.ToArray();
        foreach (var item in vehicles)
        {
            if (item == null)
                continue;
            if (item.GetPhotonView() != null && item.GetPhotonView().isMine)
                PhotonNetwork.Destroy(item);
            else
                item.SetActive(false);
        }
        // The pickups manager is destroyed only by the master, and only if it still exists.
        if (PhotonNetwork.isMasterClient && PickupsManager.Instance)
            PhotonNetwork.Destroy(PickupsManager.Instance.gameObject);
    }

    /// <summary>
    /// Packs every row into parallel arrays in one enumeration order, so index i refers to the same
    /// row in all of them. Most stats are cast to byte, so values above 255 wrap, while xp stays an
    /// int. Country codes are joined with a trailing comma, and the receiver splits them and reads
    /// by the same index.
    /// </summary>
    void SendInfo(PhotonPlayer player)
    {
        int count = matchInfo.Count;
        byte[] ids = new byte[count];
        byte[] kills = new byte[count];
        byte[] deads = new byte[count];
        byte[] teams = new byte[count];
        byte[] killStrike = new byte[count];
        byte[] lastKiller = new byte[count];
        byte[] ranks = new byte[count];
        int[] xps = new int[count];
        StringBuilder st = new StringBuilder();
        int i = 0;
        foreach (var item in matchInfo)
        {
            ids[i] = (byte)item.Key;
            deads[i] = (byte)item.Value.deads;
            kills[i] = (byte)item.Value.kills;
            xps[i] = item.Value.xp;
            lastKiller[i] = (byte)item.Value.lastKiller;
            killStrike[i] = (byte)item.Value.killStrikeCount;
            st.Append(item.Value.countryCode);
            st.Append(",");
            teams[i] = (byte)item.Value.team;
            ranks[i] = (byte)item.Value.rank;
            i++;
        }
        photonView.RPC("UpdateInfo", player, ids, kills, xps, killStrike, lastKiller, deads, teams, ranks, st.ToString(), firstBlood);
    }

    /// <summary>
    /// For an unknown id this returns a fresh placeholder that is not stored, so changes to it are
    /// lost.
    /// </summary>
    public static Player GetPlayer(int playerId)
    {
        if (matchInfo.ContainsKey(playerId))
            return matchInfo[playerId];

        return new Player
        {
            name = NetworkManager.tutorial ? GamePool.NpcName(playerId % 100) : string.Empty,
            legionName = string.Empty,
            kills = 0,
            deads = 0,
            countryCode = "US",
            ping = 500,
            team = Team.none,
            rank = 1,
            iKilled = 0,
            killedMe = 0,
        };
    }

    /// <summary>
    /// In team modes an id missing from the table counts as a team mate, which means a kill
    /// involving it earns no credit.
    /// </summary>
    public bool SameTeam(int i, int j)
    {
        if (i == j)
            return true;

        switch (NetworkManager.matchType)
        {
        case MatchType.boss:
        case MatchType.freeForAll:
            return false;
        default:
            if (!matchInfo.ContainsKey(i) || !matchInfo.ContainsKey(j))
                return true;
            if (matchInfo[i].team == matchInfo[j].team)
                return true;
            return false;
        }
    }
    /// <summary>
    /// ene is the killer and pla the victim. A kill by Const.EnviromentPhotonId credits nobody. A
    /// self-kill scores suicide xp. A team kill gives the killer nothing but still counts the
    /// victim's death.
    /// </summary>
    public void AddKillDead(byte ene, byte pla, byte weaponId)
    {
        int enemy = ene;
        int player = pla;
        if (enemy != Const.EnviromentPhotonId)
        {
            // A killer no longer in the table drops the report in every mode, as SameTeam counts
            // him as a team mate in team modes.
            if (!matchInfo.ContainsKey(enemy))
                return;
            if (enemy == player || !SameTeam(enemy, player))
            {
                int sum = 0;
                if (enemy != player)
                {
                    matchInfo[enemy].kills++;
                    matchInfo[enemy].killStrikeCount++;
                    sum += (int)TitleData.xpMulti.kills;
                    // Payback bonus for killing the last player who killed you. Setting lastKiller
                    // to 250 means it is paid only once.
                    if (matchInfo[enemy].lastKiller == player)
                    {
                        sum += (int)TitleData.xpMulti.paybacks;
                        matchInfo[enemy].lastKiller = 250;
                    }
                    // The streak is checked after its increment: 2 gives a double, 3 a triple, and
                    // 4 or more gives the mega bonus on every further kill. For example, a third
                    // kill that is also a payback scores kills + paybacks + tripleKill.
                    if (matchInfo[enemy].killStrikeCount >= 4)
                    {
                        sum += (int)TitleData.xpMulti.megaKill;
                    }
                    else if (matchInfo[enemy].killStrikeCount == 3)
                    {
                        sum += (int)TitleData.xpMulti.tripleKill;
                    }
                    else if (matchInfo[enemy].killStrikeCount == 2)
                    {
                        sum += (int)TitleData.xpMulti.dobleKill;
                    }
                    // Only rows facing the local player are counted: iKilled on the victim's row,
                    // killedMe on the killer's row.
                    if (enemy == PhotonNetwork.player.ID && matchInfo.ContainsKey(player))
                        matchInfo[player].iKilled++;
                    if (player == PhotonNetwork.player.ID)
                        matchInfo[enemy].killedMe++;

                }
                else
                {
                    sum += (int)TitleData.xpMulti.suicide;
                }
                matchInfo[enemy].xp += sum;
                if (enemy == PhotonNetwork.player.ID)
                {
                    XPCounter.Instance.Add(sum);
                    // Records the local player's best streak of the match for the result data.
                    if (matchInfo[enemy].killStrikeCount > MyProfile.Instance.inGameData.maxStrike)
                        MyProfile.Instance.inGameData.maxStrike = matchInfo[enemy].killStrikeCount;
                }
            }
        }
        // A victim missing from the table gets no death and no kill-feed line, even if the killer
        // was credited above.
        if (!matchInfo.ContainsKey(player))
            return;
        matchInfo[player].deads++;
        // A suicide leaves lastKiller as it was; an environment kill stores the environment id.
        if (enemy != player)
            matchInfo[player].lastKiller = enemy;
        matchInfo[player].killStrikeCount = 0;
        UpdateFirstPlace();
        // Environment kills are named after the weapon id read as a WeaponType.
        if (enemy != Const.EnviromentPhotonId)
            MatchNotification.Instance.AddLine(matchInfo[enemy].name, matchInfo[player].name, weaponId);
        else
            MatchNotification.Instance.AddLine(GamePool.SuperWeaponName((WeaponType)weaponId), matchInfo[player].name, weaponId);
    }

    /// <summary>
    /// Gives "3 - 1" when the local player killed this enemy 3 times and was killed by them once.
    /// </summary>
    public string GetGameOverResult(int enemyId)
    {
        if (!matchInfo.ContainsKey(enemyId))
            return string.Empty;
        return matchInfo[enemyId].iKilled + " - " + matchInfo[enemyId].killedMe;
    }

    /// <summary>
    /// Destroying a super weapon earns the kill xp but does not change kills or the streak.
    /// </summary>
    public void SupportDestroy(byte ene, byte weaponId, WeaponType superWeaponId)
    {
        int enemy = ene;
        if (enemy != Const.EnviromentPhotonId)
        {
            if (!matchInfo.ContainsKey(enemy))
                return;
            matchInfo[enemy].xp += (int)TitleData.xpMulti.kills;
            if (enemy == PhotonNetwork.player.ID)
            {
                XPCounter.Instance.Add((int)TitleData.xpMulti.kills);
            }
            MatchNotification.Instance.AddLine(matchInfo[enemy].name, GamePool.SuperWeaponName(superWeaponId), weaponId);
        }
        else
        {
            MatchNotification.Instance.AddLine(GamePool.SuperWeaponName((WeaponType)weaponId), GamePool.SuperWeaponName(superWeaponId), weaponId);
        }
    }

    /// <summary>
    /// Teams count as unfair when they differ by two or more: red 4 to blue 2 is unfair, 3 to 2 is
    /// not. Legion creators and followers are never reported as unfair.
    /// </summary>
    public bool AreTeamsUnfair()
    {
        if (NetworkManager.isFollowing || NetworkManager.isCreator)
            return false;
        switch (NetworkManager.matchType)
        {
        case MatchType.boss:
        case MatchType.freeForAll:
            return false;
        default:
            int red = 0;
            int blue = 0;
            foreach (var item in matchInfo.Values)
            {
                switch (item.team)
                {
                case Team.red:
                    red++;
                    break;
                case Team.blue:
                    blue++;
                    break;
                }
            }
            return Mathf.Abs(red - blue) >= 2;
        }
    }

    /// <summary>
    /// In an ordinary team match the player joins the smaller team, with red winning ties. In a
    /// legion match the first legion into an empty room gets blue. After that a player joins the
    /// team of any row with the same legionName, or red when no such row exists.
    /// </summary>
    public Team GetTeam()
    {
        switch (NetworkManager.matchType)
        {
        case MatchType.boss:
        case MatchType.freeForAll:
            return Team.none;
        default:
            int red = 0;
            int blue = 0;
            foreach (var item in matchInfo.Values)
            {
                switch (item.team)
                {
                case Team.red:
                    red++;
                    break;
                case Team.blue:
                    blue++;
                    break;
                }
            }
            if (NetworkManager.isFollowing || NetworkManager.isCreator)
            {
                if (red == 0 && blue == 0)
                    return Team.blue;
                foreach (var item in matchInfo.Values)
                {
                    if (item.legionName == PhotonNetwork.player.CustomProperties["legionName"].ToString() && item.team != Team.none)
                        return item.team;
                }
                return Team.red;
            }
            else
            {
                return red <= blue ? Team.red : Team.blue;
            }
        }
    }

    /// <summary>
    /// Balances only by head count, with red on a tie, and ignores legions.
    /// </summary>
    public Team GetNPCTeam()
    {
        switch (NetworkManager.matchType)
        {
        case MatchType.boss:
        case MatchType.freeForAll:
            return Team.none;
        default:
            int red = 0;
            int blue = 0;
            foreach (var item in matchInfo.Values)
            {
                switch (item.team)
                {
                case Team.red:
                    red++;
                    break;
                case Team.blue:
                    blue++;
                    break;
                }
            }

            return red <= blue ? Team.red : Team.blue;
        }
    }

    /// <summary>
    /// Does nothing once the match is over, so players who leave still appear on the final
    /// scoreboard.
    /// </summary>
    public void RemovePlayer(int playerId)
    {
        if (!matchInfo.ContainsKey(playerId) || NetworkManager.matchOver)
            return;
        if (MatchNotification.Instance != null)
            MatchNotification.Instance.AddNotification(matchInfo[playerId].name + " " + LocalizationManager.GetTermTranslation("Network/LeftTheGame"));
        matchInfo.Remove(playerId);
        UpdateFirstPlace();
    }

    /// <summary>
    /// The master reopens the room while fewer than 8 vehicles are present and the hide threshold
    /// has not yet passed. The limit of 8 is fixed here and does not follow maxNpcCount.
    /// </summary>
    public void CheckAndUnHide()
    {
        if (PhotonNetwork.isMasterClient && GamePool.Instance.vehicles.Count < 8)
        {
            if ((!NetworkManager.IsLegionTeamDeathMatch && NetworkManager.Instance.roomTime.RoomTime < TitleData.matchHideTime) || (NetworkManager.IsLegionTeamDeathMatch && NetworkManager.Instance.roomTime.RoomTime < TitleData.legionMatchHideTime))
            {
                PhotonNetwork.room.IsOpen = true;
                PhotonNetwork.room.IsVisible = true;
            }
        }
    }

    /// <summary>
    /// The guard makes this a no-op once the room is closed.
    /// </summary>
    public void HideMatch()
    {
        if (!PhotonNetwork.room.IsOpen)
            return;
        PhotonNetwork.room.IsVisible = false;
        PhotonNetwork.room.IsOpen = false;
    }

    #region NPC management
    /// <summary>
    /// Removes the last NPC in the pool. With removeId its scoreboard row is dropped too, which
    /// frees its slot on the board.
    /// </summary>
    public void KickNpc(bool removeId = false)
    {
        if (GamePool.Instance.npcs.Count == 0)
            return;
        var npc = GamePool.Instance.npcs[GamePool.Instance.npcs.Count - 1];
        if (removeId)
            RemovePlayer(npc.GetComponent<NetworkTank>().npcId);
        PhotonNetwork.Destroy(npc.gameObject);
    }

    /// <summary>
    /// Any error from stopping the previous filler is ignored, so a new filler always starts.
    /// </summary>
    public void RestartNPC()
    {
        try
        {
            StopCoroutine(addingNpc);
        }
        catch
        {
        }
        StartCoroutine(addingNpc = AddingNpc());
    }
    #endregion
    /// <summary>
    /// The leaver's tank is destroyed across the network if this client owns it; otherwise it is
    /// only marked dead locally. Only the first matching tank is handled.
    /// </summary>
    public void UserDisconnected(PhotonPlayer p)
    {
        for (int i = 0; i < GamePool.Instance.networkTank.Count; i++)
        {
            var t = GamePool.Instance.networkTank[i];

            if (t.MyId() == p.ID)
            {
                if (t.photonView.isMine)
                    PhotonNetwork.Destroy(t.gameObject);
                else
                    t.Dead();
                break;
            }
        }
        if (!NetworkManager.matchOver)
        {
            RemovePlayer(p.ID);
        }
    }

    /// <summary>
    /// Duplicate ids are ignored, so a repeated RPC adds nothing. Names come from Photon for
    /// humans, from the NPC list for ids from 100 below Const.KaijuId, and from the super weapon
    /// name for the kaiju; other ids get an empty name.
    /// </summary>
    [PunRPC]
    void AddPlayer(byte player, string cCode, byte t, byte r)
    {
        int playerId = player;
        if (matchInfo.ContainsKey(playerId))
            return;

        string playerName;
        string ln = string.Empty;

        if (player < 100)
        {
            // Any human other than the local player joining clears the bot-only battle flag.
            if (player != PhotonNetwork.player.ID)
                MyProfile.epValues.bot_battle = false;
            playerName = PhotonPlayer.Find(playerId).NickName;
            ln = PhotonPlayer.Find(playerId).CustomProperties["legionName"].ToString();
        }
        else if (player < Const.KaijuId)
        {
            playerName = GamePool.NpcName(player % 100);
        }
        else if (player == Const.KaijuId)
        {
            playerName = GamePool.SuperWeaponName(WeaponType.godzilla);
        }
        else
        {
            playerName = string.Empty;
        }
        MatchNotification.Instance.AddNotification(playerName + " " + LocalizationManager.GetTermTranslation("Network/JoinedTheGame"));
        matchInfo.Add(playerId, new Player
        {
            name = playerName,
            legionName = ln,
            kills = 0,
            deads = 0,
            countryCode = cCode,
            ping = 500,
            team = (Team)t,
            rank = r,
            killedMe = 0,
            iKilled = 0,
        });
    }

    [PunRPC]
    public void ChangePlayerTeam(byte player, byte team)
    {
        if (!matchInfo.ContainsKey(player))
            return;
        matchInfo[player].team = (Team)team;
    }

    /// <summary>
    /// Moves the start timestamp back by (maxTime - 20) seconds in milliseconds. With 300 that is
    /// 280000 ms, leaving about 20 s on the clock, which is also inside the 28-second end-music
    /// window.
    /// </summary>
    [PunRPC]
    void ForceEnd()
    {
        NetworkManager.Instance.roomTime.ResetTimestamp(PhotonNetwork.ServerTimestamp - ((int)maxTime - 20) * 1000);
    }

    /// <summary>
    /// Adds only ids missing from the table and never overwrites existing rows. Names and legion
    /// names are looked up locally. Afterwards the table is re-ranked, and a player outside a
    /// legion is given the team GetTeam balances to.
    /// </summary>
    [PunRPC]
    void UpdateInfo(byte[] ids, byte[] kills, int[] xp, byte[] killStrike, byte[] lastKiller, byte[] deads, byte[] teams, byte[] ranks, string countryCodes, bool fb)
    {
        int count = ids.Length;
        string[] cds = countryCodes.Split(',');
        for (int i = 0; i < count; i++)
        {
            int id = ids[i];
            if (!matchInfo.ContainsKey(id))
            {
                string playerName;
                if (id < 100)
                {
                    playerName = PhotonPlayer.Find(id).NickName;
                }
                else if (id == Const.KaijuId)
                    playerName = LocalizationManager.GetTermTranslation("Weapon/godzilla");
                else
                    playerName = GamePool.NpcName(id % 100);
                matchInfo.Add(id, new Player
                {
                    name = playerName,
                    legionName = id < 100 ? PhotonPlayer.Find(id).CustomProperties["legionName"].ToString() : string.Empty,
                    kills = kills[i],
                    deads = deads[i],
                    xp = xp[i],
                    killStrikeCount = killStrike[i],
                    lastKiller = lastKiller[i],
                    countryCode = cds[i],
                    ping = 500,
                    team = (Team)teams[i],
                    rank = ranks[i],
                    killedMe = 0,
                    iKilled = 0,
                });
            }
        }
        firstBlood = fb;
        UpdateFirstPlace();
        if (!NetworkManager.isCreator && !NetworkManager.isFollowing)
            NetworkManager.team = GetTeam();
    }

    [PunRPC]
    void GetPing(byte playerId, short p)
    {
        int id = playerId;
        if (!matchInfo.ContainsKey(id))
            return;
        matchInfo[id].ping = p;
    }

    /// <summary>
    /// Joiners without a nickname are ignored. When 8 vehicles are present an NPC is kicked to free
    /// a slot. In a match this client created, a joining leader takes the blue slot if it is still
    /// "false"; if blue is already taken, that leader is disconnected. The joiner then gets the
    /// full scoreboard snapshot.
    /// </summary>
    void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {
        if (PhotonNetwork.isMasterClient)
        {
            if (string.IsNullOrEmpty(newPlayer.NickName))
                return;
            if (GamePool.Instance.vehicles.Count >= 8)
            {
                KickNpc(true);
            }
            if (NetworkManager.isCreator)
            {
                var leaderName = newPlayer.CustomProperties["leaderName"].ToString();
                if (leaderName != "false")
                {
                    if (PhotonNetwork.room.CustomProperties[RoomProperties.TeamBlue].ToString() != "false")
                    {
                        PhotonNetwork.CloseConnection(newPlayer);
                        return;
                    }
                    else
                    {
                        PhotonNetwork.room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable
                        {
                            { RoomProperties.TeamBlue, leaderName }
                        });
                    }
                }
            }
            SendInfo(newPlayer);
        }
    }

    void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
    {
        UserDisconnected(otherPlayer);
    }
}
