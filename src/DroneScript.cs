/*
 * A networked drone that follows its owner's tank. The medic type orbits the tank and heals it
 * periodically; the suicide type orbits until the owner dies, then chases a tank chosen by id and
 * explodes on contact. Awake reads the owner from the photon owner id, a start time from
 * instantiation data index 1 and attack from the catalog, and FindOwner polls the tank list every
 * 0.3 s until that id appears. Actions go through the DroneAction RPC so every client runs them,
 * but only the owning client sends those RPCs and deals explosion damage. Die shows the death
 * effect and, 3 s later, Disable hides the drone and removes it.
 */
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

public class DroneScript : Photon.MonoBehaviour
{
	[Header("Drone Script")]
	public Tech type;

	[SerializeField]
	private GameObject body;
	[SerializeField]
	private GameObject effect;
	[SerializeField]
	private GameObject death;
	[SerializeField]
	private GameObject stunEffect;
	[SerializeField]
	private float orbitSpeed = 10;
	[SerializeField]
	private float lerpSpeed = 10;
	[SerializeField]
	private float orbitDistance = 1.5f;
	[SerializeField]
	private float chaseSpeed = 4;
	[SerializeField]
	private float explosionRadius = 2;

	[HideInInspector]
	public ObscuredBool dead = false;
	[HideInInspector]
	public int owner = 250;

	private NetworkTank follow;
	private float orbitAngle;
	private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt attack;
	private ObscuredFloat medicTimer = 1;
	private bool searching;
	/// <summary>
	/// A shared network-time origin, so every client computes the same orbit angle.
	/// </summary>
	private double startTime;
	private NetworkTank target;
	private Transform _transform;
	private WeaponType wType;
	/// <summary>
	/// Tracks the owner's death so the collision ignore can be reapplied once the owner is alive
	/// again.
	/// </summary>
	private bool wasDead;

	private void Awake()
	{
		_transform = transform;
		owner = (byte)photonView.ownerId;

		GamePool.Instance.superWeapons.Add(gameObject);

		// Index 1 must hold a boxed double for this cast.
		startTime = (double)photonView.instantiationData[1];
		attack = Catalog.Instance.GetTech((int)type).attack;

		StartCoroutine(FindOwner());

		switch (type)
		{
			case Tech.droneSuicide:
				wType = WeaponType.droneSuicide;
				break;
		}

		// The collider stays off until a suicide drone gets a target in DroneAction.
		if (GetComponent<Collider>())
			GetComponent<Collider>().enabled = false;
	}

	private void Update()
	{
		if (dead || NetworkManager.matchOver)
			return;

		if (follow == null)
		{
			// With no owner found, the drone drifts toward (70, 70, 70).
			_transform.position = Vector3.Lerp(_transform.position, Vector3.one * 70, Time.deltaTime * lerpSpeed);

			if (follow == null && !searching)
				StartCoroutine(FindOwner());
			return;
		}

		if (follow.dead)
			wasDead = true;
		else if (wasDead)
		{
			wasDead = false;
			// Reapplies the collision ignore once the owner is alive again.
			IgnorePlayerCollider();
		}

		if (follow.gameObject.layer != gameObject.layer)
		{
			gameObject.layer = follow.gameObject.layer;
		}
		
		switch(type)
		{
			case Tech.droneMedic:
				MedicUpdate();
				break;
			case Tech.droneSuicide:
				SuicideUpdate();
				break;
		}
	}

	private void OnDestroy()
	{
		GamePool.Instance.superWeapons.Remove(gameObject);
	}

	private void OnCollisionEnter(Collision coll)
	{
		if (!dead && coll.gameObject.CompareTag("tank") && photonView.isMine)
		{
			NetworkTank nt = coll.transform.GetComponent<NetworkTank>();

			// Only on the owning client, and never for dead tanks or its own player tank; action 1
			// makes every client explode the drone.
			if (nt && !nt.dead && !nt.IsMineAndNotNpc)
				photonView.RPC("DroneAction", PhotonTargets.All, (byte)1, byte.MinValue);
		}
	}

	private IEnumerator FindOwner()
	{
		searching = true;
		while (true)
		{
			for (int i = 0; i < GamePool.Instance.networkTank.Count; i++)
			{
				if (GamePool.Instance.networkTank[i].MyId() == owner)
				{
					follow = GamePool.Instance.networkTank[i];
					searching = false;
					IgnorePlayerCollider();
					// Ends the search; clearing searching lets Update restart it if follow is lost
					// later.
					yield break;
				}
			}

			yield return new WaitForSeconds(0.3f);
		}
	}

	private void IgnorePlayerCollider()
	{
		Physics.IgnoreCollision(GetComponent<Collider>(), follow.GetComponent<Collider>());
	}

	private void MedicUpdate()
	{
		Orbit(true);

		if (follow.dead)
		{
			Die();
			return;
		}
		
		// Heals at most once every 1.5 s, and only while the owner is below full health.
		if (photonView.isMine && medicTimer > 1.5f && !follow.dead && follow.HpPercent < 1f)
		{
			medicTimer = 0;
			photonView.RPC("DroneAction", PhotonTargets.All, (byte)0, byte.MinValue);
		}
		medicTimer += Time.deltaTime;
	}

	private void SuicideUpdate()
	{
		if (!target)
		{
			// The owner died with no target yet, so the drone picks KillMessage.lastKiller as its
			// target id.
			if (follow && follow.dead && photonView.isMine && target == null)
				photonView.RPC("DroneAction", PhotonTargets.All, (byte)0, (byte)KillMessage.lastKiller);
			
			Orbit();
			return;
		}

		if (!target.dead)
		{
			Vector3 targetPos = target.transform.position - _transform.position;
			targetPos.Normalize();

			_transform.forward = Vector3.Slerp(_transform.forward, targetPos, Time.deltaTime * lerpSpeed);
			// Moves chaseSpeed units per second toward the target while turning smoothly to face
			// it.
			_transform.position += targetPos * chaseSpeed * Time.deltaTime;
		}
		else
		{
			Die();
			target = null;
		}
	}

	private void Orbit(bool steering = false)
	{
		// Elapsed network time times orbitSpeed, used as radians: 2 s at speed 10 gives 20 rad;
		// the point sits 0.5 above the owner at orbitDistance.
		orbitAngle = (float)(PhotonNetwork.time - startTime) * orbitSpeed;

		_transform.position = Vector3.Lerp(_transform.position, follow.transform.position + new Vector3(Mathf.Cos(orbitAngle) * orbitDistance, 0.5f, Mathf.Sin(orbitAngle) * orbitDistance),
			Time.deltaTime * lerpSpeed);

		if (steering)
			_transform.forward = new Vector3(-Mathf.Cos(orbitAngle), 0, -Mathf.Sin(orbitAngle));
	}

	private void Explode()
	{
		// Only the owner's client deals damage, but every client that explodes the drone runs Die.
		if (photonView.isMine)
		{
			Vector3 vec;
			for (int i = 0; i < GamePool.Instance.vehicles.Count; i++)
			{
				if (GamePool.Instance.vehicles[i])
				{
					vec = _transform.position - GamePool.Instance.vehicles[i].transform.position;
					vec.y = 0;
					// Flat distance compared squared: radius 2 covers points under 4.
					if (vec.sqrMagnitude < explosionRadius * explosionRadius)
					{
						NetworkTank nt = GamePool.Instance.vehicles[i].GetComponent<NetworkTank>();

						if (!nt.dead && !nt.IsMineAndNotNpc)
							nt.photonView.RPC("AddDamage", PhotonTargets.All, (short)-(int)attack, (byte)owner, (byte)wType, Utils.ByteAngle(nt.transform.position, transform.position));
					}
				}
			}
			for (int i = 0; i < GamePool.Instance.barrels.Count; i++)
			{
				if (GamePool.Instance.barrels[i])
				{
					vec = transform.position - GamePool.Instance.barrels[i].transform.position;
					vec.y = 0;
					if (vec.sqrMagnitude < explosionRadius * explosionRadius)
					{
						GamePool.Instance.barrels[i].GetComponent<BarrelScript>().photonView.RPC("Explode", PhotonTargets.All, (byte)owner, false);
					}
				}
			}
			for (int i = 0; i < GamePool.Instance.superWeapons.Count; i++)
			{
				if (GamePool.Instance.superWeapons[i])
				{
					vec = _transform.position - GamePool.Instance.superWeapons[i].transform.position;
					vec.y = 0;
					if (vec.sqrMagnitude < explosionRadius * explosionRadius)
					{
						switch (GamePool.Instance.superWeapons[i].tag)
						{
							case "monster":
								GamePool.Instance.superWeapons[i].GetPhotonView().RPC("AddMonsterDamage", PhotonTargets.All, (short)-(int)attack, (byte)owner, (byte)wType);
								break;
							case "defenseturret":
								// AddTurretDamage reads this negative value as a percentage of the
								// turret's max hp.
								GamePool.Instance.superWeapons[i].GetPhotonView().RPC("AddTurretDamage", PhotonTargets.All, (short)-(int)attack, (byte)owner, (byte)wType);
								break;
							case "drone":
								GamePool.Instance.superWeapons[i].GetPhotonView().RPC("AddDroneDamage", PhotonTargets.All, (short)-(int)attack, (byte)owner);
								break;
						}
					}
				}
			}
		}

		Die();
	}

	private void Die()
	{
		SoundManager.Instance.Play3D(SoundName.generic_explotion, _transform.position);
		if (death)
			death.SetActive(true);
		if (body)
			body.SetActive(false);
		if (effect)
			effect.SetActive(false);
		dead = true;

		if (photonView.isMine)
			WeaponButtons.Instance.defensiveBlock = false;

		// Leaves 3 seconds for the death effect before the drone is hidden.
		Invoke("Disable", 3);
	}

	private void Disable()
	{
		gameObject.SetActive(false);

		// Every client hides the drone; only the owner network-destroys it.
		if (photonView.isMine)
		{
			PhotonNetwork.Destroy(gameObject);
		}
	}

	[PunRPC]
	private void DroneAction(byte action, byte extra)
	{
		switch (type)
		{
			case Tech.droneMedic:
				if (effect)
					effect.SetActive(true);
				if (follow)
					follow.MedKitHeal((short)-(int)attack);
				break;
			case Tech.droneSuicide:
				switch (action)
				{
					case 0:
						// Action 0: extra is the id of the tank to chase.
						for (int i = 0; i < GamePool.Instance.networkTank.Count; i++)
						{
							if (GamePool.Instance.networkTank[i].MyId() == extra)
							{
								if (body)
									body.SetActive(false);
								if (effect)
									effect.SetActive(true);
								target = GamePool.Instance.networkTank[i];
								break;
							}
						}

						// With no matching tank, or when the owner's own player tank is the target
						// on the owner's client, the drone dies instead of chasing.
						if (target == null || (target.IsMineAndNotNpc && photonView.isMine))
						{
							Die();
							return;
						}
						else
							GetComponent<Collider>().enabled = true;
						
						break;
					case 1:
						Explode();
						break;
				}

				break;
		}
	}

	[PunRPC]
	private void AddDroneDamage(short bulletDamage, byte shooterId)
	{
	}

	[PunRPC]
	private void UpdateHpPosition(short hp, byte playerId)
	{
	}
}
