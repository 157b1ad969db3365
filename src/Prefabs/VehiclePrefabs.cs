using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The vehicle prefabs "ground", "water" and "sky" (PhotonNetwork.Instantiate'd with the 13-slot
/// spawn data), the models "Vehicles/&lt;name&gt;" of Catalog.json's vehicles and "WinnerVehicle".
/// </summary>
public static class VehiclePrefabs
{
    [RuntimeInitializeOnLoadMethod]
    static void Register()
    {
        foreach (VehicleType type in Enum.GetValues(typeof(VehicleType)))
        {
            VehicleType t = type;
            Resources.Register(t.ToString(), () => Vehicle(t));
        }
        for (int i = 0; i < Catalog.Instance.VehicleCount; i++)
        {
            string name = Catalog.Instance.GetVehicleName(i);
            Resources.Register("Vehicles/" + name, () => Model(name));
        }
        Resources.Register("WinnerVehicle", () =>
        {
            GameObject go = Prefab.Root("WinnerVehicle");
            Prefab.Add<PhotonView>(go);
            Prefab.Add<WinnerVehicle>(go);
            return go;
        });
    }

    static GameObject Vehicle(VehicleType type)
    {
        GameObject go = Prefab.Root(type.ToString());
        go.tag = "tank";
        go.layer = type == VehicleType.water ? 15 : type == VehicleType.sky ? 10 : 9;
        Prefab.Add<PhotonView>(go).synchronization = ViewSynchronization.Unreliable;
        Prefab.Add<Rigidbody>(go);
        Prefab.Add<BoxCollider>(go);
        AudioSource engine = Prefab.Add<AudioSource>(go);
        engine.loop = true;
        // TankController comes first: it puts the model in place before NetworkTank and
        // WeaponsController wake up.
        TankController tank = Prefab.Add<TankController>(go);
        tank.vehicleType = type;
        Prefab.Add<NetworkTank>(go);
        Prefab.Set(tank, "engineSound", engine);
        Prefab.Add<WeaponsController>(go);
        // Front, right rear, left rear: this winding gives an upward normal.
        Prefab.Set(Prefab.Add<VehicleSnap>(go), "snapPoint", new[]
        {
            Prefab.Child(go.transform, "SnapFront", new Vector3(0f, 0f, 1f)).transform,
            Prefab.Child(go.transform, "SnapRight", new Vector3(0.7f, 0f, -1f)).transform,
            Prefab.Child(go.transform, "SnapLeft", new Vector3(-0.7f, 0f, -1f)).transform
        });
        Prefab.Add<AirstrikePlayerIndicator>(go.transform, "AirstrikeIndicator", new Vector3(0f, 3f, 0f));
        // The owner's aim line (its LineRenderer comes with it) from the machine gun's mouth.
        Transform gun = Prefab.Child(go.transform, "MachineGun", new Vector3(0f, 0.8f, 1.4f)).transform;
        Prefab.Set(Prefab.Add<AimLine>(go.transform, "AimLine"), "machineGun", gun);
        return go;
    }

    static GameObject Model(string name)
    {
        GameObject go = Prefab.Root(name);
        Transform t = go.transform;
        InGameVehicleData data = Prefab.Add<InGameVehicleData>(go);
        data.vehicleDetail = new VehicleDetailMesh { renderer = Prefab.Add<MeshRenderer>(t, "Body"), materialId = 0 };
        MeshRenderer decal = Prefab.Add<MeshRenderer>(t, "Decal", new Vector3(0f, 0.8f, 0f));
        decal.enabled = false;
        Prefab.Set(data, "decalRenderer", decal);
        Prefab.Set(data, "decals", Materials(Catalog.Instance.GetDecalName));
        Prefab.Set(data, "patterns", Materials(Catalog.Instance.GetPatternName));

        Transform turret = Prefab.Child(t, "Turret", new Vector3(0f, 0.8f, 0f)).transform;
        data.primaryWeapon = Mount(turret, "Primary", 0.25f);
        data.secondaryWeapon = Mount(turret, "Secondary", -0.25f);
        data.effectPivots = Prefab.Child(t, "EffectPivots", new Vector3(0f, 1f, 0f)).transform;
        data.explotionContainer = Explosions(t, "Explosions");
        data.explosionContainerWater = Explosions(t, "ExplosionsWater");

        var trails = new List<Trails>();
        foreach (TerrainType type in Enum.GetValues(typeof(TerrainType)))
        {
            if (type == TerrainType.none) continue;
            GameObject trail = Prefab.Root("Trail_" + type);
            Prefab.Set(Prefab.Add<TrailEmitter>(trail), "rateOverDistance", 4);
            trails.Add(new Trails { type = type, trail = trail, offset = new Vector3(0f, 0.05f, -1f) });
        }
        Prefab.Set(Prefab.Add<TrailsList>(t, "Trails"), "trails", trails.ToArray());
        return go;
    }

    static InGameWeaponSetting Mount(Transform turret, string name, float x)
    {
        return new InGameWeaponSetting
        {
            turret = turret,
            muzzfleFire = Prefab.Child(turret, name + "Muzzle", new Vector3(x, 0f, 1.4f)).transform,
            bulletSpawnPoint = Prefab.Child(turret, name + "Spawn", new Vector3(x, 0f, 1.5f)).transform
        };
    }

    static Transform Explosions(Transform parent, string name)
    {
        Transform container = Prefab.Child(parent, name).transform;
        Prefab.Add<ParticleSystem>(container, "Explosion").gameObject.SetActive(false);
        return container;
    }

    // One placeholder material per catalogue entry (the lookup gives "" past the end).
    static Material[] Materials(Func<int, string> name)
    {
        var list = new List<Material>();
        for (int i = 0; name(i) != string.Empty; i++) list.Add(new Material((Shader)null) { name = name(i) });
        return list.ToArray();
    }
}
