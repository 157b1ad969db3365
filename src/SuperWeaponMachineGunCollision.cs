/*
 * Fires a super weapon by emitting particles by hand, one particle per bullet; Setup sets the
 * emission rate to zero so only Emit calls create bullets. The controller's RPCs switch
 * pSystemEmission.enabled, and Update reads that flag. Update paces shots with delayTimer, counts
 * them against weapon.burst, and pauses for waitTimer between bursts, calling the controller to
 * stop and restart the loop sound. Every frame, live particles are drawn toward the height of a
 * target that a periodic raycast finds. The owning client turns particle collisions into damage
 * RPCs, while destructible props are hit on every client.
 */
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class SuperWeaponMachineGunCollision : MonoBehaviour
{
    [HeaderAttribute("SuperWeapon - MachineGun Collision")]
    public ParticleSystem pSystem;
    /// <summary>
    /// Module handle whose enabled flag is the firing switch written by the controller; it is read
    /// again in Awake and Setup.
    /// </summary>
    public ParticleSystem.EmissionModule pSystemEmission;
    [SerializeField] private bool hasMuzzleFire = true;
    [SerializeField] private SuperWeaponMachineGun controller;
    public WeaponSettings weapon;
    [SerializeField]
    private ParticleSystem[] subEmiters;
    [SerializeField]
    private bool emitSpark;
    [SerializeField]
    private bool frendlyFire;

    private ParticleSystem.MinMaxCurve emissionRate;
    /// <summary>
    /// Shots fired since the last burst pause; a flak volley adds the whole burst at once.
    /// </summary>
    private int bulletCount;
    private float delayTimer;


    List<ParticleCollisionEvent> collisionEvents = new List<ParticleCollisionEvent>(16);
    /// <summary>
    /// Time left in the pause between bursts; while firing, it is reset to weapon.wait at the end
    /// of every frame.
    /// </summary>
    private float waitTimer;
    /// <summary>
    /// Seconds of continuous fire, used to widen the spread; it returns to zero whenever emission
    /// is off.
    /// </summary>
    private float shootTime;

    private bool isLocal;
    /// <summary>
    /// Buffers sized to maxParticles in Awake, so the per-frame GetParticles calls reuse them.
    /// </summary>
    private ParticleSystem.Particle[] particles;
    private ParticleSystem.Particle[][] subParticles;

    RaycastHit hit;
    private float rayCastTimer;
    Transform target;
    private Transform _transform;

    void Awake()
    {
        _transform = transform;
        particles = new ParticleSystem.Particle[pSystem.main.maxParticles];
        subParticles = new ParticleSystem.Particle[subEmiters.Length][];
        isLocal = pSystem.main.simulationSpace == ParticleSystemSimulationSpace.Local;
        for (int i = 0; i < subEmiters.Length; i++)
            subParticles[i] = new ParticleSystem.Particle[subEmiters[i].main.maxParticles];
        pSystemEmission = pSystem.emission;
        // Starts disabled, so nothing fires until a start RPC arrives.
        pSystemEmission.enabled = false;
    }

    void Update()
    {
        ChangeParticlesHeight();
        // A burst pause runs when the count reaches burst, and also after a stop with a partial
        // count. Example: burst 3, wait 0.5: after the third shot each frame takes 0.5 down by
        // deltaTime and returns early; when it reaches zero, the count clears and firing resumes.
        if(bulletCount >= weapon.burst || !pSystemEmission.enabled)
        {
            if(bulletCount!= 0)
            {
                if (waitTimer <= 0f)
                {
                    waitTimer = weapon.delay;
                    bulletCount = 0;
                    delayTimer = 0f;
                    if(pSystemEmission.enabled && controller)
                    {
                        controller.StartMachineGunSound();
                    }
                }
                else
                {
                    // The loop sound is stopped on every frame of the pause.
                    waitTimer -= Time.deltaTime;
                    if (pSystemEmission.enabled && controller)
                        controller.StopMachineGunSound();
                    for (int i = 0; i < subEmiters.Length; i++)
                        if (subEmiters[i].isPlaying)
                            subEmiters[i].Stop();
                    return;
                }
            }
        }
        

        if (!pSystemEmission.enabled)
        {
            shootTime = 0f;
            for (int i = 0; i < subEmiters.Length; i++)
                if (subEmiters[i].isPlaying)
                    subEmiters[i].Stop();
            return;
        }

        // The raycast runs about every 0.3 seconds from a fixed height of 0.25, and the
        // controller's own object is skipped. When the ray hits nothing, the previous target is
        // kept.
        rayCastTimer += Time.deltaTime;
        if(rayCastTimer > 0.3f)
        {
            rayCastTimer = 0f;
            Vector3 _position = _transform.position;
            _position.y = 0.25f;
            if (Physics.Raycast(_position, _transform.forward, out hit, Mathf.Infinity , pSystem.collision.collidesWith) && hit.collider.gameObject != controller.gameObject)
            {
                if (hit.collider.CompareTag("tank"))
                {
                    target = hit.collider.GetComponentInChildren<InGameVehicleData>().transform;
                }
                else if (hit.collider.CompareTag("monster") || hit.collider.CompareTag("defenseturret") || hit.collider.CompareTag("destructibleProp")|| hit.collider.CompareTag("barrel"))
                {
                    target = hit.collider.transform;
                }
                else
                    target = null;
            }
        }
        if (delayTimer <= 0f)
        {
            if(weapon.type == WeaponType.flakCannon)
            {
                // A flak volley fires burst pellets at once. Each pellet gets a random yaw within
                // plus or minus maxError and a random speed. Example: speed 20, speedError 5,
                // Random.value 0.9 gives 20 + 0.4·2·5 = 24, which is then clamped to the range
                // minSpeed to maxSpeed.
                for(int i = 0; i< weapon.burst; i++)
                {
                    _transform.localRotation = Quaternion.Euler(90, weapon.maxError * (Random.value - 0.5f) * 2f, 0);
                    var mainModule = pSystem.main;
                    ParticleSystem.MinMaxCurve _startSpeed = mainModule.startSpeed;
                    _startSpeed.constant = Mathf.Clamp( weapon.speed + (Random.value - 0.5f ) * 2f * weapon.speedError, weapon.minSpeed, weapon.maxSpeed);
                    mainModule.startSpeed = _startSpeed;
                    pSystem.Emit(1);
                    for (int j = 0; j < subEmiters.Length; j++)
                        subEmiters[j].Emit(1);
                }
                bulletCount += weapon.burst;
                SoundManager.Instance.Play3D(weapon.sound, _transform.position);
                
            }
            else {
                pSystem.Emit(1);
                if(weapon.type != WeaponType.flameThrower)
                    SoundManager.Instance.Play3D(weapon.sound, _transform.position);

                for (int i = 0; i < subEmiters.Length; i++)
                    if (subEmiters[i].isStopped)
                        subEmiters[i].Play();
                bulletCount++;
            }
            if (controller && controller.muzzleFire && hasMuzzleFire)
            {
                MuzzleFireManager.Instance.Shoot(weapon.type, CurrentPowerUp.none, 0, controller.muzzleFire);
            }
                
            // The delay is floored at 0.1, so a weapon with delay 0.05 still fires at most ten
            // shots a second.
            delayTimer = weapon.delay;
            if (delayTimer < 0.1f)
                delayTimer = 0.1f;
        }
        delayTimer -= Time.deltaTime;

        if(weapon.type != WeaponType.flameThrower)
        {
            float _error = 0;
            if(weapon.errorTime != 0)
            {
                // The spread grows linearly with firing time. Example: maxError 10, errorTime 2,
                // minError 1, shootTime 1 gives (5 + 1) times a random value in -1..1, which is up
                // to ±6 degrees. With errorTime 0 there is no spread.
                _error = (weapon.maxError * shootTime / weapon.errorTime + weapon.minError ) * (Random.value - 0.5f) * 2;
            }
            if (Mathf.Abs(_error) > weapon.maxError)
                _error = weapon.maxError * Mathf.Sign(_error);
            _transform.localRotation = Quaternion.Euler(90, _error, 0);
        }

        if (shootTime < weapon.errorTime)
            shootTime += Time.deltaTime;
        // Setting waitTimer here every firing frame means the pause countdown starts only after
        // the burst ends.
        if (weapon.wait != waitTimer)
            waitTimer = weapon.wait;
    }

    void OnParticleCollision(GameObject other)
    {
        int safeLength = pSystem.GetSafeCollisionEventSize();
        if (collisionEvents.Count < safeLength)
            collisionEvents = new List<ParticleCollisionEvent>(safeLength);

        // Only the first event is used, for the hit direction and the spark position.
        pSystem.GetCollisionEvents(other, collisionEvents);


        ParticleCollisionEvent collisionEvent = collisionEvents[0];

        // Only the firing client sends damage RPCs, so each hit is applied once across all
        // clients.
        if (controller.photonView.isMine)
        {
            if (other.CompareTag("tank"))
            {
                NetworkTank _tank = other.GetComponent<NetworkTank>();
                // NPC tanks are identified by npcId; player tanks are identified by their Photon
                // owner.
                int _tankownerId = _tank.tankController.npc ? _tank.npcId : _tank.photonView.ownerId;
                // Without friendly fire, a tank takes damage only when it belongs to another team
                // and to another owner. The local player's own tank is excluded unless it is an
                // NPC or the shooter's owner id is above 100.
                if (frendlyFire || ((!_tank.photonView.isMine || _tank.tankController.npc || controller.owner > 100) && (!NetworkRoomManager.Instance.SameTeam(_tankownerId, controller.owner) && controller.owner != _tankownerId)))
                    _tank.photonView.RPC("AddDamage", PhotonTargets.All, (short)controller.damagePercent, (byte)controller.owner, (byte)controller.weaponName, Utils.ByteAngle(_tank.transform.position, collisionEvent.intersection));
            }
            else if (other.CompareTag("barrel"))
            {
                other.gameObject.gameObject.GetComponent<BarrelScript>().photonView.RPC("Explode", PhotonTargets.All, (byte)controller.owner, false);
            }
            else if (other.CompareTag("defenseturret"))
            {
                DefenseTurret _tur = other.GetComponent<DefenseTurret>();
                int turretOwner = _tur.owner;

                if (frendlyFire || (turretOwner != controller.owner && !NetworkRoomManager.Instance.SameTeam(turretOwner, controller.owner)))
                {
                    _tur.photonView.RPC("AddTurretDamage", PhotonTargets.All, (short)controller.damagePercent, (byte)controller.owner, (byte)controller.weaponName);
                }
            }
            else if (other.CompareTag("monster"))
            {
                NPCMonster _monster = other.GetComponent<NPCMonster>();
                int monsterOwner = _monster.owner;
                if (frendlyFire || monsterOwner != controller.owner && !NetworkRoomManager.Instance.SameTeam(monsterOwner, controller.owner))
                {
                    _monster.photonView.RPC("AddMonsterDamage", PhotonTargets.All, (short)controller.damagePercent, (byte)controller.owner, (byte)controller.weaponName);
                }
            }
            else if (other.CompareTag("drone"))
            {

                DroneScript _drone = other.GetComponent<DroneScript>();
                int droneOwner = _drone.owner;
                // Drones are checked only by team, not by owner.
                if (frendlyFire || !NetworkRoomManager.Instance.SameTeam(droneOwner, controller.owner))
                {
                    _drone.photonView.RPC("AddDroneDamage", PhotonTargets.All, (short)controller.damagePercent, (byte)controller.owner);
                }
            }
        }

        // Every client applies prop hits, and each tells AddDamage whether the local player owns
        // the weapon. A flame thrower sets the prop on fire instead of damaging it.
        if (other.CompareTag("destructibleProp"))
        {
            if(weapon.type != WeaponType.flameThrower)
                other.GetComponent<DestructibleProp>().AddDamage((short)controller.damagePercent, controller.photonView.ownerId == PhotonNetwork.player.ID);
            else
                other.GetComponent<DestructibleProp>().SetState(PropState.onFire, false, false);
        }

        // The spark is placed just before the impact point, pulled back along the velocity, and
        // points along the velocity reflected about the surface normal.
        if (emitSpark)
            HitSpark.Instance.Emit(collisionEvent.intersection - collisionEvent.velocity * 0.001f,
                                    Vector3.Reflect(collisionEvent.velocity, collisionEvent.normal).normalized);
    }

    public void Setup()
    {
        // Reads controller.weapon, so the controller's Setup must assign it before this runs.
        weapon = controller.weapon;
        pSystemEmission = pSystem.emission;

        var mainModule = pSystem.main;
        if (weapon.type != WeaponType.flameThrower)
        {
            // Speed and lifetime come from the weapon settings except for flame throwers, which
            // keep the values set on the particle system.
            var _speed = mainModule.startSpeed;
            _speed.constant = weapon.speed;
            mainModule.startSpeed = _speed;
            var _life = mainModule.startLifetime;
            _life.constant = weapon.lifeTime;
            mainModule.startLifetime = _life;
        }

        emissionRate = pSystemEmission.rateOverTime;
        emissionRate.constant = 0;
        pSystemEmission.rateOverTime = emissionRate;

        var _collision = pSystem.collision;
        // Sets the ground mask here; SetCollisionLayer later replaces it with the controller's
        // weaponShootLayers.
        _collision.collidesWith = GameParams.Instance.groundShootMask;

        waitTimer = weapon.delay;

        if(controller)
        {
            // With animation-driven firing, a burst of 1000 effectively removes the pauses, and
            // the animator's fire flag alone starts and stops the gun.
            if(controller.shootWithAnim)
                weapon.burst = 1000;
        }
    }

    public void SetCollisionLayer()
    {
        var _collision = pSystem.collision;
        _collision.collidesWith = controller.weaponShootLayers;
    }

    /// <summary>
    /// Draws each particle's height toward target height + 0.1, or 0.25 with no target. Example: y
    /// 1, deltaTime 0.02: t = 0.2 gives 1 + (0.25 − 1)·0.2 = 0.85. In local simulation space the
    /// position is converted to world space and back.
    /// </summary>
    private void ChangeParticlesHeight()
    {
        int particleCount = pSystem.GetParticles(particles);


        if (isLocal)
        {
            for (int i = 0; i < particleCount; i++)
            {

                Vector3 _particlePosition = _transform.TransformPoint(particles[i].position);
                _particlePosition.y = Mathf.Lerp(_particlePosition.y, (target != null ? target.position.y : .15f) + .1f, Time.deltaTime * 10);
                particles[i].position = _transform.InverseTransformPoint(_particlePosition);
                if (weapon.acceleration != 0 && weapon.type != WeaponType.flameThrower)
                    particles[i].velocity += particles[i].velocity * weapon.acceleration * Time.deltaTime;
            }
        }
        else
        {
            for (int i = 0; i < particleCount; i++)
            {

                Vector3 _particlePosition = particles[i].position;
                _particlePosition.y = Mathf.Lerp(_particlePosition.y, (target != null ? target.position.y : .15f) + .1f, Time.deltaTime * 10);
                particles[i].position = _particlePosition;
                if (weapon.acceleration != 0 && weapon.type != WeaponType.flameThrower)
                    particles[i].velocity += particles[i].velocity * weapon.acceleration * Time.deltaTime;
            }
        }
        for(int j = 0; j < subEmiters.Length; j++)
        {
            int _subParticleCount = subEmiters[j].GetParticles(subParticles[j]);

            for(int i = 0; i<_subParticleCount; i++)
            {

                // Sub-emitter positions are adjusted as stored, without the local-to-world
                // conversion used for the main system.
                Vector3 _particlePosition = subParticles[j][i].position;
                _particlePosition.y = Mathf.Lerp(_particlePosition.y, (target != null ? target.position.y : .15f) + .1f, Time.deltaTime * 10);
                subParticles[j][i].position = _particlePosition;
            }
            subEmiters[j].SetParticles(subParticles[j], _subParticleCount);
        }

        pSystem.SetParticles(particles, particleCount);
    }
}
