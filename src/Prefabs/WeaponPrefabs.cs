using UnityEngine;

/// <summary>
/// The weapon prefabs: the machine-gun family "Weapons/&lt;WeaponType&gt;_&lt;level&gt;", their
/// "Weapons/ParticlePropCollider", "Weapons/Shield" and the pooled projectiles and effects of
/// ObjectPooler.
/// </summary>
public static class WeaponPrefabs
{
    static readonly WeaponType[] machineGuns = { WeaponType.LMG, WeaponType.MMG, WeaponType.HMG, WeaponType.flameThrower, WeaponType.flakCannon };

    [RuntimeInitializeOnLoadMethod]
    static void Register()
    {
        // Weapon levels are the firepower upgrade levels (TankController.weaponLevel).
        int levels = Catalog.Instance.GetVehicleMaxLevelUpgrade();
        foreach (WeaponType type in machineGuns)
        {
            for (int level = 0; level < levels; level++)
            {
                string name = type + "_" + level;
                WeaponType t = type;
                Resources.Register("Weapons/" + name, () => MachineGun(name, t));
            }
        }
        Resources.Register("Weapons/ParticlePropCollider", () =>
        {
            GameObject go = Prefab.Root("ParticlePropCollider");
            go.layer = 2; // Ignore Raycast: shots and aim rays pass through it
            SphereCollider c = Prefab.Add<SphereCollider>(go);
            c.isTrigger = true;
            c.radius = 0.3f;
            Prefab.Add<MachineGunPropCollider>(go);
            return go;
        });
        Resources.Register("Weapons/Shield", () =>
        {
            GameObject go = Prefab.Root("Shield");
            SphereCollider c = Prefab.Add<SphereCollider>(go);
            c.isTrigger = true;
            c.radius = 1.5f;
            GameObject dash = Prefab.Child(go.transform, "DashEffect");
            dash.SetActive(false);
            Prefab.Set(Prefab.Add<ShieldScript>(go), "dashEffect", dash);
            return go;
        });
        Resources.Register("Weapons/ShieldHit", () =>
        {
            GameObject go = Prefab.Root("ShieldHit");
            // A one-second burst that switches itself off, back to the pool.
            ParticleSystem.MainModule main = Prefab.Add<ParticleSystem>(go).main;
            main.loop = false;
            main.duration = 1f;
            main.startLifetime = 0.5f;
            main.stopAction = ParticleSystemStopAction.Disable;
            return go;
        });
        Resources.Register("Weapons/Bullet", () => Projectile<BulletScript>("Bullet", "bullet", levels));
        Resources.Register("Weapons/LightBullet", () => Projectile<BulletScript>("LightBullet", "bullet", levels));
        Resources.Register("Weapons/HomingMissile", () => Projectile<HomingMissile>("HomingMissile", "missile", levels));
        Resources.Register("Weapons/Grenade", () =>
        {
            GameObject go = Projectile<GrenadeScript>("Grenade", "grenade", levels);
            Prefab.Set(go.GetComponent<GrenadeScript>(), "explosionSound", SoundName.generic_explotion);
            return go;
        });
        Resources.Register("Weapons/Missile", () => Missile("Missile", levels));
        Resources.Register("Weapons/LightMissile", () => Missile("LightMissile", levels));
    }

    static GameObject MachineGun(string name, WeaponType type)
    {
        GameObject go = Prefab.Root(name);
        ParticleSystem ps = Prefab.Add<ParticleSystem>(go);
        ParticleSystem.MainModule main = ps.main;
        main.maxParticles = 100;
        main.simulationSpace = ParticleSystemSimulationSpace.World;
        // Flamethrowers keep the prefab's speed and lifetime (MachineGunCollision.Setup).
        if (type == WeaponType.flameThrower)
        {
            main.startSpeed = 8f;
            main.startLifetime = 0.6f;
        }
        // MachineGunCollision turns the gun to (90, spread, 0): the shape emits along its local up.
        ParticleSystem.ShapeModule shape = ps.shape;
        shape.rotation = new Vector3(-90f, 0f, 0f);
        ParticleSystem.CollisionModule collision = ps.collision;
        collision.enabled = true;
        collision.sendCollisionMessages = true;
        collision.lifetimeLoss = 1f;
        MachineGunCollision gun = Prefab.Add<MachineGunCollision>(go);
        gun.pSystem = ps;
        Prefab.Set(gun, "subEmiters", new ParticleSystem[0]);
        Prefab.Set(gun, "toPaint", new ParticleSystem[0]);
        Prefab.Set(gun, "emitSpark", true);
        return go;
    }

    // A pooled shot: its script, a small collider and Rigidbody, and one BulletState per level.
    static GameObject Projectile<T>(string name, string tag, int levels) where T : MonoBehaviour
    {
        GameObject go = Prefab.Root(name);
        go.tag = tag;
        Prefab.Add<Rigidbody>(go);
        Prefab.Add<SphereCollider>(go).radius = 0.08f; // under the 0.1 flight height above the ground
        Prefab.Set(Prefab.Add<T>(go), "states", States(go.transform, levels));
        return go;
    }

    // Missiles fly a scripted arc and deal area damage: no collider.
    static GameObject Missile(string name, int levels)
    {
        GameObject go = Prefab.Root(name);
        GameObject splash = Prefab.Child(go.transform, "WaterSplash");
        splash.SetActive(false);
        MissileScript missile = Prefab.Add<MissileScript>(go);
        Prefab.Set(missile, "waterSplash", splash);
        Prefab.Set(missile, "states", States(go.transform, levels));
        return go;
    }

    static BulletState[] States(Transform root, int levels)
    {
        var states = new BulletState[levels];
        for (int i = 0; i < levels; i++)
        {
            Transform level = Prefab.Child(root, "Level" + i).transform;
            states[i] = new BulletState
            {
                bodyDefault = Part(level, "BodyDefault"),
                explosionDefault = Part(level, "ExplosionDefault"),
                trailDefault = Part(level, "TrailDefault"),
                bodyDamage = Part(level, "BodyDamage"),
                explosionDamage = Part(level, "ExplosionDamage"),
                trailDamage = Part(level, "TrailDamage"),
                bodyHaste = Part(level, "BodyHaste"),
                explosionHaste = Part(level, "ExplosionHaste"),
                trailHaste = Part(level, "TrailHaste")
            };
        }
        return states;
    }

    static GameObject Part(Transform parent, string name)
    {
        GameObject go = Prefab.Child(parent, name);
        go.SetActive(false);
        return go;
    }
}
