using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using Random = UnityEngine.Random;
using System;
using UnityEngine;

/// <summary>
/// Const values are compiled into every caller, so a changed value takes effect only where the
/// calling code is rebuilt.
/// </summary>
public static class GPGSIds {
    public const string achievement_rank_20 = "ACHIEVEMENT_RANK_20_ID";
    public const string leaderboard_kills = "LEADERBOARD_KILLS_ID";
    public const string leaderboard_one_shot_kills = "LEADERBOARD_ONE_SHOT_KILLS_ID";
    public const string achievement_rank_10 = "ACHIEVEMENT_RANK_10_ID";
    public const string achievement_rank_11 = "ACHIEVEMENT_RANK_11_ID";
    public const string achievement_rank_12 = "ACHIEVEMENT_RANK_12_ID";
    public const string achievement_rank_13 = "ACHIEVEMENT_RANK_13_ID";
    public const string achievement_rank_14 = "ACHIEVEMENT_RANK_14_ID";
    public const string achievement_rank_15 = "ACHIEVEMENT_RANK_15_ID";
    public const string achievement_rank_16 = "ACHIEVEMENT_RANK_16_ID";
    public const string achievement_rank_17 = "ACHIEVEMENT_RANK_17_ID";
    public const string achievement_rank_18 = "ACHIEVEMENT_RANK_18_ID";
    public const string achievement_rank_19 = "ACHIEVEMENT_RANK_19_ID";
    public const string leaderboard_assisted_kills = "LEADERBOARD_ASSISTED_KILLS_ID";
    public const string leaderboard_legion_score = "LEADERBOARD_LEGION_SCORE_ID";
    public const string leaderboard_distance_driven = "LEADERBOARD_DISTANCE_DRIVEN_ID";
    public const string achievement_rank_2 = "ACHIEVEMENT_RANK_2_ID";
    public const string achievement_rank_3 = "ACHIEVEMENT_RANK_3_ID";
    public const string achievement_rank_4 = "ACHIEVEMENT_RANK_4_ID";
    public const string achievement_rank_5 = "ACHIEVEMENT_RANK_5_ID";
    public const string achievement_rank_6 = "ACHIEVEMENT_RANK_6_ID";
    public const string achievement_rank_7 = "ACHIEVEMENT_RANK_7_ID";
    public const string achievement_rank_8 = "ACHIEVEMENT_RANK_8_ID";
    public const string achievement_rank_9 = "ACHIEVEMENT_RANK_9_ID";
    public const string leaderboard_shot_accuracy = "LEADERBOARD_SHOT_ACCURACY_ID";
    public const string leaderboard_score = "LEADERBOARD_SCORE_ID"; 
}

/// <summary>
/// Obscured twin of GameEventJson with the same field names. Add or rename a field in both so
/// values can be copied field by field.
/// </summary>
[Serializable]
public struct GameEvent
{
    public ObscuredULong start;
    public ObscuredULong duration;
    public ObscuredULong cooldown;
    public string name;
    public ObscuredInt map;
    public RewardType reward;
    public ObscuredInt amount;
    public ObscuredInt id;
    public ObscuredInt type;
    public ObscuredInt cost;
}

/// <summary>
/// Field names are the serialized keys, so renaming one changes which key is read.
/// </summary>
[Serializable]
public struct GameEventJson
{
    public ulong start;
    public ulong duration;
    public ulong cooldown;
    public string name;
    public int map;
    public RewardType reward;
    public int amount;
    public int id;
    public int type;
    public int cost;
}

public struct GameEvents
{
    public GameEvent[] events;
}

[Serializable]
public struct GameEventsJson
{
    public GameEventJson[] events;
}

public enum GameModeCategory
{
    Random,
    Deathmatch,
    Team,
    Event,
}

public struct GetChatResponse
{
    public string status;
    public ChatMessage[] chat;
}

[Serializable]
public struct GetHonorResponse
{
    public PlayerHonorItem[] honorItems;
    public HonorReward[] honorRewards;
    public uint honor;

}

public struct GetLeaderBoardResponse
{
    public LeaderBoard[] ranking;
}

[Serializable]
public struct GetMissionsResponse
{
    public MissionRewardItem[] missionsRewards;
    public PlayerMissions missions;
}


[Serializable]
public struct GlobalLeaderboard
{
    public LeaderboardUser[] globalLeaderboard;
}

public struct HelpRequestResponse
{
    public string status;
    public string[] helped;
    public string upgrade;
    public int vehicleId;
    public ulong time;
}
/// <summary>
/// Slot numbers 0 to 4: a name at 0, then one slot per HonorItem field. A row read with them must
/// hold at least five entries.
/// </summary>
public struct HonorID
{
    public const int NAME = 0;
    public const int TARGET = 1;
    public const int DM = 2;
    public const int MN = 3;
    public const int POINT = 4;
}

public struct HonorItem
{
    public ulong target;
    public int dm;
    public int mn;
    public int points;
}

[Serializable]
public struct HonorReward
{
    public string i;
    public int v;
}

[Serializable]
public struct HonorStruct
{
    public ItemData[] items;
}

/// <summary>
/// Explicit values keep stored numbers stable even if members are reordered. 0 is None.
/// </summary>
public enum HonorType
{
    None = 0,
    Diamonds = 1,
    Money = 2
}

/// <summary>
/// A class that takes this interface must implement every member, even with an empty body.
/// </summary>
public interface IPunCallbacks
{
    void OnConnectedToPhoton();
    void OnLeftRoom();
    void OnMasterClientSwitched(PhotonPlayer newMasterClient);
    void OnPhotonCreateRoomFailed(object[] codeAndMsg);
    void OnPhotonJoinRoomFailed(object[] codeAndMsg);
    void OnCreatedRoom();
    void OnJoinedLobby();
    void OnLeftLobby();
    void OnFailedToConnectToPhoton(DisconnectCause cause);
    void OnConnectionFail(DisconnectCause cause);
    void OnDisconnectedFromPhoton();
    void OnPhotonInstantiate(PhotonMessageInfo info);
    void OnReceivedRoomListUpdate();
    void OnJoinedRoom();
    void OnPhotonPlayerConnected(PhotonPlayer newPlayer);
    void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer);
    void OnPhotonRandomJoinFailed(object[] codeAndMsg);
    void OnConnectedToMaster();
    void OnPhotonMaxCccuReached();
    void OnPhotonCustomRoomPropertiesChanged(ExitGames.Client.Photon.Hashtable propertiesThatChanged);
    void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps);
    void OnUpdatedFriendList();
    void OnCustomAuthenticationFailed(string debugMessage);
    void OnCustomAuthenticationResponse(Dictionary<string, object> data);
    void OnWebRpcResponse(ExitGames.Client.Photon.OperationResponse response);
    void OnOwnershipRequest(object[] viewAndPlayer);
    void OnLobbyStatisticsUpdate();
    void OnPhotonPlayerActivityChanged(PhotonPlayer otherPlayer);
    void OnOwnershipTransfered(object[] viewAndPlayers);
}

/// <summary>
/// The same method runs on the sending side to write and on the receiving side to read. Values must
/// be read back in exactly the order and types they were written.
/// </summary>
public interface IPunObservable
{
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
}

/// <summary>
/// An object returned by Instantiate comes back through Destroy, so an implementation can keep it
/// for reuse instead of creating a new one each time.
/// </summary>
public interface IPunPrefabPool
{
    GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation);
    void Destroy(GameObject gameObject);
}

public interface IPunTurnManagerCallbacks
{
    void OnTurnBegins(int turn);
    void OnTurnCompleted(int turn);
    void OnPlayerMove(PhotonPlayer player, int turn, object move);
    void OnPlayerFinished(PhotonPlayer player, int turn, object move);
    void OnTurnTimeEnds(int turn);
}

public interface ISwrveAssetController
{
    HashSet<string> GetAssetsOnDisk();
    bool IsAssetInCache(string asset);
}

/// <summary>
/// Serializable lets Unity save this struct and show it in the Inspector when it is a field of a
/// component. Without it the Transform references set there would not be kept.
/// </summary>
[Serializable]
public struct InGameWeaponSetting
{
    public Transform turret;
    public Transform muzzfleFire;
    public Transform bulletSpawnPoint;
}

public enum InputMobileType
{
    chat,
    lobby,
    searchLegion,
}

/// <summary>
/// The struct ItemData holds various string-lists that are used in the Honors and missions window.
/// </summary>
[Serializable]
public struct ItemData
{
    /// <summary>
    /// a array of string 
    /// </summary>
    public string[] it;
}

public enum ItemType
{
    Legion,
    Player,
    SearchLegion,
    MyLeague
}

public struct JoinLegionResponse
{
    public string status;
    public string error;
    public bool reward;
}


/// <summary>
/// Byte-backed with implicit values Default 0 through RejoinOnly 3. A zero value is Default, and
/// inserting a member shifts the ones after it.
/// </summary>
public enum JoinMode : byte
{
    Default,
    CreateIfNotExists,
    JoinOrRejoin,
    RejoinOnly
}

public struct JoinRequestResponse
{
    public string status;
    public string error;
    public string playerId;
    public string legionName;
}

enum JoinType
{
    CreateRoom,
    JoinRoom,
    JoinRandomRoom,
    JoinOrCreateRoom
}

[Serializable]
public struct JsonReward
{
    public string id;
    public string instanceId;

}

/// <summary>
/// Slot numbers 0 to 17, one per weapon setting, so a row read with them must hold at least 18
/// entries. A new setting should take 18 so the existing slots keep their meaning.
/// </summary>
public struct JsonWeaponIndex
{

	public const int type = 0;
	public const int delay = 1;
	public const int damage = 2;
	public const int speed = 3;
	public const int minSpeed = 4;
	public const int maxSpeed = 5;
	public const int speedError = 6;
	public const int acceleration = 7;
	public const int burst = 8;
	public const int wait = 9;
	public const int minError = 10;
	public const int maxError = 11;
	public const int errorTime = 12;
	public const int lifeTime = 13;
	public const int autoAimRange = 14;
	public const int autoAimDistance = 15;
	public const int shootOnRelease = 16;
	public const int sound = 17;

}

public struct JsonWeapons
{
	public WDat[] weapons;
}

[Serializable]
public struct LeaderBoard
{
    public string id;
    public string name;
    public string country;
    public int score;
    public int position;
    public int memberCount;
    public int simpleBadge;
    public LegionPermissionType permissionType;
}
public enum LeaderboardCategory
{
    MyLeague,
    Global,
    Weekly,
    Legion,
}

public enum LeaderboardType
{
    Score,
    Kills,
    AssistedKills,
    Hits,
    ShotAccuracy,
    DistanceDriven,
    LegionScore
}

[Serializable]
public struct LeaderboardUser
{
    public string id;
    public string name;
    public string country;
    public ulong leagueXP;
    public ulong xp;
    public uint position;
    public int division;
    public bool alive;
}

public struct LegionDetail
{
    public string name;
    public string score;
    public string id;
    public int members;
    public string error;
    public int simpleBadge;
    public string signature;
    public LegionPermissionType permissionType;
}

public struct LegionMembers
{
    public MyLegionMembers[] members;
    public string legionName;
    public int mode;
    public int score;
    public string leader;
}

/// <summary>
/// A permissionType that was never set is 0, which reads as AnyoneCanJoin.
/// </summary>
public enum LegionPermissionType
{
    AnyoneCanJoin,
    Closed,
    Permission,
}

public enum LegionProfileCategory
{
    Individual,
    CreateLegion,
    SearchLegion,
}

/// <summary>
/// Member order fixes the numbers: leader 0, viceLeader 1, recruter 2, rookie 3. An int role that
/// was never set reads as leader, and inserting a role shifts the number of every role after it.
/// </summary>
public enum LegionRoleName
{
	leader,
	viceLeader,
	recruter,
	rookie,
}

[Serializable]
public struct LegionRolePermission
{
    public int a;
    public int k;
    public int e;
    public int er;
}

[Serializable]
public struct LegionRoles
{
	public int lowestRole;
	public LegionRolePermission[] roles;
}

public struct LegionSearch
{
    public string status;
    public LeaderBoard[] legions;
}

[Serializable]
public struct LevelTableRewards {
    public uint[] dm;
    public bool[] fl;
}

[Serializable]
public struct LevelTableStruct
{
    public ulong[] levelTable;
    public ulong[] rankTable;
    public ulong[] vipTable;
}

/// <summary>
/// The sample leaves out rankRewards, levelRewards and tech. A field missing from a payload keeps
/// its default, so an empty reward or tech value can simply mean it was not sent.
/// </summary>
public struct LevelUpResponse
{
    //{"levelUp":false,"level":1,"rankUp":false,"rank":1,"leagueXP":0,"division":0,"promotion":false,"demotion":false,"newMystery":false,"success":true}
    public bool levelUp;
    public int level;
    public bool rankUp;
    public int rank;
    public ulong leagueXP;
    public int division;
    public bool promotion;
    public bool demotion;
    public bool newMystery;
    public CurrencyResponse rankRewards;
    public CurrencyResponse levelRewards;
    public TechJson tech;
    public bool success;
}

public enum LinkAccountOption
{
    Start,
    NotLoggedIn,
    AlreadyLinked,
    NewDevice,
    OldDevice,
}

/// <summary>
/// The numbers are set explicitly and 1 is left out, so these byte values do not depend on member
/// order. Renumbering a member changes the byte it stands for.
/// </summary>
public enum LobbyType : byte
{
    /// <summary>
    /// Server decides which type to use depending upon values.
    /// </summary>
    Default = 0,

    /// <summary>
    /// Sql Lobby for custom SQL queries. 
    /// </summary>
    /// <remarks>
    /// Requires "Properties Filter" in server's Photon config: In the Dashboard's Region summary, set "Properties Filter" to "C0;C1;C2;C3;C4;C5". That includes the default range of custom room properties.
    /// Currently, clients must send room.Open to make the server load the properties.
    /// </remarks>
    SqlLobby = 2,

    /// <summary>
    /// This type of Lobby tries to return a random LobbyName when creating the lobby.
    /// </summary>
    AsyncRandomLobby = 3
}

public enum LoginType
{
    deviceId,
    social,
    custom
}

enum MWLeaderboardType
{
	MyLeague,
	Global,
    Weekly,
    Alliance
}

[Serializable]
public struct MailBoxGifts
{
    //{"id":"discount","reward":"Diamond(Clone)","amount":5,"text":"Because above all, we want to take care of our users.","endTimeStamp":1481211502,"publishedTimeStamp":1479484871}
    public string id;
    public RewardType reward;
    public int amount;
    public ulong endTimeStamp;
    public string text;
    public ulong publishedTimeStamp;

}


public enum MailboxCategory
{
    News,
    Gifts
}
/// <summary>
/// Explicit values keep Normal 0, Event 1 and Random 2 fixed regardless of member order.
/// </summary>
public enum MapType
{
    Normal = 0,
    Event = 1,
    Random = 2
}
[Serializable]
public struct MapsArray
{
    public TitleDataMap[] maps;
}

[Serializable]
public struct MatchEndedPlayer
{
    public string countryCode;
    public string name;
    public string legionName;
    public string vehicleName;
    public VehicleType type;
    public int patternId;
    public int decallId;
    public Team team;
    public bool isMine;
}

[Serializable]
public struct MatchMakingInfo
{
    public int leagueRange;
    public int strengthRange;
    public int legionLeagueRange;
    public int legionStrengthRange;
}

/// <summary>
/// Obscured twin of MatchMakingInfo. Keep the four field names in step with it.
/// </summary>
public struct MatchMakingOInfo
{
    public ObscuredInt leagueRange;
    public ObscuredInt strengthRange;
    public ObscuredInt legionLeagueRange;
    public ObscuredInt legionStrengthRange;
}

/// <summary>
/// default(MatchResult) is win, value 0, so a result that was never assigned reads as win.
/// </summary>
public enum MatchResult
{
    win,
    lose,
    tie
}



public enum MatchType
{
    freeForAll,
    teamDeathMatch,
    domination,
    boss
}

/// <summary>
/// Byte-backed with implicit values FillRoom 0, SerialMatching 1, RandomMatching 2. Adding a member
/// anywhere but the end changes the numbers after it.
/// </summary>
public enum MatchmakingMode : byte
{
    /// <summary>Fills up rooms (oldest first) to get players together as fast as possible. Default.</summary>
    /// <remarks>Makes most sense with MaxPlayers > 0 and games that can only start with more players.</remarks>
    FillRoom,
    /// <summary>Distributes players across available rooms sequentially but takes filter into account. Without filter, rooms get players evenly distributed.</summary>
    SerialMatching,
    /// <summary>Joins a (fully) random room. Expected MaxPlayers parameter of JoinRandom must be 0 to be ignored.</summary>
    /// <remarks>Makes sense when not all rooms are visible when getting a random match or when you want to fill all rooms equally.</remarks>
    RandomMatching
}

public enum MetaGameNpc
{
	none,
	VehicleOpen,
	VehicleBuy,
	UpgradeOpen,
	UpgradeSpeed,
	MapSelect
}

[Serializable]
public struct Mission
{
    public ulong timestamp;
    public int count;
    public MissionItem[] items;
}
/// <summary>
/// Mission info.
/// </summary>
public struct MissionID
{
    /// <summary>
    /// 0 is the type (see MissionTypes).
    /// </summary>
    public const int TYPE = 0;
    /// <summary>
    /// 1 is the day to appear.
    /// </summary>
    public const int DAY = 1;
    /// <summary>
    /// 2 is the target to achieve.
    /// </summary>
    public const int TARGET = 2;
    /// <summary>
    /// 3 is the dm reward.
    /// </summary>
    public const int DM = 3;
    /// <summary>
    /// 4 is the mn reward.
    /// </summary>
    public const int MN = 4;
}

[Serializable]
public struct MissionItem
{
    public string t;
    public uint v;
}

/// <summary>
/// This struct is used in the mission fetching. It notes the resards coming in from the cloud-code.
/// </summary>
[Serializable]
public struct MissionRewardItem
{
    public string t;
    public uint i;
}

[Serializable]
public struct MissionStruct
{
    public ItemData[] Daily;
    public ItemData[] Weekly;
}

[Serializable]
public struct MusicInfo
{
    public Track name;
    public AudioClip clip;
    /// <summary>
    /// Range clamps only the Inspector slider to 0..1. A volume assigned from code is not clamped
    /// by it.
    /// </summary>
    [Range(0, 1)]
    public float volume;
    public bool loop;
}

[Serializable]
public struct MuzzleStruct
{
    public WeaponType type;
    public CurrentPowerUp powerUp;
    public int level;
    public GameObject pSystem;
    /// <summary>
    /// HideInInspector only hides the field. The list is still serialized, so a pool stored on the
    /// asset is saved and loaded with it.
    /// </summary>
    [HideInInspector]
    public List<GameObject> pool;
}

[Serializable]
public struct MyLeagueLeaderBoard
{
    public LeaderboardUser[] myLeagueLeaderBoard;
}

/// <summary>
/// If these arrays are read at one shared index, each must be at least that long. A shorter one
/// throws IndexOutOfRangeException there.
/// </summary>
[Serializable]
public struct MyLeagueStruct
{
    public string[] name;
    public ulong[] division;
    public ulong[] demotion;
    public int[] bonus;
    public int[] mnDrop;
    public int[] dmDrop;
}

/// <summary>
/// Field names are the serialized keys, so the one- and two-letter names must stay as they are for
/// existing data to parse.
/// </summary>
[Serializable]
public struct MyLegionMembers
{
    public string i; // id
    public string n; // name
    public int r;    // rank
    public int d;    // last saw time
    public ulong x;  // legion experience
    public ulong lx; // league xp
    public bool al;  // alive
}

[Serializable]
public struct NPCParamsJson
{
    public Vector2 visionRange;
    public Vector2 attackLoopDelay;
    public Vector2 startAttackDelay;
    public Vector2 secondaryWeaponToPrimaryDelay;
    public Vector2 randomStopShot;
    public Vector2 randomMovement;
    public Vector2 chanceToChangeWeaponOnStart;
    public Vector2 turretRotationSpeed;
    public Vector2 movementLoopDelay;
    public Vector2 chanceToPickup;
    public Vector2 chanceToRun;
    public string curve;
    public int upgradesActivation;
    public int decalActivation;
    public int patternActivation;
    public int autoSkillActivation;
}

/// <summary>
/// Obscured form of NPCParamsJson: the same Vector2 and int settings under the same names, with the
/// string curve replaced by the AnimationCurve npcSkill.
/// </summary>
public struct NPCParamsOnline
{
    public AnimationCurve npcSkill;
    public ObscuredVector2 visionRange;
    public ObscuredVector2 attackLoopDelay;
    public ObscuredVector2 startAttackDelay;
    public ObscuredVector2 secondaryWeaponToPrimaryDelay;
    public ObscuredVector2 randomStopShot;
    public ObscuredVector2 randomMovement;
    public ObscuredVector2 chanceToChangeWeaponOnStart;
    public ObscuredVector2 turretRotationSpeed;
    public ObscuredVector2 movementLoopDelay;
    public ObscuredVector2 chanceToPickup;
    public ObscuredVector2 chanceToRun;
    public ObscuredInt upgradesActivation;
    public ObscuredInt decalActivation;
    public ObscuredInt patternActivation;
    public ObscuredInt autoSkillActivation;
}

/// <summary>
/// None of the sample payloads carries success, so parsing one of them leaves it at its default of
/// false. Only status tells ok apart from invalid, unavailable, error and token.
/// </summary>
public struct NameChangeRequest
{
    //{"status":"ok"}
    //{"status":"invalid"}
    //{"status":"unavailable"}
    //{"status":"error"}
    //{"status":"token"}
    public bool success;
    public string status;
}

public struct NewLegionResponse
{
    public string status;
    public string legionName;
    public string legionId;
}

[Serializable]
public struct News
{
    public DateTime publishedTime;
    public NewsBody body;
}

[Serializable]
public struct NewsBody
{
    public string description;
    public string previewText;
    public string imgURL;
    public string title;
    public ulong startTimeStamp;
    public ulong endTimeStamp;
    public NewsType type;
}

enum NewsMode
{
	Compact,
	Extended
}
public enum NewsType
{
    normal,
    events
}

public enum NotificationId
{
    DeadUser,
    FuelFull,
    DailyReward,
    UpgradeFinished,
    Missions,
    Store
}



public struct NotificationReward
{
    public NotificationRewardsStruct[] rewards;
}

[Serializable]
public struct NotificationRewardsStruct
{
    public int seconds;
    public string id;
    public RewardType reward;
    public int amount;
    public string text;
}

public struct NotificationStruct
{
    public NotificationId id;
    public string text;
    public string title;
    public DateTime delay;
}

/// <summary>
/// Explicit values 0 to 10 keep stored numbers stable if members move. 0 is None.
/// </summary>
public enum NotificationTypes
{
    None = 0,
    Vehicles = 1,
    Missions = 2,
    Sales = 3,
    Upgrades = 4,
    Gifts = 5,
    Maintenance = 6,
    Legions = 7,
    Chat = 8,
    Fuel = 9,
    DailyRewards = 10
}

public enum NpcText
{
    First,
    Primary,
    Secondary,
    EnemySighted,
    Nuke,
    Final
}
public enum NumberType
{
	Generic,
	USD
}

enum ObjectType
{
    bullet,
    missile,
    homingMissile,
    grenade,
    lightBullet,
    lightMissile,
    waterSplash,
    shieldHit
}

[Serializable]
public struct ObscuredConsumable
{
    public ObscuredUInt id;
    public ObscuredULong expiration;
}
/// <summary>
/// A player owned vehicle.
/// </summary>
[Serializable]
public struct ObscuredPlayerVehicle
{
    /// <summary>
    /// Unlike PlayerVehicle, id is a number here and currentUpgrade an UpgradeType, where both are
    /// strings there. Converting between the two needs parsing one way and formatting the other;
    /// the other stats match by name.
    /// </summary>
    public ObscuredUInt id;
    public ObscuredUInt firePower;
    public ObscuredUInt supply;
    public ObscuredUInt hull;
    public ObscuredUInt engine;
    public ObscuredUInt mobility;
    public ObscuredUInt vipLevel;
    public UpgradeType currentUpgrade;
    public ObscuredULong currentUpgradeTime;
    public ulong battles;
}

/// <summary>
/// Obscured twin of ResultXpMultiplier with the same eight field names, including dobleKill. Keep
/// the two in step.
/// </summary>
public struct ObscuredResultXpMultiplier
{
    public ObscuredFloat fuel;
    public ObscuredFloat diamond;
    public ObscuredFloat dobleKill;
    public ObscuredFloat tripleKill;
    public ObscuredFloat megaKill;
    public ObscuredFloat kills;
    public ObscuredFloat suicide;
    public ObscuredFloat paybacks;
}
/// <summary>
/// Obscured counterpart of JsonReward, but id is a number here and a string there, so it has to be
/// parsed when values are copied across.
/// </summary>
public struct ObscuredReward
{
    public ObscuredUInt id;
    public ObscuredString instanceId;
}

/// <summary>
/// An index used across these five arrays must be in range for every one of them.
/// </summary>
public struct ObscuredVIPData
{
    public ObscuredInt[] extraFuel;
    public ObscuredFloat[] fuelSpeed;
    public ObscuredFloat[] extraMn;
    public ObscuredFloat[] extraDm;
    public ObscuredFloat[] upgradeSpeed;
}

public enum OnCheatAction
{
    none,
    quit,
    disconnect,
    restart
}

public enum OnSerializeRigidBody
{
    OnlyVelocity,
    OnlyAngularVelocity,
    All
}
public enum OnSerializeTransform
{
    OnlyPosition,
    OnlyRotation,
    OnlyScale,
    PositionAndRotation,
    All
}

public struct OpenMystery
{
    public uint mn;
    public uint dm;
    public uint amount;
    public ulong expiration;
    public TechJson tech;
    public string itemId;
    public string instanceId;
}
public enum OptionsCategory
{
    Settings,
    Account,
    Update,
    Cheats
}

public enum OwnershipOption
{
    Fixed,
    Takeover,
    Request
}

/// <summary>
/// Log level used by PhotonNetwork.logLevel.
/// </summary>
public enum PhotonLogLevel
{
    /// <summary>
    /// Critical errors are logged.
    /// </summary>
    ErrorsOnly,
    /// <summary>
    /// All game related actions are logged. For example: when players join or leave.
    /// </summary>
    Informational,
    /// <summary>
    /// This logs all messages coming in or being send (if you have the source code you can find out exactly what)
    /// </summary>
    /// <remarks>
    /// Not of use for typical PUN users but for extending the PUN Client.
    /// </remarks>
    Full
}

/// <summary>
/// Values follow member order, All 0 through AllBufferedViaServer 6, so a zero value targets All.
/// </summary>
public enum PhotonTargets
{
    /// <summary>
    /// Default value. Sends an RPC or updates value (PhotonView.synchronization) to all in the room.
    /// </summary>
    All,
    /// <summary>
    /// Sends to all in room but the sending client. Useful to run for effects (that are already playing on the sendig client).
    /// Less usable for property updates, except when property changes are sent via RPC instead of the regular view update.
    /// </summary>
    Others,
    /// <summary>
    /// Sends an RPC or updates value (PhotonView.synchronization) to the master client only.
    /// </summary>
    /// <remarks>
    /// Can be used to send something to the (current) master client and then run an RPC from master to others.
    /// The MasterClient by definition holds an authoritative state of the game: rule and turn processing, etc.
    /// This can also be used for master-only updates to properties. As example: Players can ask the master to set a card open and then all see this.
    /// </remarks>
    MasterClient,
    /// <summary>
    /// Sends an RPC or updates value (PhotonView.synchronization) to all in the room and all players entering the room later.
    /// </summary>
    /// <remarks>
    /// Buffered RPCs are not meant for many calls per second, as every call is being buffered and adds memory-use to the room.
    /// Any player entering the room will get all buffered RPCs, so it does not make sense for actions that are not of interest after some time.
    /// Buffered updates to PhotonView.sendTransform, Quaternion or PhotonView.Serialize (= OnPhotonSerializeView)
    /// via RPCs are done to ensure late joiners get the updates as well. Late joiners execute RPCs and get initial states for all these values
    /// but usually don't run past updates (to avoid the bandwidth costs).
    /// </remarks>
    AllBuffered,
    /// <summary>
    /// Buffered RPCs and property updates to all in the room but the sending client. Able to use PhotonNetwork.RemoveRPCs.
    /// </summary>
    OthersBuffered,
    /// <summary>
    /// Sends an RPC or updates value (PhotonView.synchronization) to all in the room, via the server.
    /// </summary>
    AllViaServer,                    // sends to all via server (so it's vetted and verifyable and logged)
    /// <summary>
    /// Sends an RPC (only - ineffective otherwise) to all in the room and stores them in the room cache for players entering later.
    /// </summary>
    AllBufferedViaServer             // sends to all via server (so it's vetted and verifyable and logged) and buffers
}

[Serializable]
public struct PickUpData
{
    public float mod;
    public float time;
}

public enum PickUpList
{
    bulletDelayMulti,
    damageMulti,
    shieldMulti,
    playerSpeedMulti,
    medkit,
    money,
    diamond,
    fuel,
    vip,
}
/// <summary>
/// Holds a PickUpData for each PickUpList member that comes before money. The field order here
/// differs from the enum's, so a field cannot be picked by the enum's number.
/// </summary>
public struct PickupsJson
{
    public PickUpData medkit;
    public PickUpData damageMulti;
    public PickUpData shieldMulti;
    public PickUpData playerSpeedMulti;
    public PickUpData bulletDelayMulti;
}


public enum Pivot
{
    up,
    middle,
    bottom,
    left,
    center,
    right
}

[Serializable]
public struct PlayerHPBonus
{
    public int[] bonus;
}

[Serializable]
public struct PlayerHonorItem
{
    public string i;
    public ulong v;
}

/// <summary>
/// Player information.
/// </summary>
struct PlayerInfo
{
    /// <summary>
    /// 0 is the decal id.
    /// </summary>
    public int decal;
    /// <summary>
    /// 1 is the number of hits taken.
    /// </summary>
    public int hits;
    /// <summary>
    /// 2 is the pattern id.
    /// </summary>
    public int pattern;
    /// <summary>
    /// 3 is the vehicle id.
    /// </summary>
    public int vehicle;
    /// <summary>
    /// 4 is the player's current division inside of my league.
    /// </summary>
    public int division;
    /// <summary>
    /// 5 is the amount of xp gained so far.
    /// </summary>
    public ulong xp;
    /// <summary>
    /// 6 is the amount of assisted kills.
    /// </summary>
    public ulong assists;
    /// <summary>
    /// 7 is the number of matches taken part of.
    /// </summary>
    public ulong battles;
    /// <summary>
    /// 8 is the name of the legion the player is part of.
    /// </summary>
    public string legion;
    /// <summary>
    /// 9 is the ID of the legion the player is part of.
    /// </summary>
    public string legionId;
    /// <summary>
    /// 10 is the number of deaths.
    /// </summary>
    public ulong deaths;
    /// <summary>
    /// 11 is the number of kills.
    /// </summary>
    public ulong kills;
    /// <summary>
    /// 12 is the amount of meters driven.
    /// </summary>
    public ulong distance;
    /// <summary>
    /// 13 is the player's name.
    /// </summary>
    public string name;
    /// <summary>
    /// 14 is the number of shots fired.
    /// </summary>
    public ulong shots;
    /// <summary>
    /// 15 is the player's signature.
    /// </summary>
    public string signature;
    /// <summary>
    /// 16 is the VP score.
    /// </summary>
    public ulong vp;
    /// <summary>
    /// 17 is the player's current League XP.
    /// </summary>
    public ulong leagueXP;
    /// <summary>
    /// 18 holds the player's vehicle data.
    /// </summary>
    public PlayerVehicle vehicleStats;
    /// <summary>
    /// 19 is the player's legion's simple badge.
    /// </summary>
    public int simpleBadge;
    /// <summary>
    /// 20 says whether the player is alive or not.
    /// </summary>
    public bool alive;
}

public struct PlayerInfoSmall
{
    public string name;
    public string country;
    public ulong xp;
    public bool error;
}

[Serializable]
public struct PlayerMissions
{
    public Mission Daily;
    public Mission Weekly;
}

/// <summary>
/// honor, honorItems and honorRewards have the same types as in GetHonorResponse, and missionsData
/// is a whole GetMissionsResponse. Changing those structs changes what this profile carries.
/// </summary>
public struct PlayerProfileData
{
    public bool noInfo;
    public string name;
    public string country;
    public string legion;
    public string legionId;
    public int legionRole;
    public string legionCountryCode;
    public int legionSimpleBadge;
    public string signature;
    public string[] claimedGifts;
    public int division;
    public bool isLeader;
    public bool firstJoin;
    public bool kicked;
    public ulong xp;
    public ulong leagueXP;
    public ulong battles;
    public ulong kills;
    public ulong deaths;
    public ulong assistedKills;
    public ulong shots;
    public ulong hits;
    public ulong drivenDistance;
    public uint mysteryCount;
    public uint wins;
    public bool hasMystery;
    public ulong money;
    public ulong diamond;
    /// <summary>
    /// A byte holds 0 to 255, so fuel and fuelMax cannot represent more than 255.
    /// </summary>
    public byte fuel;
    public ulong fuelRechargeTime;
    public byte fuelMax;
    public int activeDecal;
    public int activePattern;
    public uint activeVehicle;
    public int activeOffensive;
    public int activeDefensive;
    public PlayerVehicle[] vehicles;
    public Consumable[] decals;
    public Consumable[] patterns;
    public JsonReward[] rewards;
    public TechJson[] tech;
    public NotificationRewardsStruct[] deadRewards;
    public uint honor;
    public PlayerHonorItem[] honorItems;
    public HonorReward[] honorRewards;
    public DailyRewardResponse newDailyRewards;
    public GetMissionsResponse missionsData;
    public ulong fbInviteTime;
    public bool fbAlreadyRewarded;
    public int tutorialStep;
    public ulong vipTime;
    public ulong vp;
}

enum PlayerProgressType
{
    TotalBattles,
    ShotAccuracy,
    Deaths,
    AssistedKills,
    Kills,
    DistanceDriven,
    CriticalHit,
    ShotsFired
}

/// <summary>
/// The first five members share names and positions (0 to 4) with PickUpList. A cast between the
/// two enums by number matches only for those five.
/// </summary>
public enum PlayerState
{
    bulletDelayMulti,
    damageMulti,
    shieldMulti,
    playerSpeedMulti,
    medkit,
    hp33,
    hp66,
    empBurst,
    empAffect,
    small_medkit,
    respawn,
    respawnPro,
	debuffRadiation,
}

/// <summary>
/// String-typed counterpart of ObscuredPlayerVehicle, also held in PlayerProfileData. Keep field
/// names in step across the two.
/// </summary>
[Serializable]
public struct PlayerVehicle
{
    public string id;
    public uint firePower;
    public uint supply;
    public uint hull;
    public uint engine;
    public uint mobility;
    public uint vipLevel;
    public string currentUpgrade;
    public ulong currentUpgradeTime;
    public ulong battles;
}

[Serializable]
public struct PlayfabTime
{
    public ulong playfabTime;
}

public enum PopupContext
{
    player,
    legion
}
public enum PopupType
{
    None,
    ConnectionLost,
    NameUnavailable,
    GameIsFull,
    Inactive,
    EditNames,
    EditSignatures,
    FuelRefilled,
    WaitForUpgrade,
    LegionLeave,
    LegionRankUp,
    LeaveLegionMatch,
    QuitApp,
    QuitGame,
    QuitTeam,
    AppRate,
    AppReview,
    MyLeaguePromotion,
    Progress,
    DynamicText,
    NotificationPermission,
    StorePack,
    EditRoleConfirmation,
    AppReload,
    LinkDevice,
    IapReconnect,
    collectRewards
}


public enum Pos
{
    top,
    bottom,
    letf,
    right
}

/// <summary>
/// pos, rot and scale are separate lists. When entry i of each describes one placement, all three
/// must have the same count.
/// </summary>
[Serializable]
public struct PrefabInfo
{
    public GameObject prefab;
    public List<Vector3> pos;
    public List<Quaternion> rot;
    public List<Vector3> scale;
}

public enum ProgressType
{
    MyLeague,
    Rank,
    Lvl
}

public enum PropState
{
    normal,
    halfHp,
    weakHit,
    strongHit,
    onFire,
    ranOver,
    dead,
    ranOverOnFire
}

[Serializable]
public struct PropStateStruct
{
    public PropState state;
    public GameObject[] turnOff;
    public GameObject[] turnOn;
    public float destroyTime;
}

/// <summary>
/// [Flags] lets members combine by bitwise OR, so GameAndActor is Game | Actor, 1 | 2 = 3. A new
/// flag needs an unused power of two (4, 8, up to 128 in a byte) for combinations to stay distinct.
/// None = 0 is what a test like (value &amp; Game) gives when Game is absent.
/// </summary>
[Flags]
public enum PropertyTypeFlag : byte
{
    None = 0,

    /// <summary>Only Game-Properties are updated.</summary>
    Game = 1,

    /// <summary>Only Actor-Properties (of this room's actors) are updated.</summary>
    Actor = 2,

    /// <summary>All properties are updated.</summary>
    GameAndActor = Game | Actor,
}

[Serializable]
public struct PulledInfo
{
    public ulong playfabTime;
    public string legion;
    public string legionId;
    public bool isLeader;
    public int legionRole;
    public int simpleBadge;
    public int backendVersion;
    public bool kicked;
}

/// <summary>
/// Explicit values keep none 0, miniMap 1 and indicators 2 fixed regardless of member order.
/// </summary>
public enum RadarMode
{
    none = 0,
    miniMap = 1,
    indicators = 2
}

public struct RandomModeOption
{
    public MatchType matchType;
    public int eventId;
    public string map;
}


/// <summary>
/// Others is 0, so an unset ReceiverGroup sends to the other players only.
/// </summary>
public enum ReceiverGroup : byte
{
    /// <summary>
    /// Default value. Sends to all other players.
    /// </summary>
    Others,
    /// <summary>
    /// Sends to all players in this room, including this client (the sender).
    /// </summary>
    All,
    /// <summary>
    /// Sends only to the server's Master Client.
    /// </summary>
    MasterClient,
}

public enum ResultRowType
{
    kills,
    paybacks,
    streaks,
    suicides,
    total
}

[Serializable]
public struct ResultXpMultiplier
{
    public float fuel;
    public float diamond;
    public float dobleKill;
    public float tripleKill;
    public float megaKill;
    public float kills;
    public float suicide;
    public float paybacks;
}
