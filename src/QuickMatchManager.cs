/*
 * Runs the quick-match flow: builds a pool of map, mode and event options from maps the player's
 * level unlocks, connects to Photon, then in an SQL lobby tries random options one at a time with
 * a filter on map, mode, league, strength and event. A joined room's name is stored and its map
 * loads; when every option fails, a weighted random map is drawn and loaded with no room name.
 * Connection failure sends the player to scene 2, and a player with no tutorial progress goes to
 * the tutorial scene instead.
 */
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.SceneManagement;

public class QuickMatchManager : MonoBehaviour
{
    /// <summary>
    /// The option drawn by SetRandomMode; CreateSqlSearchString filters on these fields and
    /// LoadGame copies them to NetworkManager.
    /// </summary>
    private MatchType matchType;
    private int eventId;
    private MapType mapType;
    private string mapName;
     
    private TypedLobby Lobby = new TypedLobby("SqlLobby", LobbyType.SqlLobby);
    /// <summary>
    /// Options not yet tried; SetRandomMode removes each one it draws, so no option is tried twice.
    /// </summary>
    List<RandomModeOption> randomModeOptions = new List<RandomModeOption>();

    /// <summary>
    /// Weighted draw over unlocked, loaded maps: each map's chance over the total is added up until
    /// the sum passes a random value. Example: chances 1 and 3 give bands 0.25 and 1.0, so val 0.4
    /// picks the second map. The last return covers val reaching the final band, since Random.value
    /// can return 1.0.
    /// </summary>
    private string GetRandomMap
    {
        get
        {
            var mapsArray = new List<MapData>(5);
            var maxChance = 0f;
            int level = Utils.GetLevel(MyProfile.Instance.profile.xp);
            for (int i = 0; i < AssetsDownloader.Instance.mapsData.Length; i++)
            {
                if (AssetsDownloader.Instance.mapsData[i].tier <= level && AssetsDownloader.Instance.mapsData[i].loaded)
                {
                    mapsArray.Add(AssetsDownloader.Instance.mapsData[i]);
                    maxChance += AssetsDownloader.Instance.mapsData[i].chance;
                }
            }

            var val = Random.value;
            var tempChance = 0f;
            for (int i = 0; i < mapsArray.Count; i++)
            {
                tempChance += mapsArray[i].chance / maxChance;
                if (val < tempChance)
                {
                    return mapsArray[i].name;
                }
            }

            return mapsArray[0].name;
        }
    }

    /// <summary>
    /// Each unlocked, loaded map adds one option per active event plus free-for-all and team
    /// deathmatch options with eventId -1, which marks a normal match.
    /// </summary>
    void Awake()
    {
        var level = Utils.GetLevel(MyProfile.Instance.profile.xp);
        for (int i = 0; i < AssetsDownloader.Instance.mapsData.Length; i++)
        {
            if (AssetsDownloader.Instance.mapsData[i].tier <= level && AssetsDownloader.Instance.mapsData[i].loaded)
            {
                var mapName = AssetsDownloader.Instance.mapsData[i].name;
                var events = TitleData.GetActiveEvents(mapName);
                for (int j = 0; j < events.Length; j++)
                {
                    randomModeOptions.Add(new RandomModeOption()
                    {
                        eventId = events[j],
                        matchType = TitleData.GetEventMatchType(events[j]),
                        map = mapName,
                    });
                }
                
                randomModeOptions.Add(new RandomModeOption()
                {
                    eventId = -1,
                    matchType = MatchType.freeForAll,
                    map = mapName,
                });
                
                randomModeOptions.Add(new RandomModeOption()
                {
                    eventId = -1,
                    matchType = MatchType.teamDeathMatch,
                    map = mapName,
                });
            }
        }
    }

    private void Start()
    {
        // A new player's first battle is the offline tutorial.
        if ((int) MyProfile.Instance.profile.tutorialStep == 0)
        {
            NetworkManager.tutorial = true;
            LoaderScreen.Instance.LoadScene("map_tutorial", true);
            return;
        }

        // Tries each cloud region in enum order from the saved one, wrapping around; if every
        // region refuses the connect call, it loads scene 2 with a failure reason.
        if (!PhotonNetwork.connected && !PhotonNetwork.connecting)
        {
            var region = NetworkManager.region;

            var startValue = region;
            PhotonNetwork.autoJoinLobby = false;
            while (!PhotonNetwork.ConnectToRegion(region, Const.VERSION))
            {
                var regionIndex = (int) region;
                regionIndex++;
                regionIndex %= System.Enum.GetNames(typeof(CloudRegionCode)).Length;
                region = (CloudRegionCode) regionIndex;
                if (region == startValue)
                {
                    NetworkSetup.Instance.disconnectReason = DisconectReason.failedConnectPhoton;
                    SceneManager.LoadScene(2);
                    return;
                }
            }

            // Stores the region that accepted the connect call.
            NetworkManager.region = region;
        }
    }

    /// <summary>
    /// autoJoinLobby is off, so the lobby is joined here; SQL filters apply only in a lobby of the
    /// SQL type.
    /// </summary>
    private void OnConnectedToMaster()
    {
        PhotonNetwork.JoinLobby(Lobby);
    }

    private void OnJoinedLobby()
    {
        SetRandomMode();
        var sqlLobbyFilter = CreateSqlSearchString();
        // Joins with a limit of 8 players in FillRoom mode; failure arrives in
        // OnPhotonRandomJoinFailed.
        PhotonNetwork.JoinRandomRoom(null, 8, MatchmakingMode.FillRoom, Lobby, sqlLobbyFilter);
    }

    private void OnJoinedRoom()
    {
        NetworkManager.quickMatchRoomName = PhotonNetwork.room.Name;
        LoadGame();
    }

    /// <summary>
    /// Each failure draws another option. When the pool is empty it refills with one weighted map's
    /// options, draws one and loads that map without a room, leaving quickMatchRoomName null.
    /// </summary>
    private void OnPhotonRandomJoinFailed(object[] codeAndMsg)
    {
        if (SetRandomMode())
        {
            var sqlLobbyFilter = CreateSqlSearchString();
            PhotonNetwork.JoinRandomRoom(null, 8, MatchmakingMode.FillRoom, Lobby, sqlLobbyFilter);
        }
        else
        {
            var map = GetRandomMap;
            var events = TitleData.GetActiveEvents(map);
            for (int i = 0; i < events.Length; i++)
            {
                randomModeOptions.Add(new RandomModeOption()
                {
                    eventId = events[i],
                    matchType = TitleData.GetEventMatchType(events[i]),
                    map = map,
                });
            }
                
            randomModeOptions.Add(new RandomModeOption()
            {
                eventId = -1,
                matchType = MatchType.freeForAll,
                map = map,
            });
                
            randomModeOptions.Add(new RandomModeOption()
            {
                eventId = -1,
                matchType = MatchType.teamDeathMatch,
                map = map,
            });
            SetRandomMode();
            NetworkManager.quickMatchRoomName = null;
            LoadGame();
        }
    }

    private void OnFailedToConnectToPhoton(DisconnectCause cause)
    {
        if (PhotonNetwork.connected || PhotonNetwork.connecting)
        {
            PhotonNetwork.Disconnect();
        }
        NetworkSetup.Instance.disconnectReason = DisconectReason.failedConnectPhoton;
        SceneManager.LoadScene(2);
    }

    /// <summary>
    /// Disconnects first, then hands the chosen option to NetworkManager's static fields before
    /// loading the map scene.
    /// </summary>
    private void LoadGame()
    {
        if (PhotonNetwork.connected || PhotonNetwork.connecting)
        {
            PhotonNetwork.Disconnect();
        }
        
        NetworkManager.mapName = mapName;
        NetworkManager.matchType = matchType;
        NetworkManager.eventId = eventId;
        NetworkManager.mapType = mapType;

        LoaderScreen.Instance.LoadScene(mapName, true);
    }

    /// <summary>
    /// Draws uniformly and removes the drawn option, returning false only when none are left;
    /// eventId -1 selects MapType.Normal and any other id selects Event.
    /// </summary>
    private bool SetRandomMode()
    {
        if (randomModeOptions.Count == 0)
        {
            return false;
        }
        
        var val = Random.Range(0, randomModeOptions.Count);
        matchType = randomModeOptions[val].matchType;
        eventId = randomModeOptions[val].eventId;
        mapType = eventId == -1 ? MapType.Normal : MapType.Event;
        mapName = randomModeOptions[val].map;
        randomModeOptions.RemoveAt(val);
        
        return true;
    }

    /// <summary>
    /// League and strength windows are centred on the player: league is clamped to 0 and the last
    /// division index, strength only at 0. Example: division 1, range 2 and 10 divisions give
    /// leagues 0 to 3.
    /// </summary>
    private string CreateSqlSearchString()
    {
        var strength = MyProfile.Instance.profile.GetStrongestVehicle();
        var minLeague = MyProfile.Instance.profile.division - TitleData.matchMaking.leagueRange > 0
            ? MyProfile.Instance.profile.division - TitleData.matchMaking.leagueRange
            : 0;
        var maxLeague = MyProfile.Instance.profile.division + TitleData.matchMaking.leagueRange <
                         TitleData.division.Length
            ? MyProfile.Instance.profile.division + TitleData.matchMaking.leagueRange
            : TitleData.division.Length - 1;
        var minStrength = strength - TitleData.matchMaking.strengthRange > 0
            ? strength - TitleData.matchMaking.strengthRange
            : 0;
        var maxStrength = strength + TitleData.matchMaking.strengthRange;
        return $"{RoomProperties.map} = \"{mapName}\" AND " +
               $"{RoomProperties.mode} = {(int) matchType} AND " +
               $"{RoomProperties.skillLevel} >= {minLeague} AND {RoomProperties.skillLevel} <= {maxLeague} AND " +
               $"{RoomProperties.strength} >= {minStrength} AND {RoomProperties.strength} <= {maxStrength} AND " +
               $"{RoomProperties.legion}= \"false\" AND " +
               $"{RoomProperties.type} = {(int) mapType} AND " +
               $"{RoomProperties.eventId} = {eventId}" +
               string.Empty;
    }
}
