// Stand-in for Photon PUN classic: players, rooms, options, lobbies, streams and enums of the loopback server.
using System;
using System.Collections.Generic;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public enum CloudRegionCode { eu = 0, us = 1, asia = 2, jp = 3, none = 4, au = 5, usw = 6, sa = 7, cae = 8, kr = 9, @in = 10, ru = 11, rue = 12 }

/// <summary>
/// Only three of PUN's disconnect causes are defined here.
/// </summary>
public enum DisconnectCause { ExceptionOnConnect = 1023, DisconnectByClientTimeout = 1040, DisconnectByServerTimeout = 1041 }

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

public class TypedLobby
{
    public static readonly TypedLobby Default = new TypedLobby();
    public string Name;
    public LobbyType Type;

    public TypedLobby() { Name = string.Empty; Type = LobbyType.Default; }
    public TypedLobby(string name, LobbyType type) { Name = name; Type = type; }

    internal bool Same(TypedLobby other) { return other != null && (Name ?? "") == (other.Name ?? "") && Type == other.Type; }
}

public class RoomOptions
{
    public bool IsVisible = true;
    public bool IsOpen = true;
    public byte MaxPlayers;
    public int PlayerTtl;
    public int EmptyRoomTtl;
    public Hashtable CustomRoomProperties;
    public string[] CustomRoomPropertiesForLobby = new string[0];
}

public class PhotonPlayer
{
    public int ID { get; internal set; }
    /// <summary>
    /// Setting NickName only changes this object; in PUN, setting it on the local player also sends
    /// the new name to the room.
    /// </summary>
    public string NickName { get; set; }
    // Players leave the room's list when they go (our own kept slot lives on the room): none reads as inactive.
    public bool IsInactive { get { return false; } }
    public Hashtable CustomProperties { get; internal set; }

    public PhotonPlayer(int actorID, string name)
    {
        ID = actorID;
        NickName = name;
        CustomProperties = new Hashtable();
    }

    /// <summary>
    /// The webForward argument is ignored here, whereas PUN passes it on so the change is forwarded
    /// to the app's webhooks.
    /// </summary>
    public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
    {
        if (propertiesToSet == null || !PhotonNetwork.Matches(CustomProperties, expectedValues)) return;
        PhotonNetwork.Merge(CustomProperties, propertiesToSet);
        if (PhotonNetwork.inRoom) PhotonNetwork.Notify("OnPhotonPlayerPropertiesChanged", (object)new object[] { this, propertiesToSet });
    }

    public static PhotonPlayer Find(int ID) { return PhotonNetwork.FindPlayer(ID); }
}

public class Room
{
    internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
    internal readonly List<PhotonNetwork.NetInst> cache = new List<PhotonNetwork.NetInst>();
    internal readonly List<PhotonNetwork.BufferedRpc> buffered = new List<PhotonNetwork.BufferedRpc>();
    internal readonly TypedLobby lobby;
    internal bool offline;
    internal int masterId, nextActor = 1, localId;
    internal float emptySince = -1f, localLeftAt = -1f;

    internal Room(string name, RoomOptions options, TypedLobby lobby)
    {
        Name = name;
        this.lobby = lobby;
        IsOpen = options.IsOpen;
        IsVisible = options.IsVisible;
        MaxPlayers = options.MaxPlayers;
        PlayerTtl = options.PlayerTtl;
        EmptyRoomTtl = options.EmptyRoomTtl;
        CustomProperties = new Hashtable();
        if (options.CustomRoomProperties != null) PhotonNetwork.Merge(CustomProperties, options.CustomRoomProperties);
        PropertiesListedInLobby = options.CustomRoomPropertiesForLobby ?? new string[0];
    }

    public string Name { get; private set; }
    /// <summary>
    /// IsOpen, IsVisible and MaxPlayers here only store the value, whereas in PUN their setters
    /// also send the change to the server for the other clients and matchmaking.
    /// </summary>
    public bool IsOpen { get; set; }
    public bool IsVisible { get; set; }
    public byte MaxPlayers { get; set; }
    public int PlayerTtl { get; set; }
    public int EmptyRoomTtl { get; set; }
    public int PlayerCount { get { return players.Count; } }
    public string[] PropertiesListedInLobby { get; private set; }
    public Hashtable CustomProperties { get; private set; }

    public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
    {
        if (propertiesToSet == null || !PhotonNetwork.Matches(CustomProperties, expectedValues)) return;
        PhotonNetwork.Merge(CustomProperties, propertiesToSet);
        if (PhotonNetwork.room == this) PhotonNetwork.Notify("OnPhotonCustomRoomPropertiesChanged", propertiesToSet);
    }

    internal bool IsFull { get { return MaxPlayers != 0 && players.Count >= MaxPlayers; } }
    internal PhotonPlayer Master { get { return players.Find(p => p.ID == masterId); } }

    internal PhotonPlayer AddPlayer(string nickName, Hashtable properties)
    {
        var p = new PhotonPlayer(nextActor++, nickName);
        if (properties != null) PhotonNetwork.Merge(p.CustomProperties, properties);
        players.Add(p);
        PickMaster();
        return p;
    }

    // Keeps the master while in the room, else hands it to the player with the lowest id (0 if none).
    internal bool PickMaster()
    {
        if (Master != null) return false;
        int old = masterId;
        masterId = 0;
        foreach (var p in players) if (masterId == 0 || p.ID < masterId) masterId = p.ID;
        return masterId != old && masterId != 0;
    }

    // Lobby view of a property: only the keys listed for the lobby are visible to matchmaking.
    internal object LobbyValue(string key)
    {
        return Array.IndexOf(PropertiesListedInLobby, key) >= 0 ? CustomProperties[key] : null;
    }
}

public class PhotonStream
{
    readonly bool write;
    readonly List<object> data;
    int index;

    public PhotonStream(bool write, object[] incomingData)
    {
        this.write = write;
        data = incomingData == null ? new List<object>() : new List<object>(incomingData);
    }

    public bool isWriting { get { return write; } }

    // Writes the value, or reads the next one into it, in the same order on both sides.
    public void Serialize<T>(ref T value)
    {
        if (write) data.Add(value);
        else if (index < data.Count) value = (T)data[index++];
    }

    public object[] ToArray() { return data.ToArray(); }
}

public struct PhotonMessageInfo
{
    readonly int timeInt;

    public PhotonMessageInfo(int timestamp) { timeInt = timestamp; }

    public double timestamp { get { return (uint)timeInt / 1000.0; } }
}
