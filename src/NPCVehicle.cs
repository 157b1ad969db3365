/*
 * Drives a bot tank on the client that owns its photon view, using a NavMeshAgent added in Awake
 * for path finding. Coroutines hold the behaviour: NPCRandomMovement patrols, collects pickups and
 * holds domination points until RayCastOtherPlayers finds a target, then hands control to
 * ChaseAndAttack, which hands back when the target is lost. GoToPoint sets positionTarget,
 * targetType and goinToPoint, and Update reads those three fields each frame to stop the agent
 * near its goal. Update also pins the agent's height and aims the turret. SetSkill turns a 0–1
 * skill value into the delays, chances and ranges that these loops use.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.AI;

public class NPCVehicle : Photon.MonoBehaviour {

    // Components
    private NavMeshAgent navAgent;
    private Vector3 positionTarget;
    /// <summary>
    /// Starts 100 units along x so the first stuck test sees a large move and does not flag the
    /// bot.
    /// </summary>
    private Vector3 lastPos = Vector3.right * 100;
    private TankController tankController;
    private WeaponsController weaponsController;
    private NetworkTank networkTank;

    /// <summary>
    /// True while the agent has an active destination; Update only checks arrival while it is set,
    /// and StopMoving clears it.
    /// </summary>
    private bool goinToPoint;
    /// <summary>
    /// -1 means no favourite enemy.
    /// </summary>
    private int favEnemyId = -1;
    /// <summary>
    /// Enemy id queued when SetFavEnemy is called again for the current favourite; ChaseAndAttack
    /// switches to it once the present target is given up.
    /// </summary>
    private int nextEnemy = -1;
    private bool stuck;

    [HideInInspector]
    public Transform targetPlayer;
    private TankController targetTank;
    /// <summary>
    /// Chooses the arrival distance Update uses before calling StopMoving.
    /// </summary>
    private TargetType targetType = TargetType.random;
    private int dominationPointIndex = -1;
    private Rigidbody rig;

    bool weaponChanged;
    bool inDominationPoint;
    /// <summary>
    /// Default only; SetSkill in Awake replaces it with a value lerped from the online parameters.
    /// </summary>
    float visionRange = 7;

    /// <summary>
    /// These tuning values are all filled by SetSkill.
    /// </summary>
    float turretRotationSpeed;
    float startAttackDelay;
    float attackLoopDelay;
    float secondaryWeaponToPrimaryDelay;
    float chanceToChangeWeaponOnStart;
    float movementLoopDelay;
    float randomStopShot;
    float randomMovement;
    float chanceToPickup;
    float chanceToRun;

    float currentSkill;

    Transform _transform;

	// Use this for initialization
	void Awake () {

        _transform = transform;
        rig = GetComponent<Rigidbody>();
        tankController = GetComponent<TankController>();
        weaponsController = GetComponent<WeaponsController>();
        networkTank = GetComponent<NetworkTank>();

        // Nav Mesh Agent
        navAgent = gameObject.AddComponent<NavMeshAgent>();
        navAgent.speed = tankController.tankSpeed;
        navAgent.acceleration = tankController.acceleration;
        navAgent.radius = 0.6f;
        navAgent.height = 0.2f;
        navAgent.baseOffset = 0;
        navAgent.angularSpeed = 240;
        navAgent.autoTraverseOffMeshLink = false;
        navAgent.autoRepath = true;

        inDominationPoint = false;

        // The area mask is a bitmask of navmesh areas: 1 is area 0, 8 is area 3 and 16 is area 4.
        switch (tankController.vehicleType)
        {
            case VehicleType.ground:
                navAgent.areaMask = 1;
                break;

            case VehicleType.water:
                navAgent.areaMask = 8;
                break;

            case VehicleType.sky:
                navAgent.areaMask = 16;
                break;
        }

        if (tankController.amphibian)
        {
            // Replaces the mask chosen above with areas 0, 3 and 5, which gives 1 + 32 + 8 = 41.
            navAgent.areaMask = (1 << 0) + (1 << 5) + (1 << 3);
        }

        // Remote copies switch off Update and their agent, so only the owner steers this bot.
        if (!photonView.isMine)
        {
            enabled = false;
            navAgent.enabled = false;
        }

        

        GamePool.Instance.AddNpc(this);

        // The default argument makes SetSkill derive the skill from the local profile's league XP.
        SetSkill();
    }

    void OnDestroy()
    {
        // The room manager may already be gone during scene teardown, so it is checked before use.
        if (NetworkRoomManager.Instance)
            NetworkRoomManager.Instance.RemovePlayer( networkTank.npcId);

        GamePool.Instance.RemoveNpc(this);

        
    }
	
	/// <summary>
	/// Each enable starts exactly one behaviour loop; OnDisable stops all coroutines, so loops do
	/// not pile up across toggles.
	/// </summary>
	void OnEnable () {
        if (!NetworkManager.tutorial)
        {
            StartCoroutine(NPCRandomMovement());
        }
        else
        {
            StartCoroutine(Tutorial());
        }

        stuck = false;
        goinToPoint = false;
    }

    void OnDisable()
    {
        // Stopping every coroutine here ends patrol, chase and tutorial loops together, and the
        // target fields are cleared to match.
        StopAllCoroutines();

        targetPlayer = null;
        targetTank = null;
        favEnemyId = -1;
    }

    void Update()
    {
        if (NetworkManager.matchOver)
        {
            StopMoving();
            return;
        }

        // The agent's next position gets a fixed height per vehicle type: 0 for ground, -0.5 for
        // water and 0.5 for sky.
        Vector3 pos = navAgent.nextPosition;

        switch (tankController.vehicleType)
        {
            case VehicleType.ground:
                pos.y = 0;
                break;

            case VehicleType.water:
                pos.y = -0.5f;
                break;

            case VehicleType.sky:
                pos.y = 0.5f;
                break;
        }

        navAgent.nextPosition = pos;

        // Rigidbody motion is zeroed every frame so only the agent moves the body.
        rig.velocity = Vector3.zero;
        rig.angularVelocity = Vector3.zero;

        //turret
        bool shootingOnTarget = false;
        if (targetPlayer != null)
        {
            // Leads the shot by the target's velocity times deltaTime times 9. For example, at 60
            // fps a target moving 2 units per second along x shifts the aim point 0.3 units ahead.
            Vector3 dir = targetPlayer.position - weaponsController.activeWeapon.turret.position + (targetTank == null ? Vector3.zero : targetTank.playerVelocity * Time.deltaTime * 9);
            dir.y = 0;

            shootingOnTarget = true;
            // Very short directions are skipped to avoid normalising a near-zero vector.
            if (dir.sqrMagnitude > 0.01f)
                weaponsController.activeWeapon.turret.forward = Vector3.Slerp(weaponsController.activeWeapon.turret.forward, dir.normalized, Time.deltaTime * turretRotationSpeed);
        }
            
        if(tankController.vehicleType == VehicleType.sky)
        {
            tankController.playerVelocity = Vector3.Lerp(tankController.playerVelocity, navAgent.velocity, Time.deltaTime * 10);
        }

        if(weaponsController.activeWeapon.type == WeaponType.shield)
        {
            // A shield aims whenever any target is set, whether or not it can be hit.
            weaponsController.activeWeapon.aiming = shootingOnTarget;
            weaponsController.activeWeapon.UpdateAll();
        }

        tankController.PlaySounds(navAgent.velocity.sqrMagnitude);

        if (!goinToPoint)
            return;

        // The thresholds are compared with a squared distance. Pickup 1 means 1 unit, random and
        // run 4 mean 2 units, and any other type keeps 0.1.
        float minDist = 0.1f;

        switch (targetType)
        {
            case TargetType.pickup:
                minDist = 1;
                break;

            case TargetType.random:
                minDist = 4;
                break;

            case TargetType.run:
                minDist = 4;
                break;

            case TargetType.tank:
                // For a tank target the range is scaled by 0.7 and then squared. For example,
                // visionRange 7 gives 4.9 and then 24.01, and a flame thrower's 2.5 gives 1.75 and
                // then 3.0625.
                minDist = visionRange;

                switch (weaponsController.activeWeapon.type)
                {
                    case WeaponType.flameThrower:
                        minDist = 2.5f;
                        break;

                    case WeaponType.flakCannon:
                        minDist = 2.5f;
                        break;

                    case WeaponType.grenadeLauncher:
                        minDist = 4;
                        break;
                }

                minDist *= 0.7f;
                minDist *= minDist;

                break;
        }

        if ((positionTarget - _transform.position).sqrMagnitude < minDist)
        {
            StopMoving();
        }

    }

    /// <summary>
    /// -1 is a sentinel meaning the skill should be derived from league XP divided by the last
    /// division threshold. That branch is not clamped; explicit values are clamped to 0–1.
    /// </summary>
    void SetSkill(float sk = -1)
    {
        if (sk == -1)
        {
            sk = (float)(ulong)MyProfile.Instance.profile.leagueXP / (float)(ulong)TitleData.division[TitleData.division.Length - 1];
        }
        else
        {
            sk = Mathf.Clamp(sk, 0, 1);
        }

        // Stores the raw value, before the curve, so AutoSkill steps from the same scale that
        // callers pass in.
        currentSkill = sk;

        NPCParamsOnline npcParams = TitleData.npcParams;
        // The curve reshapes the skill, and each range then lerps from x to y by it. For example,
        // a range of (2,4) with a curve value of 0.5 gives 3.
        float skill = npcParams.npcSkill.Evaluate(sk);

        turretRotationSpeed = Mathf.Lerp(npcParams.turretRotationSpeed.x, npcParams.turretRotationSpeed.y, skill);
        startAttackDelay = Mathf.Lerp(npcParams.startAttackDelay.x, npcParams.startAttackDelay.y, skill);
        attackLoopDelay = Mathf.Lerp(npcParams.attackLoopDelay.x, npcParams.attackLoopDelay.y, skill);
        secondaryWeaponToPrimaryDelay = Mathf.Lerp(npcParams.secondaryWeaponToPrimaryDelay.x, npcParams.secondaryWeaponToPrimaryDelay.y, skill);
        // Not tied to skill: it is rolled uniformly inside its range on every SetSkill call.
        chanceToChangeWeaponOnStart = Random.Range(npcParams.chanceToChangeWeaponOnStart.x, npcParams.chanceToChangeWeaponOnStart.y);
        movementLoopDelay = Mathf.Lerp(npcParams.movementLoopDelay.x, npcParams.movementLoopDelay.y, skill);
        randomMovement = Mathf.Lerp(npcParams.randomMovement.x, npcParams.randomMovement.y, skill);
        randomStopShot = Mathf.Lerp(npcParams.randomStopShot.x, npcParams.randomStopShot.y, skill);
        visionRange = Mathf.Lerp(npcParams.visionRange.x, npcParams.visionRange.y, skill);
        chanceToPickup = Mathf.Lerp(npcParams.chanceToPickup.x, npcParams.chanceToPickup.y, skill);
        chanceToRun = Mathf.Lerp(npcParams.chanceToRun.x, npcParams.chanceToRun.y, skill);
    }

    /// <summary>
    /// Lets bots spread out by refusing a target that a living bot already holds; this bot counts
    /// too if it holds t.
    /// </summary>
    bool AnyNpcHasTargetOnHim(Transform t)
    {
        for(int i = 0; i < GamePool.Instance.npcs.Count; i++)
        {
            if (GamePool.Instance.npcs[i].targetPlayer == t && !GamePool.Instance.npcs[i].networkTank.dead)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Runs only while this bot is the second pooled vehicle, and checks every 0.5 s. When a
    /// non-bot tank comes within 5 units, it fires one forced-weapon shot if the target is in
    /// sight. After 0.5 s it drives to the tutorial target point at 60% speed and ends.
    /// </summary>
    IEnumerator Tutorial()
    {
        while (true)
        {
            yield return new WaitForSeconds(0.5f);

            if(GamePool.Instance.vehicles[1] != gameObject)
            {
                break;
            }
            bool stop = false;
            //turret
            if (targetPlayer != null)
            {
                Vector3 dir = targetPlayer.position - weaponsController.activeWeapon.turret.position;
                // Smooth rotate towards the target point.
                weaponsController.activeWeapon.turret.rotation = Quaternion.Lerp(weaponsController.activeWeapon.turret.rotation, Quaternion.Euler(0, Quaternion.LookRotation(dir).eulerAngles.y, 0), Time.deltaTime * turretRotationSpeed);

            }else
            {
                targetPlayer = RayCastOtherPlayers();
                if (targetPlayer)
                    targetTank = targetPlayer.GetComponent<TankController>();
            }
        
            for (int i = 0; i < GamePool.Instance.networkTank.Count; i++)
            {
                if ((_transform.position - GamePool.Instance.networkTank[i].transform.position).sqrMagnitude < 5 * 5 && !GamePool.Instance.networkTank[i].tankController.npc)
                {
                    if (targetPlayer != null && weaponsController.activeWeapon.RayCastOtherPlayer(targetPlayer))
                    {
                        SetWeapon(true);
                        Vector3 dir = targetPlayer.position - weaponsController.activeWeapon.turret.position;
                        weaponsController.activeWeapon.turret.rotation = Quaternion.Euler(0, Quaternion.LookRotation(dir).eulerAngles.y, 0);
                        // The ray starts 30 units above the target and points straight down.
                        weaponsController.activeWeapon.Shoot(weaponsController.activeWeapon.turret.rotation.eulerAngles.y, new Ray(targetPlayer.position + Vector3.up * 30, Vector3.down), weaponsController.activeWeapon.weapon.shootOnRelease);
                    }
                        
                    yield return new WaitForSeconds(0.5f);

                    positionTarget = TutorialManager.Instance.npcTargetPoint.position;
                    navAgent.SetDestination(TutorialManager.Instance.npcTargetPoint.position);
                    navAgent.Resume();
                    goinToPoint = true;

                    stop = true;

                    navAgent.speed *= 0.6f;

                    break;
                }
            }

            if (stop)
                break;

            

        }
    }

    IEnumerator ChaseAndAttack()
    {
        // Stays empty for most weapons; only missile types get a real ray, built below.
        Ray ray = new Ray();

        // Unforced, so a weapon change may be skipped by chance before the first delay.
        SetWeapon();

        bool shooting = false;
        float lastTimeSeeTarget = Time.time;
        float shootStartTime = 0;
        yield return new WaitForSeconds(startAttackDelay);

        bool outOfRange = false;

        while (true)
        {
            if (NetworkManager.matchOver)
                break;

            if (photonView.isMine)
            {
                

                // After a weapon swap, the loop pauses for the swap delay and refreshes
                // lastTimeSeeTarget, so the pause does not count toward the 4-second lost-sight
                // limit.
                if (weaponChanged)
                {
                    weaponChanged = false;
                    lastTimeSeeTarget = Time.time;
                    yield return new WaitForSeconds(secondaryWeaponToPrimaryDelay);
                }

                if (targetPlayer != null)
                {
                    // Targets without any of these three components are treated as alive.
                    bool isDead = false;
                    if (targetPlayer.GetComponent<NetworkTank>() != null)
                    {
                        isDead = targetPlayer.GetComponent<NetworkTank>().dead;
                    }
                    else
                    if (targetPlayer.GetComponent<NPCMonster>() != null)
                    {
                        isDead = targetPlayer.GetComponent<NPCMonster>().dead;
                    }
                    else
                    if (targetPlayer.GetComponent<DefenseTurret>() != null)
                    {
                        isDead = targetPlayer.GetComponent<DefenseTurret>().dead;
                    }

                    bool canSeeTarget = weaponsController.activeWeapon.RayCastOtherPlayer(targetPlayer);
                    float targetSqrtDistance = (targetPlayer.position - _transform.position).sqrMagnitude;

                    if (canSeeTarget)
                        lastTimeSeeTarget = Time.time;

                    float range = visionRange;

                    bool rangeChanged = false;

                    // Short-range weapons replace visionRange. rangeChanged later forces a weapon
                    // switch when the target sits beyond that shorter range.
                    switch (weaponsController.activeWeapon.type)
                    {
                        case WeaponType.flameThrower:
                            rangeChanged = true;
                            range = 2.5f;
                            break;

                        case WeaponType.flakCannon:
                            rangeChanged = true;
                            range = 2.5f;
                            break;

                        case WeaponType.grenadeLauncher:
                            rangeChanged = true;
                            range = 4;
                            break;

                        case WeaponType.shield:
                            rangeChanged = true;
                            range =  4;
                            break;
                    }

                    outOfRange = targetSqrtDistance >= range * range;

                    if (!isDead && canSeeTarget && !outOfRange)
                    {
                        networkTank.myLifeBar.DebugText("shooting");

                        if (!shooting)
                            shootStartTime = Time.time;

                        shooting = true;



                        if (weaponsController.activeWeapon.type == WeaponType.lightMissile || weaponsController.activeWeapon.type == WeaponType.missile)
                        {
                            // Aims 5 units above the target, shifted by one second of its
                            // velocity, pointing down.
                            ray = new Ray(targetPlayer.position + Vector3.up * 5 + (targetTank != null ? targetTank.playerVelocity : Vector3.zero), Vector3.down);
                        }

                        weaponsController.activeWeapon.Shoot(weaponsController.activeWeapon.turret.rotation.eulerAngles.y, ray, weaponsController.activeWeapon.weapon.shootOnRelease);

                    }else if(isDead || targetSqrtDistance > (range + 3) * (range + 3) || Time.time - lastTimeSeeTarget > 4)
                    {
                        if (isDead)
                            //send emoji
                            if (Random.value < 0.1f)
                            {
                                yield return StartCoroutine(SendEmoji(Random.value < 0.5f ? 2 : 3));
                            }

                        networkTank.myLifeBar.DebugText("dead/outofrange");

                        shooting = false;
                        weaponsController.activeWeapon.StopShooting();
                        
                        ResetFavEnemy();
                        if(nextEnemy != -1)
                        {
                            // targetPlayer is now null, so SetFavEnemy can succeed. If it does, it
                            // stops this loop and starts a new chase. If not, the next pass takes
                            // the null branch and falls back to patrol.
                            SetFavEnemy(nextEnemy);
                            nextEnemy = -1;
                        }
                        else
                        {
                            StartCoroutine(NPCRandomMovement());
                            break;
                        }
                        
                    }
                    else//wait until target come
                    {
                        //change weapon to another with closest range
                        if ((outOfRange && rangeChanged) || !weaponsController.activeWeapon.canShoot)
                        {
                            networkTank.myLifeBar.DebugText("changing weapon");
                            SetWeapon(outOfRange && rangeChanged);
                        }

                        if (!canSeeTarget)
                        {
                            networkTank.myLifeBar.DebugText("trying to see");
                            // GoToPoint returns once a destination is set, not on arrival, so the
                            // loop keeps polling while the agent moves.
                            yield return StartCoroutine(GoToPoint(targetPlayer.position, TargetType.tank, range));
                        }

                        shooting = false;
                        weaponsController.activeWeapon.StopShooting();
                    }

                    if (!goinToPoint && Random.value < randomMovement )
                    {
                        networkTank.myLifeBar.DebugText("random movement");
                        
                        // The vertical part is dropped after scaling, so the horizontal offset is
                        // at most 3–7 units and can be shorter.
                        Vector3 ran = Random.onUnitSphere * Random.Range(3f, 7f);
                        ran.y = 0;

                        yield return StartCoroutine(GoToPoint(_transform.position + ran, TargetType.random, range));
                    }

                    // Random pauses only happen after at least 1 s of continuous firing.
                    if (shooting && Random.value < randomStopShot && Time.time - shootStartTime > 1f)
                    {
                        networkTank.myLifeBar.DebugText("random stop");
                        shooting = false;
                        weaponsController.activeWeapon.StopShooting();
                    }
                }
                else
                {
                    shooting = false;
                    weaponsController.activeWeapon.StopShooting();
                    ResetFavEnemy();

                    networkTank.myLifeBar.DebugText("player null");

                    if (nextEnemy != -1)
                    {
                        SetFavEnemy(nextEnemy);
                        nextEnemy = -1;
                    }
                    else
                    {
                        StartCoroutine(NPCRandomMovement());
                        break;
                    }

                   
                }
            }

            

            yield return new WaitForSeconds(attackLoopDelay);
        }


    }

    void ResetFavEnemy()
    {
        targetPlayer = null;
        targetTank = null;
        favEnemyId = -1;
    }

    IEnumerator NPCRandomMovement()
    {
        while (true)
        {
            
            // Each pass waits movementLoopDelay first, so a freshly started patrol does not act
            // immediately.
            yield return new WaitForSeconds(movementLoopDelay);

            if (NetworkManager.matchOver)
                break;

            if (photonView.isMine)
            {
                // A bot sent to a point in this pass has not moved yet, so it is not tested for stuck.
                bool sent = false;
                //Check if its close to a weapon pickup
                if (Random.value < chanceToPickup)
                {
                    Vector3 pickupPos = PickupsManager.Instance.GetNearestPickup(tankController, visionRange);
                    // Vector3.zero is the sentinel for no pickup within visionRange.
                    if (pickupPos != Vector3.zero)
                    {
                        networkTank.myLifeBar.DebugText("going to pickup");
                        stuck = false;
                        sent = true;
                        yield return StartCoroutine(GoToPoint(pickupPos, TargetType.pickup, 5));
                    }
                }

                if (NetworkManager.matchType == MatchType.domination && !inDominationPoint && !goinToPoint)
                {
                    int pointIndex = -1;
                    switch (tankController.vehicleType)
                    {
                        case VehicleType.ground:
                            pointIndex = DominationManager.Instance.GetRandomGroundPoint();
                            break;

                        case VehicleType.water:
                            pointIndex = DominationManager.Instance.GetRandomWaterPoint();
                            break;

                        case VehicleType.sky:
                            pointIndex = Random.Range(0, MapSettings.Instance.dominationPoints.Length);
                            break;
                    }

                    // -1 means no point suits this vehicle type.
                    if(pointIndex != -1)
                    {
                        //go to 1 domination point
                        networkTank.myLifeBar.DebugText("going to domination point");
                        sent = true;
                        yield return StartCoroutine(GoToPoint(MapSettings.Instance.dominationPoints[pointIndex].transform.position, TargetType.random, MapSettings.Instance.dominationPoints[pointIndex].captureRadius));
                    }
                    
                }

                if (NetworkManager.matchType == MatchType.domination)
                {
                    inDominationPoint = false;
                    // Bot presence on a point uses horizontal distance only, tested against the
                    // squared capture radius.
                    for (int i = 0; i < MapSettings.Instance.dominationPoints.Length; i++)
                    {
                        Vector3 offset = _transform.position - MapSettings.Instance.dominationPoints[i].transform.position;
                        offset.y = 0;

                        if (offset.sqrMagnitude <= MapSettings.Instance.dominationPoints[i].captureRadiusSqr)
                        {
                            inDominationPoint = true;
                            dominationPointIndex = i;
                            break;
                        }
                    }

                    if (inDominationPoint && dominationPointIndex != -1 && MapSettings.Instance.dominationPoints[dominationPointIndex].currentState != networkTank.team)
                    {
                        // While standing on a point its team does not hold, the bot skips target
                        // search, the stuck test and the lastPos update, so it stays to capture.
                        continue;
                    }
                        
                }

            
                //raycast with other players
                Transform other = RayCastOtherPlayers();
                if (other != null)
                {
                    networkTank.myLifeBar.DebugText("player seen");
                    targetPlayer = other;
                    targetTank = other.GetComponent<TankController>();

                    targetType = TargetType.tank;

                    // The chase loop takes over and this loop ends; ChaseAndAttack restarts patrol
                    // when it gives up.
                    StartCoroutine(ChaseAndAttack());
                    break;
                }

                //test if stuck
                if (!sent && (_transform.position - lastPos).sqrMagnitude < 1)
                {
                    stuck = true;
                }

                if (!goinToPoint || stuck)
                {
                    networkTank.myLifeBar.DebugText(stuck ? "unstuck" : "patrolling");
                    //patrol randomly in the map
                    yield return StartCoroutine(GoToPoint(GamePool.Instance.ClosestEnemy(_transform, false, stuck), TargetType.random));
                }

                // Saved at the end of each full pass as the reference for the next stuck test.
                lastPos = _transform.position;
            }
        }
    }

    IEnumerator SendEmoji(int id)
    {
        yield return new WaitForSeconds(Random.Range(0.3f, 1f));

        // Waits a random 0.3–1 s, then broadcasts the emoji id as a byte to every client. Ids 0
        // and 1 are used on disable, 2 and 3 on a kill.
        networkTank.photonView.RPC("SendMsg", PhotonTargets.All, (byte)id);
    }

    Transform RayCastOtherPlayers()
    {

        // Vehicles are checked before turrets and monsters, and the first match in pool order
        // wins. A hidden tank passes only with a 20% roll on each call. Line of sight is tested
        // last through the active weapon.
        for (int i = 0; i < GamePool.Instance.vehicles.Count; i++)
        {
            Transform trans = GamePool.Instance.vehicles[i].transform;
            if ((trans.position - _transform.position).sqrMagnitude < visionRange * visionRange)
            {

                NetworkTank nt = trans.GetComponent<NetworkTank>();
                int otherId = nt.MyId();

                if (NetworkManager.tutorial || ( !AnyNpcHasTargetOnHim(trans) && !nt.dead && 
                    !NetworkRoomManager.Instance.SameTeam(otherId, networkTank.MyId()) && (!nt.tankController.hidden || Random.value > 0.8f)))
                {
                    if (weaponsController.activeWeapon.RayCastOtherPlayer(trans))
                    {
                        return trans;
                    }
                }

            }
        }

        //Case there's no vehicle, lets check for turrets
        for (int i = 0; i < GamePool.Instance.superWeapons.Count; i++)
        {
            Transform trans = GamePool.Instance.superWeapons[i].transform;
            if ((trans.position - _transform.position).sqrMagnitude < visionRange * visionRange)
            {
                DefenseTurret dt = trans.GetComponent<DefenseTurret>();
                // Owner stays 0 when the object is neither a turret nor a monster.
                int otherId = 0;
                if (dt)
                    otherId = dt.owner;

                NPCMonster monster = trans.GetComponent<NPCMonster>();
                if (monster)
                    otherId = monster.owner;

                // Skips objects on this bot's team and objects owned by this bot itself.
                if (!NetworkRoomManager.Instance.SameTeam(otherId, networkTank.npcId) && networkTank.npcId != otherId)
                {
                    if (!monster || !monster.dead)
                    if (!dt || !dt.dead)
                        {
                        if (weaponsController.activeWeapon.RayCastOtherPlayer(trans))
                        {
                            return trans;
                        }
                        }
                }

            }
        }

        return null;
    }

    /// <summary>
    /// Sets a destination and returns without waiting for arrival. It ends at once when the navmesh
    /// has no point within range of the target on the agent's areas.
    /// </summary>
    IEnumerator GoToPoint(Vector3 point, TargetType t, float range = 5)
    {
        NavMeshHit hit;

        int count = 0;

        while (true)
        {


            if (NavMesh.SamplePosition(point, out hit, range, navAgent.areaMask))
            {
                if (tankController.vehicleType == VehicleType.sky || tankController.amphibian)
                {
                    positionTarget = hit.position;
                }
                else
                {
                    // Ground vehicles need a dry point and water vehicles a wet one. A mismatch
                    // retries next frame with the same inputs and gives up after the sixth miss.
                    if (Utils.OnWater(hit.position, 2) && tankController.vehicleType == VehicleType.water)
                    {
                        positionTarget = hit.position;
                    }
                    else
                    if (!Utils.OnWater(hit.position, 2) && tankController.vehicleType == VehicleType.ground)
                    {
                        positionTarget = hit.position;
                    }
                    else
                    {
                        count++;
                        if (count > 5)
                        {
                            networkTank.myLifeBar.DebugText("invalid point");
                            if(t == TargetType.run)
                            {
                                // A flee starts after SetFavEnemy has stopped every coroutine, so
                                // patrol must be restarted here or the bot would sit idle.
                                StartCoroutine(NPCRandomMovement());
                            }
                            break;
                        }

                        yield return null;
                        continue;
                    }
                }

                targetType = t;

                navAgent.SetDestination(positionTarget);

                // StopMoving paused the agent, so it is resumed only when no move was in progress.
                if (!goinToPoint)
                    navAgent.Resume();

                stuck = false;
                goinToPoint = true;

                
                if (t == TargetType.run)
                {
                    // Patrol restarts right away; the flee destination stays set until Update
                    // stops it or patrol replaces it.
                    StartCoroutine(NPCRandomMovement());
                }

               break;
            }
            else
            {
               
                break;
            }
        }
    }

    void StopMoving()
    {
        if (!goinToPoint)
            return;

        if (navAgent)
        {
            // Pauses the agent rather than clearing its path; GoToPoint resumes it on the next
            // move.
            navAgent.Stop();
        }

        goinToPoint = false;
    }

    public void SetFavEnemy(int id, bool someOneShootMe = false)
    {

        // A hit bot below 40% health may flee to a distant point, with chance chanceToRun. Fleeing
        // drops its target and every running loop.
        if(someOneShootMe && networkTank.HpPercent < 0.4 && Random.value < chanceToRun && !NetworkManager.tutorial)
        {
            ResetFavEnemy();
            StopAllCoroutines();

            StartCoroutine(GoToPoint( GamePool.Instance.RandomDistantPoint(tankController.vehicleType, true), TargetType.run));
            return;
        }

        // Ignored if the id is already the favourite, a target is held, the match is a tutorial,
        // or the id is a teammate. A repeat call for the favourite queues it as nextEnemy.
        if (favEnemyId == id || targetPlayer != null || NetworkManager.tutorial || NetworkRoomManager.Instance.SameTeam(id, networkTank.npcId))
        {
            if (favEnemyId == id)
            {
                nextEnemy = id;
            }

            
            return;
        }

        NetworkTank[] allEnemies = GamePool.Instance.networkTank.ToArray();
        // Set before the search, so it stays set even when no tank has this id.
        favEnemyId = id;
        NetworkTank nt;
        for (int i = 0; i < allEnemies.Length; i++)
        {
            nt = allEnemies[i];

            

            if (nt.MyId() == id)
            {
                // A target already held by a living bot is refused and the favourite cleared.
                if (AnyNpcHasTargetOnHim(nt.transform))
                {
                    favEnemyId = -1;
                    return;
                }

                targetPlayer = nt.transform;
                targetTank = nt.tankController;
                // Stopping everything ends patrol or a running chase before the new chase starts.
                StopAllCoroutines();
                StartCoroutine(ChaseAndAttack());
                
                break;
            }
        }
    }

    public void ChangeSpeed(float speed)
    {
        navAgent.speed = speed;
    }

    public void SetWeapon(bool force = false)
    {
        // Higher values make weapon changes rarer: the change is skipped when the roll falls below
        // chanceToChangeWeaponOnStart, unless forced.
        if (Random.value < chanceToChangeWeaponOnStart && !force)
            return;
        if (photonView.isMine)
        {
            // Flags the swap so ChaseAndAttack waits secondaryWeaponToPrimaryDelay before firing
            // again.
            weaponChanged = true;
            weaponsController.photonView.RPC("ChangeWeapon", PhotonTargets.All);
        }
    }

    public void Enabled(bool e)
    {
        if (photonView.isMine)
        {
            // Toggling enabled runs OnDisable or OnEnable, which stop or restart the behaviour
            // loops.
            navAgent.enabled = e;
            enabled = e;

            //play some emote if disabled
            if(!e)
            {
                if (Random.value < 0.1f)
                {
                    StartCoroutine(SendEmoji(Random.value < 0.5f ? 0 : 1));
                }
            }
        }
    }

    public void AutoSkill()
    {

        if (!GameLeaderboard.Instance || !TitleData.NPCUseAutoSkill)
            return;

        //update bot skill
        float myPosPercent = 1 - GameLeaderboard.Instance.GetMyPosPercent(networkTank.MyId());
        if (myPosPercent < 0.5f)
        {
            SetSkill(currentSkill + 0.1f);
        }
        else if (myPosPercent > 0.75f)
        {
            SetSkill(currentSkill - 0.1f);
        }

    }

    /// <summary>
    /// Bots move with the master client: the new one takes over physics and AI, others go
    /// kinematic; all restart from patrol with cleared targets, except dead ones, which wait
    /// for their revive.
    /// </summary>
    void OnMasterClientSwitched(PhotonPlayer newMasterClient)
    {
        if (newMasterClient == PhotonNetwork.player)
        {
            // The master simulates physics and runs the agent only for a living bot; a dead one
            // stays disabled until revived.
            rig.isKinematic = false;
            navAgent.enabled = !networkTank.dead;

            if(!networkTank.dead)
                enabled = true;
        }
        else
        {
            rig.isKinematic = true;
            navAgent.enabled = false;
            enabled = false;
        }

        ResetFavEnemy();
        stuck = false;
        // The flag is cleared without calling StopMoving, so the next GoToPoint calls Resume on
        // the agent.
        goinToPoint = false;
        StopAllCoroutines();
        if (!networkTank.dead)
            StartCoroutine(NPCRandomMovement());

    }
}
