using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Test helpers: a fresh engine per test, the Inspector's part, the player's vehicle and the RPCs sent.</summary>
static class Scene
{
    /// <summary>
    /// A new start of the game: the engine, the loopback and the game's own statics as at launch, scenes
    /// loaded by the example's builder; map is the battle map a match loads.
    /// </summary>
    public static void Fresh(string map = null)
    {
        Engine.Reset();
        PhotonNetwork.ResetLoopback();
        foreach (var s in launch) s.Key.SetValue(null, s.Value);
        if (map != null) NetworkManager.mapName = map;
        Scenes.Hook();
    }

    static readonly System.Collections.Generic.Dictionary<FieldInfo, object> launch = Launch();

    static System.Collections.Generic.Dictionary<FieldInfo, object> Launch()
    {
        var values = new System.Collections.Generic.Dictionary<FieldInfo, object>();
        foreach (Type t in typeof(NetworkManager).Assembly.GetTypes())
            if ((t.Namespace == null || t.Namespace == "DravaRio") && !t.ContainsGenericParameters)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsLiteral) values[f] = f.GetValue(null);
        return values;
    }

    public static T Add<T>(string name, Transform parent = null) where T : Component
    {
        return Scenes.Add<T>(name, parent);
    }

    /// <summary>An object of the menu scene by its path under the menu's canvas.</summary>
    public static T Menu<T>(string path) where T : Component
    {
        return GameObject.Find("Canvas").transform.Find(path).GetComponent<T>();
    }

    /// <summary>The player's vehicle.</summary>
    public static NetworkTank Me { get { return NetworkManager.Instance.currentVehicle.GetComponent<NetworkTank>(); } }

    public static void RunUntil(Func<bool> done, float seconds)
    {
        for (float t = 0f; t < seconds && !done(); t += 0.05f) Engine.Step(0.05f);
    }

    /// <summary>How many times the game sent the RPC (to the given player only, if one is given).</summary>
    public static int Sent(string method, PhotonPlayer to = null)
    {
        return PhotonNetwork.sentRpcs.Count(r => r.methodName == method && (to == null || r.targetPlayer == to));
    }

    public static void NoExceptions()
    {
        Assert.True(Engine.exceptions.Count == 0, string.Join("\n", Engine.exceptions));
    }
}
