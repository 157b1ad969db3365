using UnityEngine;

/// <summary>
/// The vehicle's driving controller: stats from the catalogue and the spawn data, joystick and
/// keyboard driving for the local player, water and bridge state, pickups, power-ups and death.
/// Every vehicle registers itself in GamePool here.
/// </summary>
public class TankController : Photon.MonoBehaviour
{
    [Header("Tank Controller")]
    public VehicleType vehicleType;
    public float acceleration = 12f;
    public float rotationSpeed = 240f;
    [SerializeField] private AudioSource engineSound;
    [SerializeField] private int moneyPickupAmount = 100;

    [HideInInspector] public VehicleType preferedType;
    /// <summary>A bot: slot 1 of the spawn data, readable before any Awake has run.</summary>
    public bool npc
    {
        get
        {
            object[] data = photonView.instantiationData;
            return data != null && data.Length > 1 && data[1] is bool && (bool)data[1];
        }
    }
    [HideInInspector] public bool amphibian;
    [HideInInspector] public bool underBridge;
    [HideInInspector] public bool freezed;
    [HideInInspector] public bool hidden;
    [HideInInspector] public int weaponLevel;
    [HideInInspector] public UIStats stats;
    [HideInInspector] public float tankSpeed = 5f;
    [HideInInspector] public float shieldMulti = 1f;
    [HideInInspector] public Vector3 playerVelocity;
    [HideInInspector] public NPCVehicle npcVehicle;
    [HideInInspector] public VehicleSnap vehicleSnap;
    [HideInInspector] public WeaponsController weaponsController;

    private NetworkTank networkTank;
    private Rigidbody rig;
    private TrailsList trails;
    private bool setupDone;
    private float terrainTimer;
    private float speedMulti = 1f;

    void Awake()
    {
        // The model of the spawned vehicle (slot 5 of the spawn data) goes under it first: NetworkTank
        // and WeaponsController find its InGameVehicleData when they wake up.
        AssetsDownloader.Instance.LoadGameVehicle(Catalog.Instance.GetVehicleName((byte)photonView.instantiationData[5]), transform);
        Cache();
        if (GamePool.Instance) GamePool.Instance.AddVehicle(networkTank);
    }

    void Cache()
    {
        // Already cached. Awake, Setup and Dead all call this, and any of them may come first.
        if (networkTank) return;
        networkTank = GetComponent<NetworkTank>();
        weaponsController = GetComponent<WeaponsController>();
        vehicleSnap = GetComponent<VehicleSnap>();
        rig = GetComponent<Rigidbody>();
    }

    /// <summary>Called by NetworkTank.SetData; reads the spawn data (see NetworkManager.InstaTank).</summary>
    public void Setup()
    {
        Cache();
        // Trails are looked up again on every call, inactive children included. Only this step
        // runs after the first setup.
        trails = GetComponentInChildren<TrailsList>(true);
        if (setupDone) return;
        setupDone = true;

        object[] data = photonView.instantiationData;
        VehicleData d = Catalog.Instance.GetVehicle((byte)data[5]);
        preferedType = d.vehicleType;
        amphibian = d.amphibian;
        // A missing or non-byte slot counts as level 0; see Level.
        int firePower = Level(data, 7), supply = Level(data, 8), hull = Level(data, 9), engine = Level(data, 10), mobility = Level(data, 11);
        weaponLevel = firePower;

        stats = Catalog.Instance.GetVehicleStats((byte)data[5], (uint)firePower, (uint)supply, (uint)hull, (uint)engine, (uint)mobility);

        VehicleStat st = VehicleUpgradeTransform.Instance.GetTransformedStats(stats);
        // Slot 12 is the new-player HP bonus, in percent.
        int hp = (int)((float)st.hp * (1f + Level(data, 12) / 100f));
        networkTank.playerHp = hp;
        networkTank.hp = hp;
        tankSpeed = st.speed;
        // Both multipliers start from the NetworkTank base. The power-up resets and Dead return
        // them to that base.
        shieldMulti = networkTank.playerShieldMulti;
        speedMulti = networkTank.playerSpeedMulti;

        // Bots get an NPCVehicle, which is added only when the object has none.
        if (npc && !npcVehicle)
        {
            npcVehicle = GetComponent<NPCVehicle>();
            if (!npcVehicle) npcVehicle = gameObject.AddComponent<NPCVehicle>();
        }
    }

    static int Level(object[] data, int i)
    {
        // A null array, a short array or a value that is not a byte all give 0.
        return data != null && data.Length > i && data[i] is byte ? (byte)data[i] : 0;
    }

    void Start()
    {
        // The camera follows only the local human player, never bots or remote vehicles.
        if (photonView.isMine && !npc && CameraSmoothFollow.Instance)
        {
            CameraSmoothFollow.Instance.tankController = this;
        }
        UpdateTrail(true);
    }

    void OnDestroy()
    {
        if (GamePool.Instance) GamePool.Instance.RemoveVehicle(gameObject);
        // The camera is cleared only if it still points at this vehicle.
        if (CameraSmoothFollow.Instance && CameraSmoothFollow.Instance.tankController == this)
        {
            CameraSmoothFollow.Instance.tankController = null;
        }
    }

    void Update()
    {
        // Every copy runs the terrain check every 0.3 s for the trail; only the owner's copy can
        // switch the type.
        terrainTimer += Time.deltaTime;
        if (terrainTimer > 0.3f)
        {
            terrainTimer = 0f;
            CheckTerrain();
        }
        if (!photonView.isMine || npc) return;
        Drive();
    }

    void Drive()
    {
        // While frozen, dead or after the match, the zero velocity is still applied below, so the
        // vehicle stops at once.
        if (freezed || NetworkManager.matchOver || networkTank.dead)
        {
            playerVelocity = Vector3.zero;
        }
        else
        {
            Vector3 input = new Vector3(TouchJoystick.leftAxis.x + Input.GetAxis("Horizontal"), 0f, TouchJoystick.leftAxis.y + Input.GetAxis("Vertical"));
            // Joystick and keyboard together can reach (1, 0, 1), of length 1.414. The clamp makes
            // that (0.707, 0, 0.707).
            input = Vector3.ClampMagnitude(input, 1f);
            if (NetworkManager.tutorial && input.sqrMagnitude > 0.01f) TutorialCanvas.Instance.StopStateHud(TutorialHudState.movement);
            // With acceleration 12 at 60 fps, speed changes by 0.2 per frame, so 0 to 5 takes
            // about 25 frames.
            playerVelocity = Vector3.MoveTowards(playerVelocity, input * tankSpeed * speedMulti, acceleration * Time.deltaTime);
            // Below 0.1 input length the heading is kept; LookRotation needs a non-zero direction.
            if (input.sqrMagnitude > 0.01f)
            {
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(input), rotationSpeed * Time.deltaTime);
            }
        }
        // A kinematic body ignores velocity, so it is moved through its transform.
        if (rig && !rig.isKinematic)
        {
            rig.velocity = playerVelocity;
        }
        else
        {
            transform.position += playerVelocity * Time.deltaTime;
        }
        PlaySounds(playerVelocity.sqrMagnitude);
    }

    /// <summary>Amphibians switch between land and water where the ground ends; the owner decides.</summary>
    void CheckTerrain()
    {
        if (amphibian && vehicleType != VehicleType.sky && photonView.isMine && !networkTank.dead)
        {
            bool water = Utils.OnWater(transform.position, 0.5f);
            // The RPC goes out only when the state differs, not on every check.
            if (water != (vehicleType == VehicleType.water))
            {
                photonView.RPC("ChangeVehicleType", PhotonTargets.All, (byte)(water ? VehicleType.water : VehicleType.ground));
            }
        }
        UpdateTrail();
    }

    [PunRPC]
    void ChangeVehicleType(byte type)
    {
        vehicleType = (VehicleType)type;
        // Layer 15 for water, 9 otherwise. The shoot layers are then reset for the new type and
        // the bridge state.
        gameObject.layer = vehicleType == VehicleType.water ? 15 : 9;
        weaponsController.SetShootLayers(underBridge);
        if (networkTank.IsMineAndNotNpc)
        {
            SoundManager.Instance.Play3D(vehicleType == VehicleType.water ? SoundName.ramplToWater : SoundName.ramplToGround, transform.position);
        }
        UpdateTrail();
    }

    void UpdateTrail(bool start = false)
    {
        // Sky vehicles pick their trail in TrailsList itself, once the first one at Start has given it the model.
        if (trails && (vehicleType != VehicleType.sky || start) && MapSettings.Instance)
        {
            trails.SetTrail(vehicleType == VehicleType.water ? TerrainType.water : MapSettings.Instance.terrainTypeSky);
        }
    }

    public void PlaySounds(float sqrSpeed)
    {
        if (!engineSound) return;
        // t is the share of top speed, from 0 to 1: at rest pitch 0.8 and volume 0.3, at full
        // speed 1.4 and 1.0. A tankSpeed of 0 gives t 0 rather than a division by zero.
        float t = tankSpeed > 0f ? Mathf.Clamp01(Mathf.Sqrt(sqrSpeed) / tankSpeed) : 0f;
        engineSound.pitch = 0.8f + t * 0.6f;
        engineSound.volume = 0.3f + t * 0.7f;
        if (!engineSound.isPlaying && !networkTank.dead) engineSound.Play();
    }

    void OnTriggerEnter(Collider coll)
    {
        if (coll.CompareTag("underBridge")) UnderBridge();
        else if (coll.CompareTag("camo")) hidden = true;
    }

    void OnTriggerStay(Collider coll)
    {
        // This runs each physics step while inside, so a flag cleared by a call to the public
        // NotUnderBridge is set again.
        if (coll.CompareTag("underBridge")) UnderBridge();
    }

    void OnTriggerExit(Collider coll)
    {
        if (coll.CompareTag("underBridge")) NotUnderBridge();
        else if (coll.CompareTag("camo")) hidden = false;
    }

    void UnderBridge()
    {
        // The guard makes the repeated Stay calls act once. Sky vehicles never go under bridges.
        if (underBridge || vehicleType == VehicleType.sky) return;
        // WeaponsController checks the old state, so it is told before the flag changes.
        weaponsController.UnderBridge();
        underBridge = true;
        if (networkTank.myLifeBar) networkTank.myLifeBar.UnderBridge(true);
    }

    public void NotUnderBridge()
    {
        if (!underBridge) return;
        weaponsController.NotUnderBridge();
        underBridge = false;
        if (networkTank.myLifeBar) networkTank.myLifeBar.UnderBridge(false);
    }

    /// <summary>The owner of the vehicle that touches a pickup tells every client.</summary>
    public bool TouchPickup(PickUpScript pickup)
    {
        // Only the owner's copy reports, and not while dead or after the match; it returns false
        // then.
        if (!photonView.isMine || networkTank.dead || NetworkManager.matchOver) return false;
        // Type, position and enable time go along so each client can check that it still holds the
        // same pickup.
        photonView.RPC("PickUp", PhotonTargets.All, pickup.id, (byte)pickup.type, pickup.transform.position, pickup.enableTime);
        return true;
    }

    [PunRPC]
    void PickUp(short id, byte type, Vector3 at, float enableTime)
    {
        // The first report wins: a pickup already taken gives nothing, nor does a new one that has
        // since been given its id (another type, place or enable time).
        PickUpScript p = System.Array.Find(FindObjectsOfType<PickUpScript>(), x => x.id == id);
        // RemovePickup runs last, so a report that does not match leaves the pickup in place.
        if (!p || p.type != (PickUpList)type || p.transform.position != at || p.enableTime != enableTime ||
            !PickupsManager.Instance.RemovePickup(id)) return;
        // Effects apply on every client. Counters and sound are only for the local human owner.
        bool mine = networkTank.IsMineAndNotNpc;
        SoundName sound = SoundName.pickup_money;
        switch ((PickUpList)type)
        {
            case PickUpList.bulletDelayMulti:
                weaponsController.BulletDelayBoostPicked();
                sound = SoundName.powerup_fireRate;
                break;
            case PickUpList.damageMulti:
                weaponsController.DamageBoostPicked();
                sound = SoundName.powerup_extraDamage;
                break;
            case PickUpList.shieldMulti:
                ShieldPicked(false);
                sound = SoundName.powerup_shield;
                break;
            case PickUpList.playerSpeedMulti:
                SpeedPicked();
                sound = SoundName.powerup_speed;
                break;
            case PickUpList.medkit:
                PlayerVFXPool.Instance.StartVFX(networkTank, PlayerState.medkit);
                networkTank.MedKitHeal((short)PickUps.pickups[PickUpList.medkit].mod);
                sound = SoundName.powerup_health;
                break;
            case PickUpList.money:
                if (mine) CashCounter.Instance.Add(moneyPickupAmount);
                break;
            case PickUpList.diamond:
                // The static counts rise on every client, whichever vehicle took the pickup.
                PickupsManager.diamondCount++;
                if (mine) DiamondCounter.Instance.Add(1);
                sound = SoundName.pickup_diamond;
                break;
            case PickUpList.fuel:
                PickupsManager.fuelCount++;
                if (mine) MyProfile.Instance.inGameData.fuel += 1;
                if (mine && FuelCounter.Instance) FuelCounter.Instance.Add(1);
                sound = SoundName.pickup_fuel;
                break;
            case PickUpList.vip:
                PickupsManager.vipCount++;
                if (mine && VipCounter.Instance) VipCounter.Instance.Add(1);
                break;
        }
        // Money and vip keep the pickup_money sound set above.
        if (mine) SoundManager.Instance.Play(sound);
    }

    /// <summary>Shield power-up: damage taken is divided by shieldMulti until it runs out. A paid
    /// revive passes true: the respawn effect is already showing.</summary>
    public void ShieldPicked(bool revive)
    {
        PickUpData data = PickUps.pickups[PickUpList.shieldMulti];
        // With mod 2 and a player base of 1.5, damage is divided by 3.
        shieldMulti = data.mod * networkTank.playerShieldMulti;
        // Picking the power-up again restarts the full duration; multipliers do not stack.
        CancelInvoke("ShieldReset");
        Invoke("ShieldReset", data.time);
        if (!revive) PlayerVFXPool.Instance.StartVFX(networkTank, PlayerState.shieldMulti, data.time);
        if (networkTank.IsMineAndNotNpc) PowerUpUI.Instance.AddPowerUp(PlayerState.shieldMulti, data.time);
    }

    void ShieldReset()
    {
        shieldMulti = networkTank.playerShieldMulti;
        PlayerVFXPool.Instance.StopVFX(networkTank, PlayerState.shieldMulti);
    }

    void SpeedPicked()
    {
        PickUpData data = PickUps.pickups[PickUpList.playerSpeedMulti];
        speedMulti = data.mod * networkTank.playerSpeedMulti;
        // The agent speed is updated too, so NavMeshAgent-driven vehicles speed up as well.
        NavSpeed();
        CancelInvoke("SpeedReset");
        Invoke("SpeedReset", data.time);
        PlayerVFXPool.Instance.StartVFX(networkTank, PlayerState.playerSpeedMulti, 0f);
        if (networkTank.IsMineAndNotNpc) PowerUpUI.Instance.AddPowerUp(PlayerState.playerSpeedMulti, data.time);
    }

    void SpeedReset()
    {
        speedMulti = networkTank.playerSpeedMulti;
        NavSpeed();
    }

    void NavSpeed()
    {
        UnityEngine.AI.NavMeshAgent agent = GetComponent<UnityEngine.AI.NavMeshAgent>();
        // Vehicles without a NavMeshAgent are left unchanged.
        if (agent) agent.speed = tankSpeed * speedMulti;
    }

    /// <summary>Called by NetworkTank.Dead: the vehicle stops, its body is hidden and it explodes.</summary>
    public void Dead()
    {
        Cache();
        playerVelocity = Vector3.zero;
        if (rig && !rig.isKinematic) rig.velocity = Vector3.zero;
        // Pending resets are cancelled and the base multipliers restored now, so a revive starts
        // from the base values.
        CancelInvoke("ShieldReset");
        CancelInvoke("SpeedReset");
        shieldMulti = networkTank.playerShieldMulti;
        speedMulti = networkTank.playerSpeedMulti;
        if (engineSound) engineSound.Stop();
        weaponsController.Dead();
        SnapEnable(false);

        BoxCollider[] cols = GetComponents<BoxCollider>();
        for (int i = 0; i < cols.Length; i++) cols[i].enabled = false;
        InGameVehicleData ig = networkTank.inGameData;
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            // The explosion containers stay active for Explode. Without InGameVehicleData every
            // child is hidden.
            if (ig && (child == ig.explotionContainer || child == ig.explosionContainerWater)) continue;
            child.gameObject.SetActive(false);
        }
        networkTank.Explode();
    }

    public void SnapEnable(bool on)
    {
        if (vehicleSnap) vehicleSnap.enabled = on;
    }
}
