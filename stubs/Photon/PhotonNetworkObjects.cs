// Stand-in for Photon PUN classic (PhotonNetwork): networked objects, view ids, RPCs and OnPhotonSerializeView.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static partial class PhotonNetwork
{
    internal sealed class NetInst
    {
        public string prefabName;
        public Vector3 position;
        public Quaternion rotation;
        public object[] data;
        public int ownerId;
        public int[] viewIds;
        public GameObject go;
    }

    internal sealed class BufferedRpc
    {
        public int viewId, senderId;
        public string method;
        public object[] args;
    }

    // Host extra: an RPC that went to other clients.
    public sealed class SentRpc
    {
        public int viewID;
        public string methodName;
        public PhotonPlayer targetPlayer;
        public object[] args;
    }

    public static readonly List<SentRpc> sentRpcs = new List<SentRpc>();
    static readonly List<SentRpc> outgoing = new List<SentRpc>();
    static readonly Dictionary<int, int> lastViewSubId = new Dictionary<int, int>();
    static float lastSerializeTime = -1f;
    const int SendRateOnSerialize = 10;

    // ---- instantiation ----

    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data)
    {
        // The group argument is dropped here, as in InstantiateSceneObject, where PUN sends the
        // instantiation in that interest group.
        return NetInstantiate(prefabName, position, rotation, data, player.ID);
    }

    public static GameObject InstantiateSceneObject(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data)
    {
        if (currentRoom != null && !isMasterClient)
        {
            Debug.LogError("Failed to InstantiateSceneObject prefab: " + prefabName + ". Client is not the MasterClient in this room.");
            return null;
        }
        return NetInstantiate(prefabName, position, rotation, data, 0);
    }

    // Host extra: an object that a remote player instantiated arrives here.
    public static GameObject InstantiateRemote(PhotonPlayer owner, string prefabName, Vector3 position, Quaternion rotation, object[] data)
    {
        return NetInstantiate(prefabName, position, rotation, data, owner.ID);
    }

    static GameObject NetInstantiate(string prefabName, Vector3 position, Quaternion rotation, object[] data, int ownerId)
    {
        if (currentRoom == null)
        {
            Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room.");
            return null;
        }
        var inst = new NetInst { prefabName = prefabName, position = position, rotation = rotation, data = data, ownerId = ownerId };
        var go = Spawn(inst);
        if (go != null) currentRoom.cache.Add(inst);
        return go;
    }

    // Clones the prefab inactive so ids, owner and instantiationData are set before Awake runs.
    static GameObject Spawn(NetInst inst)
    {
        var prefab = Resources.Load<GameObject>(inst.prefabName);
        if (prefab == null)
        {
            Debug.LogError("Failed to Instantiate prefab: " + inst.prefabName + ". Verify the Prefab is in a Resources folder.");
            return null;
        }
        if (prefab.GetComponent<PhotonView>() == null)
        {
            Debug.LogError("Failed to Instantiate prefab: " + inst.prefabName + ". Prefab must have a PhotonView component.");
            return null;
        }
        bool wasActive = prefab.activeSelf;
        prefab.SetActive(false);
        var go = UnityEngine.Object.Instantiate(prefab, inst.position, inst.rotation);
        prefab.SetActive(wasActive);
        var views = go.GetComponentsInChildren<PhotonView>(true);
        if (inst.viewIds == null)
        {
            inst.viewIds = new int[views.Length];
            for (int i = 0; i < views.Length; i++) inst.viewIds[i] = AllocateViewID(inst.ownerId);
        }
        for (int i = 0; i < views.Length && i < inst.viewIds.Length; i++)
        {
            views[i].ownerId = inst.ownerId;
            views[i].instantiationData = inst.data;
            views[i].inst = inst;
            views[i].viewID = inst.viewIds[i];
        }
        inst.go = go;
        go.SetActive(wasActive);
        return go;
    }

    // Next free id in the owner's range (owner * 1000 + 1..999; scene objects use owner 0).
    internal static int AllocateViewID(int ownerId)
    {
        int n;
        lastViewSubId.TryGetValue(ownerId, out n);
        for (int tries = 0; tries < MAX_VIEW_IDS - 1; tries++)
        {
            n = n % (MAX_VIEW_IDS - 1) + 1;
            int id = ownerId * MAX_VIEW_IDS + n;
            if (PhotonView.Find(id) == null && (currentRoom == null || !currentRoom.cache.Exists(i => i.viewIds != null && Array.IndexOf(i.viewIds, id) >= 0)))
            {
                lastViewSubId[ownerId] = n;
                return id;
            }
        }
        throw new InvalidOperationException("No free view id left for owner " + ownerId);
    }

    // Rejoining: cached instantiations come back with their ids, then the buffered RPCs run again.
    static void RestoreCache(Room r)
    {
        if (currentRoom != r) return;
        foreach (var inst in r.cache.ToArray()) if (inst.go == null) Spawn(inst);
        foreach (var b in r.buffered.ToArray())
        {
            var view = PhotonView.Find(b.viewId);
            if (view != null) Execute(view, b.method, b.args);
        }
    }

    static void DestroyLocal(NetInst inst)
    {
        if (inst.go == null) return;
        foreach (var v in inst.go.GetComponentsInChildren<PhotonView>(true)) v.Unregister();
        UnityEngine.Object.Destroy(inst.go);
        inst.go = null;
    }

    public static void Destroy(PhotonView targetView)
    {
        if (targetView != null) Destroy(targetView.gameObject);
    }

    public static void Destroy(GameObject targetGo)
    {
        if (targetGo == null) return;
        var views = targetGo.GetComponentsInChildren<PhotonView>(true);
        if (views.Length == 0) { Debug.LogError("Failed to 'network-remove' GameObject because has no PhotonView components: " + targetGo); return; }
        var v0 = views[0];
        if (currentRoom != null)
        {
            if (!v0.isMine) { Debug.LogError("Failed to 'network-remove' GameObject. Client is neither owner nor masterClient taking over for owner who left: " + v0); return; }
            if (v0.inst == null) { Debug.LogError("Failed to 'network-remove' GameObject because it is missing a valid InstantiationId on view: " + v0); return; }
            currentRoom.cache.Remove(v0.inst);
            var ids = new HashSet<int>();
            foreach (var v in views) ids.Add(v.viewID);
            currentRoom.buffered.RemoveAll(b => ids.Contains(b.viewId));
        }
        foreach (var v in views) v.Unregister();
        if (v0.inst != null) v0.inst.go = null;
        UnityEngine.Object.Destroy(targetGo);
    }

    // Master only: removes every networked object of the room.
    public static void DestroyAll()
    {
        if (!isMasterClient) { Debug.LogError("Couldn't call DestroyAll() as only the master client is allowed to call this."); return; }
        if (currentRoom == null) return;
        foreach (var inst in currentRoom.cache) DestroyLocal(inst);
        currentRoom.cache.Clear();
        currentRoom.buffered.Clear();
    }

    // ---- RPCs ----

    internal static void RPC(PhotonView view, string methodName, PhotonTargets target, PhotonPlayer targetPlayer, object[] args)
    {
        if (currentRoom == null)
        {
            Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + methodName + "\" gets executed locally only, if at all.");
            return;
        }
        if (view.viewID < 1) { Debug.LogError("Illegal view ID:" + view.viewID + " method: " + methodName + " GO:" + view.gameObject.name); return; }
        args = args ?? new object[0];
        if (targetPlayer != null)
        {
            if (targetPlayer == player) ViaServer(view, methodName, args);
            else Outgoing(view, methodName, targetPlayer, args);
            return;
        }
        if (target == PhotonTargets.AllBuffered || target == PhotonTargets.OthersBuffered || target == PhotonTargets.AllBufferedViaServer)
            currentRoom.buffered.Add(new BufferedRpc { viewId = view.viewID, senderId = player.ID, method = methodName, args = args });
        switch (target)
        {
            case PhotonTargets.All:
            case PhotonTargets.AllBuffered:
                Execute(view, methodName, args);
                Outgoing(view, methodName, null, args);
                break;
            case PhotonTargets.AllViaServer:
            case PhotonTargets.AllBufferedViaServer:
                ViaServer(view, methodName, args);
                Outgoing(view, methodName, null, args);
                break;
            case PhotonTargets.MasterClient:
                if (isMasterClient) ViaServer(view, methodName, args);
                else Outgoing(view, methodName, null, args);
                break;
            default:
                Outgoing(view, methodName, null, args);
                break;
        }
    }

    static void ViaServer(PhotonView view, string methodName, object[] args)
    {
        var r = currentRoom;
        Enqueue(() => { if (view != null && currentRoom == r) Execute(view, methodName, args); });
    }

    static void Outgoing(PhotonView view, string methodName, PhotonPlayer targetPlayer, object[] args)
    {
        if (!currentRoom.offline)
            outgoing.Add(new SentRpc { viewID = view.viewID, methodName = methodName, targetPlayer = targetPlayer, args = args });
    }

    static void Flush()
    {
        sentRpcs.AddRange(outgoing);
        outgoing.Clear();
    }

    // Host extra: an RPC from another client arrives for this view (no RPC of the game asks who sent it).
    public static void ReceiveRpc(PhotonView view, string methodName, params object[] args)
    {
        Execute(view, methodName, args ?? new object[0]);
    }

    static readonly Dictionary<string, List<MethodInfo>> rpcCache = new Dictionary<string, List<MethodInfo>>();

    // Runs the [PunRPC] methods of that name on the view's GameObject whose parameters take the arguments.
    static void Execute(PhotonView view, string methodName, object[] args)
    {
        int found = 0;
        foreach (var mb in view.GetComponents<UnityEngine.MonoBehaviour>())
        {
            if (mb == null) continue;
            foreach (var mi in RpcMethods(mb.GetType(), methodName))
            {
                var ps = mi.GetParameters();
                if (ps.Length != args.Length || !Fits(ps, args)) continue;
                found++;
                Invoke(mi, mb, args);
            }
        }
        if (found == 0)
        {
            var types = new string[args.Length];
            for (int i = 0; i < args.Length; i++) types[i] = args[i] == null ? "null" : args[i].GetType().Name;
            Debug.LogError("PhotonView with ID " + view.viewID + " has no method \"" + methodName + "\" marked with the [PunRPC] property that takes (" + string.Join(", ", types) + ")");
        }
    }

    static List<MethodInfo> RpcMethods(Type type, string methodName)
    {
        string key = type.FullName + ":" + methodName;
        List<MethodInfo> list;
        if (rpcCache.TryGetValue(key, out list)) return list;
        list = new List<MethodInfo>();
        for (var t = type; t != null && t != typeof(UnityEngine.MonoBehaviour); t = t.BaseType)
            foreach (var m in t.GetMethods(AllInstance))
                if (m.Name == methodName && Attribute.IsDefined(m, typeof(PunRPC), true)
                    && !list.Exists(x => x.GetBaseDefinition() == m.GetBaseDefinition()))
                    list.Add(m);
        rpcCache[key] = list;
        return list;
    }

    // ---- OnPhotonSerializeView ----

    // Own synchronized views write their state SendRateOnSerialize times a second; the data is kept on the view.
    static void RunViewUpdate()
    {
        if (currentRoom == null) return;
        float now = Now;
        if (now >= lastSerializeTime && now - lastSerializeTime < 1f / SendRateOnSerialize) return;
        lastSerializeTime = now;
        foreach (var view in PhotonView.All())
        {
            if (view.synchronization == ViewSynchronization.Off || !view.isMine || !view.gameObject.activeInHierarchy) continue;
            var stream = new PhotonStream(true, null);
            Observe(view, stream);
            view.lastSerializedData = stream.ToArray();
        }
    }

    // Host extra: a remote update for this view (its OnPhotonSerializeView reads the data).
    public static void Deliver(PhotonView view, object[] data)
    {
        if (view == null) return;
        Observe(view, new PhotonStream(false, data));
    }

    static void Observe(PhotonView view, PhotonStream stream)
    {
        var args = new object[] { stream, new PhotonMessageInfo(ServerTimestamp) };
        // Every MonoBehaviour on the view's GameObject gets the call here, not only the components
        // PUN lists as observed on the view.
        foreach (var mb in view.GetComponents<UnityEngine.MonoBehaviour>())
            if (mb != null && !(mb is PhotonView)) Call(mb, "OnPhotonSerializeView", args);
    }
}
