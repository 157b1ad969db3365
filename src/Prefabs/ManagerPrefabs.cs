using System;
using UnityEngine;

/// <summary>
/// The match's scene objects that the master instantiates by name (managers, tutorial layout,
/// barrels) and the "flags" sprites.
/// </summary>
public static class ManagerPrefabs
{
    static readonly string[] flagCodes = { "US", "GB", "FR", "DE", "ES", "IT", "BR", "MX", "JP", "KR", "CN", "IN", "RU", "CA" };

    [RuntimeInitializeOnLoadMethod]
    static void Register()
    {
        Resources.Register("PickupsManager", PickupsPrefab);
        Resources.Register("NetworkRoomManager", () => Networked("NetworkRoomManager").AddComponent<NetworkRoomManager>().gameObject);
        Resources.Register("DominationManager", () => Networked("DominationManager").AddComponent<DominationManager>().gameObject);
        Resources.Register("TutorialManager", TutorialPrefab);
        Resources.Register("ExplosiveBarrel", Barrel);
        foreach (string code in flagCodes)
        {
            string c = code;
            Resources.Register("flags/" + c, () => new Sprite { name = c, texture = new Texture2D(64, 40), rect = new Rect(0, 0, 64, 40) });
        }
    }

    static GameObject Networked(string name)
    {
        GameObject go = Prefab.Root(name);
        Prefab.Add<PhotonView>(go);
        return go;
    }

    static GameObject PickupsPrefab()
    {
        GameObject go = Networked("PickupsManager");
        var manager = Prefab.Add<PickupsManager>(go);
        Prefab.Set(manager, "maxPickupsCount", new PickupsCount { fireRate = 2, damage = 2, speed = 2, medkit = 2 });

        // The collectable: a trigger with one blank model per PickUpList member, in enum order. The
        // trigger reaches up to the helicopters flying over it.
        GameObject pickup = Prefab.Root("Pickup");
        BoxCollider trigger = Prefab.Add<BoxCollider>(pickup);
        trigger.isTrigger = true;
        trigger.center = new Vector3(0f, 2f, 0f);
        trigger.size = new Vector3(1f, 5f, 1f);
        string[] types = Enum.GetNames(typeof(PickUpList));
        var models = new GameObject[types.Length];
        for (int i = 0; i < types.Length; i++)
        {
            models[i] = Prefab.Child(pickup.transform, types[i]);
            models[i].SetActive(false);
        }
        Prefab.Set(Prefab.Add<PickUpScript>(pickup), "models", models);
        Prefab.Set(manager, "pickupPrefab", pickup);
        return go;
    }

    static GameObject Barrel()
    {
        GameObject go = Networked("ExplosiveBarrel");
        go.tag = "barrel";
        go.layer = 11;
        BoxCollider box = Prefab.Add<BoxCollider>(go);
        box.center = new Vector3(0f, 0.5f, 0f);
        box.size = new Vector3(0.8f, 1f, 0.8f);
        var barrel = Prefab.Add<BarrelScript>(go);
        Prefab.Set(barrel, "body", Prefab.Child(go.transform, "Body"));
        Prefab.Set(barrel, "explosion", Prefab.Child(go.transform, "Explosion"));
        return go;
    }

    /// <summary>
    /// The tutorial's own layout, placed in world units (the object is instantiated at the origin):
    /// spawn points, pickup and barrel points, the step triggers, the props to shoot (one is the
    /// crashed helicopter holding its camera), the path arrow and the two scripted cameras.
    /// </summary>
    static GameObject TutorialPrefab()
    {
        GameObject go = Networked("TutorialManager");
        Transform t = go.transform;
        var tm = Prefab.Add<TutorialManager>(go);
        tm.playerSpawnPoint = Prefab.Child(t, "PlayerSpawn", new Vector3(0f, 0f, -20f)).transform;
        // One bot per objective, ids 101 to 105 in this order: 101 waits on the right and flees to the
        // target point, 102 to 104 guard the nuke target, 105 stands by the left barrel.
        tm.npcSpawnPoint = Points(t, "NpcSpawn", new Vector3(6f, 0f, -1f), new Vector3(0f, 0f, 20f), new Vector3(-4f, 0f, 22f), new Vector3(4f, 0f, 22f), new Vector3(-7f, 0f, 8f));
        tm.npcTargetPoint = Prefab.Child(t, "NpcTarget", new Vector3(10f, 0f, 8f)).transform;
        tm.cashPoints = Points(t, "Cash", new Vector3(-4f, 0f, -14f), new Vector3(4f, 0f, -14f), new Vector3(0f, 0f, -8f));
        tm.diamondPoints = Points(t, "Diamond", new Vector3(-8f, 0f, -2f), new Vector3(8f, 0f, -2f));
        tm.barrels = Points(t, "Barrel", new Vector3(-5f, 0f, 8f), new Vector3(5f, 0f, 8f));
        tm.healthPickup = Points(t, "Health", new Vector3(0f, 0f, 0f));
        tm.nukeSpawn = Prefab.Child(t, "NukeSpawn", new Vector3(0f, 0f, 20f)).transform;
        tm.triggers = new[]
        {
            Trigger(t, TutorialState.primary, new Vector3(0f, 0f, -12f)),
            Trigger(t, TutorialState.secondary, new Vector3(0f, 0f, -4f)),
            Trigger(t, TutorialState.superweapon, new Vector3(0f, 0f, 4f))
        };
        DestructibleProp heli = Prop(t, "CrashedHeli", new Vector3(-12f, 0f, -10f));
        tm.props = new[] { Prop(t, "Crate", new Vector3(6f, 0f, -10f)), heli };

        GameObject arrow = Prefab.Child(t, "PathArrow");
        Prefab.Add<Trail>(arrow.transform, "Line");
        Prefab.Set(tm, "pathLine", arrow.transform);

        tm.startCamera = ScriptedCamera(t, "StartCamera", new Vector3(0f, 12f, -30f), true);
        tm.heliCrashCamera = ScriptedCamera(heli.transform, "HeliCrashCamera", new Vector3(0f, 6f, -8f), false);
        // Only its transform is used to place the view, so the camera itself stays off.
        Prefab.Add<Camera>(tm.heliCrashCamera.transform, "HeliCam").enabled = false;
        return go;
    }

    static Transform[] Points(Transform parent, string name, params Vector3[] positions)
    {
        var points = new Transform[positions.Length];
        for (int i = 0; i < positions.Length; i++) points[i] = Prefab.Child(parent, name + i, positions[i]).transform;
        return points;
    }

    static Transform Trigger(Transform parent, TutorialState state, Vector3 pos)
    {
        var trigger = Prefab.Add<TutorialTrigger>(parent, "Trigger_" + state, pos);
        trigger.state = state;
        BoxCollider box = Prefab.Add<BoxCollider>(trigger.gameObject);
        box.isTrigger = true;
        box.size = new Vector3(8f, 2f, 2f);
        return trigger.transform;
    }

    static DestructibleProp Prop(Transform parent, string name, Vector3 pos)
    {
        GameObject go = Prefab.Child(parent, name, pos);
        go.tag = "destructibleProp";
        go.layer = 11;
        BoxCollider box = Prefab.Add<BoxCollider>(go);
        box.center = new Vector3(0f, 1f, 0f);
        box.size = new Vector3(2f, 2f, 2f);
        GameObject body = Prefab.Child(go.transform, "Body");
        GameObject wreck = Prefab.Child(go.transform, "Wreck");
        wreck.SetActive(false);
        var prop = Prefab.Add<DestructibleProp>(go);
        Prefab.Set(prop, "states", new[]
        {
            new PropStateStruct { state = PropState.dead, turnOff = new[] { body }, turnOn = new[] { wreck }, destroyTime = 3f }
        });
        return prop;
    }

    static TurretDeployListener ScriptedCamera(Transform parent, string name, Vector3 pos, bool playing)
    {
        GameObject go = Prefab.Child(parent, name, pos);
        Prefab.Add<Animator>(go).enabled = playing;
        Prefab.Set(Prefab.Add<DeployClip>(go), "length", 2f);
        return Prefab.Add<TurretDeployListener>(go);
    }
}
