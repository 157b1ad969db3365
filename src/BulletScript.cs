/*
 * Moves a pooled projectile by hand each frame, easing its height toward a target and detecting
 * hits with a linecast from its last position to its current one. The firing weapon activates the
 * object, which runs OnEnable's resets, then fills the public fields and calls SetState. Hits go
 * to OnCollision, which sends damage RPCs only on the shooter's copy, or to OnTrigger, which only
 * ends the flight. Impact stops the script and collider and shows the explosion, and Disable hides
 * everything three seconds later so the object can be reused.
 */
using UnityEngine;

public class BulletScript : MonoBehaviour {

	[HideInInspector]
	public bool isMine = false;
	[HideInInspector]
	public Rigidbody rig; // cached object

	[HideInInspector]
	public Vector3 velocity = Vector3.zero;
	
	[HideInInspector]
	public int bulletDamage = 10;
	[HideInInspector]
	public int shooterId = -1;
	[HideInInspector]
	public float destroyTime = 5;
	[HideInInspector]
	public bool underBridge = false;
	[HideInInspector]
	public bool skyVehicle = false;
	[HideInInspector]
	public SoundName sound = SoundName.cannonHit;
	[HideInInspector]
	public WeaponType type = WeaponType.cannon;

	/// <summary>
	/// Indexed by weapon level; each entry holds the body, trail and explosion objects for each
	/// power-up.
	/// </summary>
	[SerializeField][Header("Level States")]
	private BulletState[] states;

	private GameObject body;
	private GameObject trail;
	private GameObject explosion;
	
	private RaycastHit hit;
	public Vector3 prevPos = Vector3.zero;
	[HideInInspector]
	public LayerMask hitMask;
	/// <summary>
	/// Set by Impact so that later hits in the same flight are ignored until OnEnable clears it.
	/// </summary>
	private bool impacted = false;
	[HideInInspector]
	public Collider collide; // cached object

	private Transform target;

	[HideInInspector]
	public VehicleType shooterType;

	private float rayCastTimer = 0;
	private float underBridgeTimer = 0;

	void Awake () {
		rig = GetComponent<Rigidbody>();
		collide = GetComponent<Collider>();
	}

	void OnEnable () {
		// disable any running Invokes.
		CancelInvoke();
		
		// reset values in case we are reusing an object
		shooterId = -1;
		isMine = false;
		
		// Clear out any residual forces
		rig.velocity = Vector3.zero;
		rig.angularVelocity = Vector3.zero;

		impacted = false;

		target = null;

		underBridgeTimer = 0;
	}

	void Update () {
		if(underBridge) {
			underBridgeTimer += Time.deltaTime;
		}

		destroyTime -= Time.deltaTime;

		// update bullet position
		Vector3 newPosition = transform.position;
		// Under a bridge the height is held for the first 0.2 seconds. Otherwise y eases toward
		// the target's height plus 0.1, or toward 0.25 with no target. At 60 fps the step is about
		// 0.16 of the gap, so y=1.0 becomes 1.0 + (0.25-1.0)*0.16 = 0.88.
		if(!underBridge || underBridgeTimer > .2f) {
			newPosition.y = Mathf.Lerp(newPosition.y, (target == null ? 0.15f : target.position.y) + .1f, Time.deltaTime * 10);
		}
		
		newPosition += velocity * Time.deltaTime;
		
		transform.position = newPosition;

		rayCastTimer += Time.deltaTime;

		// update auto-aim target
		if(rayCastTimer > 0.05f) {
			rayCastTimer = 0;
			// The ray starts at a fixed height of 0.25 along the bullet's heading. A miss keeps
			// the previous target, and a hit on anything but an enemy tank or a listed tag clears
			// it.
			Vector3 raypos = transform.position;
			raypos.y = 0.25f;
			if(Physics.Raycast (raypos, transform.forward, out hit, Mathf.Infinity, hitMask)) {
				if(hit.collider.CompareTag("tank") &&
					hit.collider.GetComponent<NetworkTank>().MyId() != shooterId) {
						target = hit.collider.GetComponentInChildren<InGameVehicleData>().transform;
				} else if(hit.collider.CompareTag("monster") || 
				   hit.collider.CompareTag("defenseturret") || 
				   hit.collider.CompareTag("destructibleProp") ||
				   hit.collider.CompareTag("barrel") ) {
					target = hit.collider.transform;
				} else {
					target = null;
				}
			}
		}
		
		// Sweeping from the last position catches objects a fast bullet would skip between frames,
		// and the shooter's own tank is passed over. If either collider is a trigger, as on copies
		// the weapon made triggers, only OnTrigger runs, so no damage is sent.
		if (Physics.Linecast (prevPos, transform.position, out hit, hitMask)) {
			bool ignore = false;
			if(hit.collider.CompareTag("tank") && hit.collider.GetComponent<NetworkTank>().MyId() == shooterId) {
				ignore = true;
			}
			if(!ignore) {
				if(collide.isTrigger || hit.collider.isTrigger)
					OnTrigger(hit.collider.gameObject);
				else
					OnCollision(hit.collider.gameObject, hit.point);
			}
		}
		prevPos = transform.position;

		// if we reach the Destroy Time in the inspector we impact. 
		if(destroyTime < 0) {
			// Running out of lifetime ends the flight without a hit sound.
			Impact (false);
		}
	}

	void OnCollisionEnter(Collision coll) {
		// The first contact point serves as the hit location for the damage angle.
		OnCollision (coll.gameObject, coll.contacts[0].point);
	}

	public void Disable() {
		// Impact turned the collider and script off, so they are turned back on here to be active
		// on the next reuse.
		collide.enabled = true;
		enabled = true;
		body.SetActive(false);
		explosion.SetActive(false);
		trail.SetActive(false);
		gameObject.SetActive(false);
	}

	void OnTriggerEnter(Collider coll) {
		OnTrigger (coll.gameObject);
	}

	// Enable the appropriate BulletState object based on the current weapon level (upgrade level and powerup in our case).
	public void SetState(int level, CurrentPowerUp powerUp) {
		// A level past the last state is clamped to it, so level 7 with four states uses index 3.
		if(level >= states.Length) {
			level = states.Length - 1;
		}

		switch(powerUp) {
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
		
		// Only the body and trail show now; the explosion stays hidden until Impact.
		body.SetActive (true);
		trail.SetActive (true);
	}

	public void Impact( bool playSound = true) {
		impacted = true;
		explosion.SetActive(true);
		body.SetActive(false);
		collide.enabled = false;
		enabled = false;
		if(playSound) {
			SoundManager.Instance.Play3D (sound, transform.position);
		}
		// The explosion stays visible for three seconds before the object is hidden. OnEnable's
		// CancelInvoke drops this call if the object is reused sooner.
		Invoke ("Disable", 3f);
	}

	private void OnCollision(GameObject go, Vector3 hitPoint) {
		if(impacted) return;

		if(isMine) {
			
			if(go.CompareTag("tank")) {
				NetworkTank networkTank = go.GetComponent<NetworkTank>();
				// In the tutorial any tank takes damage; otherwise teammates are skipped. Damage
				// is scaled by the vehicle-type bonus and sent as a short, e.g. 10 * 1.5 = 15.
				if(NetworkManager.tutorial || !NetworkRoomManager.Instance.SameTeam(shooterId, networkTank.MyId())) {
					float bonus = TitleData.GetDamageBonus(shooterType, networkTank.tankController.preferedType);
					networkTank.photonView.RPC ("AddDamage", PhotonTargets.All, (short)(bulletDamage * bonus), (byte)shooterId, (byte)type, Utils.ByteAngle(networkTank.transform.position, hitPoint));
				}
			}
			else if(go.CompareTag("barrel")) {
				go.GetComponent<BarrelScript>().photonView.RPC ("Explode", PhotonTargets.All, (byte)shooterId, false);
			}
			else if(go.CompareTag("defenseturret")) {
				DefenseTurret defense = go.GetComponent<DefenseTurret>();
				int owner = defense.owner;
				if(owner != shooterId && !NetworkRoomManager.Instance.SameTeam(owner, shooterId)) {
					defense.photonView.RPC ("AddTurretDamage", PhotonTargets.All, (short)bulletDamage, (byte)shooterId, (byte)type);
				}
			}
			else if(go.CompareTag("monster")) {
				NPCMonster monster = go.GetComponent<NPCMonster>();
				int owner = monster.owner;
				if(owner != shooterId && !NetworkRoomManager.Instance.SameTeam(owner, shooterId)) {
					monster.photonView.RPC ("AddMonsterDamage", PhotonTargets.All, (short)bulletDamage, (byte)shooterId, (byte)type);
				}
			} else if(go.CompareTag("drone")) {
				DroneScript drone = go.GetComponent<DroneScript>();
				int owner = drone.owner;
				// Unlike turrets and monsters, drones check only the team, not the owner id.
				if(!NetworkRoomManager.Instance.SameTeam(owner, shooterId)) {
					drone.photonView.RPC ("AddDroneDamage", PhotonTargets.All, (short)bulletDamage, (byte)shooterId);
				}
			}
			else if(go.CompareTag("destructibleProp")) {
				go.GetComponent<DestructibleProp>().AddDamage(bulletDamage, isMine);
			}
			else if(go.CompareTag("squadUnit")) {
				go.GetComponent<SquadUnit>().Explode();
			}
		}
		
		// Every collision ends the flight, whatever was hit.
		Impact (true);
	}

	private void OnTrigger(GameObject go) {
		if(impacted) return;

		// Barrels, props and camo let a trigger bullet pass through.
		if( go.CompareTag ("barrel") || go.CompareTag("destructibleProp") || go.CompareTag("camo")) {
			// do nothing, not an impact
		} else {
			Impact ();
		}
	}

}
