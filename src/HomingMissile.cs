/*
 * A pooled projectile that each frame optionally turns toward a target on the horizontal plane,
 * speeds up along its forward axis, and tests the path it swept since the previous frame for hits.
 * The spawning code fills the public fields, calls SetState to pick the visuals and sets prevPos,
 * while OnEnable resets per-flight state. Hits come from the linecast in Update or from Unity's
 * collision and trigger callbacks, go through OnCollision or OnTrigger, and end in Impact, which
 * shows the explosion and schedules Disable three seconds later. Only the copy with isMine set
 * sends damage; other copies just play the impact.
 */
using UnityEngine;

[RequireComponent (typeof(Rigidbody))]
public class HomingMissile : MonoBehaviour {

	#region static data
	[HideInInspector]public float speed = 1;
	[HideInInspector]public int bulletDamage = 10;
	[HideInInspector]public int shooterId = -1;
	[HideInInspector]public float acceleration = 10;
	[HideInInspector]public float maxSpeed = 50;
	[HideInInspector]public Transform target;
	private float destroyTime = 5;
	[HideInInspector]public float steeringStart = 4;
	[HideInInspector]public float steeringEnd = 10;
	[HideInInspector]public float steeringAcceleration = 1;
	/// <summary>
	/// Current Slerp rate: it starts at steeringStart and grows by steeringAcceleration per second
	/// until clamped at steeringEnd, so the missile turns harder the longer it flies.
	/// </summary>
	private float steering = 4;
	#endregion

	#region private var
	/// <summary>
	/// Start point of each frame's linecast; OnEnable does not reset it, so the spawner must set it
	/// to the spawn position before the first Update.
	/// </summary>
	public Vector3 prevPos = Vector3.zero;
	[HideInInspector]public bool isMine;
	[HideInInspector]public Rigidbody rig;
	private GameObject explosion;
	private GameObject body;
	private GameObject trail;
	[HideInInspector]public bool underBridge;
	[HideInInspector]public bool skyVehicle;

	[SerializeField]
	[Header("Level States")]
	private BulletState[] states;
	#endregion

	private Transform aimTarget;
	private float rayCastTimer = 0;
	private RaycastHit hit;
	[HideInInspector]public LayerMask hitMask;
	[HideInInspector]public VehicleType shooterType;
	[HideInInspector]public Collider collide;
	#region unity methods
    void Awake()
    {
        rig = GetComponent<Rigidbody>();
        collide = GetComponent<Collider>();
    }

    void OnEnable()
    {
        // Cancels a Disable still pending from this pooled object's previous flight, which would
        // otherwise deactivate the reused missile mid-flight.
        CancelInvoke();
        impacted = false;
        destroyTime = 5;
        shooterId = -1;
        isMine = false;
        rig.velocity = Vector3.zero;
        rig.angularVelocity = Vector3.zero;
        // Uses whatever steeringStart holds at activation, so the spawner must assign it before
        // SetActive(true).
        steering = steeringStart;
        aimTarget = null;
	}

	// Update is called once per frame
	void Update ()
	{
		#region homing
		// Lifetime of 5 seconds; once it goes negative, Impact runs at the end of this frame even
		// without a hit.
		destroyTime -= Time.deltaTime;
		if(target != null)
		{
			if(steering >= steeringEnd)
			{
				steering = steeringEnd;
			}
			else
			{
				steering += steeringAcceleration * Time.deltaTime;
			}

			Vector3 dir = new Vector3(target.position.x - transform.position.x, 0 , target.position.z - transform.position.z);
			// The Slerp fraction is deltaTime times steering, e.g. 0.016 s × 4 ≈ 0.064 of the
			// remaining angle per frame; dir has no y, so the missile only yaws.
			transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(dir.normalized),  Time.deltaTime * steering);
		}
		#endregion
		#region target Auto aim
		rayCastTimer += Time.deltaTime;
		// Casts at most once per frame and no more often than every 0.05 s, so roughly 20 times a
		// second at high frame rates.
		if(rayCastTimer > 0.05f)
		{
            rayCastTimer = 0;
            Vector3 pos = transform.position;
            // The ray starts at a fixed height of 0.25. A miss leaves aimTarget as it was; a hit
            // on anything other than another shooter's tank or the listed tags clears it.
            pos.y = 0.25f;

            if (Physics.Raycast(pos, transform.forward, out hit, float.PositiveInfinity, hitMask))
            {
                if (hit.collider.CompareTag("tank") && hit.collider.GetComponent<NetworkTank>().MyId() != shooterId)
                {
                    aimTarget = hit.collider.GetComponentInChildren<InGameVehicleData>().transform;
                }
                else if (hit.collider.CompareTag("monster") || hit.collider.CompareTag("defenseturret")
                || hit.collider.CompareTag("destructibleProp") || hit.collider.CompareTag("barrel"))
                {
                    aimTarget = hit.collider.transform;
                }
                else
                {
                    aimTarget = null;
                }
            }
		}

		#endregion
		#region movement
		speed += acceleration * Time.deltaTime;
		if(speed > maxSpeed)
		{
			speed = maxSpeed;
		}
        Vector3 newPosition = transform.position;
        // Height eases toward the aim target's y plus 0.1, or toward 0.25 with no aim target,
        // closing deltaTime × 10 of the gap per frame (about 0.17 at 60 fps).
        newPosition.y = Mathf.Lerp(newPosition.y, (aimTarget != null ? aimTarget.position.y : 0.15f) + 0.1f, Time.deltaTime * 10);
        transform.position = newPosition;
        transform.position = transform.position + transform.forward * Time.deltaTime * speed;
        #endregion

		#region Hit on Raycast
        // Sweeping from prevPos catches colliders the missile would skip over in one fast frame.
        // Hits on the shooter's own tank are ignored, and a trigger on either side routes to
        // OnTrigger, which never deals damage.
        if (Physics.Linecast(prevPos, transform.position, out hit, hitMask))
        {
            bool ignorecol = false;
            if (hit.collider.CompareTag("tank") && hit.collider.GetComponent<NetworkTank>().MyId() == shooterId)
            {
                ignorecol = true;
            }
            if(!ignorecol)
            {
                if (collide.isTrigger || hit.collider.isTrigger)
                    OnTrigger(hit.collider.gameObject);
                else
                    OnCollision(hit.collider.gameObject, hit.point);
            }
        }
#endregion
        // Updated only after the hit test so the next sweep starts where this one ended.
        prevPos = transform.position;
        if (destroyTime < 0)
            Impact();
    }

    void OnCollisionEnter(Collision coll)
	{
		// The first contact point feeds the hit angle sent with tank damage.
		OnCollision(coll.gameObject, coll.contacts[0].point);
	}

	void OnTriggerEnter(Collider coll)
	{
		OnTrigger(coll.gameObject);    
	}

	/// <summary>
	/// Returns the object to the pool: hides all three visuals and re-enables the collider and
	/// component that Impact turned off, so the next OnEnable starts clean.
	/// </summary>
	public void Disable()
	{
		explosion.SetActive(false);
		body.SetActive(false);
		trail.SetActive(false);
        collide.enabled = true;
        enabled = true;
        gameObject.SetActive(false);
    }

	#endregion

	public void SetState(int level, CurrentPowerUp powerUp)
	{
		// Levels past the end use the last state, e.g. level 5 with 3 states uses index 2.
		if(level >= states.Length)
		{
			level = states.Length - 1;
		}
		switch(powerUp)
		{
			case CurrentPowerUp.none:
			body = states[level].bodyDefault;
			explosion = states[level].explosionDefault;
			trail = states[level].trailDefault;
			break;
			case CurrentPowerUp.damage:
			body = states[level].bodyDamage;
			explosion = states[level].explosionDamage;
			trail = states[level].trailDamage;
			break;
			case CurrentPowerUp.haste:
			body = states[level].bodyHaste;
			explosion = states[level].explosionHaste;
			trail = states[level].trailHaste;
			break;
		}
		// The explosion chosen here stays hidden until Impact.
		body.SetActive(true);
		trail.SetActive(true);
	}
	#region impact
	/// <summary>
	/// Set by the first impact so later hits in the same flight do nothing; cleared in OnEnable.
	/// </summary>
	bool impacted = false;
	public void Impact()
	{
		impacted = true;
		// Keeps the explosion upright whatever the missile's heading.
		explosion.transform.up = Vector3.up;
		explosion.SetActive(true);
		body.SetActive(false);
		collide.enabled = false;
		// Disabling the component stops Update, and with the collider off no further callbacks
		// arrive during the 3 s before Disable.
		enabled = false;
		Invoke("Disable" , 3);
	}

	void OnCollision(GameObject go, Vector3 point)
	{
		if(impacted)
			return;
		// Only the owning copy sends RPCs or damages locally. Tank damage is scaled by the type
		// bonus, e.g. 10 × 1.5 → 15 as a short; barrels explode regardless of team, and drones
		// check team only, not owner.
		if(isMine)
		{
			if(go.gameObject.CompareTag("tank"))
			{
				NetworkTank tank = go.gameObject.GetComponent<NetworkTank>();
				if(NetworkRoomManager.Instance.SameTeam(shooterId, tank.MyId()) == false)
				{
					float bonus = TitleData.GetDamageBonus(shooterType, tank.tankController.preferedType);
					tank.photonView.RPC("AddDamage", PhotonTargets.All, 
											(short)(bulletDamage * bonus),
											(byte)shooterId,
											(byte)WeaponType.homingMissile,
											Utils.ByteAngle(tank.transform.position, point));
					
				}
			}
			else if(go.gameObject.CompareTag("barrel"))
			{
				go.gameObject.
					GetComponent<BarrelScript>().photonView.RPC("Explode", PhotonTargets.All, (byte)shooterId, false);
			}
			#region defense turret
			else if(go.gameObject.CompareTag("defenseturret"))
			{
				DefenseTurret turret = go.gameObject.GetComponent<DefenseTurret>();
				int turretOwner = turret.owner;
				if(turretOwner != shooterId && !NetworkRoomManager.Instance.SameTeam(turretOwner, shooterId))
					turret.photonView.RPC("AddTurretDamage", PhotonTargets.All, (short)bulletDamage,
					(byte)shooterId, (byte)WeaponType.homingMissile);
				
			}
			#endregion
			#region monster
			else if(go.gameObject.CompareTag("monster"))
			{
				NPCMonster monster = go.gameObject.GetComponent<NPCMonster>();
				int monsterOwner = monster.owner;
				if(monsterOwner != shooterId && !NetworkRoomManager.Instance.SameTeam(monsterOwner, shooterId))
					monster.photonView.RPC("AddMonsterDamage", PhotonTargets.All, (short)bulletDamage, 
					(byte)shooterId, (byte)WeaponType.homingMissile);
			}

			#endregion
			#region drone
			else if(go.gameObject.CompareTag("drone"))
			{
				DroneScript drone = go.gameObject.GetComponent<DroneScript>();
				int droneOwner = drone.owner;
				if(!NetworkRoomManager.Instance.SameTeam(droneOwner, shooterId))
					drone.photonView.RPC("AddDroneDamage", PhotonTargets.All, 
					(short)bulletDamage, (byte)shooterId);
			}

			#endregion
			#region prop
			else if(go.gameObject.CompareTag("destructibleProp"))
			{
				go.gameObject.GetComponent<DestructibleProp>().AddDamage(bulletDamage,isMine);
			}
            #endregion
            #region squad
            else if (go.CompareTag("squadUnit"))
            {
                go.GetComponent<SquadUnit>().Explode();
            }
#endregion
        }
		// Runs whether or not any damage was sent, including on non-owner copies.
		Impact();
	}
		
	void OnTrigger(GameObject go)
	{
		if (impacted)
			return;
        // Barrels, destructible props and camo let the missile pass through; any other trigger
        // ends the flight.
        if (!go.CompareTag("barrel") && !go.CompareTag("destructibleProp")
            && !go.CompareTag("camo") )
            {
                Impact();
            }
        	}
	#endregion
}
