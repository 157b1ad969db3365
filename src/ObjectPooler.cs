using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pools of reusable projectiles and effects, one per kind (see ObjectType). Each pool is made on
/// first use in the current scene from its Resources prefab and grows when every object is busy.
/// </summary>
public class ObjectPooler : MonoBehaviour
{
    public static ObjectPooler bullets { get { return Get(ObjectType.bullet, "Weapons/Bullet"); } }
    public static ObjectPooler lightBullets { get { return Get(ObjectType.lightBullet, "Weapons/LightBullet"); } }
    public static ObjectPooler missiles { get { return Get(ObjectType.missile, "Weapons/Missile"); } }
    public static ObjectPooler lightMissiles { get { return Get(ObjectType.lightMissile, "Weapons/LightMissile"); } }
    public static ObjectPooler homingMissile { get { return Get(ObjectType.homingMissile, "Weapons/HomingMissile"); } }
    public static ObjectPooler grenade { get { return Get(ObjectType.grenade, "Weapons/Grenade"); } }
    public static ObjectPooler shieldHit { get { return Get(ObjectType.shieldHit, "Weapons/ShieldHit"); } }

    static readonly Dictionary<ObjectType, ObjectPooler> pools = new Dictionary<ObjectType, ObjectPooler>();

    [SerializeField] private GameObject pooledObject;
    [SerializeField] private int pooledAmount = 5;
    private readonly List<GameObject> pool = new List<GameObject>();

    static ObjectPooler Get(ObjectType type, string prefab)
    {
        ObjectPooler p;
        // A pool dies with its scene, so a destroyed one is made again.
        if (pools.TryGetValue(type, out p) && p) return p;
        p = new GameObject("Pool_" + type).AddComponent<ObjectPooler>();
        p.pooledObject = Resources.Load<GameObject>(prefab);
        for (int i = 0; i < p.pooledAmount; i++) p.Create();
        pools[type] = p;
        return p;
    }

    GameObject Create()
    {
        GameObject go = Instantiate(pooledObject, transform);
        go.SetActive(false);
        pool.Add(go);
        return go;
    }

    /// <summary>An inactive object; the caller places it and then activates it.</summary>
    public GameObject GetPooledObject(Transform parent = null)
    {
        pool.RemoveAll(o => !o);
        GameObject go = pool.Find(o => !o.activeSelf);
        if (!go) go = Create();
        go.transform.SetParent(parent ? parent : transform, false);
        return go;
    }
}
