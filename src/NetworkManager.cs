/*
 * Runs a match's network lifecycle on Photon. It connects to a region, joins the SQL lobby, finds
 * or creates a room through lobby filters, spawns the local vehicle, NPCs and scene objects, and
 * leaves back to scene 2. Photon callbacks drive control in a fixed order: Start connects,
 * OnConnectedToMaster publishes player properties and joins the lobby, OnJoinedLobby picks a join
 * path, a failed random join creates a room, and OnJoinedRoom assigns a team and spawns. The
 * static fields hold the match choices (map, mode, legion role, leader, region) that these
 * callbacks read. Pause, connection failure and join failure all end in DisconnectUser, which also
 * reports the quit reason to analytics.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

using SkyWarDataControl;
using SkyWarConstants;
using SkyWarGame;
using UnityEngine.SceneManagement;

public class NetworkManager : MonoBehaviour {

    /// <summary>
    /// Filled in Awake by GetComponent, so an InRoomTime must sit on the same GameObject or this
    /// stays null.
    /// </summary>
    [HeaderAttribute("Network Manager")]
    [HideInInspector]
    public InRoomTime roomTime;

    //bool
    [SerializeField]
    private bool npcUseCustom;
    [SerializeField]
    private bool npcUseUpgrades;
    /// <summary>
    /// Any value other than -1 replaces the random or tutorial vehicle id in AddNpc, so every NPC
    /// gets that vehicle.
    /// </summary>
    [SerializeField]
    private int npcForceId = -1;

    //refs
    [HideInInspector]
    public GameObject currentVehicle;

    //private stuff
    private Dictionary<int, SavedState> savedStates = new Dictionary<int, SavedState>(8);
    /// <summary>
    /// Real-time stamp taken in TransferMasterAndPause. On resume, OnApplicationPause and IsTimeout
    /// measure the length of the pause from it.
    /// </summary>
    private float pauseTime;
    /// <summary>
    /// Time.time at which an invited player starts looking for the leader's room. JoinLeaderMatch
    /// gives up once 20 s have passed since this stamp.
    /// </summary>
    private float invitedTimeOut;
    /// <summary>
    /// SQL lobby joined in OnConnectedToMaster and reused by every later JoinRandomRoom and
    /// CreateRoom call. It stays unset in the tutorial, which never joins a lobby.
    /// </summary>
    private TypedLobby Lobby;
    /// <summary>
    /// Analytics payload reused across calls, filled and sent at the end of DisconnectUser.
    /// </summary>
    private static EventParamsMatchmakingQuit epMatchmakingQuit;

    //events
    public static System.Action OnEnterMatch;
    /// <summary>
    /// When set, Start puts Photon in offline mode, the lobby is skipped, and spawning uses the
    /// tutorial spawn points, the first catalog vehicle and no cosmetics or upgrades.
    /// </summary>
    public static ObscuredBool tutorial = false;
    public static MapType mapType = MapType.Normal;
    public static ObscuredInt eventPos = -1;
    /// <summary>
    /// -1 is written into room properties and filters like any other id, so players with no event
    /// only meet rooms that also carry -1.
    /// </summary>
    public static ObscuredInt eventId = -1;

    /// <summary>
    /// Leader's name followed by country, as stored in a legion room's TeamRed or TeamBlue. When
    /// set, matchmaking looks only for a room holding this exact string. Null means the player
    /// matches on their own.
    /// </summary>
    public static string leader = null;
    /// <summary>
    /// Legion averages that replace the player's own division and strength in legion room
    /// properties and in the legion search filter.
    /// </summary>
    public static int legionMeanDivision = 0;
    public static int legionMeanStrength = 0;

    /// <summary>
    /// Legion roles: the creator searches for or opens a legion room, and a follower joins the
    /// leader's room. Either role makes Start try only one region.
    /// </summary>
    public static bool isCreator = false;
    public static bool isFollowing = false;
    public static MatchType matchType = MatchType.freeForAll;
    /// <summary>
    /// Stays none until something assigns it. In team modes, InstaTank holds the spawn in
    /// WaitForTeamSet until it changes.
    /// </summary>
    public static Team team = Team.none;

    public static string mapName = string.Empty;
    /// <summary>
    /// Start can advance this through the region codes when a connection attempt cannot be started.
    /// </summary>
    public static CloudRegionCode region = CloudRegionCode.us;
    public static string countryCode = "US";
    /// <summary>
    /// Seconds a pause may last before the client is dropped. It is also converted to milliseconds
    /// for the room and player TTLs.
    /// </summary>
    public static float timeOut = 10f;
    /// <summary>
    /// Once set, pause and connection-failure handling stop reacting, so the end of a match does
    /// not fall into a disconnect path.
    /// </summary>
    public static ObscuredBool matchOver = false;
    public static bool kicked = false;
    /// <summary>
    /// Holds the Photon join error code, or 1 for connection failures, or a separate fixed value
    /// for a client timeout.
    /// </summary>
    public static int kickedCode = 0;

    /// <summary>
    /// Set after a successful ReconnectAndRejoin and cleared in Awake.
    /// </summary>
    public static bool reconnect = false;
    /// <summary>
    /// Room to rejoin directly instead of searching. It is cleared when a room join fails, so the
    /// next attempt searches normally.
    /// </summary>
    public static string quickMatchRoomName = null;
    /// <summary>
    /// Guards OnJoinedRoom so setup and spawning run once, even if the room is joined again. Start
    /// also skips connecting while this is set.
    /// </summary>
    public static bool joined = false;

    public static NetworkManager Instance = null;

    /// <summary>
    /// Resets the per-match profile data and the static flags, registers this component as
    /// Instance, and starts the analytics values before Start begins connecting.
    /// </summary>
    private void Awake()
    {
        MyProfile.Instance.inGameData.Reset();

        reconnect = false;
        matchOver = false;
        Instance = this;
        kicked = false;
        roomTime = GetComponent<InRoomTime>();
        
        SetupAnalytics();
    }

    /// <summary>
    /// Ends the Photon session whenever this component is disabled, including when the scene
    /// unloads, so no connection outlives the match scene.
    /// </summary>
    private void OnDisable()
    {
        if (PhotonNetwork.connected)
        {
            PhotonNetwork.Disconnect();
        }
    }

    private void Start()
    {
        //without it, there is error "Can't send custom events without being in a room", because connection is not yet established
        //also small optimization
        PhotonNetwork.offlineMode = tutorial;

        // Connects only when no session exists or is starting and no room has been joined yet. A
        // client that is still connected keeps its connection.
        if (!PhotonNetwork.connected && !PhotonNetwork.connecting && !joined)
        {
            // The lobby is joined by hand in OnConnectedToMaster so that the SQL lobby type can be
            // chosen.
            PhotonNetwork.autoJoinLobby = false;
            // The first region tried. Reaching it again after wrapping means every region has
            // failed.
            CloudRegionCode firstRegion = region;

            // ConnectToRegion returns false when the attempt cannot be started. Only non-legion
            // players move on to the next region; a legion creator or follower stops after one
            // attempt on the region it was given.
            while (!PhotonNetwork.ConnectToRegion(region, Const.VERSION) && (!isCreator && !isFollowing))
            {
                int curRegionId = (int)region;
                // Steps through the region codes by index and wraps at the number of enum names.
                // With 4 names, index 3 goes back to 0. This relies on the enum values running 0
                // to N-1.
                curRegionId = (curRegionId + 1) % System.Enum.GetNames(typeof(CloudRegionCode)).Length;

                region = (CloudRegionCode)curRegionId;

                //we can't connect to any region
                if (region == firstRegion)
                {
                    DisconnectUser(true, DisconectReason.failedConnectPhoton, "can't connect to any region");
                    break;
                }
            }
        }
    }

    /// <summary>
    /// True when the real time since the last recorded pause exceeds timeOut. With the default of
    /// 10 s, a 12 s pause counts as a timeout and an 8 s pause does not.
    /// </summary>
    private bool IsTimeout => Time.realtimeSinceStartup - pauseTime > timeOut;

    /// <summary>
    /// True only for a legion creator or follower in team deathmatch or domination.
    /// </summary>
    public static bool IsLegionTeamDeathMatch => (isCreator || isFollowing) && (matchType == MatchType.teamDeathMatch || matchType == MatchType.domination);

    void OnApplicationQuit()
    {
        DisconnectUser(true, DisconectReason.appQuit, "N/A");
    }

    /// <summary>
    /// Pausing hands off master control and notifies the others. Resuming either restarts the
    /// connection, disconnects, or resumes through an existing or rejoined session, depending on
    /// how long the pause lasted and whether Photon is still connected.
    /// </summary>
    private void OnApplicationPause(bool paused)
    {
        if (matchOver)
        {
            return;
        }

        // In the tutorial, a pause only forces offline mode and skips all network handling.
        if (tutorial)
        {
            PhotonNetwork.offlineMode = true;
            return;
        }

        if (paused)
        {
            TransferMasterAndPause();
        }
        else
        {
            // After more than 110 s away, the connection is restarted instead of resumed, whatever
            // its state.
            if (Time.realtimeSinceStartup - pauseTime > 110f)
            {
                ConnectionStatus.Instance.Restart();
                return;
            }

            if (PhotonNetwork.connected)
            {
                if (IsTimeout)
                {
                    DisconnectUser(true, DisconectReason.pauseTimeout, "N/A");
                    return;
                }

                if (currentVehicle != null)
                {
                    // The same UserPaused RPC that was sent on pause is sent again on resume.
                    currentVehicle.GetComponent<NetworkTank>().photonView.RPC("UserPaused", PhotonTargets.Others);
                }

                // Pairs with HideMatch in TransferMasterAndPause, which runs on pause when no
                // other player can take over as master.
                if (NetworkRoomManager.Instance)
                    NetworkRoomManager.Instance.CheckAndUnHide();
            }
            else
            {
                // A rejoin is tried only while a room manager exists and the pause is still within
                // timeOut. If Photon cannot start the rejoin, or either condition fails, the
                // player leaves the match.
                if (NetworkRoomManager.Instance && !IsTimeout && PhotonNetwork.ReconnectAndRejoin())
                {
                    // The room manager the rejoin brings back keeps the match's players and scores.
                    reconnect = true;
                    // Counts reconnects in the analytics values that DisconnectUser and other code
                    // report.
                    MyProfile.epValues.reconnect++;

                    if (currentVehicle != null)
                    {
                        currentVehicle.GetComponent<NetworkTank>().photonView.RPC("UserPaused", PhotonTargets.Others);
                    }

                    NetworkRoomManager.Instance.CheckAndUnHide();
                }
                else
                {
                    DisconnectUser(true, DisconectReason.pauseTimeout2, "N/A");
                }
            }

        }
    }

    //--------

    void SetupAnalytics()
    {
        // Clears the shared analytics values and records the loadout at match start.
        // starting_vehicle and vehicle_used begin equal.
        MyProfile.epValues.Clear();

        MyProfile.epValues.starting_vehicle = (int)MyProfile.Instance.profile.activeVehicle;
        MyProfile.epValues.vehicle_used = (int)MyProfile.Instance.profile.activeVehicle;

        MyProfile.epValues.defend_equip = (int)MyProfile.Instance.profile.activeDefensive;
        MyProfile.epValues.attack_equip = (int)MyProfile.Instance.profile.activeOffensive;
    }

    //Returns expected room properties
    private ExitGames.Client.Photon.Hashtable GetExpectedRoomProperties()
    {
        // Properties for a normal room. "false" in legion, TeamRed and TeamBlue marks a non-legion
        // room, which the normal filter selects with legion = "false".
        ExitGames.Client.Photon.Hashtable roomProperties = new ExitGames.Client.Photon.Hashtable();

        roomProperties.Add(RoomProperties.map, mapName);
        roomProperties.Add(RoomProperties.mode, (int)matchType);

        // The player's own division is the room's skill level, and the normal search filter
        // compares against it.
        roomProperties.Add(RoomProperties.skillLevel, (int)MyProfile.Instance.profile.division);

        roomProperties.Add(RoomProperties.legion, "false");
        roomProperties.Add(RoomProperties.TeamRed, "false");
        roomProperties.Add(RoomProperties.TeamBlue, "false");

        roomProperties.Add(RoomProperties.type, (int)mapType);
        roomProperties.Add(RoomProperties.eventId, (int)eventId);
        // Random seed stored with the room so that every client passes the same value to
        // GenerateNpcNames in OnJoinedRoom. It is not in the lobby key list, so filters cannot use
        // it.
        roomProperties.Add(RoomProperties.npcNamesSeed, Random.Range(0, 10000000));
        roomProperties.Add(RoomProperties.strength, MyProfile.Instance.profile.GetStrongestVehicle());
        return roomProperties;
    }

    //Returns expected room properties
    private ExitGames.Client.Photon.Hashtable GetExpectedLegionRoomProperties()
    {
        // Properties for a legion room. Skill and strength come from the legion averages, and
        // legion holds the creator's legion id. TeamRed holds the creator's name plus country, the
        // string followers compare with leader. TeamBlue "false" marks the other side as still
        // open.
        ExitGames.Client.Photon.Hashtable roomProperties = new ExitGames.Client.Photon.Hashtable();

        roomProperties.Add(RoomProperties.map, mapName);
        roomProperties.Add(RoomProperties.mode, (int)matchType);

        roomProperties.Add(RoomProperties.skillLevel, legionMeanDivision);
        roomProperties.Add(RoomProperties.legion, MyProfile.Instance.profile.legionId.ToString());
        roomProperties.Add(RoomProperties.TeamRed, MyProfile.Instance.profile.name.ToString() + MyProfile.Instance.profile.country.ToString());
        roomProperties.Add(RoomProperties.TeamBlue, "false");

        roomProperties.Add(RoomProperties.type, (int)mapType);
        roomProperties.Add(RoomProperties.eventId, (int)eventId);
        roomProperties.Add(RoomProperties.npcNamesSeed, Random.Range(0, 10000000));
        roomProperties.Add(RoomProperties.strength, legionMeanStrength);
        return roomProperties;
    }

    //Array of room properties
    private string[] GetRoomProperties()
    {
        // Keys exposed to lobby SQL filters. Every key a filter uses must appear in this list.
        return new string[] {
            RoomProperties.map,
            RoomProperties.mode,
            RoomProperties.skillLevel,
            RoomProperties.legion,
            RoomProperties.TeamRed,
            RoomProperties.TeamBlue,
            RoomProperties.type,
            RoomProperties.eventId,
            RoomProperties.strength,
            };
    }

    //Escapes a value placed inside a double-quoted lobby filter literal
    private static string EscapeSqlValue(string value)
    {
        // Doubles each double quote so the value cannot close the literal early: a"b becomes a""b.
        // Null stays null, and string concatenation then turns it into an empty literal.
        return value == null ? null : value.Replace("\"", "\"\"");
    }

    //Common search request
    private string CreateSqlSearchString()
    {
        // Strongest vehicle strength is the centre of the strength window.
        int strength = MyProfile.Instance.profile.GetStrongestVehicle();
        // Clamps the league window to the division table. With leagueRange 2 and 10 divisions,
        // division 5 gives 3..7, division 1 gives 0..3, and division 9 gives 7..9.
        int minLeague = (int)MyProfile.Instance.profile.division - (int)TitleData.matchMaking.leagueRange > 0 ? (int)MyProfile.Instance.profile.division - (int)TitleData.matchMaking.leagueRange : 0;
        int maxLeague = (int)MyProfile.Instance.profile.division + (int)TitleData.matchMaking.leagueRange < TitleData.division.Length ? (int)MyProfile.Instance.profile.division + (int)TitleData.matchMaking.leagueRange : TitleData.division.Length - 1;
        // The strength window is clamped only below, at 0. Strength 1000 with range 200 gives
        // 800..1200, and strength 150 gives 0..350.
        int minStrength = strength - (int)TitleData.matchMaking.strengthRange > 0 ? strength - (int)TitleData.matchMaking.strengthRange : 0;
        int maxStrength = strength + (int)TitleData.matchMaking.strengthRange;
        // Matches only non-legion rooms with the same map, mode, map type and event id, inside
        // both windows.
        return RoomProperties.map + " = \"" + EscapeSqlValue(mapName) + "\""
                + " AND " + RoomProperties.mode + " = " + (int)matchType
                + " AND " + RoomProperties.skillLevel + " >= " + minLeague
                + " AND " + RoomProperties.skillLevel + " <= " + maxLeague
                + " AND " + RoomProperties.strength + " >= " + minStrength
                + " AND " + RoomProperties.strength + " <= " + maxStrength
                + " AND " + RoomProperties.legion + "= \"false\""
                + " AND " + RoomProperties.type + " = " + (int)mapType
                + " AND " + RoomProperties.eventId + " = " + (int)eventId + string.Empty;
    }

    /// <summary>
    /// Finds a room of another legion. The bounds are not clamped and can go below zero. legion !=
    /// "false" excludes normal rooms, the second legion test excludes the player's own legion, and
    /// TeamBlue = "false" requires the opposing side to still be free.
    /// </summary>
    private string CreateSqlLeaderLegionSearchString()
    {
        return RoomProperties.map + " = \"" + EscapeSqlValue(mapName) + "\""
                    + " AND " + RoomProperties.mode + " = " + (int)matchType
                    + " AND " + RoomProperties.skillLevel + " >= " + (legionMeanDivision - (int)TitleData.matchMaking.legionLeagueRange)
                    + " AND " + RoomProperties.skillLevel + " <= " + (legionMeanDivision + (int)TitleData.matchMaking.legionLeagueRange)
                    + " AND " + RoomProperties.strength + " >= " + (legionMeanStrength - (int)TitleData.matchMaking.legionStrengthRange)
                    + " AND " + RoomProperties.strength + " <= " + (legionMeanStrength + (int)TitleData.matchMaking.legionStrengthRange)
                    + " AND " + RoomProperties.legion + " != \"false\""
                    + " AND " + RoomProperties.legion + " != \"" + EscapeSqlValue(MyProfile.Instance.profile.legionId.ToString()) + "\""
                    + " AND " + RoomProperties.TeamBlue + " = \"false\""
                    + " AND " + RoomProperties.type + " = " + (int)mapType
                    + " AND " + RoomProperties.eventId + " = " + (int)eventId + string.Empty;
    }

    /// <summary>
    /// Finds the leader's room by the exact name-plus-country string in either team slot, with no
    /// skill or strength limits.
    /// </summary>
    private string CreateSqlInvitedSearchString()
    {
        return RoomProperties.map + " = \"" + EscapeSqlValue(mapName) + "\""
                    + " AND " + RoomProperties.mode + " = " + (int)matchType
                    + " AND (" + RoomProperties.TeamBlue + " = \"" + EscapeSqlValue(leader) + "\""
                    + " OR " + RoomProperties.TeamRed + " = \"" + EscapeSqlValue(leader) + "\")"
                    + " AND " + RoomProperties.type + " = " + (int)mapType
                    + " AND " + RoomProperties.eventId + " = " + (int)eventId + string.Empty;
    }

    //JOIN CALLBACKS
    ////////////////

    //Called when connected and can join Lobby
    void OnConnectedToMaster()
    {
        string legionName = string.Empty;
        // A missing legion can arrive as null or as the text "null"; either leaves the tag empty.
        // Otherwise the name is shown in brackets.
        if (MyProfile.Instance.profile.legion != null && MyProfile.Instance.profile.legion != "null")
        {
            legionName = "[" + MyProfile.Instance.profile.legion.ToString() + "]";
        }

        PhotonPlayer photonPlayer = PhotonNetwork.player;

        ExitGames.Client.Photon.Hashtable playerProperties = new ExitGames.Client.Photon.Hashtable();
        playerProperties.Add("legionName", legionName);
        // A player with no leader publishes their own name plus country, the same string a legion
        // room stores in TeamRed. A follower publishes "false".
        playerProperties.Add("leaderName", leader == null ? MyProfile.Instance.profile.name.ToString() + MyProfile.Instance.profile.country.ToString() : "false");

        photonPlayer.SetCustomProperties(playerProperties);

        PhotonNetwork.player.NickName = MyProfile.Instance.profile.name.ToString();

        if (!tutorial)
        {
            // Normal play joins the SQL lobby so that OnJoinedLobby can search it with filter
            // strings.
            Lobby = new TypedLobby("SqlLobby", LobbyType.SqlLobby);
            PhotonNetwork.JoinLobby(Lobby);
        }
        else
        {
            // The tutorial room is hidden and created in the default lobby. Start already put
            // Photon in offline mode, so this room exists only locally.
            RoomOptions roomOptions = new RoomOptions() { IsVisible = false, MaxPlayers = 2 };
            TypedLobby typedLobby = new TypedLobby { Type = LobbyType.Default };

            PhotonNetwork.CreateRoom(null, roomOptions, typedLobby);
        }
    }

    //Called when we can join rooms to match
    void OnJoinedLobby()
    {
        // Invited followers search for the leader's room after half a second.
        // OnPhotonRandomJoinFailed reschedules the search after each miss until the 20 s limit.
        if (leader != null)
        {
            invitedTimeOut = Time.time;
            this.Invoke("JoinLeaderMatch", 0.5f);
        }
        else
        {
            // The profile's first match goes to a private room instead of matchmaking.
            if (MyProfile.Instance && MyProfile.Instance.firstMatch)
            {
                CreateFirstMatch();
            }
            else
            {
                if (!string.IsNullOrEmpty(quickMatchRoomName))
                {
                    // A known room name is rejoined directly, skipping the filter search.
                    PhotonNetwork.ReJoinRoom(quickMatchRoomName);
                }
                else
                {
                    string sqlLobbySearch = string.Empty;

                    if (isCreator)
                    {
                        sqlLobbySearch = CreateSqlLeaderLegionSearchString();
                    }
                    else
                    {
                        sqlLobbySearch = CreateSqlSearchString();
                    }

                    // FillRoom puts the player into the fullest matching room. The expected size
                    // of 8 matches the rooms created below.
                    PhotonNetwork.JoinRandomRoom(null, 8, MatchmakingMode.FillRoom, Lobby, sqlLobbySearch);
                }
            }
        }
    }

    //Called when didn't find active rooms
    void OnPhotonRandomJoinFailed(object[] codeAndMsg)
    {
        // No room matched, so a public 8-player room is opened with the lobby keys. The TTLs
        // truncate timeOut to whole seconds before scaling, so 10.7 s gives 10000 ms for both an
        // empty room and an inactive player.
        RoomOptions roomOptions = new RoomOptions() { IsVisible = true, MaxPlayers = 8, IsOpen = true };
        roomOptions.CustomRoomPropertiesForLobby = GetRoomProperties();
        roomOptions.EmptyRoomTtl = (int)timeOut * 1000;
        roomOptions.PlayerTtl = (int)timeOut * 1000;

        if (isCreator)
        {
            roomOptions.CustomRoomProperties = GetExpectedLegionRoomProperties();
            PhotonNetwork.CreateRoom(null, roomOptions, Lobby);
        }
        else
        {
            // A follower never creates a room; it keeps retrying the leader search instead.
            if (leader != null)
            {
                this.Invoke("JoinLeaderMatch", 0.5f);
            }
            else
            {
                roomOptions.CustomRoomProperties = GetExpectedRoomProperties();
                PhotonNetwork.CreateRoom(null, roomOptions, Lobby);
            }
        }
    }

    private void CreateFirstMatch()
    {
        // An invisible, closed, one-seat room, so nobody else can find or enter the first match.
        // It still gets the normal properties, so the NPC seed and room strength are there for
        // OnJoinedRoom and GetUpgradeLevel.
        RoomOptions roomOptions = new RoomOptions() { IsVisible = false, MaxPlayers = 1, IsOpen = false };
        roomOptions.CustomRoomPropertiesForLobby = GetRoomProperties();
        roomOptions.EmptyRoomTtl = (int)timeOut * 1000;
        roomOptions.PlayerTtl = (int)timeOut * 1000;
        roomOptions.CustomRoomProperties = GetExpectedRoomProperties();
        PhotonNetwork.CreateRoom(null, roomOptions, Lobby);
    }

    //FillRoom
    void OnJoinedRoom()
    {
        if (!joined)
        {
            if (OnEnterMatch != null)
            {
                OnEnterMatch();
            }

            // Every client seeds NPC names from the room's stored value. The tutorial room has no
            // custom properties, so it uses a fixed seed.
            GamePool.GenerateNpcNames(tutorial ? 666 : int.Parse(PhotonNetwork.room.CustomProperties[RoomProperties.npcNamesSeed].ToString()));

            // Stops any pending leader search now that a room has been joined.
            CancelInvoke("JoinLeaderMatch");

            // The client that is master on joining takes red in every mode except free-for-all and
            // boss.
            if (PhotonNetwork.isMasterClient && matchType != MatchType.freeForAll && matchType != MatchType.boss)
            {
                team = Team.red;
            }

            // Legion non-master in a team mode. A follower takes the side whose slot holds its
            // leader's string, and a creator with no leader takes blue. If neither slot matches,
            // team keeps its value.
            if (!PhotonNetwork.isMasterClient && (isFollowing || isCreator) && (matchType == MatchType.teamDeathMatch || matchType == MatchType.domination))
            {
                if (leader != null)
                {
                    if (PhotonNetwork.room.CustomProperties[RoomProperties.TeamBlue].ToString() == leader)
                    {
                        team = Team.blue;
                    }
                    if (PhotonNetwork.room.CustomProperties[RoomProperties.TeamRed].ToString() == leader)
                    {
                        team = Team.red;
                    }
                }
                else
                {
                    team = Team.blue;
                }
            }

            InstaTank();

            if (matchType == MatchType.boss && PhotonNetwork.isMasterClient)
            {
                // Only the master spawns the boss, as a scene object, so there is one per room.
                // Its data holds the boss id and the tier's strongest armor times five, truncated:
                // 401.5 gives 2007.
                Vector3 spawnPos = GamePool.Instance.RandomDistantPoint(VehicleType.ground, true);

                object[] instantiateData = new object[] { Const.KaijuId, (int)(Catalog.Instance.GetStrongestArmorInTier() * 5f) };
                PhotonNetwork.InstantiateSceneObject("Tech/Strike_Godzilla", spawnPos, Quaternion.Euler(0f, 180f, 0f), 0, instantiateData);
            }

            if (tutorial)
            {
                // One tutorial NPC per spawn point, with the loop index selecting the point in
                // AddNpc.
                for (int i = 0; i < TutorialManager.Instance.npcSpawnPoint.Length; i++)
                {
                    AddNpc(i);
                }
            }
            // Set last, after spawning, so this block does not run again on a later room join.
            joined = true;
        }
    }

    //FillRoom fail
    void OnPhotonJoinRoomFailed(object[] codeAndMsg)
    {
        if (!string.IsNullOrEmpty(quickMatchRoomName))
        {
            quickMatchRoomName = null;
        }

        // Photon puts the error code first. It is kept in kickedCode and also sent as the
        // analytics error text.
        kickedCode = int.Parse(codeAndMsg[0].ToString());
        kicked = true;

        DisconnectUser(true, DisconectReason.joinRoomFail, kickedCode.ToString());
    }

    void JoinLeaderMatch()
    {
        // After the 20 s limit the user is sent back.
        if (Time.time - invitedTimeOut > 20f)
        {
            DisconnectUser(true, DisconectReason.legionInviteTimeout, "N/A");
            return;
        }

        // Skips the search if a room has already been joined.
        if (!PhotonNetwork.inRoom)
        {
            string sqlLobbySearch = CreateSqlInvitedSearchString();
            PhotonNetwork.JoinRandomRoom(null, 8, MatchmakingMode.FillRoom, Lobby, sqlLobbySearch);
        }
    }

    /// <summary>
    /// Checks once a frame, for up to 10 s of game time, until team is assigned. It then waits one
    /// more second and calls InstaTank again, which checks its preconditions afresh.
    /// </summary>
    IEnumerator WaitForTeamSet()
    {
        float time = Time.time;
        while (team == Team.none)
        {
            if (Time.time - time > 10f)
            {
                DisconnectUser(true, DisconectReason.noMasterResponse, "N/A");
                yield break;
            }
            yield return null;
        }

        yield return new WaitForSeconds(1f);
        InstaTank();
    }

    /// <summary>
    /// Same wait pattern as WaitForTeamSet, for the room manager. On timeout it leaves with
    /// noNetworkRoomManager.
    /// </summary>
    IEnumerator WaitForRoomManager()
    {
        float time = Time.time;
        while (NetworkRoomManager.Instance == null)
        {
            if (Time.time - time > 10f)
            {
                DisconnectUser(true, DisconectReason.noNetworkRoomManager, "N/A");
                yield break;
            }
            yield return null;
        }

        yield return new WaitForSeconds(1f);
        InstaTank();
    }

    //Called when we create a room
    void OnCreatedRoom()
    {
        // Runs only on the client that created the room. Objects made with InstantiateSceneObject
        // belong to the room rather than a player, so they stay when this player leaves.
        if (!PickupsManager.Instance)
        {
            PhotonNetwork.InstantiateSceneObject("PickupsManager", Vector3.zero, Quaternion.identity, 0, null);
        }
        
        // The tutorial uses TutorialManager in place of NetworkRoomManager, which is why InstaTank
        // does not wait for a room manager in the tutorial.
        if (!tutorial)
        {
            if (!NetworkRoomManager.Instance)
            {
                PhotonNetwork.InstantiateSceneObject("NetworkRoomManager", Vector3.zero, Quaternion.identity, 0, null);
            }
        }
        else
        {
            if (!TutorialManager.Instance)
            {
                PhotonNetwork.InstantiateSceneObject("TutorialManager", Vector3.zero, Quaternion.identity, 0, null);
            }
        }

        // Domination rooms also need their own manager object.
        if (matchType == MatchType.domination && !DominationManager.Instance)
        {
            PhotonNetwork.InstantiateSceneObject("DominationManager", Vector3.zero, Quaternion.identity, 0, null);
        }
    }

    void TransferMasterAndPause()
    {
        // Before pausing, the master hands control to the first tank in the pool that is not an
        // NPC, not its own, not paused, and whose owner is active. If none qualifies, or the
        // player is alone, the match is hidden instead.
        if (PhotonNetwork.isMasterClient && !tutorial)
        {
            if (PhotonNetwork.playerList.Length > 1)
            {
                bool isFound = false;
                if (GamePool.Instance)
                {
                    for (int i = 0; i < GamePool.Instance.networkTank.Count; i++)
                    {
                        NetworkTank nTank = GamePool.Instance.networkTank[i];
                        if (nTank != null && !nTank.userPaused && nTank.photonView.ownerId != PhotonNetwork.player.ID && !nTank.GetComponent<TankController>().npc && !nTank.photonView.owner.IsInactive)
                        {
                            PhotonNetwork.SetMasterClient(nTank.photonView.owner);
                            isFound = true;
                            break;
                        }
                    }
                }

                if (!isFound && NetworkRoomManager.Instance)
                {
                    NetworkRoomManager.Instance.HideMatch();
                }
            }
            else if (NetworkRoomManager.Instance)
            {
                NetworkRoomManager.Instance.HideMatch();
            }
        }

        if (currentVehicle != null)
        {
            currentVehicle.GetComponent<NetworkTank>().photonView.RPC("UserPaused", PhotonTargets.Others);
        }

        // Read on resume by IsTimeout and by the 110 s restart check.
        pauseTime = Time.realtimeSinceStartup;
        // Sends queued messages at once, since the app may stop before Photon's next regular send.
        PhotonNetwork.SendOutgoingCommands();
    }

    private void OnConnectionFail(DisconnectCause cause)
    { 
        // Drops that happen after the match has ended are ignored.
        if (matchOver)
        {
            return;
        }

        kicked = true;
        kickedCode = 1;

        if (cause == DisconnectCause.DisconnectByClientTimeout)
        {
            // A client-side timeout gets its own kickedCode in place of the generic 1.
            kickedCode = 6234324;
        }

        DisconnectUser(true, DisconectReason.connectionFail, cause.ToString());
    }

    /// <summary>
    /// Handles the case where no connection was ever established, with kickedCode 1 and a return to
    /// scene 2.
    /// </summary>
    private void OnFailedToConnectToPhoton(DisconnectCause cause)
    {
        kicked = true;
        kickedCode = 1;

        DisconnectUser(true, DisconectReason.failedConnectPhoton, cause.ToString());
    }

    uint GetUpgradeLevel(int vehicleId, int pattern, int decal)
    {
        // Target strength is read from the room's strength property, which both room property
        // builders set.
        int strength = int.Parse(PhotonNetwork.room.CustomProperties[RoomProperties.strength].ToString());
        
        PlayerVehicle playerVehicle = new PlayerVehicle();

        int lastTier = Catalog.Instance.GetVehicleMaxLevelUpgrade();

        // Tries uniform levels from 0 upward, with all five stats at i, and returns the first one
        // whose combat strength is within 100 of the room's. For example, with room strength 1500,
        // a level at 1420 passes because 1420 >= 1400.
        for (uint i = 0; i < lastTier; i++)
        {
            playerVehicle.supply = i;
            playerVehicle.mobility = i;
            playerVehicle.hull = i;
            playerVehicle.firePower = i;
            playerVehicle.engine = i;

            int vehicleCS = MyProfile.Instance.GetCombatStrength(vehicleId, decal, pattern, playerVehicle);
            if (vehicleCS >= strength - 100f)
            {
                return i;
            }
        }
        // If no level reaches the target, including when the catalog reports no upgrade levels,
        // the result is level 0.
        return 0;
    }

    //Spawn player
    public void InstaTank()
    {
        // Spawning needs the room manager (except in the tutorial) and, in team modes, a team.
        // Each missing piece starts a coroutine that calls this method again later.
        if (NetworkRoomManager.Instance == null && !tutorial)
        {
            StartCoroutine(WaitForRoomManager());
            return;
        }

        if (team == Team.none && matchType != MatchType.freeForAll && matchType != MatchType.boss)
        {
            StartCoroutine(WaitForTeamSet());
            return;
        }

        //workaround if name is not set in OnConnectedToMaster
        if (MyProfile.Instance.profile.name != null)
        {
            PhotonNetwork.player.NickName = MyProfile.Instance.profile.name;
        }
        else
        {
            // Falls back to "Player" plus the two-digit player id, so player 7 becomes Player07.
            PhotonNetwork.player.NickName = "Player" + PhotonNetwork.player.ID.ToString("00");
        }

        //AFK reverse fair team balance
        if (NetworkRoomManager.Instance != null)
        {
            // When the room manager reports unfair teams, the player takes the team it assigns and
            // tells everyone, sending the player id and team as bytes.
            if (NetworkRoomManager.Instance.AreTeamsUnfair())
            {
                Team playerTeam = NetworkRoomManager.Instance.GetTeam();
                if (team != playerTeam)
                {
                    team = playerTeam;

                    var playerId = PhotonNetwork.player.ID;
                    NetworkRoomManager.Instance.photonView.RPC("ChangePlayerTeam", PhotonTargets.All, (byte)playerId, (byte)team);
                }
            }
        }

        VehicleType vehicleType = Catalog.Instance.GetVehicleType((int)MyProfile.Instance.profile.activeVehicle);

        ObscuredPlayerVehicle upgrades = MyProfile.Instance.profile.GetVehicleData(-1);

        // Spawn data layout shared with AddNpc: 0 country, 1 NPC flag, 2 team, 3 NPC id (0 for
        // players), 4 pattern, 5 vehicle, 6 decal, 7-11 firePower, supply, hull, engine and
        // mobility, 12 HP bonus.
        object[] instantiateData = new object[13];
        instantiateData[0] = countryCode;
        instantiateData[1] = false;
        instantiateData[2] = (byte)team;
        instantiateData[3] = (byte)0;
        // Adding 1 keeps 0 for no pattern; the tutorial always sends 0.
        instantiateData[4] = (byte)(tutorial ? 0 : MyProfile.Instance.profile.activePattern + 1);
        instantiateData[5] = (byte)(tutorial ? (uint)Catalog.Instance.GetFirstVehicle() : (uint)MyProfile.Instance.profile.activeVehicle);
        instantiateData[6] = (byte)(tutorial ? 0 : MyProfile.Instance.profile.activeDecal + 1);
        instantiateData[7] = (byte)(tutorial ? 0 : (uint)upgrades.firePower);
        instantiateData[8] = (byte)(tutorial ? 0 : (uint)upgrades.supply);
        instantiateData[9] = (byte)(tutorial ? 0 : (uint)upgrades.hull);
        instantiateData[10] = (byte)(tutorial ? 0 : (uint)upgrades.engine);
        instantiateData[11] = (byte)(tutorial ? 0 : (uint)upgrades.mobility);
        instantiateData[12] = (byte)(tutorial ? 0 : TitleData.GetHPBonus(MyProfile.Instance.profile.battles));

        // The prefab name is the vehicle type's name. The spawn point is the tutorial player
        // point, or a random distant point for that type.
        currentVehicle = PhotonNetwork.Instantiate(tutorial ? VehicleType.ground.ToString() : vehicleType.ToString(), tutorial ? TutorialManager.Instance.playerSpawnPoint.position : GamePool.Instance.RandomDistantPoint(vehicleType), Quaternion.identity, 0, instantiateData);
    }

    /// <summary>
    /// Respawn near a given position. It does not wait for the room manager or team, sends the real
    /// vehicle and cosmetics even in the tutorial, and picks the point with RandomNearestPoint.
    /// </summary>
    public void InstaTank(Vector3 pos)
    {
        //workaround if name is not set in OnConnectedToMaster
        if (MyProfile.Instance.profile.name != null)
        {
            PhotonNetwork.player.NickName = MyProfile.Instance.profile.name;
        }
        else
        {
            PhotonNetwork.player.NickName = "Player" + PhotonNetwork.player.ID.ToString("00");
        }

        //AFK reverse fair team balance
        if (NetworkRoomManager.Instance != null)
        {
            if (NetworkRoomManager.Instance.AreTeamsUnfair())
            {
                Team playerTeam = NetworkRoomManager.Instance.GetTeam();
                if (team != playerTeam)
                {
                    team = playerTeam;

                    var playerId = PhotonNetwork.player.ID;
                    NetworkRoomManager.Instance.photonView.RPC("ChangePlayerTeam", PhotonTargets.All, (byte)playerId, (byte)team);
                }
            }
        }

        VehicleType vehicleType = Catalog.Instance.GetVehicleType((int)MyProfile.Instance.profile.activeVehicle);

        ObscuredPlayerVehicle upgrades = MyProfile.Instance.profile.GetVehicleData(-1);

        object[] instantiateData = new object[13];
        instantiateData[0] = countryCode;
        instantiateData[1] = false;
        instantiateData[2] = (byte)team;
        instantiateData[3] = (byte)0;
        instantiateData[4] = (byte)(MyProfile.Instance.profile.activePattern + 1);
        instantiateData[5] = (byte)MyProfile.Instance.profile.activeVehicle;
        instantiateData[6] = (byte)(MyProfile.Instance.profile.activeDecal + 1);
        instantiateData[7] = (byte)upgrades.firePower;
        instantiateData[8] = (byte)upgrades.supply;
        instantiateData[9] = (byte)upgrades.hull;
        instantiateData[10] = (byte)upgrades.engine;
        instantiateData[11] = (byte)upgrades.mobility;
        instantiateData[12] = (byte)(tutorial ? 0 : TitleData.GetHPBonus(MyProfile.Instance.profile.battles));

        currentVehicle = PhotonNetwork.Instantiate(vehicleType.ToString(), GamePool.Instance.RandomNearestPoint(vehicleType, pos), Quaternion.identity, 0, instantiateData);
    }

    //Spawn npc
    public void AddNpc(int tIndex = -1)
    {
        int vehicle = tutorial ? Catalog.Instance.GetFirstVehicle() : Catalog.Instance.GetRandomVehicle();
        if (npcForceId != -1)
        {
            vehicle = npcForceId;
        }

        VehicleType vehicleType = Catalog.Instance.GetVehicleType(vehicle);
        
        // The new NPC id is one above the largest id already in use, starting at 100. Ids {101,
        // 104} give 105, and no ids give 101.
        byte npcId = 100;
        for (int i = 0; i < GamePool.Instance.npcIds.Count; i++)
        {
            byte id = GamePool.Instance.npcIds[i];
            if (id > npcId)
            {
                npcId = id;
            }
        }

        npcId += 1;

        GamePool.Instance.AddNpcId(npcId);

        // 0 means no decal or pattern; otherwise the random index is stored plus 1.
        int decal = TitleData.NPCUseDecal ? Catalog.Instance.GetRandomDecal() + 1 : 0;
        int pattern = TitleData.NPCUsePattern ? Catalog.Instance.GetRandomPattern() + 1 : 0;

        // Subtracting 1 undoes the offset, so a disabled decal or pattern reaches GetUpgradeLevel
        // as -1.
        uint upgradeLevel = TitleData.NPCUseUpgrade ? GetUpgradeLevel(vehicle, pattern - 1, decal - 1) : 0;

        object[] instantiateData = new object[13];
        instantiateData[0] = FlagsManager.GetRandomCountryCode();
        instantiateData[1] = true;
        // The NPC's team comes from the room manager. Tutorial NPCs get no team.
        instantiateData[2] = (byte)(tutorial ? Team.none : NetworkRoomManager.Instance.GetNPCTeam());
        instantiateData[3] = npcId;
        instantiateData[4] = (byte)pattern;
        instantiateData[5] = (byte)vehicle;
        instantiateData[6] = (byte)decal;
        // All five upgrade slots get the same level.
        instantiateData[7] = (byte)upgradeLevel;
        instantiateData[8] = (byte)upgradeLevel;
        instantiateData[9] = (byte)upgradeLevel;
        instantiateData[10] = (byte)upgradeLevel;
        instantiateData[11] = (byte)upgradeLevel;
        instantiateData[12] = (byte)0;

        // Spawned as scene objects with a random yaw. Tutorial NPCs use the spawn point at tIndex,
        // so tIndex must be a valid index into that array.
        PhotonNetwork.InstantiateSceneObject(vehicleType.ToString(), tutorial ? TutorialManager.Instance.npcSpawnPoint[tIndex].position : GamePool.Instance.RandomDistantPoint(vehicleType), Quaternion.Euler(0f, Random.value * 360f, 0f), 0, instantiateData);
    }

    //spawn barrels
    public void SpawnBarrels()
    {
        if (MapSettings.Instance.barrelSpawn.Length == 0)
        {
            return;
        }

        List<int> usedSpawns = new List<int>();
        // Draws random spawn indexes until barrelAmount distinct ones have been used. A repeated
        // index undoes the loop step with i-- and draws again.
        for (int i = 0; i < MapSettings.Instance.barrelAmount; i++)
        {
            int rInd = Random.Range(0, MapSettings.Instance.barrelSpawn.Length);
            if (!usedSpawns.Contains(rInd))
            {
                // Each barrel carries a random byte from 0 to 89, because Random.Range excludes
                // its upper bound for ints.
                object[] instantiateData = new object[] { (byte)Random.Range(0, 90) };
                PhotonNetwork.InstantiateSceneObject("ExplosiveBarrel", MapSettings.Instance.barrelSpawn[rInd], Quaternion.identity, 0, instantiateData);
                usedSpawns.Add(rInd);
            }
            else
            {
                i--;
            }
        }
    }

    //Leave match
    public void DisconnectUser(bool force, DisconectReason code = DisconectReason.noFuel, string photonError = "N/A")
    {
        // Leaving a match destroys the local vehicle and disconnects. It then returns to scene 2
        // and reports the quit reason with the battle type and matchmaking time.
        if (PhotonNetwork.connected)
        {
            if (currentVehicle != null)
            {
                PhotonNetwork.Destroy(currentVehicle);
            }

            // When the last player is also master, every networked object is removed too.
            if (PhotonNetwork.playerList.Length == 1 && PhotonNetwork.isMasterClient)
            {
                PhotonNetwork.DestroyAll();
            }

            PhotonNetwork.Disconnect();
        }
        // force loads scene 2 right away and hides the loader screen. Otherwise the loader screen
        // performs the load.
        if (force)
        {
            if (NetworkSetup.Instance)
            {
                NetworkSetup.Instance.disconnectReason = code;
            }
            LoaderScreen.Instance.gameObject.SetActive(false);
            // LoadScene completes on a later frame, so the analytics lines below still run.
            SceneManager.LoadScene(2);
        }
        else
        {
            LoaderScreen.Instance.LoadScene(2);
        }

        epMatchmakingQuit.battle_type = battleType;
        epMatchmakingQuit.matchmaking_time = MyProfile.epValues.matchmaking_time.ToString("N0");
        epMatchmakingQuit.reason = code.ToString();
        epMatchmakingQuit.photonError = photonError;
        MyAnalytics.TrackMatchMakingQuit(epMatchmakingQuit);
    }

    /// <summary>
    /// Label used in analytics. Event maps give "event", team deathmatch gives "team", and every
    /// other mode, domination and boss included, gives "deathmatch".
    /// </summary>
    public static string battleType {
        get
        {
            if (mapType == MapType.Event)
            {
                return "event";
            }
            else
            {
                if (matchType == MatchType.teamDeathMatch)
                {
                    return "team";
                }
                else
                {
                    return "deathmatch";
                }
            }
        }
    }
    
    /// <summary>
    /// Returns the stored state for id, or null when none is stored.
    /// </summary>
    public SavedState? GetSavedState(int id)
    {
        if (!savedStates.ContainsKey(id))
        {
            return null;
        }

        return savedStates[id];
    }
}
