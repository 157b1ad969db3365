/*
 * Drives a particle-based automatic weapon. Each frame Update fires single particles or, for the
 * flak cannon, a whole burst of pellets, counts shots against the burst size, then pauses for the
 * wait time before the next burst. Firing is gated by whether the emission module is enabled,
 * while Setup zeroes its rate, so every shot comes from an explicit Emit call.
 * ChangeParticlesHeight runs first each frame, bending live particles toward the height of a
 * target found by a periodic raycast and dragging four prop colliders along the stream.
 * OnParticleCollision turns hits into damage RPCs when the owning tank is local. Start waits for
 * the parent WeaponsController and MachineGunWeapon before Setup copies weapon settings into the
 * particle systems.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ExitGames.Client.Photon;
using CodeStage.AntiCheat.ObscuredTypes;

public class MachineGunCollision : MonoBehaviour
{
    [Header("MachineGun Collision")]
    public ParticleSystem pSystem;
    /// <summary>
    /// Its enabled flag works as the trigger. The rate is zeroed in Setup, so enabling it emits
    /// nothing by itself. Update only reads the flag to decide whether to shoot, pause or idle.
    /// </summary>
    public ParticleSystem.EmissionModule pSystemEmission;
    WeaponsController weaponsController;
    MachineGunWeapon machineGunWeapon;
    ParticleSystem.MinMaxCurve emissionRate;
    NetworkTank networkTank;
    [SerializeField] ParticleSystem[] subEmiters;

    /// <summary>
    /// Reusable buffers for GetParticles/SetParticles. Awake sizes them to each system's
    /// maxParticles so every live particle fits.
    /// </summary>
    private ParticleSystem.Particle[] particles;
    private ParticleSystem.Particle[][] subParticles;
    [SerializeField]WeaponSettings weapon;
    /// <summary>
    /// Shots fired in the current burst. Once it reaches weapon.burst, or firing stops after at
    /// least one shot, Update starts the wait pause and resets it to zero.
    /// </summary>
    ObscuredInt bulletCount=0;
    /// <summary>
    /// Seconds until the next single shot may be emitted. Each shot sets it, and it counts down
    /// every frame.
    /// </summary>
    ObscuredFloat delayTimer=0;
    /// <summary>
    /// Seconds left in the pause after a burst. While firing it is kept at the full wait, so each
    /// pause starts from the full duration under the current delay modifier.
    /// </summary>
    ObscuredFloat waitTimer=0;
    /// <summary>
    /// How long the trigger has been held, capped at errorTime. It scales the spread, so the first
    /// shots are more accurate.
    /// </summary>
    ObscuredFloat shootTime=0;

    [SerializeField] bool emitSpark;
    private List<ParticleCollisionEvent> collisionEvents = new List<ParticleCollisionEvent>(16);
    /// <summary>
    /// True when the main system simulates in local space. Particle positions must then be
    /// converted to world space before their height is compared with world heights.
    /// </summary>
    bool isLocal;
    /// <summary>
    /// Shooter id sent with damage: the NPC id for NPC tanks, otherwise the Photon owner id.
    /// </summary>
    int id;
    [SerializeField] ParticleSystem[] toPaint;
    RaycastHit hit;
    float rayCastTimer;
    /// <summary>
    /// Last object found by the raycast. Particle heights are pulled toward its y. Null means the
    /// fixed floor height is used.
    /// </summary>
    Transform target;
    Transform _transform;

    [SerializeField] bool hasMuzzleFire = true;

    /// <summary>
    /// Four colliders that ChangeParticlesHeight spreads along the stream, one per quarter of the
    /// live particles. Setup gives them the weapon type, damage and shooter id.
    /// </summary>
    MachineGunPropCollider[] propCollider = new MachineGunPropCollider[4];

    /// <summary>
    /// Runs before the weapon is known, so it only builds buffers, disables emission and creates
    /// the prop colliders. Weapon values are applied later in Setup.
    /// </summary>
    void Awake()
    {
        _transform = transform;
        particles = new ParticleSystem.Particle[pSystem.main.maxParticles];

        subParticles = new ParticleSystem.Particle[subEmiters.Length][];

        pSystemEmission = pSystem.emission;
        pSystemEmission.enabled = false;

        for (int i = 0; i < subEmiters.Length; i++)
        {
            subParticles[i] = new ParticleSystem.Particle[subEmiters[i].main.maxParticles];
        }

        isLocal = (pSystem.main.simulationSpace == ParticleSystemSimulationSpace.Local);

        for (int i = 0; i < propCollider.Length; i++)
        {
            // One instance of the ParticlePropCollider resource is loaded per slot.
            propCollider[i] = Instantiate(Resources.Load<GameObject>("Weapons/ParticlePropCollider")).GetComponent<MachineGunPropCollider>();
        }
    }

    /// <summary>
    /// Coroutine that polls once per frame until a WeaponsController is found in the parents, then
    /// waits until that object also has a MachineGunWeapon. Setup reads both, so it must not run
    /// earlier.
    /// </summary>
    IEnumerator Start()
    {
        while (weaponsController == null)
        {
            weaponsController = GetComponentInParent<WeaponsController>();
            if (weaponsController != null) networkTank = weaponsController.GetComponent<NetworkTank>();
            yield return null;
        }
        while (weaponsController.GetComponent<MachineGunWeapon>() == null) yield return null;

        Setup();
    }

    void Update()
    {
        ChangeParticlesHeight();
        // Enters the pause logic when the burst is used up, or when firing stopped with shots
        // already fired. If the pause is still running, the frame ends here.
        if (bulletCount>=weapon.burst || !pSystemEmission.enabled)
        {
            if (bulletCount!=0)
            {
                // The pause is over: the burst counters reset, shooting is re-enabled for the
                // local player's tank, and the frame continues into normal firing.
                if (waitTimer <= 0)
                {
                    waitTimer = weapon.wait*weaponsController.bulletDelayMod;

                    bulletCount = 0;
                    delayTimer = 0;

                    if (networkTank.IsMineAndNotNpc) machineGunWeapon.canShoot = true;

                    // Sound
                    if (pSystemEmission.enabled && machineGunWeapon)
                    {
                        machineGunWeapon.StartMachineGunSound();
                    }
                }
                else
                {
                    if(networkTank.IsMineAndNotNpc)
                    {
                        machineGunWeapon.canShoot = false;
                        
                        // The cooldown bar gets the full wait plus 0.05 s, and is started only
                        // once per pause.
                        if(!WeaponButtons.Instance.primaryCoolDownBar.coolingDown) WeaponButtons.Instance.primaryCoolDownBar.StartCoolDown(weapon.wait*weaponsController.bulletDelayMod+0.05f);
                    }
                    
                    // Sub emmisions burst
                    for (int i = 0; i < subEmiters.Length; i++)
                    {
                        if (subEmiters[i].isPlaying) subEmiters[i].Stop();
                    }

                    waitTimer -= Time.deltaTime;

                    // Sound Particles
                    if (pSystemEmission.enabled && machineGunWeapon)
                    {
                        machineGunWeapon.StopMachineGunSound();
                    }
                    return;
                }
            }
        }

        /// Delay when weapon stop shooting
        if (!pSystemEmission.enabled) 
        {
            shootTime = 0;

            // Sub emmisions
            for (int i = 0; i < subEmiters.Length; i++)
            {
                if (subEmiters[i].isPlaying) subEmiters[i].Stop();
            }
            return;
        }

        // Raycast for detect target;
        rayCastTimer += Time.deltaTime;
        // Target detection runs about every 0.3 s, not every frame. If the ray hits nothing, the
        // previous target is kept.
        if(rayCastTimer > 0.3f) {
            rayCastTimer = 0.0f;
            Vector3 corrPos = _transform.position;
            // The ray is cast at a fixed height of 0.25 instead of the gun's own height.
            corrPos.y = 0.25f;
            if(Physics.Raycast(corrPos, _transform.forward, out hit, Mathf.Infinity, pSystem.collision.collidesWith)) {
                // The own tank is excluded. For other tanks the height source is their
                // InGameVehicleData child rather than the collider.
                if(hit.collider.CompareTag("tank") && hit.collider.gameObject != networkTank.gameObject) {
                    target = hit.collider.GetComponentInChildren<InGameVehicleData>().transform;
                } else if(hit.collider.CompareTag("monster") || hit.collider.CompareTag("defenseturret") || hit.collider.CompareTag("destructibleProp") || hit.collider.CompareTag("barrel")) {
                    target = hit.collider.transform;
                } else
                    target = null;
            }
        }

        // Delay for each bullet
        if (delayTimer <= 0)
        {
            // Colour is refreshed before each shot so power-up changes show on the next bullet.
            Paint();

            // Flak cannon emition in one shot
            if (weapon.type==WeaponType.flakCannon)
            {
                // Stat shot count
                if (networkTank.photonView.isMine&&!networkTank.tankController.npc) MyProfile.Instance.inGameData.shot += weapon.burst;

                // Each pellet gets its own yaw within ±maxError and its own speed. For example,
                // speed 20, speedError 5 and Random.value 0.9 give 20 + 0.8·5 = 24, which is then
                // clamped to [minSpeed, maxSpeed].
                for (int i = 0; i < weapon.burst; i++)
                {
                    _transform.localRotation = Quaternion.Euler(90, weapon.maxError * (Random.value-0.5f)*2 , 0);

                    ParticleSystem.MainModule main = pSystem.main;
                    ParticleSystem.MinMaxCurve curveSpeed = main.startSpeed;
                    curveSpeed.constant = Mathf.Clamp(weapon.speed+((Random.value - 0.5f) * 2 * weapon.speedError), weapon.minSpeed, weapon.maxSpeed);
                    main.startSpeed = curveSpeed;

                    pSystem.Emit(1);
                    for (int j = 0; j < subEmiters.Length; j++)
                    {
                        subEmiters[j].Emit(1);
                    }
  
                }
                // Adding the whole burst at once makes the burst check true next frame, so one
                // flak shot is always followed by the wait pause.
                bulletCount += weapon.burst;
                SoundManager.Instance.Play3D(weapon.sound, _transform.position);
            }
            else
            {
                // Stat shot count
                if (networkTank.photonView.isMine&&!networkTank.tankController.npc) MyProfile.Instance.inGameData.shot++;

                pSystem.Emit(1);
                if (weapon.type != WeaponType.flameThrower) SoundManager.Instance.Play3D(weapon.sound, _transform.position);
                
                // Sub emmisions burst
                for (int i = 0; i < subEmiters.Length; i++)
                {
                    // Sub emitters play continuously while firing and are stopped during pauses
                    // and when firing ends.
                    if (subEmiters[i].isStopped) subEmiters[i].Play();
                }

                bulletCount += 1;

                // Cooldown bar shows the remaining share of the burst. For example, burst 10 after
                // 3 shots gives (10−3)/10 = 0.7.
                if(networkTank.IsMineAndNotNpc)WeaponButtons.Instance.primaryCoolDownBar.SetFill((float)(weapon.burst-bulletCount)/weapon.burst);
            }

            // Particles play muzzle fire
            if (machineGunWeapon && machineGunWeapon.muzzleFire && hasMuzzleFire) {

                // NOTE: Muzzle fire position based on first main particle. Assign first main particle if you want to change emition point.
                MuzzleFireManager.Instance.Shoot(weapon.type, weaponsController.PowerUpState(), networkTank.tankController.weaponLevel,machineGunWeapon.muzzleFire);
                
            }

            //Change rapidity based on powerup
            delayTimer = (weapon.delay*weaponsController.bulletDelayMod);
            // Lower bound on the shot interval. With delay 0.05 and a modifier of 1 the interval
            // becomes 0.1 s, so fire rate never exceeds 10 shots per second.
            if(delayTimer<0.1f){
                delayTimer = 0.1f;
            }
        }

        // Delay
        delayTimer -= Time.deltaTime;

        // Error
        if (weapon.type!=WeaponType.flameThrower)
        {
            float error = 0;
            // Spread amplitude grows linearly with shootTime and is applied with a random sign.
            // For example, maxError 6, errorTime 2, minError 1 and shootTime 1 give amplitude 4,
            // and Random.value 0.75 gives 4·0.5 = 2 degrees.
            if (weapon.errorTime!=0) error = ((weapon.maxError*shootTime/weapon.errorTime) + weapon.minError) * (Random.value - 0.5f) * 2;
            // At full shootTime the amplitude is maxError + minError, so it is clamped back to
            // ±maxError. An error of 7 becomes 6.
            if (Mathf.Abs(error)>weapon.maxError) error = weapon.maxError*Mathf.Sign(error); // get max error boundary
            _transform.localRotation = Quaternion.Euler(90, error, 0);
        }

        // The flamethrower skips the random yaw above, but its shootTime still grows.
        if (shootTime<weapon.errorTime) shootTime += Time.deltaTime;

        //change wait time based on powerup
        if(weapon.wait*weaponsController.bulletDelayMod != waitTimer){
            waitTimer = weapon.wait*weaponsController.bulletDelayMod;
        }
        
    }

    // Set new Position for sub particles
    public void SetPosition(Vector3 pos)
    { 
        // NOTE: local position must set to prefab or inside this function, this is not confirmed
        transform.position = pos;
        // Resets aim to the base rotation with no spread. Update overwrites the yaw on the next
        // shot.
        transform.localRotation = Quaternion.Euler(90,0,0);

        for (int i = 0; i < subEmiters.Length; i++)
        {
            subEmiters[i].gameObject.transform.position = pos;
            subEmiters[i].gameObject.transform.localRotation = Quaternion.Euler(90, 0, 0);
        }
    }

    public void SetSubparticlesParent(Transform trans)
    {
        // NOTE: local position must set to prefab or inside this function, this is not confirmed
        for (int i = 0; i < subEmiters.Length; i++)
        {
            // Sub emitters become siblings rather than children when Setup passes this object's
            // parent. They then no longer inherit the spread rotation applied to this transform.
            subEmiters[i].gameObject.transform.parent = trans;
            subEmiters[i].gameObject.transform.localRotation = Quaternion.Euler(90, 0, 0);
        }
    }

    /// <summary>
    /// Called from Start once the controller and MachineGunWeapon exist. It also replaces the
    /// serialized weapon with the one from MachineGunWeapon.
    /// </summary>
    public void Setup()
    {
        SetSubparticlesParent(transform.parent);

        machineGunWeapon = weaponsController.GetComponent<MachineGunWeapon>();
        weapon = machineGunWeapon.weapon;

        pSystemEmission = pSystem.emission;

        ParticleSystem.MainModule particleMain = pSystem.main;
        if (weapon.type != WeaponType.flameThrower)
        {
            ParticleSystem.MinMaxCurve curveSpeed = particleMain.startSpeed;
            // Speed is capped by the global speed cap. For example, speed 80 with a cap of 60 uses
            // 60. The flamethrower keeps the speed and lifetime set on its prefab.
            curveSpeed.constant = weapon.speed > GameParams.Instance.speedCap ? GameParams.Instance.speedCap : weapon.speed;
            particleMain.startSpeed = curveSpeed;

            ParticleSystem.MinMaxCurve curveLifetime = particleMain.startLifetime;
            curveLifetime.constant = weapon.lifeTime;
            particleMain.startLifetime = curveLifetime;
        }

        emissionRate = pSystemEmission.rateOverTime;
        // Zero rate over time means enabling emission spawns nothing on its own. Every particle
        // comes from Emit in Update.
        emissionRate.constantMax = 0;
        emissionRate.constantMin = 0;
        pSystemEmission.rateOverTime = emissionRate;

        waitTimer = weapon.wait * weaponsController.bulletDelayMod;

        SetCollisionLayer();

        id = networkTank.tankController.npc?networkTank.npcId:networkTank.photonView.ownerId;

        // NOTE: ALL HITS ON OTHER TANKS IN SINGLEPLAY MODE WILL NOT COUNT AS DAMAGE FROM BULLET (PROJECTILE / FLAME)
        for (int i = 0; i < propCollider.Length; i++)
        {
            // Prop colliders carry their own copy of damage and shooter id, so Setup must run
            // again if the weapon changes.
            propCollider[i].weaponType = weapon.type;
            propCollider[i].damage = (int)weapon.damage;
            propCollider[i].shooterId = id;
        }
    }

    public void SetCollisionLayer()
    {
        // Only starts when weapon controller is set
        if(weaponsController) {
            // Collision module is a struct view; assigning collidesWith on it changes the system.
            // The same mask also filters the target raycast.
            var entry = pSystem.collision;
            entry.collidesWith = weaponsController.weaponShootLayers; // NOTE: WeaponsController is only exists on local player, the rest are stored in Resources (WeaponOnTank)
        }
    }

    /// <summary>
    /// Picks bullet or flame colour by power-up state. Any other state keeps the default colour,
    /// and trail systems in toPaint get the same colour.
    /// </summary>
    void Paint()
    {
        // Get material color
        Color color = ColorManager.Instance.bulletDefault;

        if (weapon.type == WeaponType.flameThrower)
        {
            color = ColorManager.Instance.flameDefault;
            switch (weaponsController.PowerUpState())
            {
                case CurrentPowerUp.damage:
                    color = ColorManager.Instance.flameDamage;
                    break;
                case CurrentPowerUp.haste:
                    color = ColorManager.Instance.flameHaste;
                    break;
            }
        }
        else
        {
            switch (weaponsController.PowerUpState())
            {
                case CurrentPowerUp.damage:
                    color = ColorManager.Instance.bulletDamage;
                    break;
                case CurrentPowerUp.haste:
                    color = ColorManager.Instance.bulletHaste;
                    break;
            }
        }

        // Paint
        ParticleSystem.MainModule pMain = pSystem.main;
        pMain.startColor = color;

        if (toPaint.Length>0) // Paint ParticleSystem to startcolor for trail
        {
            for (int i = 0; i < toPaint.Length; i++)
            {
                pMain = toPaint[i].main;
                pMain.startColor = color;
            }
        }
    }

    void ChangeParticlesHeight()
    {
        // Live particles are copied out, edited, and written back with SetParticles at the end.
        // Edits to the buffer alone have no effect.
        int numParticlesAlive = pSystem.GetParticles(particles);
        int lastCheckIndex = -1;

        if (isLocal)
        {
            for (int i = 0; i < numParticlesAlive; i++)
            {
                Vector3 pos = transform.TransformPoint(particles[i].position);
                // Under a bridge, particles younger than 0.1 s (startLifetime minus
                // remainingLifetime) keep their height. Older ones are eased toward target height
                // + 0.1, or 0.25 with no target.
                if (!networkTank.tankController.underBridge || particles[i].startLifetime - particles[i].remainingLifetime > 0.1f)
                {
                    // Lerp factor is deltaTime·10. At 60 fps that is about 0.17, so roughly a
                    // sixth of the height gap closes per frame.
                    pos.y =  Mathf.Lerp(pos.y, (target!=null? target.position.y:0.15f) + 0.1f, Time.deltaTime*10);
                    particles[i].position = transform.InverseTransformPoint(pos);
                }
                // Splits the live list into quarters. With 10 particles, indices 0, 3, 5 and 8 are
                // the first of parts 0 to 3, and each moves one collider. With only 2 particles,
                // parts 0 and 2 are reached, so the other colliders stay where they were.
                int part = Mathf.FloorToInt(4 * i / numParticlesAlive);

                if (part > lastCheckIndex)
                {
                    lastCheckIndex = part;
                    // Uses the world position, since the colliders live in world space.
                    propCollider[part].transform.position = pos;
                }

                // Change acceleration
                if (weapon.acceleration != 0 && weapon.type != WeaponType.flameThrower)
                    particles[i].velocity += particles[i].velocity * weapon.acceleration * Time.deltaTime;
            }
        }
        else
        {
            for (int i = 0; i < numParticlesAlive; i++)
            {
                if (!networkTank.tankController.underBridge || particles[i].startLifetime - particles[i].remainingLifetime > 0.1f)
                {
                    // World-space simulation: positions are already in world space, so no
                    // conversion is needed.
                    Vector3 pos = particles[i].position;
                    pos.y = Mathf.Lerp(pos.y, (target!=null? target.position.y:0.15f) + 0.1f, Time.deltaTime*10);
                    particles[i].position = pos;
                }

                int part = Mathf.FloorToInt(4 * i / numParticlesAlive);

                if (part > lastCheckIndex)
                {
                    lastCheckIndex = part;
                    propCollider[part].transform.position = particles[i].position;
                }

                // Change acceleration
                if (weapon.acceleration != 0 && weapon.type != WeaponType.flameThrower)
                    particles[i].velocity += particles[i].velocity * weapon.acceleration * Time.deltaTime;
            }
            
        }

        // Set processed particles
        pSystem.SetParticles(particles, numParticlesAlive);

        // Change sub-emmisions height
        for (int j = 0; j < subEmiters.Length; j++)
        {
            // Sub emitter particles get the same height easing, but no acceleration or collider
            // placement.
            int subNumParticleAlive = subEmiters[j].GetParticles(subParticles[j]);

            for (int i = 0; i < subNumParticleAlive; i++)
            {
                if (!networkTank.tankController.underBridge || subParticles[j][i].startLifetime - subParticles[j][i].remainingLifetime > 0.1f)
                {
                    Vector3 pos = subParticles[j][i].position;
                    pos.y =  Mathf.Lerp(pos.y, (target!=null? target.position.y:0.15f) + 0.1f, Time.deltaTime*10);
                    subParticles[j][i].position = pos;
                }

            }

            // Set processed sub emiters
            subEmiters[j].SetParticles(subParticles[j], subNumParticleAlive);
        }
    }

    /// <summary>
    /// Unity calls this for each object hit by particles. Only the first collision event is used
    /// for the hit angle and the spark.
    /// </summary>
    void OnParticleCollision(GameObject other)
    {
        int safeLength = pSystem.GetSafeCollisionEventSize();
        // The list is grown to the size Unity reports as safe, so GetCollisionEvents can return
        // every event.
        if (collisionEvents.Count < safeLength) collisionEvents = new List<ParticleCollisionEvent>(safeLength);

        pSystem.GetCollisionEvents(other, collisionEvents);
        ParticleCollisionEvent collisionEvent = collisionEvents[0];


        // Add damage
        if (networkTank.photonView.isMine) // Only takes damage from collider moved to particlePropCollider.cs
        {
            if (other.CompareTag("tank"))
            {
                // hit other tank
                NetworkTank otherTank = other.GetComponent<NetworkTank>();

                // In the tutorial teams are ignored. Otherwise team-mates take no damage. Damage
                // is scaled by the power-up multiplier and the tank-type bonus, then cast to
                // short.
                if(NetworkManager.tutorial || !NetworkRoomManager.Instance.SameTeam(otherTank.MyId(),id))
                {                  
                    float damageBonus = TitleData.GetDamageBonus(networkTank.tankController.preferedType,otherTank.tankController.preferedType);

                    // NOTE: RPCs in offline game with singleplayer pView cant send target
                    // Singleplayer damage dealt is when particleCollider hits the tank
                    otherTank.photonView.RPC("AddDamage", PhotonTargets.All, 
                                             (short)(weapon.damage * weaponsController.damageMultiMod * damageBonus), 
                                             (byte)id, 
                                             (byte)weapon.type,
                                             Utils.ByteAngle(otherTank.transform.position, collisionEvent.intersection)
                                             );
                }
                
            }
            else if (other.CompareTag("barrel")) // If hit other tank in offline game mode dont need to hit offline overkill...
            {
                // hit barrel
                other.gameObject.gameObject.GetComponent<BarrelScript>().photonView.RPC("Explode", PhotonTargets.All, (byte)id, false);
            }
            else if (other.CompareTag("defenseturret")) // Can hit turret in offline game?
            {                // hit defenseturret
                DefenseTurret defenseTurret = other.GetComponent<DefenseTurret>();
                int turretOwner = defenseTurret.owner;
                // Turrets and monsters owned by the shooter or the shooter's team are skipped.
                // Their damage has no tank-type bonus.
                if(turretOwner != id && !NetworkRoomManager.Instance.SameTeam(turretOwner,id))
                {
                    defenseTurret.photonView.RPC("AddTurretDamage", PhotonTargets.All, (short)(weapon.damage * weaponsController.damageMultiMod), (byte)id, (byte)weapon.type);
                }
            }
            else if (other.CompareTag("monster")) // Can hit monster in offline game?
            {
                // hit monster
                NPCMonster npcMonster = other.GetComponent<NPCMonster>();
                int monsterOwner = npcMonster.owner;
                if(monsterOwner != id && !NetworkRoomManager.Instance.SameTeam(monsterOwner,id))
                {
                    npcMonster.photonView.RPC("AddMonsterDamage", PhotonTargets.All, (short)(weapon.damage * weaponsController.damageMultiMod), (byte)id, (byte)weapon.type);
                }
            }
            else if (other.CompareTag("drone"))
            {
                // hit drone
                DroneScript drone = other.GetComponent<DroneScript>();
                int droneOwner = drone.owner;
                // Drones are checked only by team, not by matching owner id.
                if(!NetworkRoomManager.Instance.SameTeam(droneOwner,id))
                {
                    drone.photonView.RPC("AddDroneDamage",PhotonTargets.All,(short)(weapon.damage * weaponsController.damageMultiMod), (byte)id);
                }
            }
            else if (other.CompareTag("squadUnit")) // Can hit squadunit in Singleplay
            {
                other.GetComponent<SquadUnit>().Explode();
            }

 
        }

        // Flak cannon explode prop
        if (other.CompareTag("destructibleProp"))
        {
            if (weapon.type != WeaponType.flameThrower)
            {
                other.GetComponent<DestructibleProp>().AddDamage((int)(weapon.damage * weaponsController.damageMultiMod), networkTank.photonView.isMine);
            }
            else
            {
                other.GetComponent<DestructibleProp>().SetState(PropState.onFire, false, false);
            }
        }

        // Display hit spark
        if (emitSpark) HitSpark.Instance.Emit(collisionEvent.intersection - collisionEvent.velocity * 0.001f, Vector3.Reflect(collisionEvent.velocity, collisionEvent.normal).normalized);
    }
}
