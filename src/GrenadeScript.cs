/*
 * Runs a pooled grenade that flies along a set direction with its own speed ramp and simulated
 * gravity, bounces on water or floor found by raycast, and explodes on timeout, on contact, or
 * when a periodic linecast finds an enemy tank below it. SetState must run before the grenade
 * moves, because Update and Explode use the body, trail and explosion objects it picks. Only the
 * copy with isMine set sends damage RPCs, for direct hits in OnCollisionEnter and for splash in
 * Explode. Explode hides the grenade and shows the blast, Disable deactivates the object three
 * seconds later, and OnEnable resets the flags for reuse.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class GrenadeScript : MonoBehaviour {

	[HideInInspector] public bool isMine;
	[HideInInspector] public Rigidbody rig;
	/// <summary>
	/// Set by SetState; Update and Explode use these three without null checks, while Disable
	/// checks them.
	/// </summary>
	private GameObject explosion;
	private GameObject body;
	private GameObject trail;
	/// <summary>
	/// Set once speed reaches zero; from then on the grenade stays put until destroyTime runs out.
	/// </summary>
	[HideInInspector] public bool onPosition;
	[HideInInspector] public bool exploded;

	[SerializeField]
	private SoundName explosionSound;

	[SerializeField]
	[Header("Level States")]
	private BulletState[] states;

	[HideInInspector] public Vector3 direction;
	/// <summary>
	/// Grows by acceleration per second, clamped to [0, maxSpeed]; for example 20 + 10 * 0.1 gives
	/// 21 after a 0.1 s frame.
	/// </summary>
	[HideInInspector] public float speed = 1;
	[HideInInspector] public int bulletDamage = 10;
	[HideInInspector] public int shooterId = -1;
	[HideInInspector] public VehicleType shooterType;
	[HideInInspector] public float acceleration = 10;
	[HideInInspector] public float maxSpeed = 50;
	/// <summary>
	/// Counts down in Update; once it drops below zero the grenade explodes.
	/// </summary>
	[HideInInspector] public float destroyTime = 5.0f;

	[SerializeField]
	private float explotionRadius = 3;

	/// <summary>
	/// Added to verticalSpeed each second; with -6 and a start of 3, the arc peaks after 0.5 s.
	/// </summary>
	[SerializeField]
	private float gravity = -6;
	[SerializeField]
	private float startVerticalSpeed = 3;
	[SerializeField]
	private float directHitMulti = 1.2f;
	/// <summary>
	/// A bounce flips and scales the vertical speed, so -4 becomes 2.
	/// </summary>
	[SerializeField]
	private float bounciness = 0.5f;

	private float verticalSpeed = 3;
	/// <summary>
	/// Builds up delta until it reaches 0.1, then the tank linecast runs and the timer restarts.
	/// </summary>
	private float raycastTimer;
	private RaycastHit hit;
	private Transform _transform;

	void Awake ()
	{
		rig = GetComponent<Rigidbody> ();
		_transform = transform;
	}

	void OnEnable ()
	{
		// Clears state left from the previous use, so a pooled instance starts fresh.
		StopAllCoroutines();

		verticalSpeed = startVerticalSpeed;
		shooterId = -1;
		isMine = false;
		onPosition = false;
		exploded = false;
		rig.velocity = Vector3.zero;
		rig.angularVelocity = Vector3.zero;
	}

	void Update ()
	{
		float delta = Time.deltaTime;

		// The timeout is checked first, so even a parked grenade still explodes.
		if (destroyTime < 0 && !exploded)
		{
			Explode ();
			return;
		}
		else
			destroyTime -= delta;

		if (onPosition && !exploded)
		{
			if (trail.activeSelf)
				trail.SetActive (false);

			rig.velocity = Vector3.zero;
			rig.angularVelocity = Vector3.zero;
			return;
		}

		speed += acceleration * delta;
		speed = Mathf.Clamp (speed, 0, maxSpeed);

		verticalSpeed += gravity * delta;

		// Speed only reaches zero when the clamp holds it at its lower bound, for example with a
		// negative acceleration.
		if (speed == 0)
		{
			onPosition = true;
			return;
		}

		_transform.forward = direction;

		Vector3 position = _transform.position;
		// With direction (0,0,1), speed 20, verticalSpeed 3 and delta 0.02, the grenade moves 0.4
		// forward and 0.06 up.
		position += (direction * speed + Vector3.up * verticalSpeed) * delta;

		// The ground check runs only when the next position is at or below 0.1. It casts from 2
		// units above the current position down onto layer 17 only.
		if (position.y <= 0.1f)
		{
			if (Physics.Raycast (_transform.position + Vector3.up * 2, Vector3.down, out hit, Mathf.Infinity, 1 << 17))
			{
				if (hit.transform.CompareTag("water")) // water
				{
					// Water lets the grenade sink to -0.55 before it bounces, while floor holds it
					// at 0.1.
					if (position.y <= -0.55f)
					{
						position.y = -0.55f;

						verticalSpeed *= -1 * bounciness;
					}
				}
				else if (hit.transform.CompareTag("floor")) // floor
				{
					position.y = 0.1f;

					verticalSpeed *= -1 * bounciness;
				}
			}
		}

		_transform.position = position;

		if (raycastTimer >= 0.1f)
		{
			// Projects the point to ground level, so the linecast covers the 2 units above the
			// ground beneath the grenade.
			position.y = 0f;

			if (Physics.Linecast (position + Vector3.up * 2, position, out hit, GameParams.Instance.waterShootMask))
			{
				if (hit.transform.CompareTag ("tank"))
				{
					// This runs on every copy, not just the owner's. Teammates' tanks are passed
					// over.
					if (!NetworkRoomManager.Instance.SameTeam(hit.transform.GetComponent<NetworkTank> ().MyId (), shooterId))
					{
						Explode ();
						return;
					}
				}
			}

			raycastTimer = 0;
		}
		else
			raycastTimer += delta;
	}

	void OnCollisionEnter (Collision coll)
	{
		// Contacts that arrive after the explosion are ignored.
		if (exploded)
			return;

		GameObject hitObject = coll.gameObject;

		// Only the owning client applies damage, so each hit sends one set of RPCs; other clients'
		// copies only show the blast, through OnTriggerEnter.
		if (isMine)
		{
			if (hitObject.CompareTag ("tank"))
			{
				NetworkTank target = hitObject.GetComponent<NetworkTank>();

				// The tutorial skips the team check, so any tank takes damage there.
				if (NetworkManager.tutorial || !NetworkRoomManager.Instance.SameTeam(shooterId, target.MyId ()))
				{
					if (!target.dead)
					{
						float bonusMultiplier = TitleData.GetDamageBonus(shooterType, target.tankController.preferedType);

						// Damage is bulletDamage * directHitMulti * bonus, truncated to short: 10
						// * 1.2 * 1.5 gives 18. The angle is measured toward the first contact
						// point.
						target.photonView.RPC ("AddDamage", PhotonTargets.All, (short)(bulletDamage * directHitMulti * bonusMultiplier), (byte)shooterId, (byte)WeaponType.grenadeLauncher, Utils.ByteAngle (target.transform.position, coll.contacts[0].point) );
					}
				}

				Explode();
			}
			else if (hitObject.CompareTag ("barrel")) // barrel
			{
				hitObject.GetComponent<BarrelScript> ().photonView.RPC ("Explode", PhotonTargets.All, (byte)shooterId, false );

				Explode();
			}
			else if (hitObject.CompareTag ("defenseturret")) // turret
			{
				DefenseTurret target = hitObject.GetComponent<DefenseTurret> ();

				int defOwner = target.owner;

				// Turrets, monsters and drones take no type bonus. They are spared if the shooter
				// owns them or shares their team.
				if (defOwner != shooterId && !NetworkRoomManager.Instance.SameTeam(defOwner, shooterId))
					target.photonView.RPC ("AddTurretDamage", PhotonTargets.All, (short)(bulletDamage * directHitMulti), (byte)shooterId, (byte)WeaponType.grenadeLauncher );

				Explode();
			}
			else if (hitObject.CompareTag ("monster")) // monster
			{
				NPCMonster target = hitObject.GetComponent<NPCMonster> ();

				int targetOwner = target.owner;

				if (targetOwner != shooterId && !NetworkRoomManager.Instance.SameTeam(targetOwner, shooterId))
					target.photonView.RPC ("AddMonsterDamage", PhotonTargets.All, (short)(bulletDamage * directHitMulti), (byte)shooterId, (byte)WeaponType.grenadeLauncher );

				Explode();
			}
			else if (hitObject.CompareTag ("drone")) // drone
			{
				DroneScript target = hitObject.GetComponent<DroneScript> ();

				int targetOwner = target.owner;

				if (targetOwner != shooterId && !NetworkRoomManager.Instance.SameTeam(targetOwner, shooterId))
					target.photonView.RPC ("AddDroneDamage", PhotonTargets.All, (short)(bulletDamage * directHitMulti), (byte)shooterId );

				Explode();
			}
			else if (hitObject.CompareTag ("destructibleProp")) // destructible prop
			{
				// Props are damaged directly with no RPC and no team check.
				hitObject.GetComponent<DestructibleProp>().AddDamage ((short)(bulletDamage * directHitMulti), true);

				Explode();
			}
			else if (hitObject.CompareTag ("squadUnit")) // enemy squad unit
			{
				// Squad units are blown up directly with no team check.
				hitObject.GetComponent<SquadUnit> ().Explode ();

				Explode();
			}
		}
	}

	/// <summary>
	/// Other clients' copies are kinematic triggers (see GrenadeLauncherWeapon.GrenadeShoot), so they
	/// get no collisions: they explode where they touch what the owner's copy explodes on.
	/// </summary>
	void OnTriggerEnter (Collider coll)
	{
		if (!isMine && (coll.CompareTag ("tank") || coll.CompareTag ("barrel") || coll.CompareTag ("defenseturret") || coll.CompareTag ("monster")
			|| coll.CompareTag ("drone") || coll.CompareTag ("destructibleProp") || coll.CompareTag ("squadUnit")))
			Explode ();
	}

	/// <summary>
	/// Undoes what Explode turned off (collider, component) so the next activation from the pool
	/// works, then hides the visuals and deactivates the object.
	/// </summary>
	public void Disable ()
	{
		if (explosion)
			explosion.SetActive (false);

		if (body)
			body.SetActive (false);

		if (trail)
			trail.SetActive (false);

		GetComponent<Collider> ().enabled = true;
		enabled = true;

		gameObject.SetActive (false);
	}

	public void SetState (int level, CurrentPowerUp powerUp)
	{
		// A level too high falls back to the last state; with 3 states, level 5 becomes 2.
		if (level >= states.Length)
			level = states.Length - 1;

		switch (powerUp)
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

		body.SetActive (true);
		trail.SetActive (true);
	}

	public void Explode ()
	{
		// Timeout, linecast, collision and trigger can all call this, so the flag keeps it to one
		// explosion.
		if (exploded)
			return;
		
		exploded = true;

		SoundManager.Instance.Play3D(explosionSound, transform.position);

		// Splash damage is applied only by the owner's copy, matching the direct-hit rule.
		if (isMine)
		{
			for (int i = 0; i < GamePool.Instance.vehicles.Count; i++)
			{
				Vector3 diff = transform.position - GamePool.Instance.vehicles[i].transform.position;
				diff.y = 0;

				// Uses horizontal distance only: with radius 3, a vehicle offset by (2, y, 2)
				// gives 8 < 9 and is hit.
				if (diff.sqrMagnitude < explotionRadius * explotionRadius)
				{
					NetworkTank target = GamePool.Instance.vehicles[i].GetComponent<NetworkTank>();
					int targetID = target.MyId();

					if (NetworkManager.tutorial || !NetworkRoomManager.Instance.SameTeam(shooterId, targetID))
					{
						if (!target.dead)
						{
							float bonusMultiplier = TitleData.GetDamageBonus(shooterType, target.tankController.preferedType);
							// Splash damage leaves out directHitMulti, and its angle is measured
							// toward the grenade's centre.
							target.photonView.RPC ("AddDamage", PhotonTargets.All, (short)(bulletDamage * bonusMultiplier), (byte)shooterId, (byte)WeaponType.grenadeLauncher, Utils.ByteAngle (target.transform.position, transform.position));
						}
					}
				}
			}

			for (int i = 0; i < GamePool.Instance.barrels.Count; i++)
			{
				Vector3 diff = transform.position - GamePool.Instance.barrels[i].transform.position;
				diff.y = 0;

				if (diff.sqrMagnitude < explotionRadius * explotionRadius)
				{
					GamePool.Instance.barrels[i].GetComponent<BarrelScript>().photonView.RPC ("Explode", PhotonTargets.All, (byte)shooterId, false);
				}
			}

			for (int i = 0; i < GamePool.Instance.superWeapons.Count; i++)
			{
				Vector3 diff = transform.position - GamePool.Instance.superWeapons[i].transform.position;
				diff.y = 0;

				if (diff.sqrMagnitude < explotionRadius * explotionRadius)
				{
					// Super weapons are handled by tag, and any other tag is ignored.
					switch (GamePool.Instance.superWeapons[i].tag)
					{
						case "monster": // monster
							NPCMonster monster = GamePool.Instance.superWeapons[i].GetComponent<NPCMonster>();
							if (monster && !NetworkRoomManager.Instance.SameTeam(monster.owner, shooterId))
								monster.photonView.RPC("AddMonsterDamage", PhotonTargets.All, (short)bulletDamage, (byte)shooterId, (byte)WeaponType.grenadeLauncher);
							break;
						case "defenseturret": // defense turret
							DefenseTurret turret = GamePool.Instance.superWeapons[i].GetComponent<DefenseTurret>();
							if (turret && !NetworkRoomManager.Instance.SameTeam(turret.owner, shooterId))
								turret.photonView.RPC("AddTurretDamage", PhotonTargets.All, (short)bulletDamage, (byte)shooterId, (byte)WeaponType.grenadeLauncher);
							break;
						case "drone": // small drone
							DroneScript drone = GamePool.Instance.superWeapons[i].GetComponent<DroneScript>();
							if (drone && !NetworkRoomManager.Instance.SameTeam(drone.owner, shooterId))
								drone.photonView.RPC("AddDroneDamage", PhotonTargets.All, (short)bulletDamage, (byte)shooterId);
							break;
					}
				}
			}

			// Squad units count only while the controller exists and is active, and dead units are
			// skipped.
			if (SquadController.Instance && SquadController.Instance.gameObject.activeSelf)
			{
				for (int i = 0; i < SquadController.Instance.unit.Length; i++)
				{
					if (SquadController.Instance.unit[i].alive)
					{
						Vector3 diff = transform.position - SquadController.Instance.unit[i].transform.position;
						diff.y = 0;

						if (diff.sqrMagnitude < explotionRadius * explotionRadius)
						{
							SquadController.Instance.unit[i].Explode ();
						}
					}
				}
			}
		}

		// Turning off the component stops Update, and turning off the collider stops further
		// contacts.
		enabled = false;
		body.SetActive (false);
		trail.SetActive (false);
		GetComponent<Collider> ().enabled = false;

		explosion.SetActive (true);

		// The three-second delay lets the explosion effect play before Disable returns the object
		// to the pool.
		Invoke ("Disable", 3);
	}
}
