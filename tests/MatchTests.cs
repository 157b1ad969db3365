/*
 * Plays matchmaking and matches end to end on the Photon loopback. Each test loads the harbor map
 * through Battle, lets simulated time pass, and acts for other clients by adding remote players,
 * instantiating their vehicles, and delivering RPCs or serialized state to local PhotonViews.
 * Remote and Damage wrap the most common messages: a join with AddPlayer and a spawned vehicle,
 * and AddDamage. Data builds the 13-value instantiation array a remote vehicle carries. Assertions
 * read the shared statics of NetworkManager, NetworkRoomManager and GamePool and the room's custom
 * properties. Failures and timeouts are judged by the DisconectReason, kick code and scene they
 * leave behind; scene 2 is where a failed or finished match returns.
 */
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>Matchmaking and the match on the Photon loopback, in the example's scenes.</summary>
public class MatchTests
{
    const string Map = "map_harbor";

    /// <summary>
    /// Every test starts from a fresh state set to the harbor map. Tests with several parts call
    /// Scene.Fresh(Map) again between them.
    /// </summary>
    public MatchTests() { Scene.Fresh(Map); }

    /// <summary>
    /// Sets the static match type before loading the map, whose matchmaking reads it, then runs for
    /// run seconds (1 by default) so connecting, room creation and spawning can finish.
    /// </summary>
    static void Battle(MatchType type = MatchType.freeForAll, float run = 1f)
    {
        NetworkManager.matchType = type;
        SceneManager.LoadScene(Map);
        Engine.Run(run);
    }

    static object[] Data(Team team)
    {
        // The same layout as the local vehicle's data checked in the matchmaking test: country
        // code, a flag, team, two bytes, vehicle id, then seven zero bytes. The bots' upgrade
        // levels sit at indices 7 to 11.
        return new object[] { "DE", false, (byte)team, (byte)0, (byte)0, (byte)Catalog.Instance.GetFirstVehicle(), (byte)0, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0 };
    }

    /// <summary>Another player joins and spawns a vehicle; their client announces it with AddPlayer.</summary>
    static NetworkTank Remote(string name, Team team, Vector3 pos)
    {
        PhotonPlayer p = PhotonNetwork.AddRemotePlayer(name, new Hashtable { { "legionName", "" }, { "leaderName", name + "US" } });
        // One step lets the room handle the join before the vehicle arrives.
        Engine.Step();
        var tank = PhotonNetwork.InstantiateRemote(p, "ground", pos, Quaternion.identity, Data(team)).GetComponent<NetworkTank>();
        PhotonNetwork.ReceiveRpc(NetworkRoomManager.Instance.photonView, "AddPlayer", (byte)p.ID, "DE", (byte)team, (byte)1);
        Engine.Step();
        return tank;
    }

    static void Damage(NetworkTank tank, int damage, int from)
    {
        // AddDamage takes the amount as a short and the attacker id as a byte, with cannon as the
        // weapon. A damage of 10000 kills outright in the code below.
        PhotonNetwork.ReceiveRpc(tank.photonView, "AddDamage", (short)damage, (byte)from, (byte)WeaponType.cannon, (byte)0);
    }

    [Fact]
    public void QuickMatchJoinsAnOpenRoomThenTheMapRejoinsIt()
    {
        Engine.BuildScene(MenuScene.Build);
        Engine.Step();
        // Tutorial step 1 and one battle played make this a normal quick match, not the tutorial a
        // fresh profile gets.
        MyProfile.Instance.profile.tutorialStep = 1;
        MyProfile.Instance.profile.battles = 1;
        var props = new Hashtable
        {
            { RoomProperties.map, Map }, { RoomProperties.mode, (int)MatchType.teamDeathMatch }, { RoomProperties.skillLevel, 0 },
            { RoomProperties.legion, "false" }, { RoomProperties.type, 0 }, { RoomProperties.eventId, -1 },
            { RoomProperties.strength, MyProfile.Instance.profile.GetStrongestVehicle() }, { RoomProperties.npcNamesSeed, 7 }
        };
        var options = new RoomOptions { MaxPlayers = 8, PlayerTtl = 10000, EmptyRoomTtl = 10000, CustomRoomProperties = props };
        // Every custom property is listed for the lobby, so the quick match sees them when looking
        // at rooms in the SQL lobby.
        options.CustomRoomPropertiesForLobby = props.Keys.Cast<string>().ToArray();
        // Host is the room's one player, so joining makes the count 2.
        Room open = PhotonNetwork.AddLobbyRoom("open", options, new TypedLobby("SqlLobby", LobbyType.SqlLobby), "Host");

        Scene.Menu<Button>("MainMenu/QuickMatch").onClick.Invoke();
        Engine.Run(1f);

        // The room's name is remembered, its map scene loaded, and the match and map types taken
        // from its properties.
        Assert.Equal("open", NetworkManager.quickMatchRoomName);
        Assert.Equal(Map, SceneManager.GetActiveScene().name);
        Assert.Equal(MatchType.teamDeathMatch, NetworkManager.matchType);
        Assert.Equal(MapType.Normal, NetworkManager.mapType);
        Assert.Same(open, PhotonNetwork.room);
        Assert.Equal(2, open.PlayerCount);
        Scene.NoExceptions();
    }

    [Fact]
    public void QuickMatchWithNoOpenRoomLoadsAnUnlockedMapWhereTheMatchCreatesTheRoom()
    {
        // The room of an earlier quick match is gone.
        NetworkManager.quickMatchRoomName = "room-old";
        Engine.BuildScene(MenuScene.Build);
        Engine.Step();
        MyProfile.Instance.profile.tutorialStep = 1;
        MyProfile.Instance.profile.battles = 1;
        Scene.Menu<Button>("MainMenu/QuickMatch").onClick.Invoke();
        Engine.Run(0.3f);

        // The old name is dropped, and an unlocked map (harbor or desert) is loaded with no
        // QuickMatchManager left behind. A second later this client is master of its own room for
        // that map.
        Assert.Null(NetworkManager.quickMatchRoomName);
        Assert.Contains(SceneManager.GetActiveScene().name, new[] { "map_harbor", "map_desert" });
        Assert.Equal(SceneManager.GetActiveScene().name, NetworkManager.mapName);
        Assert.True(Object.FindObjectOfType<QuickMatchManager>() == null);
        Engine.Run(1f);
        Assert.True(PhotonNetwork.inRoom && PhotonNetwork.isMasterClient);
        Assert.Equal(NetworkManager.mapName, PhotonNetwork.room.CustomProperties[RoomProperties.map]);
        Scene.NoExceptions();
    }

    [Fact]
    public void MatchmakingCreatesTheRoomWithItsManagersAndSpawnsThePlayer()
    {
        Battle(MatchType.domination);

        Room room = PhotonNetwork.room;
        // The room properties mirror the match: map, mode as int, legion "false" outside legion
        // matches, 8 players and a 10 s player TTL.
        Assert.Equal(Map, room.CustomProperties[RoomProperties.map]);
        Assert.Equal((int)MatchType.domination, room.CustomProperties[RoomProperties.mode]);
        Assert.Equal("false", room.CustomProperties[RoomProperties.legion]);
        Assert.Equal(8, room.MaxPlayers);
        Assert.Equal(10000, room.PlayerTtl);
        Assert.Equal(MyProfile.Instance.profile.name.ToString(), PhotonNetwork.player.NickName);
        Assert.NotNull(PickupsManager.Instance);
        Assert.NotNull(NetworkRoomManager.Instance);
        Assert.NotNull(DominationManager.Instance);

        // Domination puts the local player on red, in the vehicle data, on the tank and in
        // matchInfo, and spawns it at one of the map's tank spawns.
        NetworkTank me = Scene.Me;
        object[] d = me.photonView.instantiationData;
        Assert.Equal(13, d.Length);
        Assert.Equal(new object[] { "US", false, (byte)Team.red, (byte)0, (byte)0, (byte)(uint)MyProfile.Instance.profile.activeVehicle, (byte)0 }, d.Take(7));
        Assert.Contains(me, GamePool.Instance.networkTank);
        Assert.Equal(Team.red, me.team);
        Assert.Equal(Team.red, NetworkRoomManager.matchInfo[PhotonNetwork.player.ID].team);
        Assert.Contains(me.transform.position, MapSettings.Instance.tankSpawn.Select(t => t.position));
        Assert.Equal(2, GamePool.Instance.barrels.Count);
        Assert.NotEqual(GamePool.Instance.barrels[0].transform.position, GamePool.Instance.barrels[1].transform.position);
        Scene.NoExceptions();
    }

    [Fact]
    public void ConnectingMovesToTheNextRegionAndLeavesWhenNoneAnswers()
    {
        // With us unreachable the connection moves on to asia and still reaches a room. With every
        // region unreachable it gives up, loads scene 2 and records failedConnectPhoton.
        PhotonNetwork.unreachableRegions.Add(CloudRegionCode.us);
        Battle();
        Assert.Equal(CloudRegionCode.asia, NetworkManager.region);
        Assert.True(PhotonNetwork.inRoom);

        Scene.Fresh(Map);
        foreach (CloudRegionCode r in System.Enum.GetValues(typeof(CloudRegionCode))) PhotonNetwork.unreachableRegions.Add(r);
        Battle();
        Assert.Equal("2", SceneManager.GetActiveScene().name);
        Assert.Equal(DisconectReason.failedConnectPhoton, NetworkSetup.Instance.disconnectReason);
        Scene.NoExceptions();
    }

    [Fact]
    public void EachMatchmakingFailureEndsInDisconnectUserWithItsReason()
    {
        // Each part sets up one failure and checks the reason, the kick code and the scene it ends
        // in; the codes are compared as fixed values.
        PhotonNetwork.nextConnectFailure = DisconnectCause.ExceptionOnConnect;
        Battle();
        Assert.Equal(DisconectReason.failedConnectPhoton, NetworkSetup.Instance.disconnectReason);
        Assert.Equal(1, NetworkManager.kickedCode);

        // A stale quick-match room: the rejoin fails, and the name is dropped for the next match.
        Scene.Fresh(Map);
        NetworkManager.quickMatchRoomName = "gone";
        Battle();
        Assert.Equal(DisconectReason.joinRoomFail, NetworkSetup.Instance.disconnectReason);
        Assert.Equal(32758, NetworkManager.kickedCode);
        Assert.Null(NetworkManager.quickMatchRoomName);
        Assert.Equal("2", SceneManager.GetActiveScene().name);

        Scene.Fresh(Map);
        Battle();
        // Dropping the connection mid-match marks the player as kicked with connectionFail.
        PhotonNetwork.DropConnection(DisconnectCause.DisconnectByClientTimeout);
        Engine.Step();
        Assert.Equal(DisconectReason.connectionFail, NetworkSetup.Instance.disconnectReason);
        Assert.Equal(6234324, NetworkManager.kickedCode);
        Assert.True(NetworkManager.kicked);

        // An invited player whose leader's room never shows up gives up after 20 s.
        Scene.Fresh(Map);
        // The player follows BossUS, whose room never appears in the lobby. At 19 s the player is
        // still on the map and out of any room; by 21 s it is back in scene 2 with
        // legionInviteTimeout.
        NetworkManager.leader = "BossUS";
        NetworkManager.isFollowing = true;
        Battle(MatchType.teamDeathMatch, 19f);
        Assert.False(PhotonNetwork.inRoom);
        Assert.Equal(Map, SceneManager.GetActiveScene().name);
        Engine.Run(2f);
        Assert.Equal(DisconectReason.legionInviteTimeout, NetworkSetup.Instance.disconnectReason);
        Assert.Equal("2", SceneManager.GetActiveScene().name);
        Scene.NoExceptions();
    }

    [Fact]
    public void LegionLeadersMeetOnOppositeSidesAndFollowersJoinTheirLeader()
    {
        // As legion creator with a mean strength of 1000, the player is recorded in the room as
        // red leader (name plus country) and its legion id as the legion property.
        NetworkManager.isCreator = true;
        NetworkManager.legionMeanStrength = 1000;
        Battle(MatchType.teamDeathMatch);
        Room room = PhotonNetwork.room;
        string me = MyProfile.Instance.profile.name.ToString() + MyProfile.Instance.profile.country.ToString();
        Assert.Equal(me, room.CustomProperties[RoomProperties.TeamRed]);
        Assert.Equal(MyProfile.Instance.profile.legionId.ToString(), room.CustomProperties[RoomProperties.legion]);

        // Three players join: a rival leader of [B], a leader of [C], and a [B] member whose
        // leaderName is "false". The rival becomes the blue leader and the follower is let in, but
        // the [C] leader does not end up in the player list.
        PhotonPlayer rival = PhotonNetwork.AddRemotePlayer("Rival", new Hashtable { { "legionName", "[B]" }, { "leaderName", "RivalUS" } });
        PhotonPlayer third = PhotonNetwork.AddRemotePlayer("Third", new Hashtable { { "legionName", "[C]" }, { "leaderName", "ThirdUS" } });
        PhotonPlayer follower = PhotonNetwork.AddRemotePlayer("Pal", new Hashtable { { "legionName", "[B]" }, { "leaderName", "false" } });
        Engine.Run(0.1f);
        Assert.Equal("RivalUS", room.CustomProperties[RoomProperties.TeamBlue]);
        Assert.Contains(rival, PhotonNetwork.playerList);
        Assert.DoesNotContain(third, PhotonNetwork.playerList);
        Assert.Contains(follower, PhotonNetwork.playerList);

        Scene.Fresh(Map);
        // A lobby room whose blue leader is BossUS: a follower of BossUS joins it and takes the
        // blue team.
        var props = new Hashtable
        {
            { RoomProperties.map, Map }, { RoomProperties.mode, (int)MatchType.teamDeathMatch }, { RoomProperties.TeamRed, "OtherUS" },
            { RoomProperties.TeamBlue, "BossUS" }, { RoomProperties.type, 0 }, { RoomProperties.eventId, -1 }, { RoomProperties.npcNamesSeed, 3 }
        };
        PhotonNetwork.AddLobbyRoom("legion", new RoomOptions { MaxPlayers = 8, CustomRoomProperties = props, CustomRoomPropertiesForLobby = props.Keys.Cast<string>().ToArray() },
            new TypedLobby("SqlLobby", LobbyType.SqlLobby), "Other", "Boss");
        NetworkManager.leader = "BossUS";
        NetworkManager.isFollowing = true;
        Battle(MatchType.teamDeathMatch);
        Assert.Equal("legion", PhotonNetwork.room.Name);
        Assert.Equal(Team.blue, NetworkManager.team);
        Scene.NoExceptions();
    }

    [Fact]
    public void TheFirstMatchIsAClosedRoomForOne()
    {
        // Only the persistent managers are built. Tutorial step 1 with battles left unset, unlike
        // the quick-match tests, makes this the first match, played in a closed, hidden room of
        // one.
        Engine.BuildScene(() => Scenes.Persistent());
        MyProfile.Instance.profile.tutorialStep = 1;
        Battle();
        Room room = PhotonNetwork.room;
        Assert.False(room.IsVisible || room.IsOpen);
        Assert.Equal(1, room.MaxPlayers);

        Scene.NoExceptions();
    }

    [Fact]
    public void ARespawnInAnUnfairTeamMatchMovesThePlayerToTheSmallerTeamWhichTheNextFreeForAllForgets()
    {
        Battle(MatchType.teamDeathMatch);
        // Ann and Bob both join red. After the local vehicle is destroyed, InstaTank puts the
        // player on blue before spawning, and NetworkManager.team, matchInfo and the new vehicle's
        // team byte all say blue.
        Remote("Ann", Team.red, new Vector3(-5f, 0f, 0f));
        Remote("Bob", Team.red, new Vector3(5f, 0f, 0f));
        PhotonNetwork.Destroy(NetworkManager.Instance.currentVehicle);
        Engine.Step();

        NetworkManager.Instance.InstaTank(new Vector3(14f, 0f, 14f));
        Engine.Step();
        Assert.Equal(Team.blue, NetworkManager.team);
        Assert.Equal(Team.blue, NetworkRoomManager.matchInfo[PhotonNetwork.player.ID].team);
        Assert.Equal((byte)Team.blue, Scene.Me.photonView.instantiationData[2]);
        // The vehicle ends at (15, 0, 15), not the (14, 0, 14) passed to InstaTank.
        Assert.Equal(new Vector3(15f, 0f, 15f), Scene.Me.transform.position);

        // The next match, a free-for-all, starts in no team.
        NetworkManager.matchType = MatchType.freeForAll;
        LoaderScreen.Instance.LoadScene(Map, true);
        Engine.Run(2f);
        Assert.Equal(Team.none, Scene.Me.team);
        Scene.NoExceptions();
    }

    [Fact]
    public void ABossMatchSpawnsTheKaiju()
    {
        Battle(MatchType.boss);
        NPCMonster boss = Object.FindObjectOfType<NPCMonster>();
        Assert.NotNull(boss);
        // The kaiju's data is its id and five times the tier's strongest armor, cut to int.
        Assert.Equal(new object[] { Const.KaijuId, (int)(Catalog.Instance.GetStrongestArmorInTier() * 5f) }, boss.photonView.instantiationData);
        Scene.NoExceptions();
    }

    [Fact]
    public void BotsFillTheRoomToEightAtTheRoomsStrengthAndOneLeavesForAJoiningPlayer()
    {
        Battle(MatchType.freeForAll);
        MyProfile.Instance.profile.xp = 600UL;
        NetworkManager.Instance.Set("npcForceId", 0);
        var level2 = new PlayerVehicle { firePower = 2, supply = 2, hull = 2, engine = 2, mobility = 2 };
        // The room strength is set 100 above the combat strength of a vehicle with all five
        // upgrades at level 2. The bots come out with each of their five upgrade bytes, at indices
        // 7 to 11, equal to 2.
        PhotonNetwork.room.SetCustomProperties(new Hashtable { { RoomProperties.strength, MyProfile.Instance.GetCombatStrength(0, -1, -1, level2) + 100 } });
        // Within 15 s the room fills to 8 vehicles with seven bots, ids 101 to 107, each in
        // matchInfo and driven by an npc TankController. Four seconds later the count is still 8.
        Engine.Run(15f);
        Assert.Equal(8, GamePool.Instance.vehicles.Count);
        Assert.All(GamePool.Instance.npcs, n => Assert.Equal(Enumerable.Repeat((object)(byte)2, 5), n.photonView.instantiationData.Skip(7).Take(5)));
        Assert.Equal(Enumerable.Range(101, 7), GamePool.Instance.npcIds.Select(i => (int)i).OrderBy(i => i));
        Assert.All(Enumerable.Range(101, 7), id => Assert.True(NetworkRoomManager.matchInfo.ContainsKey(id)));
        Assert.All(GamePool.Instance.npcs, n => Assert.True(n.GetComponent<TankController>().npc));
        Engine.Run(4f);
        Assert.Equal(8, GamePool.Instance.vehicles.Count);

        // A human joining makes one bot leave, leaving 7 vehicles and 6 bot entries (ids over
        // 100), and the newcomer is sent UpdateInfo.
        PhotonPlayer ann = PhotonNetwork.AddRemotePlayer("Ann", new Hashtable { { "legionName", "" }, { "leaderName", "AnnUS" } });
        Engine.Run(0.1f);
        Assert.Equal(7, GamePool.Instance.vehicles.Count);
        Assert.Equal(6, NetworkRoomManager.matchInfo.Keys.Count(k => k > 100));
        Assert.True(Scene.Sent("UpdateInfo", ann) > 0);
        Scene.NoExceptions();
    }

    [Fact]
    public void ForceEndRunsTheClockOutAndTheMatchEndsWithRewards()
    {
        Battle(MatchType.freeForAll, 11f);
        Assert.True(PhotonNetwork.room.IsOpen);
        // At 11 s the room is still open. A fuel pickup placed on the player is taken before
        // ForceEnd.
        PickupsManager.Instance.AddPickup(PickUpList.fuel, Scene.Me.transform.position);
        Engine.Run(0.1f);
        MyProfile.Instance.profile.fuel = 2;
        // ForceEnd moves the room clock to 280–281 s and closes and hides the room, but the match
        // ends only later. After 21 more seconds matchOver is set, the 1 fuel picked up is in the
        // result data and added to the profile's 2, and one battle is counted.
        PhotonNetwork.ReceiveRpc(NetworkRoomManager.Instance.photonView, "ForceEnd");
        Engine.Step();
        Assert.InRange(NetworkManager.Instance.roomTime.RoomTime, 280f, 281f);
        Assert.False(PhotonNetwork.room.IsOpen || PhotonNetwork.room.IsVisible);
        Assert.False(NetworkManager.matchOver);

        Engine.Run(21f);
        Assert.True(NetworkManager.matchOver);
        Assert.Equal(1, (int)ResultScreen.data.fuel);
        Assert.Equal(3, (int)MyProfile.Instance.profile.fuel);
        Assert.Equal(1, (int)(ulong)MyProfile.Instance.profile.battles);
        Assert.NotNull(Object.FindObjectOfType<WinnerVehicle>());
        // Five seconds after the end the local vehicle is gone and every pooled vehicle is
        // inactive.
        Engine.Run(5f);
        Assert.True(NetworkManager.Instance.currentVehicle == null);
        Assert.All(GamePool.Instance.vehicles, v => Assert.False(v.activeSelf));
        Scene.NoExceptions();
    }

    /// <summary>
    /// One press of Escape, the back button, plus a step to handle it.
    /// </summary>
    static void Back()
    {
        Input.SetKeyDown(KeyCode.Escape);
        Engine.Step();
    }

    [Fact]
    public void TheBackButtonTogglesTheLeaveMenuInAMatchNotInTheTutorialAndLeavesTheEndScreens()
    {
        // A new player's Quick Match is the tutorial, where it opens nothing.
        Engine.BuildScene(MenuScene.Build);
        Engine.Step();
        // Quick Match with the fresh profile starts the tutorial.
        Scene.Menu<Button>("MainMenu/QuickMatch").onClick.Invoke();
        Engine.Run(3f);
        Assert.True(NetworkManager.tutorial);
        Back();
        Assert.False(TopBar.Instance.Get<GameObject>("menu").activeSelf);

        Scene.Fresh(Map);
        Battle(MatchType.freeForAll, 11f);
        GameObject menu = TopBar.Instance.Get<GameObject>("menu");
        // In a normal match Escape opens the top bar's leave menu and a second press closes it.
        Back();
        Assert.True(menu.activeSelf);
        Back();
        Assert.False(menu.activeSelf);

        // After the match: the scoreboard, the result screen, then the menu, once.
        PhotonNetwork.ReceiveRpc(NetworkRoomManager.Instance.photonView, "ForceEnd");
        // The board's continue button appears within 60 s of ForceEnd. Escape then goes from board
        // to result screen and from result screen to menu scene 2. A further Escape in the menu
        // keeps the same UIManager instance.
        Scene.RunUntil(() => GameLeaderboard.Instance.Get<GameObject>("continueButton").activeInHierarchy, 60f);
        Back();
        Assert.False(GameLeaderboard.Instance.gameObject.activeSelf);
        Assert.True(ResultScreen.Instance.isActiveAndEnabled);
        Back();
        Engine.Step();
        Assert.Equal("2", SceneManager.GetActiveScene().name);
        UIManager ui = UIManager.Instance;
        Back();
        Engine.Run(1f);
        Assert.Same(ui, UIManager.Instance);
        Scene.NoExceptions();
    }

    [Fact]
    public void PlayersJoiningGetTheMatchStateAndALeaversTankIsRemoved()
    {
        Battle(MatchType.teamDeathMatch);
        NetworkTank ann = Remote("Ann", Team.blue, new Vector3(-5f, 0f, 0f));
        PhotonPlayer annP = ann.photonView.owner;
        // A joining player is sent UpdateInfo and UpdateHpAndPosition, and appears in matchInfo
        // and in the pool's tank list.
        Assert.True(Scene.Sent("UpdateInfo", annP) > 0);
        Assert.True(Scene.Sent("UpdateHpAndPosition", annP) > 0);
        Assert.Equal("Ann", NetworkRoomManager.matchInfo[annP.ID].name);
        Assert.Contains(ann, GamePool.Instance.networkTank);

        PhotonNetwork.ReceiveRpc(NetworkRoomManager.Instance.photonView, "ChangePlayerTeam", (byte)annP.ID, (byte)Team.red);
        Assert.Equal(Team.red, NetworkRoomManager.matchInfo[annP.ID].team);

        // When Ann leaves, her tank is destroyed and her matchInfo entry removed, and only the
        // local tank stays pooled.
        PhotonNetwork.RemoveRemotePlayer(annP);
        Engine.Run(0.1f);
        Assert.True(ann == null);
        Assert.False(NetworkRoomManager.matchInfo.ContainsKey(annP.ID));
        Assert.Single(GamePool.Instance.networkTank);
        Scene.NoExceptions();
    }

    [Fact]
    public void ALateJoinerTakesTheMatchInfoAndTheSmallerTeam()
    {
        Battle(MatchType.teamDeathMatch);
        PhotonPlayer ann = PhotonNetwork.AddRemotePlayer("Ann", new Hashtable { { "legionName", "[A]" } });
        PhotonPlayer bob = PhotonNetwork.AddRemotePlayer("Bob", new Hashtable { { "legionName", "" } });
        Engine.Step();
        // UpdateInfo carries parallel arrays indexed alike, here for Ann, Bob and bot 101: ids,
        // kills (2, 0, 1), xp (200, 0, 100), further byte arrays with deaths sixth (0, 3, 1), then
        // comma-separated country codes and the first-blood flag. The legion name "[A]" comes from
        // Ann's player properties.
        PhotonNetwork.ReceiveRpc(NetworkRoomManager.Instance.photonView, "UpdateInfo",
            new byte[] { (byte)ann.ID, (byte)bob.ID, 101 }, new byte[] { 2, 0, 1 }, new[] { 200, 0, 100 }, new byte[] { 2, 0, 1 },
            new byte[] { 0, 0, 0 }, new byte[] { 0, 3, 1 }, new byte[] { 1, 1, 1 }, new byte[] { 1, 1, 1 }, "DE,FR,IT", true);

        Player a = NetworkRoomManager.matchInfo[ann.ID];
        Assert.Equal(("Ann", "[A]", 2, 200, "DE"), (a.name, a.legionName, (int)a.kills, (int)a.xp, a.countryCode));
        Assert.Equal(3, (int)NetworkRoomManager.matchInfo[bob.ID].deads);
        // Bot id 101 is named by GamePool.NpcName(1). Ann, with the most kills and xp, is best
        // player, and the joiner takes blue as the smaller team.
        Assert.Equal(GamePool.NpcName(1), NetworkRoomManager.matchInfo[101].name);
        Assert.True(NetworkRoomManager.firstBlood);
        Assert.Equal(ann.ID, NetworkRoomManager.bestPlayer);
        Assert.Equal(Team.blue, NetworkManager.team);
        Scene.NoExceptions();
    }

    [Fact]
    public void TheMasterHandsOverToAPlayerWithAMuchBetterPing()
    {
        Battle(MatchType.freeForAll);
        NetworkTank ann = Remote("Ann", Team.none, new Vector3(-5f, 0f, 0f));
        // With the master's ping at 200, Ann's 160 does not bring a handover within 10.5 s, but
        // her 20 does.
        PhotonNetwork.ping = 200;
        PhotonNetwork.ReceiveRpc(NetworkRoomManager.Instance.photonView, "GetPing", (byte)ann.photonView.ownerId, (short)160);
        Engine.Run(10.5f);
        Assert.True(PhotonNetwork.isMasterClient);
        PhotonNetwork.ReceiveRpc(NetworkRoomManager.Instance.photonView, "GetPing", (byte)ann.photonView.ownerId, (short)20);
        Engine.Run(10.5f);
        Assert.Same(ann.photonView.owner, PhotonNetwork.masterClient);
        Scene.NoExceptions();
    }

    [Fact]
    public void PauseHidesTheRoomOrHandsTheMasterOverAndATooLongPauseLeaves()
    {
        Battle(MatchType.freeForAll);
        Room room = PhotonNetwork.room;
        // Pausing while alone closes and hides the room, and resuming reopens it. UserPaused goes
        // out twice, once for each change.
        Engine.Pause(true);
        Assert.False(room.IsOpen || room.IsVisible);
        Engine.Run(2f);
        Engine.Pause(false);
        Engine.Step();
        Assert.True(room.IsOpen && room.IsVisible);
        Assert.Equal(2, Scene.Sent("UserPaused"));

        NetworkTank ann = Remote("Ann", Team.none, new Vector3(-5f, 0f, 0f));
        // With Ann in the room, pausing hands the master role to her. An 11 s pause then ends in
        // pauseTimeout and scene 2.
        Engine.Pause(true);
        Engine.Step();
        Assert.Same(ann.photonView.owner, PhotonNetwork.masterClient);
        Engine.Run(11f);
        Engine.Pause(false);
        Engine.Step();
        Assert.Equal(DisconectReason.pauseTimeout, NetworkSetup.Instance.disconnectReason);
        Assert.Equal("2", SceneManager.GetActiveScene().name);

        Scene.Fresh(Map);
        Battle(MatchType.freeForAll);
        Engine.Pause(true);
        // A 111 s pause ends in scene 0 instead.
        Engine.Run(111f);
        Engine.Pause(false);
        Engine.Step();
        Assert.Equal("0", SceneManager.GetActiveScene().name);
        Scene.NoExceptions();

        // A pause while the match is still being found comes back to the search.
        Scene.Fresh(Map);
        // Loaded without Battle: the pause comes once connected but before NetworkRoomManager
        // exists, and the search resumes and creates it within 2 s.
        SceneManager.LoadScene(Map);
        Scene.RunUntil(() => PhotonNetwork.connected, 1f);
        Assert.Null(NetworkRoomManager.Instance);
        Engine.Pause(true);
        Engine.Pause(false);
        Scene.RunUntil(() => NetworkRoomManager.Instance, 2f);
        Assert.NotNull(NetworkRoomManager.Instance);
        Scene.NoExceptions();
    }

    [Fact]
    public void AConnectionLostInAPauseRejoinsTheSameMatchWithItsScores()
    {
        Battle(MatchType.freeForAll);
        NetworkTank ann = Remote("Ann", Team.none, new Vector3(-5f, 0f, 0f));
        int me = PhotonNetwork.player.ID, barrels = GamePool.Instance.barrels.Count;
        // The player kills Ann before pausing. After the disconnect it rejoins the same map's room
        // with the kill still counted, is master again, and no extra barrels are spawned.
        Damage(ann, 10000, me);
        Engine.Pause(true);
        Engine.Run(5f);
        // Ann leaves while the player is away, so the player is the master again when it comes back.
        PhotonNetwork.RemoveRemotePlayer(ann.photonView.owner);
        PhotonNetwork.Disconnect();
        Engine.Pause(false);
        Engine.Run(1f);
        Assert.Equal(Map, SceneManager.GetActiveScene().name);
        Assert.True(PhotonNetwork.inRoom);
        Assert.Equal(1, (int)NetworkRoomManager.matchInfo[me].kills);
        Assert.True(PhotonNetwork.isMasterClient);
        Assert.Equal(barrels, GamePool.Instance.barrels.Count);
        Scene.NoExceptions();
    }

    [Fact]
    public void APausedPlayerIsKickedAfterTheTimeoutAndLeavingByTheMenuLoadsTheMenu()
    {
        Battle(MatchType.freeForAll);
        NetworkTank ann = Remote("Ann", Team.none, new Vector3(-5f, 0f, 0f));
        PhotonPlayer annP = ann.photonView.owner;
        // Each UserPaused RPC flips Ann's paused flag: on, off after 9 s, then on again. She is
        // still present 2 s after the second RPC and is removed once the third pause has lasted
        // 10.5 s.
        PhotonNetwork.ReceiveRpc(ann.photonView, "UserPaused");
        Assert.True(ann.userPaused);
        Engine.Run(9f);
        PhotonNetwork.ReceiveRpc(ann.photonView, "UserPaused");
        Assert.False(ann.userPaused);
        Engine.Run(2f);
        Assert.Contains(annP, PhotonNetwork.playerList);
        PhotonNetwork.ReceiveRpc(ann.photonView, "UserPaused");
        Engine.Run(10.5f);
        Assert.DoesNotContain(annP, PhotonNetwork.playerList);

        // Pressing yes in the top bar's leave menu disconnects and loads menu scene 2.
        TopBar.Instance.Get<UnityEngine.UI.Button>("yesBtn").onClick.Invoke();
        Engine.Step();
        Assert.False(PhotonNetwork.connected);
        Assert.Equal("2", SceneManager.GetActiveScene().name);
        Scene.NoExceptions();
    }

    [Fact]
    public void TankStateIsSentAndARemoteTankMovesToTheReceivedState()
    {
        Battle(MatchType.freeForAll);
        Scene.Me.transform.position = new Vector3(3f, 0f, 4f);
        Engine.Run(0.2f);
        object[] sent = Scene.Me.photonView.lastSerializedData;
        // The sent state holds three values, the first being the position's x and z as a Vector2.
        Assert.Equal(new Vector2(3f, 4f), (Vector2)sent[0]);
        Assert.Equal(3, sent.Length);

        NetworkTank ann = Remote("Ann", Team.none, new Vector3(-10f, 0f, -10f));
        // State for Ann with position (-8, -10) and heading 90: within 1 s her tank is there to
        // within 0.1 and turned to about 90 degrees.
        PhotonNetwork.Deliver(ann.photonView, new object[] { new Vector2(-8f, -10f), 90f, 0f });
        Engine.Run(1f);
        Assert.True(Vector3.Distance(new Vector3(-8f, ann.transform.position.y, -10f), ann.transform.position) < 0.1f);
        Assert.InRange(ann.transform.eulerAngles.y, 89f, 91f);

        // Off screen the state is applied at once and updates pause for half a second.
        ann.inGameData.vehicleDetail.renderer.enabled = false;
        Engine.Step();
        // With her renderer off, the state is applied at once. Synchronization stays Off at 0.2 s
        // and is back to Unreliable by 0.6 s.
        PhotonNetwork.Deliver(ann.photonView, new object[] { new Vector2(0f, 0f), 0f, 0f });
        Assert.Equal(0f, ann.transform.position.x);
        Assert.Equal(ViewSynchronization.Off, ann.photonView.synchronization);
        Engine.Run(0.2f);
        Assert.Equal(ViewSynchronization.Off, ann.photonView.synchronization);
        Engine.Run(0.4f);
        Assert.Equal(ViewSynchronization.Unreliable, ann.photonView.synchronization);

        // An UpdateHpAndPosition with 0 hp marks her dead within 0.3 s.
        PhotonNetwork.ReceiveRpc(ann.photonView, "UpdateHpAndPosition", 0, new Vector3(1f, 0f, 1f));
        Engine.Run(0.3f);
        Assert.True(ann.dead);
        Scene.NoExceptions();
    }

    [Fact]
    public void DamageHealsAKillIsCountedAndReviveRestoresTheTank()
    {
        // No squad comes to hit the player while it heals.
        TitleData.squadSettings.enabled = false;
        Battle(MatchType.freeForAll);
        NetworkTank ann = Remote("Ann", Team.none, new Vector3(-5f, 0f, 0f));
        int annId = ann.photonView.ownerId, me = PhotonNetwork.player.ID;
        NetworkTank mine = Scene.Me;
        int full = mine.playerHp;

        // 50 damage from Ann. After 5.1 s the tank has healed once by (int)(full * 0.05f).
        Damage(mine, 50, annId);
        Assert.Equal(full - 50, (int)mine.hp);
        Engine.Run(5.1f);
        Assert.Equal(full - 50 + (int)(full * 0.05f), (int)mine.hp);

        // A lethal hit marks the tank dead and opens the death screen. It also counts the player's
        // death and Ann's kill and stores Ann as lastKiller.
        Damage(mine, 10000, annId);
        Assert.True(mine.dead);
        Assert.True(GameOverScript.Instance.gameOverScreen.activeSelf);
        Assert.Equal(1, (int)MyProfile.Instance.inGameData.death);
        Assert.Equal(1, (int)NetworkRoomManager.matchInfo[me].deads);
        Assert.Equal(1, (int)NetworkRoomManager.matchInfo[annId].kills);
        Assert.Equal(annId, (int)NetworkRoomManager.matchInfo[me].lastKiller);

        // A Revive sent to all restores full hp at the given spot.
        mine.photonView.RPC("Revive", PhotonTargets.All, new Vector3(15f, 0f, 15f), false);
        Assert.False(mine.dead);
        Assert.Equal(full, (int)mine.hp);
        Assert.Equal(new Vector3(15f, 0f, 15f), mine.transform.position);
        Scene.NoExceptions();
    }

    [Fact]
    public void FirstBloodIsShownOnceAndAHitBeforeAnotherKillCountsAsAnAssist()
    {
        Battle(MatchType.freeForAll);
        Sprite[] strikes = KillMessage.Instance.Get<Sprite[]>("img");
        Image strike = KillMessage.Instance.GetComponent<Image>();
        NetworkTank ann = Remote("Ann", Team.none, new Vector3(-5f, 0f, 0f));
        NetworkTank bob = Remote("Bob", Team.none, new Vector3(5f, 0f, 0f));
        int me = PhotonNetwork.player.ID;

        // The match's first kill is first blood. Reviving Ann and killing her again gives the
        // second kill and the double-kill sprite.
        Damage(ann, 10000, me);
        Assert.True(MyProfile.Instance.inGameData.firstBlood);
        Assert.Same(strikes[(int)Strikes.firstBlood], strike.sprite);
        ann.Revive(new Vector3(-5f, 0f, 0f), false);
        Damage(ann, 10000, me);
        Assert.Equal(2, (int)MyProfile.Instance.inGameData.kill);
        Assert.Same(strikes[(int)Strikes.doubleKill], strike.sprite);

        // A hit of 10 on Bob before Ann kills him counts as the player's assist.
        Damage(bob, 10, me);
        Damage(bob, 10000, ann.photonView.ownerId);
        Assert.Equal(1, (int)MyProfile.Instance.inGameData.assistedKill);
        Scene.NoExceptions();
    }

    [Fact]
    public void AnEmojiPlaysOverTheTankAndChangeTeamMovesThePlayer()
    {
        Battle(MatchType.teamDeathMatch);
        // Emoji button 2 sends SendMsg, clears chatPress within 0.04 s, and shows emoji sprite 2
        // over the player's life bar.
        EmojiButtons.Instance.Get<Button[]>("buttons")[2].onClick.Invoke();
        Engine.Run(0.04f);
        Assert.False(EmojiButtons.Instance.chatPress);
        Assert.True(Scene.Sent("SendMsg") > 0);
        Sprite shown = Scene.Me.myLifeBar.Get<Transform>("emojiCont").GetComponentInChildren<Image>().sprite;
        Assert.NotNull(shown);
        Assert.Same(EmojiManager.Instance.Get<Sprite[]>("emojis")[2], shown);

        // ChangeTeam for the local player moves it to blue on its tank, in NetworkManager and in
        // matchInfo.
        Scene.Me.photonView.RPC("ChangeTeam", PhotonTargets.All, (byte)PhotonNetwork.player.ID, (byte)Team.blue);
        Assert.Equal(Team.blue, Scene.Me.team);
        Assert.Equal(Team.blue, NetworkManager.team);
        Assert.Equal(Team.blue, NetworkRoomManager.matchInfo[PhotonNetwork.player.ID].team);
        Scene.NoExceptions();
    }

    [Fact]
    public void DominationFlagsFillWithTheCaptureAndTheBarShowsTheOwnTeamsShare()
    {
        Battle(MatchType.domination);
        DominationFlags flags = Object.FindObjectOfType<DominationFlags>();
        Assert.True(flags.gameObject.activeSelf);
        DominationPoint point = MapSettings.Instance.dominationPoints[0];
        // Five seconds on the first point drive its scoring to about -5 and fill its flag icon to
        // just under half, in the blue flag color.
        Scene.Me.transform.position = point.transform.position;
        Engine.Run(5f);
        Image fill = flags.transform.GetChild(0).GetChild(0).GetComponent<Image>();
        Assert.InRange(point.scoring, -5.1f, -4.9f);
        Assert.InRange(fill.fillAmount, 0.45f, 0.5f);
        Assert.Equal(ColorManager.Instance.blueTeamFlag, fill.color);

        // Red 30 against blue 10 fills the bar to 30 / 40 = 0.75, the share of the player's own
        // team.
        DominationManager.redScore = 30;
        DominationManager.blueScore = 10;
        Engine.Run(1.5f);
        Assert.InRange(flags.Get<Image>("barFill").fillAmount, 0.74f, 0.76f);
        Scene.NoExceptions();
    }

    [Fact]
    public void TheVehicleSwitchedOnTheDeathScreenIsTheNextLifesAndShowsItsWeaponIcons()
    {
        Battle();
        ObscuredPlayerVehicle v = MyProfile.Instance.profile.GetVehicleData(-1);
        // Vehicles 1 and 2 are added from the data of vehicle -1 with the id changed for each.
        for (uint id = 1; id <= 2; id++) { v.id = id; MyProfile.Instance.profile.vehicles.Add(v); }
        NetworkTank old = Scene.Me;
        // The player damages itself to death, which opens the death screen with its vehicle
        // switcher.
        Damage(old, 10000, PhotonNetwork.player.ID);
        SwitchVehicleBtn btn = GameOverScript.Instance.gameOverScreen.GetComponentInChildren<SwitchVehicleBtn>();
        var left = btn.Get<Button>("leftBtn");
        var right = btn.Get<Button>("rightBtn");

        // Left selects vehicle 2 and shows its localized, upper-cased name. Right twice comes back
        // to 1, sets vehicle_changed in epValues, and shows vehicle 1's primary weapon icon.
        left.onClick.Invoke();
        Assert.Equal(2u, (uint)MyProfile.Instance.profile.activeVehicle);
        Assert.Equal(I2.Loc.LocalizationManager.GetTermTranslation("Vehicle/" + Catalog.Instance.GetVehicle(2).name.ToLower()).ToUpper(), btn.Get<Text>("vehicleName").text);
        right.onClick.Invoke();
        right.onClick.Invoke();
        Assert.Equal(1u, (uint)MyProfile.Instance.profile.activeVehicle);
        Assert.True(MyProfile.epValues.vehicle_changed);
        Sprite icon = btn.Get<Image>("primaryWeapon").sprite;
        Assert.NotNull(icon);
        Assert.Same(UISpriteManager.Instance.sprites.GetWeapon(Catalog.Instance.GetVehicle(1).primaryWeapon), icon);

        // The next life, within 12 s, uses vehicle 1: the old tank is destroyed, byte 5 of the
        // data is 1, and as a water vehicle it spawns at a boat spawn.
        Scene.RunUntil(() => Scene.Me != old, 12f);
        Assert.True(old == null);
        Assert.Equal((byte)1, Scene.Me.photonView.instantiationData[5]);
        Assert.Equal(VehicleType.water, Scene.Me.tankController.vehicleType);
        Assert.Contains(Scene.Me.transform.position, MapSettings.Instance.boatSpawn.Select(t => t.position));
        Scene.NoExceptions();
    }
}
