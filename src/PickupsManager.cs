/*
 * Tracks the pick-ups placed around a networked match and keeps each client's copy in step over
 * Photon RPCs. The master client polls spawn points, picks an id (the id of an inactive pick-up,
 * else one past the highest seen) and broadcasts AddPickupInternal, which restarts or instantiates
 * a pooled object and raises the per-type live count. RemovePickupInternal disables the object and
 * lowers that count. When a player joins, the master sends the whole pool plus the static currency
 * counters in one GetPickupsData call. Queries find the nearest reachable pick-up and the spawn
 * point at a position.
 */
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

/// <summary>
/// One counter per limited pick-up type, used both for the configured maximum and for the live
/// count that IsPickUpAvailable compares against it.
/// </summary>
[System.Serializable]
public class PickupsCount
{
    [Header("Power Ups")]
    public ObscuredInt fireRate = 0;
    public ObscuredInt damage = 0;
    public ObscuredInt speed = 0;
    public ObscuredInt medkit = 0;
}

public class PickupsManager : Photon.MonoBehaviour
{
    /// <summary>
    /// Set in Awake to the latest instance; other code reaches the manager through it.
    /// </summary>
    public static PickupsManager Instance;

    /// <summary>
    /// Gathered once in Awake, so spawn points created later are not polled.
    /// </summary>
    private PickupSpawnPoint[] spawnPoint;

    /// <summary>
    /// Pool that only grows: removal disables an object but keeps it in the list, and AddPickup
    /// reuses the id of a disabled one.
    /// </summary>
    private List<PickUpScript> pickups = new List<PickUpScript>(8);

    [SerializeField]
    private PickupsCount maxPickupsCount;

    /// <summary>
    /// Highest id known on this client; -1 means none, so the first new id is 0. It is also raised
    /// from incoming RPCs, so a client that becomes master continues after ids it has already
    /// received.
    /// </summary>
    private short lastId = -1;

    [SerializeField]
    private GameObject pickupPrefab;

    [HideInInspector]
    public PickupsCount currentPickupsCount = new PickupsCount();

    /// <summary>
    /// Static currency-drop counters, reset in Awake and overwritten by GetPickupsData;
    /// CurrencyDrop compares them with the title-data caps.
    /// </summary>
    public static ObscuredInt diamondCount = 0;

    public static ObscuredInt fuelCount = 0;

    public static ObscuredInt vipCount = 0;

    /// <summary>
    /// Compares one random value in [0,1] with cumulative chances in the order money, fuel,
    /// diamond. Example: money 0.5, fuel 0.3, diamond 0.1 and val 0.85 passes money (0.5) and fuel
    /// (0.8) and lands in diamond (0.9) if under its cap. A capped band falls through to the next
    /// check, and when vip is capped as well the result stays money.
    /// </summary>
    public static PickUpList CurrencyDrop
    {
        get
        {
            PickUpList type = PickUpList.money;
            var val = UnityEngine.Random.value;
            if (val < TitleData.dropChance.money)
            {
                type = PickUpList.money;
            }
            else if (val < (TitleData.dropChance.fuel + TitleData.dropChance.money) && fuelCount < TitleData.dropChance.maxFuel)
            {
                type = PickUpList.fuel;
            }
            else if (val < (TitleData.dropChance.fuel + TitleData.dropChance.money + TitleData.dropChance.diamond) && diamondCount < TitleData.dropChance.maxDiamond)
            {
                type = PickUpList.diamond;
            }
            else if (vipCount < TitleData.dropChance.maxVip)
            {
                type = PickUpList.vip;
            }
            
            return type;
        }
    }

    /// <summary>
    /// Static counters outlive the scene, so they are zeroed here for a new match.
    /// </summary>
    private void Awake()
    {
        Instance = this;
        spawnPoint = FindObjectsOfType<PickupSpawnPoint>();

        diamondCount = 0;
        fuelCount = 0;
        vipCount = 0;
    }

    private void Start()
    {
        StartCoroutine(WaitForAvailability());
    }

    /// <summary>
    /// Pick-ups are instantiated without a parent, so they are not destroyed with this object and
    /// are destroyed explicitly.
    /// </summary>
    private void OnDestroy()
    {
        if (pickups == null)
        {
            return;
        }
        
        for (int i = 0; i < pickups.Count; i++)
        {
            if (pickups[i] != null)
            {
                Destroy(pickups[i].gameObject);
            }
        }
    }

    /// <summary>
    /// On resume the polling loop is restarted; StopAllCoroutines first keeps two loops from
    /// running at once.
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
        if (!pause)
        {
            StopAllCoroutines();
            StartCoroutine(WaitForAvailability());
        }
    }

    /// <summary>
    /// Packs the pool into parallel arrays, one index per pick-up, because the RPC carries arrays
    /// of simple types. Only x and z are sent since receivers rebuild height as 0.5, and inactive
    /// pick-ups are included so the joiner holds the same ids.
    /// </summary>
    private void SendInfo(PhotonPlayer player)
    {
        // With an empty pool no RPC goes out, so the currency counters are not sent either.
        if (pickups.Count == 0)
        {
            return;
        }
        
        var ids = new short[pickups.Count];
        var actives = new bool[pickups.Count];
        var types = new byte[pickups.Count];
        var xPos = new float[pickups.Count];
        var zPos = new float[pickups.Count];
        var times = new float[pickups.Count];
        for (int i = 0; i < pickups.Count; i++)
        {
            ids[i] = pickups[i].id;
            actives[i] = pickups[i].gameObject.activeSelf;
            types[i] = (byte)pickups[i].type;
            xPos[i] = pickups[i].transform.position.x;
            zPos[i] = pickups[i].transform.position.z;
            times[i] = pickups[i].enableTime;
        }
        
        photonView.RPC("GetPickupsData", player,
            ids, actives, types, xPos, zPos, times,
            (byte) diamondCount, (byte) vipCount, (byte) fuelCount);
    }

    /// <summary>
    /// Runs on every client but acts only while this client is master, so a client that becomes
    /// master starts spawning without a restart. It waits a second after each spawn point whether
    /// or not it spawned, so a sweep over n points takes about n + 1 seconds.
    /// </summary>
    private IEnumerator WaitForAvailability()
    {
        while (true)
        {
            if (PhotonNetwork.isMasterClient)
            {
                for (int i = 0; i < spawnPoint.Length; i++)
                {
                    if (spawnPoint[i].available)
                    {
                        var pickup = spawnPoint[i].GetPickup();
                        if (pickup != null)
                        {
                            // The spawn delay is added to the room clock, so the RPC carries an
                            // absolute room time rather than a delay.
                            AddPickup(pickup.Value, spawnPoint[i].transform.position, spawnPoint[i].SpawnDelay() +
                                                                                      NetworkManager.Instance.roomTime.RoomTime);
                        }
                    }
                    yield return new WaitForSeconds(1f);
                }
            }
            yield return new WaitForSeconds(1f);
        }
    }

    /// <summary>
    /// Chooses the id locally, then broadcasts. Example: pool ids 0, 1, 2 with 1 inactive gives id
    /// 1 and restarts that object; all active with lastId 2 gives 3 and a new object.
    /// </summary>
    public void AddPickup(PickUpList type, Vector3 pos, float enableTime = 0f)
    {
        short pickupId = -1;
        for (int i = 0; i < pickups.Count; i++)
        {
            if (!pickups[i].gameObject.activeSelf)
            {
                pickupId = pickups[i].id;
                break;
            }
        }

        if (pickupId == -1)
        {
            pickupId = (short)(lastId + 1);
            lastId = pickupId;
        }

        // PhotonTargets.All runs AddPickupInternal here too, so the caller's own pool is updated
        // by the same path; the position travels as x and z in a Vector2.
        photonView.RPC("AddPickupInternal", PhotonTargets.All, pickupId, (byte)type, new Vector2(pos.x, pos.z), enableTime);
    }

    [PunRPC]
    private void AddPickupInternal(short id, byte type, Vector2 pos, float enableTime)
    {
        switch ((PickUpList) type)
        {
            case PickUpList.bulletDelayMulti:
                currentPickupsCount.fireRate++;
                break;
            case PickUpList.damageMulti:
                currentPickupsCount.damage++;
                break;
            case PickUpList.playerSpeedMulti:
                currentPickupsCount.speed++;
                break;
            case PickUpList.medkit:
                currentPickupsCount.medkit++;
                break;
        }
        
        for (int i = 0; i < pickups.Count; i++)
        {
            if (id == pickups[i].id)
            {
                pickups[i].StartPickup(new Vector3(pos.x, 0.5f, pos.y), (PickUpList) type, enableTime);
                return;
            }
        }

        // Keeps lastId at the highest id seen, so ids this client assigns later as master follow
        // on from it.
        if (id > lastId)
        {
            lastId = id;
        }
        
        var pickup = Instantiate(pickupPrefab).GetComponent<PickUpScript>();
        pickup.id = id;
        pickup.StartPickup(new Vector3(pos.x, 0.5f, pos.y), (PickUpList) type, enableTime);
        pickups.Add(pickup);
    }

    /// <summary>
    /// Returns whether the pick-up was active before removal, so a caller can tell a live pick-up
    /// from one already taken; an unknown id returns false. With synced on the master the removal
    /// is broadcast to all, otherwise it runs only locally.
    /// </summary>
    public bool RemovePickup(short id, bool synced = false)
    {
        bool active = false;
        for (int i = 0; i < pickups.Count; i++)
        {
            if (pickups[i].id == id)
            {
                active = pickups[i].gameObject.activeSelf;
                break;
            }
        }

        if (synced && PhotonNetwork.isMasterClient)
        {
            photonView.RPC("RemovePickupInternal", PhotonTargets.All, id);
        }
        else
        {
            RemovePickupInternal(id);
        }

        return active;
    }

    [PunRPC]
    private void RemovePickupInternal(short id)
    {
        // money is the fallback when the id is not found; it matches no case below, so no count
        // changes.
        PickUpList type = PickUpList.money;
        for (int i = 0; i < pickups.Count; i++)
        {
            if (pickups[i].id == id)
            {
                type = pickups[i].type;
                pickups[i].Disable();
                break;
            }
        }

        switch (type)
        {
            case PickUpList.bulletDelayMulti:
                // Each count is floored at zero, so removing a pick-up that was never counted, or
                // removing it twice, cannot make it negative.
                if (currentPickupsCount.fireRate > 0)
                {
                    currentPickupsCount.fireRate--;
                }
                break;
            case PickUpList.damageMulti:
                if (currentPickupsCount.damage > 0)
                {
                    currentPickupsCount.damage--;
                }
                break;
            case PickUpList.playerSpeedMulti:
                if (currentPickupsCount.speed > 0)
                {
                    currentPickupsCount.speed--;
                }
                break;
            case PickUpList.medkit:
                if (currentPickupsCount.medkit > 0)
                {
                    currentPickupsCount.medkit--;
                }
                break;
        }
    }

    /// <summary>
    /// Rebuilds the pool on a joining client from the master's arrays; every entry is instantiated
    /// anew, with no lookup of ids already in the list.
    /// </summary>
    [PunRPC]
    private void GetPickupsData(short[] ids, bool[] active, byte[] types, float[] xPos, float[] zPos, float[] enableTime,
        byte dCount, byte vCount, byte fCount)
    {
        // Null or unequal-length arrays are rejected whole, because entry i is read from every
        // array at the same index.
        if (ids == null || active == null || types == null || xPos == null || zPos == null || enableTime == null)
        {
            return;
        }

        if (active.Length != ids.Length || types.Length != ids.Length || xPos.Length != ids.Length ||
            zPos.Length != ids.Length || enableTime.Length != ids.Length)
        {
            return;
        }

        for (int i = 0; i < ids.Length; i++)
        {
            if (ids[i] > lastId)
            {
                lastId = ids[i];
            }
            
            var pickup = Instantiate(pickupPrefab).GetComponent<PickUpScript>();
            pickup.id = ids[i];
            // Only active entries are counted and started; inactive ones are disabled but kept so
            // their ids stay in the pool for reuse.
            if (active[i])
            {
                switch ((PickUpList) types[i])
                {
                    case PickUpList.bulletDelayMulti:
                        currentPickupsCount.fireRate++;
                        break;
                    case PickUpList.damageMulti:
                        currentPickupsCount.damage++;
                        break;
                    case PickUpList.playerSpeedMulti:
                        currentPickupsCount.speed++;
                        break;
                    case PickUpList.medkit:
                        currentPickupsCount.medkit++;
                        break;
                }

                pickup.StartPickup(new Vector3(xPos[i], 0.5f, zPos[i]), (PickUpList) types[i], enableTime[i]);
            }
            else
            {
                pickup.Disable();
            }
            pickups.Add(pickup);
        }

        // The master's currency counters replace this client's, so the drop caps apply to the
        // room's totals.
        diamondCount = dCount;
        fuelCount = fCount;
        vipCount = vCount;
    }
    
    /// <summary>
    /// Only the master answers, and a player with no nickname is sent nothing.
    /// </summary>
    private void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {
        if (PhotonNetwork.isMasterClient)
        {
            if (string.IsNullOrEmpty(newPlayer.NickName))
            {
                return;
            }

            SendInfo(newPlayer);
        }
    }

    /// <summary>
    /// Returns the position of the closest active pick-up within visionRange that the vehicle can
    /// reach, or Vector3.zero when none qualifies. Distances are compared squared; the starting
    /// bound of 2000 is a squared distance of about 44.7 units, so it also limits the search
    /// radius.
    /// </summary>
    public Vector3 GetNearestPickup(TankController tankController, float visionRange, bool onlyCollectables = false)
    {
        var easypickups = pickups.ToArray();
        float distance = 2000f;
        Vector3 closestPickup = Vector3.zero;
        for (int i = 0; i < easypickups.Length; i++)
        {
            var pick = easypickups[i].gameObject;
            if (pick.activeSelf)
            {
                var squareDist = (pick.transform.position - tankController.transform.position).sqrMagnitude;
                if (squareDist < visionRange * visionRange && squareDist < distance)
                {
                    bool water = true;
                    var component = easypickups[i];
                    water = component.onWater;

                    // With onlyCollectables set, only diamond, money and fuel are considered.
                    if (!onlyCollectables || component.type == PickUpList.diamond || component.type == PickUpList.money || component.type == PickUpList.fuel)
                    {
                        // Water pick-ups suit water vehicles and the rest suit ground vehicles,
                        // while sky and amphibian vehicles take either.
                        if (water && tankController.vehicleType == VehicleType.water)
                        {
                            distance = squareDist;
                            closestPickup = pick.transform.position;
                        }

                        if (!water && tankController.vehicleType == VehicleType.ground)
                        {
                            distance = squareDist;
                            closestPickup = pick.transform.position;
                        }

                        if (tankController.vehicleType == VehicleType.sky || tankController.amphibian)
                        {
                            distance = squareDist;
                            closestPickup = pick.transform.position;
                        }
                    }
                }
            }
        }
      
        return closestPickup;
    }

    /// <summary>
    /// True while the live count is below the configured maximum. Example: damage max 2 and current
    /// 2 gives 0, so false; types with no cap, such as currency, report false.
    /// </summary>
    public bool IsPickUpAvailable(PickUpList type)
    {
        switch (type)
        {
            case PickUpList.bulletDelayMulti:
                return maxPickupsCount.fireRate - currentPickupsCount.fireRate > 0 ? true : false;
            case PickUpList.damageMulti:
                return maxPickupsCount.damage - currentPickupsCount.damage > 0 ? true : false;
            case PickUpList.playerSpeedMulti:
                return maxPickupsCount.speed - currentPickupsCount.speed > 0 ? true : false;
            case PickUpList.medkit:
                return maxPickupsCount.medkit - currentPickupsCount.medkit > 0 ? true : false;
            default:
                return false;
        }
    }

    /// <summary>
    /// Returns the first spawn point within about 0.316 units horizontally (squared distance 0.1),
    /// ignoring height, or null; it is an exact-position lookup rather than a nearest search.
    /// </summary>
    public PickupSpawnPoint GetClosestSpawnPoint(Vector3 pos)
    {
        for (int i = 0; i < spawnPoint.Length; i++)
        {
            Vector3 dist = pos - spawnPoint[i].transform.position;
            dist.y = 0;
            if (dist.sqrMagnitude < 0.1f)
            {
                return spawnPoint[i];
            }
        }

        return null;
    }
}
