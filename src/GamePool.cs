/*
 * Keeps lists of the match's live objects, which other scripts fill through the Add and Remove
 * methods, and answers spatial queries over them: the spawn point farthest from living vehicles,
 * the spawn nearest a position, the nearest enemy and which objects a blast reaches. vehicles and
 * networkTank are kept the same length and index-aligned, so one index names the same vehicle in
 * both. Damage is not applied here: AreaDamage sends Photon RPCs to all clients for each object it
 * hits. Bot names come from a static array that GenerateNpcNames shuffles by seed.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The match object registry. Vehicles register themselves through their TankController (vehicles
/// and networkTank stay parallel), barrels through BarrelScript, bots through NPCVehicle and super
/// weapons through their own scripts.
/// </summary>
public class GamePool : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so it is null until this component has awoken and refers to the last
    /// instance that awoke.
    /// </summary>
    public static GamePool Instance;

    /// <summary>
    /// Entry i here and entry i of networkTank are the same vehicle; change either list only
    /// through AddVehicle and RemoveVehicle, or the pairing breaks.
    /// </summary>
    [HideInInspector] public List<GameObject> vehicles = new List<GameObject>();
    [HideInInspector] public List<NetworkTank> networkTank = new List<NetworkTank>();
    [HideInInspector] public List<NPCVehicle> npcs = new List<NPCVehicle>();
    [HideInInspector] public List<GameObject> barrels = new List<GameObject>();
    [HideInInspector] public List<GameObject> superWeapons = new List<GameObject>();
    [HideInInspector] public List<byte> npcIds = new List<byte>();
    /// <summary>
    /// An Inspector assignment is kept when it is non-empty; otherwise Awake fills it from
    /// children, including inactive ones.
    /// </summary>
    public LifeBar[] lifeBars;

    static readonly string[] names = {
        "Rex", "Viper", "Ghost", "Blaze", "Titan", "Maverick", "Hunter", "Nova", "Falcon", "Shadow",
        "Bishop", "Raven", "Diesel", "Cobra", "Storm", "Ranger", "Spike", "Bolt", "Hammer", "Onyx",
        "Jaguar", "Kodiak", "Atlas", "Comet", "Dingo", "Echo", "Flint", "Gunner", "Husky", "Iron"
    };
    /// <summary>
    /// Starts as an unshuffled copy, so NpcName works before any seed arrives, and shuffling never
    /// reorders names itself.
    /// </summary>
    static string[] npcNames = (string[])names.Clone();

    void Awake()
    {
        Instance = this;
        if (lifeBars == null || lifeBars.Length == 0)
        {
            lifeBars = GetComponentsInChildren<LifeBar>(true);
        }
    }

    public static void GenerateNpcNames(int seed)
    {
        // Every client uses the room's seed, so bots get the same names everywhere.
        System.Random rand = new System.Random(seed);
        // Recopying from names on every call makes the order depend on the seed alone, not on
        // earlier calls.
        npcNames = (string[])names.Clone();
        for (int i = npcNames.Length - 1; i > 0; i--)
        {
            // rand.Next(i + 1) returns 0 to i inclusive, so an element may keep its place.
            // Swapping backwards like this gives every ordering the same chance, and the same seed
            // yields the same order.
            int j = rand.Next(i + 1);
            string t = npcNames[i];
            npcNames[i] = npcNames[j];
            npcNames[j] = t;
        }
    }

    public static string NpcName(int index)
    {
        // Mirrors negative indices, so -3 gives the same name as 3.
        if (index < 0) index = -index;
        // Wraps by modulo. With the 30 names, index 31 gives the name at position 1.
        return npcNames[index % npcNames.Length];
    }

    /// <summary>
    /// Display names for super weapons. Any type without a case shows its enum member name.
    /// </summary>
    public static string SuperWeaponName(WeaponType type)
    {
        switch (type)
        {
            case WeaponType.explosiveBarrel: return "Explosive Barrel";
            case WeaponType.nuke: return "Nuke";
            case WeaponType.defenseTurret: return "Defense Turret";
            case WeaponType.godzilla: return "Kaiju";
            case WeaponType.abaddon: return "Abaddon";
            case WeaponType.ignis: return "Ignis";
            case WeaponType.mine: return "Mine";
            case WeaponType.droneSuicide: return "Suicide Drone";
            case WeaponType.volcano: return "Volcano";
            default: return type.ToString();
        }
    }

    public void AddVehicle(NetworkTank tank)
    {
        // A second registration of the same game object is ignored, so each vehicle appears once
        // and both lists grow together.
        if (vehicles.Contains(tank.gameObject)) return;
        vehicles.Add(tank.gameObject);
        networkTank.Add(tank);
    }

    public void RemoveVehicle(GameObject vehicle)
    {
        // Looks up by game object and removes the same index from both lists. An unregistered
        // object changes nothing.
        int i = vehicles.IndexOf(vehicle);
        if (i < 0) return;
        vehicles.RemoveAt(i);
        networkTank.RemoveAt(i);
    }

    public void AddNpcId(byte id)
    {
        if (!npcIds.Contains(id)) npcIds.Add(id);
    }

    public void RemoveNpcId(byte id)
    {
        npcIds.Remove(id);
    }

    public void AddNpc(NPCVehicle npc)
    {
        if (!npcs.Contains(npc)) npcs.Add(npc);
    }

    public void RemoveNpc(NPCVehicle npc)
    {
        npcs.Remove(npc);
    }

    /// <summary>
    /// Any type other than water or sky gets the tank spawns. This reads MapSettings.Instance, so a
    /// map's MapSettings must already have awoken.
    /// </summary>
    Transform[] Spawns(VehicleType type)
    {
        switch (type)
        {
            case VehicleType.water: return MapSettings.Instance.boatSpawn;
            case VehicleType.sky: return MapSettings.Instance.heliSpawn;
            default: return MapSettings.Instance.tankSpawn;
        }
    }

    /// <summary>
    /// The spawn point of that vehicle type farthest from every living vehicle. With random set, one
    /// of the farther half is picked at random, so several callers do not all pick the same point.
    /// </summary>
    public Vector3 RandomDistantPoint(VehicleType type, bool random = false)
    {
        return DistantPoint(Spawns(type), random);
    }

    /// <summary>
    /// This overload never randomises: it always returns the farthest point.
    /// </summary>
    public Vector3 RandomDistantPoint(Transform[] spawns)
    {
        return DistantPoint(spawns, false);
    }

    /// <summary>
    /// Scores each spawn by its squared distance to the nearest living registered vehicle, then
    /// sorts highest first, so index 0 is the farthest.
    /// </summary>
    Vector3 DistantPoint(Transform[] spawns, bool random)
    {
        // A missing or empty spawn list gives the world origin.
        if (spawns == null || spawns.Length == 0) return Vector3.zero;
        List<KeyValuePair<float, Vector3>> scored = new List<KeyValuePair<float, Vector3>>();
        for (int i = 0; i < spawns.Length; i++)
        {
            Vector3 p = spawns[i].position;
            // Stays at float.MaxValue when no vehicle is alive. Every spawn then ties, and because
            // List.Sort is not stable, any of them may come first.
            float min = float.MaxValue;
            for (int j = 0; j < networkTank.Count; j++)
            {
                if (networkTank[j] == null || networkTank[j].dead) continue;
                min = Mathf.Min(min, (networkTank[j].transform.position - p).sqrMagnitude);
            }
            scored.Add(new KeyValuePair<float, Vector3>(min, p));
        }
        scored.Sort((a, b) => b.Key.CompareTo(a.Key));
        // Random mode picks from the farther half, rounded up. With 5 spawns, (5 + 1) / 2 = 3, and
        // the integer Random.Range(0, 3) yields index 0, 1 or 2. With 1 spawn the bound is 1, so
        // index 0.
        int index = random ? Random.Range(0, Mathf.Max(1, (scored.Count + 1) / 2)) : 0;
        return scored[index].Value;
    }

    /// <summary>
    /// Deterministic: returns the spawn of that type nearest pos. Because the comparison is strict,
    /// a tie keeps the earlier spawn. With no spawns, pos comes back unchanged.
    /// </summary>
    public Vector3 RandomNearestPoint(VehicleType type, Vector3 pos)
    {
        Transform[] spawns = Spawns(type);
        if (spawns == null || spawns.Length == 0) return pos;
        Vector3 best = spawns[0].position;
        for (int i = 1; i < spawns.Length; i++)
        {
            if ((spawns[i].position - pos).sqrMagnitude < (best - pos).sqrMagnitude) best = spawns[i].position;
        }
        return best;
    }

    /// <summary>
    /// Position of the nearest living enemy vehicle. anyTeam counts every other vehicle as an enemy
    /// (monsters). A stuck caller gets a random distant spawn point instead. With no enemy the point
    /// lies 200 units above the caller, which patrols and the tutorial arrow treat as nothing found.
    /// </summary>
    public Vector3 ClosestEnemy(Transform from, bool anyTeam, bool stuck)
    {
        // me is null when from has no NetworkTank. Team checks are then skipped, and a stuck
        // caller searches the ground spawns.
        NetworkTank me = from.GetComponent<NetworkTank>();
        if (stuck)
        {
            return RandomDistantPoint(me ? me.tankController.vehicleType : VehicleType.ground, true);
        }
        // With no candidate found, this point 200 units overhead is returned unchanged.
        Vector3 best = from.position + Vector3.up * 200f;
        float dist = float.MaxValue;
        for (int i = 0; i < networkTank.Count; i++)
        {
            NetworkTank t = networkTank[i];
            // Skips destroyed entries, the caller itself and dead vehicles.
            if (t == null || t == me || t.dead) continue;
            // Teammates are skipped, unless anyTeam is set, the tutorial is running, there is no
            // room manager or the caller has no NetworkTank.
            if (me && !anyTeam && !NetworkManager.tutorial && NetworkRoomManager.Instance && NetworkRoomManager.Instance.SameTeam(t.MyId(), me.MyId())) continue;
            // Compares squared distances, which rank the same as distances without a square root.
            float d = (t.transform.position - from.position).sqrMagnitude;
            if (d < dist)
            {
                dist = d;
                best = t.transform.position;
            }
        }
        return best;
    }

    /// <summary>
    /// Blast damage on the owning client: vehicles, barrels and super weapons within radius on the
    /// ground plane. The shooter's team is spared (all are hit in the tutorial); hitShooter also
    /// damages the shooter himself.
    /// </summary>
    public void AreaDamage(Vector3 pos, float radius, int damage, int shooterId, VehicleType shooterType, byte weapon, bool hitShooter, GameObject self = null)
    {
        // Tests are squared and horizontal. With radius 3, r2 = 9; a vehicle 2 units east and 2
        // north has Flat 8, so it is hit whatever its height.
        float r2 = radius * radius;
        for (int i = 0; i < networkTank.Count; i++)
        {
            NetworkTank t = networkTank[i];
            // Vehicles exactly on the radius are excluded, as they are for barrels and super
            // weapons.
            if (t == null || t.dead || Flat(t.transform.position - pos) >= r2) continue;
            int id = t.MyId();
            // The shooter is hit only when hitShooter is set. Anyone else is hit in the tutorial,
            // without a room manager, or when not on the shooter's team.
            bool hit = id == shooterId ? hitShooter
                : NetworkManager.tutorial || !NetworkRoomManager.Instance || !NetworkRoomManager.Instance.SameTeam(shooterId, id);
            if (!hit) continue;
            float bonus = TitleData.GetDamageBonus(shooterType, t.tankController.preferedType);
            // Negative damage passes through unscaled. Positive damage is scaled and truncated: 10
            // × 1.25 gives 12.
            int dmg = damage < 0 ? damage : (int)(damage * bonus);
            t.photonView.RPC("AddDamage", PhotonTargets.All, (short)dmg, (byte)shooterId, weapon, Utils.ByteAngle(t.transform.position, pos));
        }
        // Looping over a snapshot keeps the loop valid even if the barrels list changes while the
        // RPCs run.
        GameObject[] arr = barrels.ToArray();
        for (int i = 0; i < arr.Length; i++)
        {
            // self is skipped, so the barrel causing this blast is not exploded again.
            if (arr[i] && arr[i] != self && Flat(arr[i].transform.position - pos) < r2)
                arr[i].GetPhotonView().RPC("Explode", PhotonTargets.All, (byte)shooterId, false);
        }
        for (int i = 0; i < superWeapons.Count; i++)
        {
            GameObject sw = superWeapons[i];
            if (!sw || Flat(sw.transform.position - pos) >= r2) continue;
            // Super weapons take the raw damage, without the vehicle-type bonus. Tags without a
            // case are ignored.
            short d = (short)damage;
            switch (sw.tag)
            {
                case "monster":
                    NPCMonster m = sw.GetComponent<NPCMonster>();
                    if (m && !SameTeam(m.owner, shooterId)) m.photonView.RPC("AddMonsterDamage", PhotonTargets.All, d, (byte)shooterId, weapon);
                    break;
                case "defenseturret":
                    DefenseTurret dt = sw.GetComponent<DefenseTurret>();
                    if (dt && !SameTeam(dt.owner, shooterId)) dt.photonView.RPC("AddTurretDamage", PhotonTargets.All, d, (byte)shooterId, weapon);
                    break;
                case "drone":
                    DroneScript dr = sw.GetComponent<DroneScript>();
                    if (dr && !SameTeam(dr.owner, shooterId)) dr.photonView.RPC("AddDroneDamage", PhotonTargets.All, d, (byte)shooterId);
                    break;
            }
        }
    }

    static bool SameTeam(int a, int b)
    {
        // Without a room manager, only identical ids count as one team.
        return NetworkRoomManager.Instance ? NetworkRoomManager.Instance.SameTeam(a, b) : a == b;
    }

    static float Flat(Vector3 v)
    {
        // v is a copy of the struct, so the caller's vector keeps its height.
        v.y = 0f;
        return v.sqrMagnitude;
    }
}
