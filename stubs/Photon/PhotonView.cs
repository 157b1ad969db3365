// Stand-in for Photon PUN classic: PhotonView, Photon.MonoBehaviour and the GetPhotonView extension.
using System.Collections.Generic;
using UnityEngine;

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        private PhotonView pvCache;

        public PhotonView photonView
        {
            get
            {
                if (pvCache == null) pvCache = PhotonView.Get(this);
                return pvCache;
            }
        }
    }
}

public class PhotonView : Photon.MonoBehaviour
{
    static readonly Dictionary<int, PhotonView> registry = new Dictionary<int, PhotonView>();

    public int ownerId;
    public ViewSynchronization synchronization;

    int id;
    internal PhotonNetwork.NetInst inst;

    public object[] instantiationData { get; set; }

    // Host extra: what the last OnPhotonSerializeView of this (own) view wrote.
    public object[] lastSerializedData { get; internal set; }

    public int viewID
    {
        get { return id; }
        set
        {
            Unregister();
            id = value;
            if (id != 0) registry[id] = this;
        }
    }

    public bool isSceneView { get { return id / PhotonNetwork.MAX_VIEW_IDS == 0; } }

    public PhotonPlayer owner { get { return ownerId == 0 ? PhotonNetwork.masterClient : PhotonPlayer.Find(ownerId); } }

    // Mine when I own it, or when its owner is not in the room and I am the master (scene objects too).
    public bool isMine
    {
        get
        {
            if (ownerId != 0 && ownerId == PhotonNetwork.player.ID) return true;
            return (ownerId == 0 || PhotonPlayer.Find(ownerId) == null) && PhotonNetwork.isMasterClient;
        }
    }

    public static PhotonView Get(Component component) { return component.GetComponent<PhotonView>(); }

    public static PhotonView Find(int viewID)
    {
        PhotonView v;
        if (!registry.TryGetValue(viewID, out v)) return null;
        if (v == null) { registry.Remove(viewID); return null; }
        return v;
    }

    internal static List<PhotonView> All()
    {
        var list = new List<PhotonView>();
        foreach (var v in registry.Values) if (v != null) list.Add(v);
        return list;
    }

    internal static void ClearRegistry() { registry.Clear(); }

    // Network-removed: no longer found by id, though the object lives until the end of the frame.
    internal void Unregister()
    {
        PhotonView v;
        if (id != 0 && registry.TryGetValue(id, out v) && ReferenceEquals(v, this)) registry.Remove(id);
    }

    // A view placed in a scene (not network-instantiated) gets a scene id, as the editor would give it.
    void Awake()
    {
        if (id == 0) viewID = PhotonNetwork.AllocateViewID(0);
        PhotonNetwork.EnsureHandler();
    }

    void OnDestroy() { Unregister(); }

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        PhotonNetwork.RPC(this, methodName, target, null, parameters);
    }

    public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters)
    {
        PhotonNetwork.RPC(this, methodName, PhotonTargets.Others, targetPlayer, parameters);
    }
}

public static class Extensions
{
    public static PhotonView GetPhotonView(this GameObject go) { return go.GetComponent<PhotonView>(); }
}
