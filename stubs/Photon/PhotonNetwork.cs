// Stand-in for Photon PUN classic (PhotonNetwork): a loopback server in memory for this one client: connection,
// lobbies and rooms, players, master client, and PUN's callbacks sent by name on the next frame.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public static partial class PhotonNetwork
{
    enum State { Disconnected, Connecting, Connected }

    public const int MAX_VIEW_IDS = 1000;
    const int ServerClockStartMs = 1000000;

    static State state;
    static bool offline, clockSynced;
    static TypedLobby currentLobby, lastLobby;
    static Room currentRoom;
    static string lastRoomName;
    static int roomCounter;
    static readonly List<Room> rooms = new List<Room>();
    static readonly Queue<Action> pending = new Queue<Action>();
    static Handler handler;

    public static bool autoJoinLobby = true;
    public static PhotonPlayer player { get; private set; } = new PhotonPlayer(1, string.Empty);

    // Host/test extras.
    public static int ping = 50;
    public static DisconnectCause? nextConnectFailure;
    public static readonly HashSet<CloudRegionCode> unreachableRegions = new HashSet<CloudRegionCode>();

    public static bool connected { get { return offline || state == State.Connected; } }
    public static bool connecting { get { return !offline && state == State.Connecting; } }
    public static bool inRoom { get { return currentRoom != null; } }
    public static Room room { get { return currentRoom; } }
    public static PhotonPlayer masterClient { get { return currentRoom != null ? currentRoom.Master : (offline ? player : null); } }
    public static bool isMasterClient { get { return offline || (currentRoom != null && currentRoom.masterId == player.ID); } }

    public static PhotonPlayer[] playerList { get { return currentRoom == null ? new[] { player } : currentRoom.players.ToArray(); } }

    public static int ServerTimestamp
    {
        get
        {
            if (offline) return (int)(Time.time * 1000f);
            return clockSynced ? ServerClockStartMs + (int)(Time.realtimeSinceStartup * 1000f) : 0;
        }
    }

    public static double time { get { return offline ? Time.time : (uint)ServerTimestamp / 1000.0; } }

    /// <summary>
    /// Returns the settable ping field, 50 after ResetLoopback, where PUN reports the measured
    /// round-trip time to the server.
    /// </summary>
    public static int GetPing() { return ping; }

    static float Now { get { return Time.realtimeSinceStartup; } }

    public static bool offlineMode
    {
        get { return offline; }
        set
        {
            if (value == offline) return;
            if (value && state != State.Disconnected) { Debug.LogError("Can't start OFFLINE mode while connected!"); return; }
            if (!value && currentRoom != null) LeaveRoomLocal(false);
            offline = value;
            currentLobby = null;
            Notify(value ? "OnConnectedToMaster" : "OnDisconnectedFromPhoton");
        }
    }

    // ---- connection ----

    public static bool ConnectToRegion(CloudRegionCode region, string gameVersion)
    {
        // gameVersion goes unread here, so clients of any version meet in the same rooms, whereas
        // PUN keeps players of different game versions apart.
        if (offline || state != State.Disconnected || region == CloudRegionCode.none || unreachableRegions.Contains(region)) return false;
        state = State.Connecting;
        Enqueue(() => FinishConnect(null));
        return true;
    }

    public static bool ReconnectAndRejoin()
    {
        if (offline || state != State.Disconnected || lastRoomName == null) return false;
        state = State.Connecting;
        string name = lastRoomName;
        Enqueue(() => FinishConnect(name));
        return true;
    }

    static void FinishConnect(string rejoinRoom)
    {
        if (state != State.Connecting) return;
        if (nextConnectFailure.HasValue)
        {
            var cause = nextConnectFailure.Value;
            nextConnectFailure = null;
            state = State.Disconnected;
            Send("OnFailedToConnectToPhoton", cause);
            return;
        }
        state = State.Connected;
        clockSynced = true;
        if (rejoinRoom != null) RejoinNow(rejoinRoom);
        else BackToMaster();
    }

    static void BackToMaster()
    {
        if (autoJoinLobby) EnterLobby(lastLobby ?? TypedLobby.Default);
        else Send("OnConnectedToMaster");
    }

    public static void Disconnect()
    {
        if (offline) { offlineMode = false; return; }
        if (state == State.Disconnected) return;
        GoOffline();
        Notify("OnDisconnectedFromPhoton");
    }

    // Host extra: the connection drops (OnConnectionFail, then OnDisconnectedFromPhoton); the room keeps us as inactive.
    public static void DropConnection(DisconnectCause cause = DisconnectCause.DisconnectByServerTimeout)
    {
        if (offline || state == State.Disconnected) return;
        GoOffline();
        Enqueue(() => { Send("OnConnectionFail", cause); Send("OnDisconnectedFromPhoton"); });
    }

    static void GoOffline()
    {
        if (currentRoom != null) LeaveRoomLocal(true);
        currentLobby = null;
        state = State.Disconnected;
    }

    public static void SendOutgoingCommands() { Flush(); }

    // ---- lobby and rooms ----

    static bool CanMatchmake { get { return currentRoom == null && (offline || state == State.Connected); } }

    public static bool JoinLobby(TypedLobby typedLobby)
    {
        if (!CanMatchmake) return false;
        var l = typedLobby ?? TypedLobby.Default;
        Enqueue(() => { if (CanMatchmake) EnterLobby(l); });
        return true;
    }

    static void EnterLobby(TypedLobby l)
    {
        currentLobby = lastLobby = l;
        Send("OnJoinedLobby");
    }

    static TypedLobby LobbyFor(TypedLobby l) { return l ?? currentLobby ?? TypedLobby.Default; }

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (!CanMatchmake) return false;
        var options = roomOptions ?? new RoomOptions();
        var l = LobbyFor(typedLobby);
        Enqueue(() =>
        {
            if (!CanMatchmake) return;
            if (offline) { JoinOfflineRoom(roomName, options, true); return; }
            Purge();
            // An empty name becomes room-1, room-2 and so on, from a counter shared with
            // AddLobbyRoom, where the Photon server would assign a generated unique name.
            var r = new Room(string.IsNullOrEmpty(roomName) ? "room-" + (++roomCounter) : roomName, options, l);
            rooms.Add(r);
            Join(r, true, false);
        });
        return true;
    }

    public static bool ReJoinRoom(string roomName)
    {
        if (!CanMatchmake || string.IsNullOrEmpty(roomName)) return false;
        Enqueue(() =>
        {
            if (!CanMatchmake) return;
            if (offline) JoinOfflineRoom(roomName, new RoomOptions(), false);
            else RejoinNow(roomName);
        });
        return true;
    }

    static void RejoinNow(string roomName)
    {
        Purge();
        var r = rooms.Find(x => x.Name == roomName);
        string msg = r == null ? "Game does not exist" : !CanRejoin(r) ? "Rejoin failed: the player is not an inactive member of the room" : null;
        if (msg != null) Send("OnPhotonJoinRoomFailed", (object)new object[] { (short)(r == null ? 32758 : 32748), msg });
        else Join(r, false, true);
    }

    // expectedCustomRoomProperties and matchingType go unread (the game passes null and FillRoom): the oldest match is joined.
    public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers, MatchmakingMode matchingType,
        TypedLobby typedLobby, string sqlLobbyFilter)
    {
        if (!CanMatchmake) return false;
        var l = LobbyFor(typedLobby);
        Enqueue(() =>
        {
            if (!CanMatchmake) return;
            if (offline) { JoinOfflineRoom(null, new RoomOptions(), false); return; }
            Purge();
            Func<Func<string, object>, bool?> filter = null;
            if (l.Type == LobbyType.SqlLobby && !string.IsNullOrEmpty(sqlLobbyFilter))
            {
                try { filter = LobbyFilter.Parse(sqlLobbyFilter); }
                catch (FormatException e)
                {
                    Send("OnPhotonRandomJoinFailed", (object)new object[] { (short)-2, "SQL filter error: " + e.Message });
                    return;
                }
            }
            var found = rooms.FindAll(r => l.Same(r.lobby) && r.IsOpen && r.IsVisible && !r.IsFull
                && (expectedMaxPlayers == 0 || r.MaxPlayers == expectedMaxPlayers)
                && (filter == null || filter(r.LobbyValue) == true));
            if (found.Count == 0)
            {
                Send("OnPhotonRandomJoinFailed", (object)new object[] { (short)32760, "No match found" });
                return;
            }
            Join(found[0], false, false);
        });
        return true;
    }

    static void JoinOfflineRoom(string name, RoomOptions options, bool created)
    {
        var r = new Room(name ?? "offline room", options, TypedLobby.Default) { offline = true };
        Join(r, created, false);
    }

    static void Join(Room r, bool created, bool rejoin)
    {
        player.ID = rejoin ? r.localId : r.nextActor++;
        r.localId = player.ID;
        r.localLeftAt = -1f;
        r.emptySince = -1f;
        r.players.Add(player);
        r.players.Sort((a, b) => a.ID.CompareTo(b.ID));
        if (created) r.masterId = player.ID;
        else r.PickMaster();
        currentRoom = r;
        currentLobby = null;
        if (!r.offline) lastRoomName = r.Name;
        if (created) Send("OnCreatedRoom");
        Send("OnJoinedRoom");
        if (r.cache.Count > 0 || r.buffered.Count > 0) Enqueue(() => RestoreCache(r));
    }

    // Our side of leaving: the room's objects go away locally; the room keeps our slot while PlayerTtl allows.
    static void LeaveRoomLocal(bool becomeInactive)
    {
        var r = currentRoom;
        currentRoom = null;
        foreach (var inst in r.cache) DestroyLocal(inst);
        r.players.Remove(player);
        if (becomeInactive && r.PlayerTtl != 0)
        {
            r.localLeftAt = Now;
        }
        else
        {
            int me = r.localId;
            r.localId = 0;
            r.cache.RemoveAll(i => i.ownerId == me);
            r.buffered.RemoveAll(b => b.senderId == me);
        }
        r.PickMaster();
        if (r.players.Count == 0) r.emptySince = Now;
    }

    static bool CanRejoin(Room r)
    {
        if (r.localId == 0 || r.localLeftAt < 0f) return false;
        return r.PlayerTtl < 0 || (Now - r.localLeftAt) * 1000f <= r.PlayerTtl;
    }

    // Rooms left empty by us expire after EmptyRoomTtl (plus PlayerTtl while our slot is kept).
    static void Purge()
    {
        rooms.RemoveAll(r =>
        {
            if (r == currentRoom || r.emptySince < 0f || r.players.Count > 0) return false;
            float ttl = r.EmptyRoomTtl;
            if (r.localId != 0) { if (r.PlayerTtl < 0) return false; ttl += r.PlayerTtl; }
            return (Now - r.emptySince) * 1000f > ttl;
        });
    }

    internal static PhotonPlayer FindPlayer(int id)
    {
        if (currentRoom == null) return id == player.ID ? player : null;
        return currentRoom.players.Find(p => p.ID == id);
    }

    public static bool SetMasterClient(PhotonPlayer masterClientPlayer)
    {
        if (currentRoom == null || offline || masterClientPlayer == null) return false;
        var r = currentRoom;
        Enqueue(() =>
        {
            if (currentRoom != r || !r.players.Contains(masterClientPlayer)) return;
            r.masterId = masterClientPlayer.ID;
            Send("OnMasterClientSwitched", masterClientPlayer);
        });
        return true;
    }

    // Master only: the kicked client leaves the room; kicking ourselves, we leave for good and go back to the master server.
    public static bool CloseConnection(PhotonPlayer kickPlayer)
    {
        if (currentRoom == null || offline || kickPlayer == null) return false;
        if (!isMasterClient) { Debug.LogError("CloseConnection: Only the masterclient can kick another player."); return false; }
        var r = currentRoom;
        Enqueue(() =>
        {
            if (currentRoom != r) return;
            if (kickPlayer != player) { RemoveRemotePlayer(kickPlayer); return; }
            LeaveRoomLocal(false);
            Enqueue(() => { Send("OnLeftRoom"); if (state == State.Connected) BackToMaster(); });
        });
        return true;
    }

    // ---- host/test extras: other clients and seeded rooms ----

    public static Room AddLobbyRoom(string roomName, RoomOptions options, TypedLobby typedLobby = null, params string[] playerNames)
    {
        var r = new Room(string.IsNullOrEmpty(roomName) ? "room-" + (++roomCounter) : roomName, options ?? new RoomOptions(), typedLobby ?? TypedLobby.Default);
        foreach (var n in playerNames) r.AddPlayer(n, null);
        rooms.Add(r);
        return r;
    }

    public static PhotonPlayer AddRemotePlayer(string nickName, Hashtable properties = null)
    {
        if (currentRoom == null || currentRoom.offline) throw new InvalidOperationException("AddRemotePlayer needs an online room.");
        var p = currentRoom.AddPlayer(nickName, properties);
        Notify("OnPhotonPlayerConnected", p);
        return p;
    }

    public static void RemoveRemotePlayer(PhotonPlayer otherPlayer)
    {
        var r = currentRoom;
        if (r == null || otherPlayer == null || otherPlayer == player || !r.players.Contains(otherPlayer)) return;
        r.players.Remove(otherPlayer);
        foreach (var inst in r.cache.FindAll(i => i.ownerId == otherPlayer.ID)) { r.cache.Remove(inst); DestroyLocal(inst); }
        r.buffered.RemoveAll(b => b.senderId == otherPlayer.ID);
        bool switched = r.PickMaster();
        var master = r.Master;
        Enqueue(() =>
        {
            if (switched) Send("OnMasterClientSwitched", master);
            Send("OnPhotonPlayerDisconnected", otherPlayer);
        });
    }

    // Clears the whole loopback (server rooms, connection, queues) for a fresh test.
    public static void ResetLoopback()
    {
        state = State.Disconnected;
        offline = clockSynced = false;
        currentLobby = lastLobby = null;
        currentRoom = null;
        lastRoomName = null;
        roomCounter = 0;
        rooms.Clear();
        pending.Clear();
        outgoing.Clear();
        sentRpcs.Clear();
        lastViewSubId.Clear();
        lastSerializeTime = -1f;
        PhotonView.ClearRegistry();
        player = new PhotonPlayer(1, string.Empty);
        autoJoinLobby = true;
        ping = 50;
        nextConnectFailure = null;
        unreachableRegions.Clear();
        if (handler != null) UnityEngine.Object.Destroy(handler.gameObject);
        handler = null;
    }

    // ---- properties helpers ----

    internal static void Merge(Hashtable target, Hashtable changes)
    {
        foreach (var kv in changes)
        {
            if (kv.Value == null) target.Remove(kv.Key);
            else target[kv.Key] = kv.Value;
        }
    }

    internal static bool Matches(Hashtable current, Hashtable expected)
    {
        if (expected == null) return true;
        foreach (var kv in expected) if (!Equals(current[kv.Key], kv.Value)) return false;
        return true;
    }

    // ---- callbacks and the frame handler ----

    internal sealed class Handler : UnityEngine.MonoBehaviour
    {
        void Update() { Tick(); }
    }

    internal static void EnsureHandler()
    {
        if (handler != null) return;
        var go = new GameObject("PhotonMono");
        go.hideFlags = HideFlags.HideInHierarchy;
        handler = go.AddComponent<Handler>();
        UnityEngine.Object.DontDestroyOnLoad(go);
    }

    static void Enqueue(Action action)
    {
        EnsureHandler();
        pending.Enqueue(action);
    }

    // Sends a callback by name to every MonoBehaviour on the next frame.
    internal static void Notify(string methodName, params object[] args) { Enqueue(() => Send(methodName, args)); }

    static void Tick()
    {
        for (int n = pending.Count; n > 0 && pending.Count > 0; n--) pending.Dequeue()();
        RunViewUpdate();
        Flush();
    }

    static void Send(string methodName, params object[] args)
    {
        foreach (var mb in UnityEngine.Object.FindObjectsOfType<UnityEngine.MonoBehaviour>())
            if (mb != null) Call(mb, methodName, args);
    }

    static readonly Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();
    const BindingFlags AllInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    // Calls the named method (private included, most derived first) when its parameters take these arguments.
    static void Call(object target, string methodName, object[] args)
    {
        var type = target.GetType();
        string key = type.FullName + ":" + methodName + ":" + args.Length;
        MethodInfo mi;
        if (!methodCache.TryGetValue(key, out mi))
        {
            for (var t = type; t != null && mi == null; t = t.BaseType)
                foreach (var m in t.GetMethods(AllInstance))
                    if (m.Name == methodName && m.GetParameters().Length == args.Length) { mi = m; break; }
            methodCache[key] = mi;
        }
        if (mi != null && Fits(mi.GetParameters(), args)) Invoke(mi, target, args);
    }

    static bool Fits(ParameterInfo[] ps, object[] args)
    {
        for (int i = 0; i < args.Length; i++)
        {
            var pt = ps[i].ParameterType;
            if (args[i] == null ? pt.IsValueType && Nullable.GetUnderlyingType(pt) == null : !pt.IsInstanceOfType(args[i])) return false;
        }
        return true;
    }

    static void Invoke(MethodInfo mi, object target, object[] args)
    {
        try { mi.Invoke(target, args); }
        catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
    }
}
