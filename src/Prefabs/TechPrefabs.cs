using UnityEngine;

/// <summary>
/// The super weapons ("Tech/Strike_*"): the air strikes, the defense turret, the monster and the drones.
/// </summary>
public static class TechPrefabs
{
    [RuntimeInitializeOnLoadMethod]
    static void Register()
    {
        Resources.Register("Tech/Strike_Nuke", () => Strike("Strike_Nuke", Tech.nuke, WeaponType.nuke, 12f, 12f, new Vector2(0.5f, 1.5f), 0f, SoundName.nuke_siren, SoundName.nukeExplotion));
        Resources.Register("Tech/Strike_Abaddon", () => Strike("Strike_Abaddon", Tech.abaddon, WeaponType.abaddon, 5f, 5f, new Vector2(0.5f, 1f), 0f, SoundName.abaddon_siren, SoundName.abaddonExplosion));
        Resources.Register("Tech/Strike_Ignis", () => Strike("Strike_Ignis", Tech.ignis, WeaponType.ignis, 8f, 4f, new Vector2(0.5f, 1f), 0.2f, SoundName.ignis_siren, SoundName.ignisExplosion));
        Resources.Register("Tech/Strike_DefenseTurret", Turret);
        Resources.Register("Tech/Strike_Godzilla", Monster);
        Resources.Register("Tech/Strike_droneMedic", () => Drone(Tech.droneMedic));
        Resources.Register("Tech/Strike_droneSuicide", () => Drone(Tech.droneSuicide));
    }

    /// <summary>
    /// One bomb high above the target (child 0 the explosion, child 1 the falling bomb) and its
    /// ground marker; Abaddon copies them per bomb.
    /// </summary>
    static GameObject Strike(string name, Tech tech, WeaponType type, float radius, float minRadius, Vector2 damage, float lingering, SoundName siren, SoundName explosion)
    {
        GameObject go = Prefab.Root(name);
        Prefab.Add<PhotonView>(go);
        GameObject bomb = Prefab.Child(go.transform, "Bomb", new Vector3(0f, 20f, 0f));
        Prefab.Child(bomb.transform, "Explosion");
        Prefab.Child(bomb.transform, "Falling");
        var strike = Prefab.Add<AirStrike>(go);
        Prefab.Set(strike, "bombs", new[] { new Bomb { bomb = bomb.transform, marker = Prefab.Child(go.transform, "Marker") } });
        Prefab.Set(strike, "techType", tech);
        Prefab.Set(strike, "type", type);
        Prefab.Set(strike, "gravity", 10f);
        Prefab.Set(strike, "explosionRadius", radius);
        Prefab.Set(strike, "minExplosionRadius", minRadius);
        Prefab.Set(strike, "damageRange", damage);
        Prefab.Set(strike, "damagePerSecondPercent", lingering);
        Prefab.Set(strike, "sirenSound", siren);
        Prefab.Set(strike, "explosionSound", explosion);
        return go;
    }

    static GameObject Turret()
    {
        GameObject go = Body("Strike_DefenseTurret", "defenseturret", new Vector3(1f, 1.5f, 1f));
        GameObject deploy = Prefab.Child(go.transform, "Base");
        Prefab.Add<Animator>(deploy);
        Prefab.Add<DeployClip>(deploy);
        var listener = Prefab.Add<TurretDeployListener>(deploy);
        Gun(go, deploy.transform, WeaponType.defenseTurret, new Vector3(0f, 1f, 0f), 0.8f);

        // Deploying, then full, damaged, critical and destroyed looks.
        string[] looks = { "Deploying", "Full", "Damaged", "Critical", "Destroyed" };
        var states = new GameObject[looks.Length];
        for (int i = 0; i < looks.Length; i++)
        {
            states[i] = Prefab.Child(go.transform, looks[i]);
            states[i].SetActive(i == 0);
        }
        var turret = Prefab.Add<DefenseTurret>(go);
        Prefab.Set(turret, "techType", Tech.defenseTurret);
        Prefab.Set(turret, "states", states);
        Prefab.Set(turret, "deployListener", listener);
        return go;
    }

    static GameObject Monster()
    {
        GameObject go = Body("Strike_Godzilla", "monster", new Vector3(3f, 3f, 3f));
        Prefab.Add<Rigidbody>(go);
        GameObject body = Prefab.Child(go.transform, "Body");
        Prefab.Add<Animator>(body);
        var anim = Prefab.Add<BossAnim>(body);
        Gun(go, body.transform, WeaponType.godzilla, new Vector3(0f, 2.5f, 0f), 0.25f);
        GameObject melee = Prefab.Child(go.transform, "MeleeCenter", new Vector3(0f, 0f, 2.5f));
        Prefab.Add<ParticleSystem>(melee);
        melee.SetActive(false);
        var monster = Prefab.Add<NPCMonster>(go);
        Prefab.Set(monster, "techType", Tech.godzilla);
        Prefab.Set(monster, "hasTurret", false);
        monster.vehicleType = VehicleType.ground;
        monster.anim = anim;
        monster.meleeCenter = melee.transform;
        return go;
    }

    /// <summary>A networked unit on the ground vehicles' layer with its box collider.</summary>
    static GameObject Body(string name, string tag, Vector3 size)
    {
        GameObject go = Prefab.Root(name);
        go.tag = tag;
        go.layer = 9;
        Prefab.Add<PhotonView>(go).synchronization = ViewSynchronization.Unreliable;
        BoxCollider box = Prefab.Add<BoxCollider>(go);
        box.center = new Vector3(0f, size.y / 2f, 0f);
        box.size = size;
        return go;
    }

    /// <summary>
    /// The turning head and its particle gun, reach ahead of the head: the turret's past its own
    /// collider, the monster's inside its own, so that an enemy it stands against is still ahead of
    /// it. The gun turns itself to (90, spread, 0) locally, so its shape emits along its local up.
    /// </summary>
    static SuperWeaponMachineGun Gun(GameObject go, Transform parent, WeaponType name, Vector3 headPos, float reach)
    {
        Transform head = Prefab.Child(parent, "Turret", headPos).transform;
        Transform muzzle = Prefab.Child(head, "Muzzle", new Vector3(0f, 0f, reach)).transform;
        var ps = Prefab.Add<ParticleSystem>(muzzle, "Gun");
        ps.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
        var shape = ps.shape;
        shape.rotation = new Vector3(-90f, 0f, 0f);
        var main = ps.main;
        main.maxParticles = 100;
        main.startSpeed = 10f;
        main.startLifetime = 1f;
        main.simulationSpace = ParticleSystemSimulationSpace.World;
        var collision = ps.collision;
        collision.enabled = true;
        collision.sendCollisionMessages = true;
        collision.lifetimeLoss = 1f;

        var gun = Prefab.Add<SuperWeaponMachineGun>(go);
        gun.weaponName = name;
        gun.turret = head;
        gun.muzzleFire = muzzle;
        gun.bulletSpawnPoint = muzzle;
        var hits = Prefab.Add<SuperWeaponMachineGunCollision>(ps.gameObject);
        hits.pSystem = ps;
        Prefab.Set(hits, "controller", gun);
        Prefab.Set(hits, "subEmiters", new ParticleSystem[0]);
        return gun;
    }

    /// <summary>A drone with its body, its heal or chase effect and its death, the body shown first.</summary>
    static GameObject Drone(Tech tech)
    {
        GameObject go = Body("Strike_" + tech, "drone", new Vector3(0.6f, 0.6f, 0.6f));
        var drone = Prefab.Add<DroneScript>(go);
        drone.type = tech;
        foreach (string part in new[] { "body", "effect", "death" })
        {
            GameObject child = Prefab.Child(go.transform, part);
            child.SetActive(part == "body");
            Prefab.Set(drone, part, child);
        }
        return go;
    }
}
