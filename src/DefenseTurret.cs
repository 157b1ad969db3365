/*
 * A networked defense turret whose owner comes from the first instantiation byte and whose stats
 * come from its catalog tech entry, passed through VehicleUpgradeTransform. It stays in state 0
 * until deployListener reports deployment. After that the owning client checks targets once per
 * second in Start: it fires, holds fire or drops the target, and destroys the turret after
 * lifeTime. Each frame the owner turns the turret toward its target, while other clients rebuild
 * the turret's yaw from timestamped samples buffered in OnPhotonSerializeView. AddTurretDamage
 * picks damage state 1–3 by hp fraction or plays death state 4 and schedules destruction; UpdateHp
 * brings late joiners up to date.
 */
using UnityEngine;
using System.Collections;

public class DefenseTurret : Photon.MonoBehaviour
{
	[SerializeField]
	private Tech techType;
	[SerializeField, Header("Defense Turret")]
	private int hp = 100;
	[SerializeField]
	private float lifeTime = 30;
	/// <summary>
	/// Indexed by activeState: 0 deploying, 1 to 3 by damage, 4 dying when five entries exist.
	/// </summary>
	[SerializeField]
	private GameObject[] states;
	[SerializeField]
	private float visionRange = 10;
	[SerializeField]
	private TurretDeployListener deployListener;
	[SerializeField]
	private float lerpSpeed = 3;

	/// <summary>
	/// Remote clients render the yaw this far behind PhotonNetwork.time.
	/// </summary>
	private double m_InterpolationBackTime = 0.01;
	/// <summary>
	/// Once the newest sample is older than this, remote rotation stops changing.
	/// </summary>
	private double m_ExtrapolationLimit = 0.5;
	/// <summary>
	/// Newest sample at index 0; at most 20 are kept.
	/// </summary>
	State[] m_BufferedState = new State[20];
	private Transform target;
	[HideInInspector]
	public int owner;
	private int m_TimestampCount;
	/// <summary>
	/// The target is dropped after 4 seconds without line of sight.
	/// </summary>
	private float lastTimeSeeTarget;
	private int activeState;
	private LifeBar myLifeBar;
	private SuperWeaponMachineGun machineGun;
	private int maxHp = 100;
	public UIStats stats;
	[HideInInspector]
	public bool dead = false;

	struct State
	{
		internal double timestamp;
		internal float rot;
	}
	
	private void Awake()
	{
		machineGun = GetComponent<SuperWeaponMachineGun>();
		owner = (byte) photonView.instantiationData[0];
		ActiveState(0);
		GamePool.Instance.superWeapons.Add(gameObject);

		TechData data = Catalog.Instance.GetTech((int)techType);
		stats.attack = data.attack;
		stats.armor = data.armor;
		stats.fireSpeed = data.fireSpeed;
		stats.movement = data.movement;
		// Truncated to whole seconds.
		lifeTime = (int)data.lifeTime;

		VehicleStat fixedStats = VehicleUpgradeTransform.Instance.GetTransformedStats(stats);
		hp = (int) fixedStats.hp;
		maxHp = hp;

		if (NetworkRoomManager.matchInfo.ContainsKey(owner))
		{
			// Claims the first life bar with no player; if none is free, the turret has no bar and
			// hp changes skip it.
			for (int i = 0; i < GamePool.Instance.lifeBars.Length; i++)
			{
				LifeBar bar = GamePool.Instance.lifeBars[i];
				if (bar.player == null)
				{
					myLifeBar = bar;
					break;
				}
			}
			
			if (myLifeBar)
			{
				myLifeBar.player = transform;
				myLifeBar.SetPosition(transform.position, NetworkRoomManager.matchInfo[owner].countryCode, NetworkRoomManager.matchInfo[owner].name, NetworkRoomManager.matchInfo[owner].legionName, maxHp, NetworkRoomManager.matchInfo[owner].team, false, 0.07692f, null);
				myLifeBar.gameObject.SetActive(true);
			}
		}

		machineGun.weaponShootLayers = GameParams.Instance.groundShootMask;

		GetComponentInChildren<SuperWeaponMachineGunCollision>(true).SetCollisionLayer();



		
		machineGun.weaponBase = (WeaponType)(int)data.baseWeapon;
		machineGun.damagePercent = (short)-stats.attack;

		machineGun.Setup(stats);

		machineGun.owner = owner;
	}

	void OnDestroy()
	{
		GamePool.Instance.superWeapons.Remove(gameObject);
	}

	private IEnumerator Start()
	{
		float startTime = Time.time;

		while (true)
		{
			// One tick per second, so targeting and firing react with up to a second's delay.
			yield return new WaitForSeconds(1);
			// if I am the sacred owner and I am still deploying, I look for the target
			if (photonView.isMine && activeState != 0)
			{
				// Measured from Start; the destroy is issued, but the rest of this tick still
				// runs.
				if (Time.time - startTime > lifeTime)
				{
					PhotonNetwork.Destroy(gameObject);
				}

				if (target != null)
				{
					bool raycast = RayCastOtherPlayer(target);
					float sqrDist = (target.position - transform.position).sqrMagnitude;
					if (raycast)
						lastTimeSeeTarget = Time.time;

					if (raycast && sqrDist < visionRange * visionRange)
					{
						machineGun.Shoot();
					}
					else
					{
						// Drops the target when it is dead, beyond visionRange + 3 (13 with the
						// default 10), or unseen for over 4 s; otherwise it keeps the target and
						// only holds fire, so a target at 11 units is not lost and reacquired
						// every tick.
						if (target.GetComponent<NetworkTank>().dead || sqrDist > (visionRange + 3) * (visionRange + 3) || Time.time - lastTimeSeeTarget > 4)
						{
							target = null;
							machineGun.StopShooting();
						}
						else
						{
							machineGun.StopShooting();
						}
					}
				}
				else
				{
					this.target = RayCastOtherPlayers();

					if (target != null)
						lastTimeSeeTarget = Time.time;
				}
			}

			// Runs on every client, so each one leaves the deploy state when its own listener
			// reports deployment.
			if (activeState == 0 && deployListener.deployed)
			{
				ActiveState(1);
			}
		}
	}
	
	private void Update ()
	{
		if (activeState == 0)
		{
			return;
		}

		if (photonView.isMine)
		{
			if (target != null)
			{
				Vector3 diff = target.position - machineGun.turret.position;
	            // Skips targets within 0.1 units, where the direction is undefined.
	            if (diff.sqrMagnitude > 0.01f)
	            {
	                diff.Normalize();
					// Turns on yaw only, easing by lerpSpeed times the frame time.
					machineGun.turret.rotation = Quaternion.Lerp(machineGun.turret.rotation,
						Quaternion.Euler(0, Quaternion.LookRotation(diff).eulerAngles.y, 0), Time.deltaTime * lerpSpeed);
				}
			}
		}
		else
		{
			double interpolationTime = PhotonNetwork.time - m_InterpolationBackTime;

			// The newest sample is ahead of render time: find the first sample at or before it
			// (lhs) and blend toward the next newer one (rhs). E.g. lhs at 10.00, rhs at 10.10 and
			// render time 10.05 give t = 0.5. If none is old enough, the oldest kept sample is
			// used.
			if (m_BufferedState[0].timestamp > interpolationTime)
			{
				for (int i = 0; i < m_TimestampCount; i++)
				{
					if (m_BufferedState[i].timestamp <= interpolationTime || i == m_TimestampCount - 1)
					{
						State rhs = m_BufferedState[Mathf.Max(i - 1, 0)];
						State lhs = m_BufferedState[i];

						double length = rhs.timestamp - lhs.timestamp;
						float t = 0.0F;

						// When both samples are the same entry (i = 0), the length is zero and t
						// stays 0.
						if (length > 0.0001)
							t = (float) ((interpolationTime - lhs.timestamp) / length);

						machineGun.turret.rotation = Quaternion.Slerp(Quaternion.Euler(0, lhs.rot, 0), Quaternion.Euler(0, rhs.rot, 0), t);
						return;
					}
				}
			}
			else
			{
				// Every sample is older than render time: ease toward the latest yaw at rate 9 per
				// second, but only within the extrapolation limit.
				State latest = m_BufferedState[0];
            
				float extrapolationLength = (float)(interpolationTime - latest.timestamp);

				if (extrapolationLength < m_ExtrapolationLimit)
				{
					machineGun.turret.rotation = Quaternion.Slerp(machineGun.turret.rotation, Quaternion.Euler(0, latest.rot, 0), Time.deltaTime*9f);
				}
			}
		}
	}
	
	private IEnumerator WaitAndDestroy()
	{
		yield return null;
		// State 4 is only set when five states exist, so only then is the deploy listener hidden.
		if (activeState == 4)
		{
			deployListener.gameObject.SetActive(false);
		}

		// so death animation can play out
		yield return new WaitForSeconds(7);
		// Only the owner may network-destroy; other clients wait for that.
		if (photonView.isMine)
		{
			PhotonNetwork.Destroy(gameObject);
		}
	}

	private void ActiveState(int num)
	{
		activeState = num;
		for (int i = 0; i < states.Length; i++)
		{
			// Leaves only the object at index num active; a num outside the array leaves all of
			// them off.
			if (states[i].activeSelf && i != num)
			{
				states[i].SetActive(false);
			}
			else if (!states[i].activeSelf && i == num)
			{
				states[i].SetActive(true);
			}
		}
	}

	private Transform RayCastOtherPlayers()
	{
		Transform ret;
		NetworkTank nt;
		int playerId;

		for (int i = 0; i < GamePool.Instance.vehicles.Count; i++)
		{
			ret = GamePool.Instance.vehicles[i].transform;

			if ((ret.position - transform.position).sqrMagnitude < visionRange * visionRange)
			{
				nt = ret.GetComponent<NetworkTank>();
				// NPC tanks are identified by npcId, player tanks by the Photon owner id.
				playerId = nt.tankController.npc ? nt.npcId : nt.photonView.ownerId;
				// Skips the owner and the owner's team; returns the first eligible vehicle in pool
				// order, not the closest.
				if (!NetworkRoomManager.Instance.SameTeam(playerId, owner) && playerId != owner && RayCastOtherPlayer(ret))
					return ret;
			}
		}
		
		return null;
	}
	
	private bool RayCastOtherPlayer(Transform t)
	{
		RaycastHit hit;

		if (t == null || t == transform)
			return false;
		
		Vector3 originPos = machineGun.transform.position;
		// Both ends sit at height 0.25, so the check is flat; it succeeds only if the first
		// collider on the mask is the target itself.
		originPos.y = 0.25f;
		Vector3 targetPos = new Vector3(t.position.x, originPos.y, t.position.z);

		if (Physics.Linecast(originPos, targetPos, out hit, GameParams.Instance.groundShootMask.value))
		{
			if (hit.collider.transform == t)
			{
				return true;
			}
		}

		return false;
	}

	[PunRPC]
	private void AddTurretDamage(short bulletDamage, byte shooterId, byte weapon)
	{
		// Ignores hits while deploying or already dead, so the death branch runs once.
		if (hp <= 0 || activeState == 0)
			return;

		if (bulletDamage < 0)
			bulletDamage = (short)((maxHp * (float)bulletDamage) / -100);

		hp -= bulletDamage;
		if (myLifeBar)
			myLifeBar.Hp = hp;
		if (hp <= 0)
		{
			// Every client runs this RPC, but only the shooter's client adds the cash.
			if (shooterId == PhotonNetwork.player.ID)
			{
				CashCounter.Instance.Add(100);
			}
			NetworkRoomManager.Instance.SupportDestroy(shooterId, weapon, machineGun.weaponName);

			if (states.Length == 5)
			{
				ActiveState(4);
			}

			machineGun.enabled = false;

			StartCoroutine(WaitAndDestroy());

			if (myLifeBar)
			{
				myLifeBar.player = null;
			}
			dead = true;
		}
		else
		{
			float hpPerc = (float) hp / (float) maxHp;

			// E.g. hp 60 of 100 gives 0.6 and state 2; hp 30 gives 0.3 and state 3.
			if (hpPerc >= 0.66f)
			{
				ActiveState(1);
			}
			else if (hpPerc < 0.66f && hpPerc >= 0.33f)
			{
				ActiveState(2);
			}
			else
			{
				ActiveState(3);
			}
		}
	}

	[PunRPC]
	private void UpdateHp(int health, byte state)
	{
		hp = health;

		if (myLifeBar)
			myLifeBar.Hp = hp;
		
		ActiveState(state);
	}
	
	void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
	{
		// While the turret object is inactive, nothing is written or read on either side.
		if (!machineGun.turret.gameObject.activeSelf)
			return;
		
		if (stream.isWriting)
		{
			float turretRot = machineGun.turret.rotation.eulerAngles.y;

			stream.Serialize(ref turretRot);
		}
		else
		{
			float turretRot = 0;

			stream.Serialize(ref turretRot);

			//shift buffer
			for (int i = m_BufferedState.Length - 1; i >= 1; i--)
			{
				m_BufferedState[i] = m_BufferedState[i - 1];
			}
			
			//save
			State state;
			state.timestamp = info.timestamp;
			state.rot = turretRot;
			m_BufferedState[0] = state;

			m_TimestampCount = Mathf.Min(m_TimestampCount + 1, m_BufferedState.Length);

			for (int i = 0; i < m_TimestampCount - 1; i++)
			{
				if (m_BufferedState[i].timestamp < m_BufferedState[i + 1].timestamp)
				{
					
				}
			}
		}
	}

	private void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
	{
		if (photonView.isMine)
		{
			if (string.IsNullOrEmpty(newPlayer.NickName))
				return;
			// Sent only to the newcomer, and only if it has a nickname, so it gets the hp and
			// state it missed.
			photonView.RPC("UpdateHp", newPlayer, hp, (byte)activeState);
		}
	}
}
