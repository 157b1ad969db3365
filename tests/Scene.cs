using System;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Test helpers: a fresh engine per test and the Inspector's part (serialised fields).</summary>
static class Scene
{
    public static void Fresh()
    {
        Engine.Reset();
        PhotonNetwork.ResetLoopback();
    }

    /// <summary>Sets a serialised field, as the Inspector does, on the type or a base type.</summary>
    public static T Set<T>(this T target, string field, object value)
    {
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (f != null) { f.SetValue(target, value); return target; }
        }
        throw new ArgumentException(field);
    }

    public static T Get<T>(this object target, string field)
    {
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (f != null) return (T)f.GetValue(target);
        }
        throw new ArgumentException(field);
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
