using System;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Test helpers: a fresh engine per test and the Inspector's part (serialised fields).</summary>
static class Scene
{
    /// <summary>A new start of the game: the engine, the loopback and the game's own statics as at launch.</summary>
    public static void Fresh()
    {
        Engine.Reset();
        PhotonNetwork.ResetLoopback();
        foreach (var s in launch) s.Key.SetValue(null, s.Value);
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
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    public static void NoExceptions()
    {
        Assert.True(Engine.exceptions.Count == 0, string.Join("\n", Engine.exceptions));
    }
}
