/*
 * A networked NPC monster that drives a NavMeshAgent, chooses targets, attacks with a gun or with
 * animations, takes damage through RPCs and dies when its lifetime or hp runs out. The owning
 * client (photonView.isMine) runs navigation and the AI coroutines. Other clients disable the
 * agent and place the monster from states buffered in OnPhotonSerializeView. NPCRandomMovement
 * patrols until RayCastOtherPlayers finds a target, then hands control to ChaseAndAttack, which
 * hands it back when the target is lost. Both use GoToPoint, which sets goinToPoint,
 * positionTarget and targetType; Update reads these to decide when to stop.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.AI;
using Photon;
using CodeStage.AntiCheat.ObscuredTypes;
[RequireComponent( typeof( NavMeshAgent ) )]
public class NPCMonster : Photon.MonoBehaviour {

	[Header("NPC Monster")]
	[SerializeField] Tech techType;
	public UIStats stats;
	
	public VehicleType vehicleType = VehicleType.water;
	
	[SerializeField] bool amphibian = true;
	[SerializeField] bool hasTurret = true;
	[SerializeField] float visionRange = 7;
	[SerializeField] ObscuredFloat lifeTime = 10;
	[HideInInspector] public Transform targetPlayer;
	[HideInInspector] public int owner;
	[HideInInspector] public bool dead;
	 /// <summary>
	 /// Number of valid entries in m_BufferedState, capped at the buffer length of 20.
	 /// </summary>
	 int m_TimestampCount;
	/// <summary>
	/// Remote copies render 0.01 s behind network time, and extrapolate only while the newest state
	/// is under 0.5 s old.
	/// </summary>
	double m_InterpolationBackTime = 0.01, m_ExtrapolationLimit = 0.5;
	/// <summary>
	/// Newest state is at index 0; each received packet shifts the older ones up by one.
	/// </summary>
	State[] m_BufferedState = new State[20];
	 NavMeshAgent navAgent;
	/// <summary>
	/// NavMesh-sampled destination set by GoToPoint; Update measures arrival against it.
	/// </summary>
	Vector3 positionTarget;
	/// <summary>
	/// True while the agent is heading to positionTarget; Update skips arrival and walk-animation
	/// logic when false.
	/// </summary>
	bool goinToPoint;
	/// <summary>
	/// Starts far off so the first stuck test in NPCRandomMovement does not fire unless the monster
	/// spawns near that point.
	/// </summary>
	Vector3 lastPos = Vector3.right * 100;
	bool stuck;
	Rigidbody rig;
	[SerializeField] bool shootWithAnim = true;
	[SerializeField] public BossAnim anim;
	float turretRotationSpeed;
	float startAttackDelay;
	float attackLoopDelay;
	float movementLoopDelay;
	/// <summary>
	/// Lowers the linecast height in RayCastOtherPlayer and picks the under-bridge shoot mask.
	/// </summary>
	bool underBridge;

	[Header("Melee")]
	public ObscuredFloat meleeRadius = 2;
	public ObscuredFloat meleeMult = 0.3f;
	/// <summary>
	/// -1 means no favourite; SetFavEnemy ignores a repeat of the current id.
	/// </summary>
	int favEnemyId = -1;
	TargetType targetType = TargetType.random;
	public Transform meleeCenter;

	 SuperWeaponMachineGun machineGun;
	 float movementSpeed = 2;
	ObscuredInt hp = 200;

	ObscuredInt maxHp = 200;

	LifeBar myLifeBar;
	Transform _transform;
	 /// <summary>
	 /// Fixed height at which remote copies place the monster; Awake and ChangeMonsterType set it
	 /// from vehicleType.
	 /// </summary>
	 float yPos = 1;
	void Awake(){
		_transform = transform;
		// Expects a boxed byte at index 0 of the instantiation data.
		owner = (byte)photonView.instantiationData[0];
		GamePool.Instance.superWeapons.Add(gameObject);
		machineGun = GetComponent<SuperWeaponMachineGun>();
		TechData data = Catalog.Instance.GetTech((int) techType);
		stats.attack = data.attack;
		// Kaiju-owned monsters read armor from a boxed int at index 1 and live 300 s instead of
		// the catalog lifetime.
		if(owner == Const.KaijuId){
			stats.armor = (int)photonView.instantiationData[1];
			lifeTime = 300;
		}else{
		stats.armor = data.armor;
			lifeTime = data.lifeTime; 
		}
		stats.fireSpeed = data.fireSpeed;
		stats.movement = data.movement;
		// Stores the attack negated; AddMonsterDamage reads negative amounts as a percentage of
		// maxHp.
		machineGun.damagePercent = (short)( - (int)data.attack);
		VehicleStat stat = VehicleUpgradeTransform.Instance.GetTransformedStats(stats);
		hp = (int)(float)stat.hp;
		maxHp = hp;
		movementSpeed = stat.speed;
		machineGun.weaponBase = (WeaponType)(int) data.baseWeapon;
		machineGun.owner = owner;
		machineGun.shootWithAnim = shootWithAnim;
		machineGun.Setup(stats);
		rig = GetComponent<Rigidbody>();
		navAgent = GetComponent<NavMeshAgent>();
		navAgent.speed = movementSpeed;
		navAgent.acceleration = 10;
		navAgent.angularSpeed = 240;
		navAgent.autoTraverseOffMeshLink = false;
		navAgent.autoRepath = true;
		// Area masks are 1 for ground, 8 for water and 16 for sky; sky keeps the default yPos of
		// 1.
		switch (vehicleType)
		{
			case VehicleType.ground:
				navAgent.areaMask = 1;
				yPos = 0;
				break;
			case VehicleType.water:
				navAgent.areaMask = 8;
				yPos = -0.5f;
				break;
			case VehicleType.sky:
				navAgent.areaMask = 16;
				break;
		}
		SetShootLayers();
		
		// 41 covers the ground (1) and water (8) bits plus bit 32, so amphibians can path across
		// both.
		if(amphibian){
			navAgent.areaMask = 41;
		}
		// Remote copies never path; Update moves them from the network buffer instead.
		if(!photonView.isMine){
			navAgent.enabled = false;
		}
		SetSkill();
		if(anim){
			anim.MeleeAttack += MeleeAttack;
		}
		StartCoroutine(WaitForMatchInfo());
	}
	void Start(){
		// The owning client of a Kaiju monster registers it as a player in the room on every
		// client.
		if(owner == Const.KaijuId){
			if(photonView.isMine){
				NetworkRoomManager.Instance.photonView.RPC("AddPlayer", PhotonTargets.All, Const.KaijuId, "JP", (byte)0, (byte)1);
			}
		}
		// Lets an amphibian spawned on water or land switch to the matching type at once.
		CheckType();
	}
	void OnDestroy(){
		if(anim){
			anim.MeleeAttack -= MeleeAttack;
		}
		GamePool.Instance.superWeapons.Remove(gameObject);
	}
	void OnEnable(){
		// Each enable restarts patrolling with the stuck and moving flags cleared.
		StartCoroutine(NPCRandomMovement());
		stuck = false;
		goinToPoint = false;
	}
	void OnDisable(){
		// Stops both AI loops and clears the target, so re-enabling starts cleanly from patrol.
		StopAllCoroutines();
		targetPlayer = null;
		favEnemyId = -1;
	}
	void Update(){
		// When the match ends, the owner stops the agent, physics is frozen and the component
		// turns itself off.
		if(NetworkManager.matchOver){
			if(goinToPoint){
				if(photonView.isMine){
					goinToPoint = false;
					navAgent.Stop();
				}
			}
			rig.isKinematic = true;
			StopAllCoroutines();
			enabled = false;
			return;
		}
		// Every client counts the lifetime down and calls Die locally when it reaches zero.
		lifeTime = lifeTime - Time.deltaTime;
		if(lifeTime <= 0){
			Die();
			return;
		}
		if (!photonView.isMine) {
			double interpolationTime = PhotonNetwork.time - m_InterpolationBackTime;
			// Newest state is ahead of the render time, so interpolate between the two buffered
			// states that bracket it.
			if (m_BufferedState[0].timestamp > interpolationTime) {
				for (int i = 0; i < m_TimestampCount; i++)
				{
					// Scans from newest to oldest for the first state at or before the render
					// time, or takes the oldest. Example: index 0 at 10.10 and index 1 at 10.00
					// with render time 10.05 gives lhs 10.00, rhs 10.10 and t 0.5.
					if (m_BufferedState[i].timestamp <= interpolationTime || i == m_TimestampCount - 1)
					{
						State rhs = this.m_BufferedState[Mathf.Max(i - 1, 0)];
						State lhs = this.m_BufferedState[i];
						double length = rhs.timestamp - lhs.timestamp;
						float t = 0.0f;
						// With a single buffered state rhs equals lhs; the zero length leaves t at
						// 0 and avoids dividing by zero.
						if (length > 0.0001)
						{
							t = (float)((interpolationTime - lhs.timestamp) / length);
						}
						// Stored pos holds world x and z; height comes from yPos.
						this._transform.position = Vector3.Lerp(new Vector3(lhs.pos.x,yPos,lhs.pos.y), new Vector3(rhs.pos.x,yPos,rhs.pos.y), t);
						this._transform.rotation = Quaternion.Slerp(Quaternion.Euler(0, lhs.rot, 0), Quaternion.Euler(0, rhs.rot, 0), t);
						this.machineGun.turret.rotation = Quaternion.Slerp(Quaternion.Euler(0, lhs.tRot, 0), Quaternion.Euler(0, rhs.tRot, 0), t);
						break;
					}
				}
			}else{
				// Render time is past the newest state, so ease toward it, projected along its
				// estimated velocity.
				State latest = m_BufferedState[0];	
				float extrapolationLength = (float)(interpolationTime - latest.timestamp);
				// Beyond 0.5 s without an update the transform is left where it is.
				if(extrapolationLength < m_ExtrapolationLimit){
					_transform.position = Vector3.Lerp(_transform.position, new Vector3(latest.pos.x, yPos, latest.pos.y) + (latest.vel * extrapolationLength), Time.deltaTime * 9);
					_transform.rotation = Quaternion.Slerp(_transform.rotation, Quaternion.Euler(0, latest.rot, 0), Time.deltaTime *9);
					machineGun.turret.rotation = Quaternion.Slerp( machineGun.turret.rotation, Quaternion.Euler(0, latest.tRot, 0), Time.deltaTime * 9);
				}
			}
		}else{
			// The owner pins the agent's height to 0, -0.5 or 0.5 by vehicle type.
			Vector3 currentNavPosition = navAgent.nextPosition; 
			switch (vehicleType)
			{
				case VehicleType.ground:
					currentNavPosition.y = 0;
					break;
				case VehicleType.water:
					currentNavPosition.y = -0.5f;
					break;
				case VehicleType.sky:
					currentNavPosition.y = 0.5f;
					break;
			}
			navAgent.nextPosition = currentNavPosition;
			// Clearing rigidbody motion keeps physics from pushing the body away from the agent.
			rig.velocity = Vector3.zero;
			rig.angularVelocity = Vector3.zero;
			if(targetPlayer != null){
				if(hasTurret){
					Vector3 targetDir = (targetPlayer.position - machineGun.turret.position);
					targetDir.y = 0;
					// Skips turning when the target is within 0.1 units horizontally, where the
					// direction is undefined.
					if(targetDir.sqrMagnitude > 0.01f){
						machineGun.turret.forward = Vector3.Slerp(machineGun.turret.forward, targetDir.normalized, Time.deltaTime * turretRotationSpeed);
					}
				}else{
					// Without a turret the whole body turns, but only while standing still and not
					// shooting.
					if(!goinToPoint){
						if(machineGun && !machineGun.shooting){
							Vector3 targetDir = (targetPlayer.position - _transform.position);
							targetDir.y = 0;
							if(targetDir.sqrMagnitude > 0.01f){
								_transform.forward = Vector3.Slerp(_transform.forward, targetDir.normalized, Time.deltaTime * turretRotationSpeed);
								_transform.rotation = Quaternion.Lerp(_transform.rotation, Quaternion.Euler(0,Quaternion.LookRotation(targetDir).eulerAngles.y,0), Time.deltaTime * turretRotationSpeed);
							}
						}
					}
				}
			}
			if(shootWithAnim){
				// Animation-driven shooters stop walking as soon as they start shooting.
				if(machineGun && machineGun.shooting && goinToPoint){
					navAgent.Stop();
					goinToPoint = false;
				}
			}
			
			if(!goinToPoint){
				return;
			}
			// Sends state 1 to all clients once the agent is actually moving and the walk
			// animation is not already playing.
			if(anim && anim.currentAnim != BossAnimState.walk){
				if(navAgent.velocity.sqrMagnitude > 0){
					photonView.RPC("AnimateMonster", PhotonTargets.All, (byte)1);
				}
			}
			switch (targetType)
			{
				case TargetType.pickup:
				case TargetType.random:
					// Patrol and pickup moves end within 2 units (squared distance under 4).
					if((positionTarget - _transform.position).sqrMagnitude < 4){
						navAgent.Stop();
						goinToPoint = false;
						if(anim){
							photonView.RPC("AnimateMonster", PhotonTargets.All, (byte)0);
						}
					}
					break;
				case TargetType.tank:
					// Chase moves compare with the squared range; visionRange 7 gives 49, so the
					// monster stops within 7 units.
					if((positionTarget - _transform.position).sqrMagnitude < GetRange(true)){
						navAgent.Stop();
						goinToPoint = false;
						if(anim){
							photonView.RPC("AnimateMonster", PhotonTargets.All, (byte)0);
						}
					}
					break;
			}

		}
	}
	void OnTriggerEnter(Collider coll){
		if(coll.CompareTag("underBridge")){
			UnderBridge();
		}
		// Amphibians re-check their type on ramps; other monsters make the ramp solid so they
		// cannot climb it.
		if(coll.CompareTag("rampl")){
			if(photonView.isMine){
				if(amphibian){
					CheckType();
				}else{
					coll.isTrigger = false;
				}
			}
		}
	}
	void OnCollisionEnter(Collision coll){
		// An amphibian that hits a solid ramp turns it back into a trigger so it can pass.
		if(coll.gameObject.CompareTag("rampl")){
			if(photonView.isMine){
				if(amphibian){
					coll.collider.isTrigger = true;
				}
			}
		}
		if(coll.gameObject.CompareTag("tank")){
			if(anim){
				// Bumping a tank sends state 7, the same value ChaseAndAttack sends in melee
				// range.
				photonView.RPC("AnimateMonster", PhotonTargets.All, (byte)7);
			}
		}
	}
	void OnTriggerStay(Collider coll){
		if(coll.CompareTag("underBridge")){
			UnderBridge();
		}
		if(coll.CompareTag("rampl")){
			if(photonView.isMine){
				if(amphibian){
					CheckType();
				}else{
					coll.isTrigger = false;
				}
			}
		}
	}
	void OnTriggerExit(Collider coll){
		if(coll.CompareTag("underBridge")){
			NotUnderBridge();
		}
	}
	
	IEnumerator WaitForMatchInfo(){
		// Polls every frame until the room has registered this monster's owner.
		while (!NetworkRoomManager.matchInfo.ContainsKey (owner)) {
			yield return null;
		}
		if(NetworkManager.matchType == MatchType.boss){
			TopBar.Instance.bossLifeBar.Activate(GamePool.SuperWeaponName(machineGun.weaponName), maxHp, hp, machineGun.weaponName);
		}else{
			// Outside boss matches, waits for the animator to be active before claiming a life
			// bar.
			while(!anim || !anim.gameObject.activeSelf){
				yield return null;
			}
			// Claims the first free life bar; if none is free the monster has no bar and the
			// myLifeBar checks skip it.
			for(int i=0; i< GamePool.Instance.lifeBars.Length; i++){
				LifeBar l = GamePool.Instance.lifeBars[i];
				if(l.player == null){
					myLifeBar = l;
					break;
				}
			}
			if(myLifeBar){
				myLifeBar.player = transform;
				myLifeBar.SetPosition(_transform.position,NetworkRoomManager.matchInfo [owner].countryCode, NetworkRoomManager.matchInfo [owner].name, NetworkRoomManager.matchInfo [owner].legionName, maxHp, NetworkRoomManager.matchInfo [owner].team);
				myLifeBar.gameObject.SetActive(true);
			}
		}
	}
	/// <summary>
	/// Called by the animator's MeleeAttack event, subscribed in Awake and removed in OnDestroy.
	/// </summary>
	void MeleeAttack(){
		// The first hit shows the effect object; later hits replay its particle system.
		if(!meleeCenter.gameObject.activeSelf){
			meleeCenter.gameObject.SetActive(true);
		}else{
			meleeCenter.GetComponent<ParticleSystem>().Play();
		}
		if(photonView.isMine){
			// Damage is negative, so targets treat it as a percentage: attack 20 with multiplier
			// 0.3 gives -6, which AddMonsterDamage turns into 6% of maxHp.
			int dmg = (int)(- (float)stats.attack * (float)meleeMult);
			Vector3 thePos;
			for(int i=0; i< GamePool.Instance.vehicles.Count; i++){
				if(GamePool.Instance.vehicles[i])
				{
					thePos = meleeCenter.position - GamePool.Instance.vehicles[i].transform.position;
					thePos.y = 0;
					// Horizontal distance check: the default radius 2 compares against a squared
					// distance of 4.
					if(thePos.sqrMagnitude< (float)meleeRadius*(float)meleeRadius){
						NetworkTank tank = GamePool.Instance.vehicles[i].GetComponent<NetworkTank>();
						if(!tank.dead)
						tank.photonView.RPC("AddDamage", PhotonTargets.All, (short)dmg, (byte)owner, (byte)(int)machineGun.weaponName, Utils.ByteAngle(tank.transform.position, _transform.position));
					}
				}
			}
			for(int i=0; i< GamePool.Instance.barrels.Count; i++){
				if(GamePool.Instance.barrels[i])
				{
					thePos =  meleeCenter.position - GamePool.Instance.barrels[i].transform.position;
					thePos.y = 0;
					if(thePos.sqrMagnitude < (float)meleeRadius * (float)meleeRadius){
						GamePool.Instance.barrels[i].GetComponent<BarrelScript>().photonView.RPC("Explode", PhotonTargets.All, (byte)owner, false);
					}
				}
			}
			for(int i=0; i< GamePool.Instance.superWeapons.Count; i++){
				if(GamePool.Instance.superWeapons[i]){
					thePos =meleeCenter.position - GamePool.Instance.superWeapons[i].transform.position;
					thePos.y = 0;
					if(thePos.sqrMagnitude < (float)meleeRadius * (float)meleeRadius){
						switch (GamePool.Instance.superWeapons[i].tag)
						{
							case "monster":
							// The monster's own entry in superWeapons is skipped by comparing
							// photon views.
							if(GamePool.Instance.superWeapons[i].GetPhotonView() != photonView)
								GamePool.Instance.superWeapons[i].GetPhotonView().RPC("AddMonsterDamage", PhotonTargets.All, (short)dmg, (byte)owner, (byte)(int)machineGun.weaponName);
								break;
							case "defenseturret":
								GamePool.Instance.superWeapons[i].GetPhotonView().RPC("AddTurretDamage", PhotonTargets.All, (short)dmg, (byte)owner, (byte)(int)machineGun.weaponName);
								break;
							case "drone":
								GamePool.Instance.superWeapons[i].GetPhotonView().RPC("AddDroneDamage", PhotonTargets.All, (short)dmg, (byte)owner);
								break;
						}
					}
				}
			}
		}
	}

	void SetSkill(){
		NPCParamsOnline npcParams = TitleData.npcParams;
		// The skill curve is sampled at 1; the result blends each parameter between its x and y
		// bounds.
		float skilled = npcParams.npcSkill.Evaluate(1);
		turretRotationSpeed = Mathf.Lerp(npcParams.turretRotationSpeed.x, npcParams.turretRotationSpeed.y, skilled);
		if(anim){
			// Animated monsters turn at one tenth of the computed speed.
			turretRotationSpeed *= 0.1f;
		}
		// Delays run from y toward x as skill rises, the opposite direction from turret speed.
		startAttackDelay = Mathf.Lerp(npcParams.startAttackDelay.y, npcParams.startAttackDelay.x, skilled);
		attackLoopDelay = Mathf.Lerp(npcParams.attackLoopDelay.y, npcParams.attackLoopDelay.x, skilled);
		movementLoopDelay = Mathf.Lerp(npcParams.movementLoopDelay.y, npcParams.movementLoopDelay.x, skilled);
	}
	
	void Die(){
		if(anim){
			anim.PlayAnim(BossAnimState.death);
		}
		machineGun.enabled = false;
		dead = true;
		rig.isKinematic = true;
		if(navAgent.velocity.sqrMagnitude > 0)
			navAgent.Stop();
		StopAllCoroutines();
		// Disabling first runs OnDisable's StopAllCoroutines, so WaitAndDestroy is started
		// afterwards to avoid being cancelled.
		enabled = false;
		if(myLifeBar){
			myLifeBar.player = null;
		}
		StartCoroutine(WaitAndDestroy());
	}
	IEnumerator WaitAndDestroy(){
		// Waits for the animator's death flag; with no animator it continues at once.
		while(anim && !anim.death){
			yield return null;
		}
		if(owner == Const.KaijuId && PhotonNetwork.isMasterClient){
			// The master client spreads the drops evenly on a circle. With 4 drops the angles are
			// 0, 90, 180 and 270 degrees, each at a random radius of 2 to 5.
			for(int i=0; i< TitleData.kaijuGoldDrop; i++){
				Vector3 point = _transform.position + new Vector3(Mathf.Sin(Mathf.PI * 2f * i / TitleData.kaijuGoldDrop), 0, Mathf.Cos(Mathf.PI*2f* i / TitleData.kaijuGoldDrop)) * Random.Range(2f,5f);
				PickupsManager.Instance.AddPickup(PickUpList.diamond, point, 0);
			}
			NetworkRoomManager.Instance.photonView.RPC("ForceEnd", PhotonTargets.All);
		}
		// Only the owner may network-destroy the object; the other clients are cleaned up by
		// Photon.
		if(photonView.isMine){
			PhotonNetwork.Destroy(gameObject);
		}
	}
	
	IEnumerator ChaseAndAttack(){
		float lastTimeSeeTarget = Time.time;
		// The 7-second follow limit starts before the initial attack delay, so that delay uses up
		// part of it.
		float followTimeOut = Time.time + 7;
		yield return new WaitForSeconds(startAttackDelay);
		//local does everything
		while (true) {
			if(NetworkManager.matchOver){
				break;
			}
			if(photonView.isMine){
				if(anim.gameObject.activeSelf){
					if(targetPlayer != null){
						bool isDead = false;
						if(targetPlayer.GetComponent<NetworkTank>() != null){
							isDead = targetPlayer.GetComponent<NetworkTank>().dead;
						}else if(targetPlayer.GetComponent<NPCMonster>() != null){
							isDead = targetPlayer.GetComponent<NPCMonster>().dead;
						}else if(targetPlayer.GetComponent<DefenseTurret>() != null){
							isDead = targetPlayer.GetComponent<DefenseTurret>().dead;
						}
						bool canSeeTarget = RayCastOtherPlayer(targetPlayer);
						float targetSqrtDistance = (targetPlayer.position - _transform.position).sqrMagnitude;
						if(canSeeTarget){
							lastTimeSeeTarget = Time.time;
						}
						float range = GetRange(false);
						// Attacks only a living, visible target inside range; anything else falls
						// through to chasing or giving up.
						if(!isDead && canSeeTarget && targetSqrtDistance < range * range){
							if(myLifeBar){
								myLifeBar.DebugText("shooting");
							}
							// Melee takes priority when the target is inside meleeRadius and a
							// melee animation is not already playing.
							if(anim && anim.currentAnim != BossAnimState.attack_melee && targetSqrtDistance < (float)meleeRadius * (float)meleeRadius){
								photonView.RPC("AnimateMonster", PhotonTargets.All, (byte)7);
								if(goinToPoint){
									goinToPoint = false;
									navAgent.Stop();
								}
							}else if(anim && shootWithAnim){
								// Animated shooters fire only when facing within 10 degrees; an
								// area attack is chosen when at least two visible targets are in
								// range.
								if(OnAngle(targetPlayer)){
									if(MoreThanTwoPlayerOnRadius()){
										if(anim.currentAnim != BossAnimState.attack_aoe){
											photonView.RPC("AnimateMonster", PhotonTargets.All, (byte)3);
											if(goinToPoint){
												goinToPoint = false;
												navAgent.Stop();
											}
										}
									}else if(anim.currentAnim != BossAnimState.attack){
										photonView.RPC("AnimateMonster", PhotonTargets.All, (byte)2);
										if(goinToPoint){
											goinToPoint = false;
											navAgent.Stop();
										}
									}
								}
							}else{
								machineGun.Shoot();
							}
						}else{
							// Gives up if the target died, is 3 units past range (7 becomes 10),
							// has been unseen for 4 s, or the follow limit passed.
							if(isDead || targetSqrtDistance > (range + 3) * (range + 3) || Time.time - lastTimeSeeTarget > 4 || Time.time > followTimeOut){
								if(myLifeBar){
									myLifeBar.DebugText("dead/outofrange");
								}
								if(anim && shootWithAnim){
									if(anim.currentAnim == BossAnimState.attack || anim.currentAnim == BossAnimState.attack_aoe){
										photonView.RPC("AnimateMonster", PhotonTargets.All, (byte)0);
									}
								}else{
									machineGun.StopShooting();
								}
								targetPlayer = null;
								favEnemyId = -1;
								// Patrol is restarted before breaking, so exactly one of the two
								// AI loops stays running.
								StartCoroutine(NPCRandomMovement());
								break;
							}else{
								if(anim && shootWithAnim){
								}else{
									machineGun.StopShooting();
								}
								if(myLifeBar){
									myLifeBar.DebugText("trying to see");
								}
								// Moves toward the target, sampling the NavMesh within range, and
								// waits until GoToPoint has issued the destination.
								yield return StartCoroutine(GoToPoint(targetPlayer.position, TargetType.tank, range));
							}
						}
					}else{
						if(myLifeBar){
							myLifeBar.DebugText("player null");
						}
						if(anim&& shootWithAnim){
							if(anim.currentAnim == BossAnimState.attack || anim.currentAnim == BossAnimState.attack_aoe){
								photonView.RPC("AnimateMonster", PhotonTargets.All, (byte)0);
							}
						}else{
							machineGun.StopShooting();
						}
						favEnemyId = -1;
						StartCoroutine(NPCRandomMovement());
						break;
					}
				}
			}
			yield return new WaitForSeconds(attackLoopDelay);
		}
	}
	
	bool OnAngle(Transform t){
		// Vector + vec normalized, shooter forward, vec + shooter pos
		Vector3 toTarget =  new Vector3(t.position.x - _transform.position.x, 0, t.position.z - _transform.position.z);
		toTarget.Normalize();
		float f= Vector3.Angle (toTarget, _transform.forward);
		return Mathf.Abs(f) < 10;
	}
	
	/// <summary>
	/// Counts living, visible tanks and superweapons in range and returns true when there are at
	/// least two.
	/// </summary>
	bool MoreThanTwoPlayerOnRadius(){
		float range = GetRange(false);
		int playersOnRadius = 0;
		for(int i =0; i< GamePool.Instance.networkTank.Count; i++){
			Transform other = GamePool.Instance.networkTank[i].transform;
			if(!GamePool.Instance.networkTank[i].dead){
				if((other.position - _transform.position).sqrMagnitude < (range * range)
				   && RayCastOtherPlayer(other)){
					playersOnRadius ++;
				}
			}
		}
		for(int i=0; i< GamePool.Instance.superWeapons.Count;i++){
			// The monster itself is in this list, but RayCastOtherPlayer rejects its own
			// transform, so it is never counted.
			Transform other = GamePool.Instance.superWeapons[i].transform;
			DefenseTurret turret = other.GetComponent<DefenseTurret>();
			NPCMonster monster = other.GetComponent<NPCMonster>();
			bool isDead = false;
			if(monster && monster.dead){
				isDead = true;
			}
			if(turret && turret.dead){
				isDead = true;
			}
			if(!isDead){
				if((other.position - _transform.position).sqrMagnitude < (range * range) 
				   && RayCastOtherPlayer(other)){
					playersOnRadius ++;
				}
			}
		}
		if(playersOnRadius > 1){
			return true;
		}
		return false;
	}
	
	bool RayCastOtherPlayer(Transform t){
		if(t == null || t == _transform){
			return false;
		}
		RaycastHit hit;
		Vector3 start = machineGun.bulletSpawnPoint.position;
		// The ray runs at a fixed height from the gun's x and z to the target's x and z, so slopes
		// and height differences are ignored.
		start.y = underBridge ? -0.25f : 0.25f;
		if(Physics.Linecast(start, new Vector3(t.position.x, start.y, t.position.z), out hit, machineGun.weaponShootLayers.value)){
			// Visible only if the first hit on the shoot layers is a collider on the target's own
			// transform; a collider on a child counts as a blocker.
			if(hit.collider.transform == t){
				return true;
			}
		}
		return false;
	}
	
	IEnumerator NPCRandomMovement(){
		while (true) {
			// Waits one movementLoopDelay before each check, including the first.
			yield return new WaitForSeconds(movementLoopDelay);
			if(NetworkManager.matchOver){
				break;
			}
			if(photonView.isMine){
				if(anim.gameObject.activeSelf){
					Transform other =RayCastOtherPlayers();
					if(other != null){
						if(myLifeBar){
							myLifeBar.DebugText("player seen");
						}
						targetPlayer = other;
						targetType = TargetType.tank;
						// Chasing takes over; this loop ends so the two never steer at once.
						StartCoroutine(ChaseAndAttack());
						break;
					}else{
						// Moving less than about 1.41 units (squared 2) since the last tick counts
						// as stuck, and a new destination is forced.
						if((_transform.position - lastPos).sqrMagnitude < 2){
							stuck = true;
						}
						if(!goinToPoint || stuck)
						{
							if(myLifeBar){
								myLifeBar.DebugText("patrolling");
							}
							// Passing the stuck flag to ClosestEnemy lets it choose a different
							// spot when the monster is stuck.
							yield return StartCoroutine(GoToPoint(GamePool.Instance.ClosestEnemy(_transform,true,stuck), TargetType.random, 5));
						}
						lastPos = _transform.position;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Returns the first match in list order, tanks before superweapons, not the nearest.
	/// </summary>
	Transform RayCastOtherPlayers(){
		float range = GetRange(false);
		for(int i =0; i< GamePool.Instance.networkTank.Count; i++){
			Transform other = GamePool.Instance.networkTank[i].transform;
			if(!GamePool.Instance.networkTank[i].dead){
				if((other.position - _transform.position).sqrMagnitude < (range * range) 
				   && RayCastOtherPlayer(other)){
					return other;
				}
			}
		}
		for(int i=0; i< GamePool.Instance.superWeapons.Count;i++){
			Transform other = GamePool.Instance.superWeapons[i].transform;
			if((other.position - _transform.position).sqrMagnitude < (range * range)){
				DefenseTurret turret = other.GetComponent<DefenseTurret>();
				NPCMonster monster = other.GetComponent<NPCMonster>();
				bool isDead = false;
				if(monster && monster.dead){
					isDead = true;
				}
				if(turret && turret.dead){
					isDead = true;
				}
				if(!isDead){
					if(RayCastOtherPlayer(other)){
						return other;
					}
				}
			}
		}
		
		return null;
	}
	
	IEnumerator GoToPoint(Vector3 point, TargetType t, float range = 5){
		int tryagain = 0;
		while(true){
			NavMeshHit _hit;
			// Snaps the point to the nearest NavMesh position within range on this agent's areas.
			NavMesh.SamplePosition(point, out _hit,range, navAgent.areaMask);
			if(vehicleType == VehicleType.sky ||amphibian){
				positionTarget = _hit.position;
			}
			else { 
				// Single-medium monsters accept only points on their own medium; a mismatch
				// retries next frame and stops after the sixth without moving.
				if(Utils.OnWater(_hit.position)){
					if(vehicleType == VehicleType.water){
						positionTarget = _hit.position;
						
					}else{
						tryagain ++;
						if(tryagain > 5){
							break;
						}else{
							yield return null;
							continue;
						}
					}
				}else if(vehicleType == VehicleType.ground){
					positionTarget = _hit.position;
				}else{
					tryagain ++;
					if(tryagain > 5){
						break;
					}else{
						yield return null;
						continue;
					}
				}
			}
			targetType = t;
			navAgent.SetDestination(positionTarget);
			// Resume is called only when the agent was stopped; one already moving just gets the
			// new destination.
			if(!goinToPoint){
				navAgent.Resume();
			}
			stuck = false;
			goinToPoint = true;
			break;
		}
	}
	
	float GetRange(bool sqr = false){
		float range = visionRange; 
		// Grenade launchers and flamethrowers use a fixed range of 4 instead of visionRange.
		switch (machineGun.weaponBase)
		{
			case WeaponType.grenadeLauncher:
			case WeaponType.flameThrower:
				range = 4;
				break;
		}
		if(sqr){
			range = range * range;
		}
		return range;
	}
	
	void UnderBridge(){
		if(underBridge)
			return;
		underBridge = true;
	}
	void CheckType(){
		if(!amphibian)
			return;
		// Sends 1 to every client when on water and 0 on land, only when the type would change.
		if(Utils.OnWater(_transform.position,2)){
			
			if(vehicleType != VehicleType.water){
				photonView.RPC("ChangeMonsterType", PhotonTargets.All, (byte)1);
			}
		}else{
			if(vehicleType != VehicleType.ground){
				photonView.RPC("ChangeMonsterType", PhotonTargets.All, (byte)0);
			}
		}
	}

	public void SetFavEnemy(int id){
		// A target already being chased takes priority over a favourite enemy.
		if(favEnemyId == id || targetPlayer != null){
			return;
		}
		GameObject[] vehicles = GamePool.Instance.vehicles.ToArray();
		favEnemyId = id;
		// If no vehicle has the id, targetPlayer stays null and ChaseAndAttack soon returns to
		// patrol.
		for(int i =0; i< vehicles.Length; i++){
			NetworkTank nt = vehicles[i].GetComponent<NetworkTank>();
			if(nt.MyId() == id){
				targetPlayer = nt.transform;
			}
		}
		// Cancels patrol or an earlier chase so only the new chase runs.
		StopAllCoroutines();
		StartCoroutine(ChaseAndAttack());
	}

	public void ChangeSpeed(float speed){
		navAgent.speed = speed;
	}

	public void NotUnderBridge(){
		if(!underBridge)
			return;
		underBridge = false;
	}
	public void SetShootLayers(bool underBridge = false){
		if(underBridge){
			machineGun.weaponShootLayers = GameParams.Instance.waterUnderBridge;
		}else{
			switch (vehicleType)
			{
				case VehicleType.ground:
					machineGun.weaponShootLayers = GameParams.Instance.groundShootMask;
					break;
				case VehicleType.water:
					machineGun.weaponShootLayers = GameParams.Instance.waterShootMask;
					break;
				case VehicleType.sky:
					machineGun.weaponShootLayers = GameParams.Instance.skyShootMask;
					break;
			}
		}
		// Includes inactive children so the gun's collision object also gets its layer updated.
		SuperWeaponMachineGunCollision smgc = GetComponentInChildren<SuperWeaponMachineGunCollision>(true);
		if(smgc){
			smgc.SetCollisionLayer();
		}
	}
	[PunRPC]
	 void AddMonsterDamage( short bulletDamage, byte shooterId, byte weapon){
		
		// Hits after death are ignored, so death is handled only once.
		if(hp <= 0){
			return;
		}
		if(bulletDamage < 0){ // from percentages
			// Example: maxHp 200 and -6 give 12 damage; a Kaiju halves it, rounding down, to 6.
			bulletDamage = (short) ((float)(int)maxHp * bulletDamage / -100f);
			if(owner == Const.KaijuId){
				bulletDamage = (short)Mathf.Floor(bulletDamage * 0.5f);
			}
		}
		// Runs on every client, so each tracks hp itself and calls Die on its own.
		hp = hp - bulletDamage;
		if(NetworkManager.matchType == MatchType.boss){
			TopBar.Instance.bossLifeBar.UpdateBar(hp);
		}
		if(myLifeBar){
			myLifeBar.Hp = hp;
		}
		
		if(hp <= 0){
			// Cash goes only to the client whose player dealt the killing hit.
			if(shooterId == PhotonNetwork.player.ID)
				CashCounter.Instance.Add(100);
			NetworkRoomManager.Instance.SupportDestroy(shooterId, weapon, machineGun.weaponName);
			Die ();
		}
	}
	
	[PunRPC]
	void ChangeMonsterType( byte type){
		if(!amphibian)
			return;
		// Values other than ground or water leave the type unchanged but still refresh the shoot
		// layers.
		VehicleType vt = (VehicleType)type;
		Vector3 p = _transform.position;
		if(vt == VehicleType.ground){
			vehicleType = vt;
			p.y= 0; 
			yPos = 0;
			_transform.position = p;
			// Ground and water set the object to layers 9 and 15 respectively.
			gameObject.layer = 9;
		}else if(vt == VehicleType.water){
			vehicleType = vt;
			p.y = -0.5f;
			yPos = -0.5f;
			_transform.position = p;
			gameObject.layer = 15;
		}
		SetShootLayers();
	}
	
	[PunRPC]
	void AnimateMonster(byte id){
		if(anim){
			BossAnimState state = (BossAnimState) id;
			anim.PlayAnim(state);
		}
	}
	
	[PunRPC]
	void UpdateHp(int health, byte state){
		// Sets hp outright, bringing a client in line with the owner's value, as sent on connect.
		hp = health;
		if(NetworkManager.matchType == MatchType.boss){
			TopBar.Instance.bossLifeBar.UpdateBar(hp);
		}
		if(myLifeBar){
			myLifeBar.Hp = hp;
		}
	}
	public void Enabled(bool e){ 
		// Only the owner toggles, since remote copies keep the agent disabled.
		if(photonView.isMine){
			navAgent.enabled = e;
			enabled = e;
		}
	}
	void OnMasterClientSwitched(PhotonPlayer newMasterClient){
		// The new master client turns physics and the agent back on for this monster.
		if(newMasterClient == PhotonNetwork.player){
			rig.isKinematic = false;
			navAgent.enabled = true;
		}
	}
	void OnPhotonSerializeView( PhotonStream stream, PhotonMessageInfo info){
		if (stream.isWriting) {
			// Sends only x and z plus body and turret yaw; height comes from yPos on receipt.
			Vector2 pos = new Vector2(_transform.position.x, _transform.position.z);
			float bodyAngle = _transform.rotation.eulerAngles.y;
			float turretAngle = machineGun.turret.rotation.eulerAngles.y;
			
			stream.Serialize(ref pos);
			stream.Serialize(ref bodyAngle);
			stream.Serialize(ref turretAngle);
		}else{
			Vector2 pos = Vector3.zero;
			float bodyAngle = 0;
			float turretAngle = 0;
			
			stream.Serialize(ref pos);
			stream.Serialize(ref bodyAngle);
			stream.Serialize(ref turretAngle);

			State latest = m_BufferedState[0];
			// Shifts every entry up by one, dropping the oldest, so index 0 is free for the new
			// state.
			for(int i= m_BufferedState.Length - 1; i >= 1; i--){
				m_BufferedState[i] = m_BufferedState[i-1];
			}
			State state = new State();
			state.timestamp = info.timestamp;
			state.pos = pos;
			float t = (float)(1/(state.timestamp - latest.timestamp));
			// Velocity is displacement over the time since the previous state, scaled by 0.7: 1
			// unit in 0.1 s gives 7 units per second.
			state.vel =  new Vector3(pos.x - latest.pos.x, 0, pos.y- latest.pos.y) * 0.7f * t;
			state.rot = bodyAngle;
			state.tRot = turretAngle;
			m_BufferedState[0] = state;
			m_TimestampCount = Mathf.Min(m_TimestampCount + 1, m_BufferedState.Length);
			for(int i=0; i< m_TimestampCount - 1; i++){
				if(m_BufferedState[i].timestamp < m_BufferedState[i+1].timestamp){
				}
			}
		}
	}
	
	void OnPhotonPlayerConnected(PhotonPlayer newPlayer){
		// The owner sends its current hp to a newly joined player who has a nickname.
		if(photonView.isMine){
			if(string.IsNullOrEmpty(newPlayer.NickName)){
				return;
			}
			photonView.RPC("UpdateHp", newPlayer, (int)hp, (byte)0);
		}
	}

	 struct State {
		internal double timestamp;
		/// <summary>
		/// x holds world x and y holds world z.
		/// </summary>
		internal Vector2 pos;
		internal float rot, tRot;
		internal Vector3 vel;
	}
}
