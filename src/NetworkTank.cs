/*
 * Keeps one networked vehicle in step across clients. Its owner streams 2D position, hull yaw and
 * turret yaw through Photon, and every other client buffers these snapshots and replays them
 * slightly in the past, or extrapolates from the newest one. Health, death, revive, team changes,
 * healing and emoji messages travel as RPCs that run on every client, so each copy keeps its own
 * hp and dead flags and updates them from the same calls. Awake binds the loaded model and
 * colliders, then Start reads the instantiation data, registers the vehicle with the room and
 * claims a life bar from a shared pool. Kill credit, first blood, assists, tutorial steps and the
 * NPC revive timer all branch out of AddDamage once hp reaches zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class NetworkTank : Photon.MonoBehaviour {
	[Header("Network Tank")]
    public ObscuredInt playerHp = 100;
    /// <summary>
    /// Playback delay in seconds. Remote copies render the state they would have had 0.01 s ago, so
    /// there is usually a newer snapshot to interpolate toward.
    /// </summary>
    double m_InterpolationBackTime = 0.01;
	/// <summary>
	/// Longest time, in seconds, that the newest snapshot's velocity is projected forward when no
	/// newer snapshot has arrived.
	/// </summary>
	double m_ExtrapolationLimit = 0.5;
	[HideInInspector] public Transform effectPivots;
	[HideInInspector] public bool userPaused;
	[HideInInspector] public Team team;
	[HideInInspector] public string playerName;
	/// <summary>
	/// Nonzero for NPCs. It replaces the owner's actor id as this vehicle's identity in MyId, in
	/// kill records and in the pool's NPC id registry.
	/// </summary>
	[HideInInspector] public byte npcId;
	[HideInInspector] public LifeBar myLifeBar;
	[HideInInspector] public TankController tankController;
	[HideInInspector] public VehicleDetailMesh vehicleDetail;

	private WeaponsController weaponsController;
	private Transform explosionContainer;
    private Transform explosionContainerWater;

	[HideInInspector] public InGameVehicleData inGameData;
	/// <summary>
	/// Height used for every networked position, because snapshots carry only x and z. It is set
	/// from the transform in Awake and from the given point in Revive and UpdateHpAndPosition.
	/// </summary>
	[HideInInspector] public ObscuredFloat yPos = 0f;
	/// <summary>
	/// Until this is true, Update asks the downloader to load the vehicle model again every 5
	/// seconds.
	/// </summary>
	[HideInInspector] public bool assetLoaded;
	private float reloadAssetTimer;
    /// <summary>
    /// True while this remote copy is off screen. In that mode snapshots are applied directly and
    /// the view's synchronization is switched off between them.
    /// </summary>
    private bool slowUpdate;
    private float slowUpdateTimer;

    private Rigidbody myRigidbody;
    private Transform _transform;
   

    [HideInInspector] public ObscuredFloat playerShieldMulti = 1;
    [HideInInspector] public ObscuredFloat playerDelayMulti = 1;
    [HideInInspector] public ObscuredFloat playerDamageMulti = 1;
    [HideInInspector] public ObscuredFloat playerSpeedMulti = 1;

	[HideInInspector] public ObscuredBool dead = false;
    [HideInInspector] public ObscuredInt hp = 100;
    [HideInInspector] public string countryCode = "US";
    [HideInInspector] public string legionName = string.Empty;
    /// <summary>
    /// Set when the local player damaged this vehicle since its last revive or full heal. It is
    /// used to credit an assist when someone else finishes the vehicle.
    /// </summary>
    ObscuredBool iHitHim = false;
    [HideInInspector] public ObscuredString vehicleName = "t95";
    [HideInInspector] public ObscuredInt decalId = -1;
    [HideInInspector] public ObscuredInt patternId = -1;

    /// <summary>
    /// Received snapshots with the newest at index 0. Each new snapshot shifts the others one slot
    /// older and drops the one at index 19.
    /// </summary>
    State[] m_BufferedState = new State[20];
	/// <summary>
	/// Number of slots holding received data, capped at the buffer length of 20.
	/// </summary>
	int m_TimestampCount;


    /// <summary>
    /// NPCs are identified by npcId and players by the owning actor's id. The controller is fetched
    /// here if it has not been set yet.
    /// </summary>
    public int MyId() {
        if (tankController == null) {
            tankController = GetComponent<TankController>();
        }

        return tankController.npc ? npcId : this.photonView.ownerId;
    }

	/// <summary>
	/// True for the local human player's vehicle. Before the controller is known, any vehicle owned
	/// by this client counts.
	/// </summary>
	public bool IsMineAndNotNpc {
		get {
			if (tankController) {
				return this.photonView.isMine && !tankController.npc;
			}
			return this.photonView.isMine;
		}

	}

    /// <summary>
    /// Current health as a fraction of maximum, e.g. hp 50 of playerHp 100 gives 0.5. A maximum of
    /// zero or less falls back to dividing by 200.
    /// </summary>
    public float HpPercent {
        get {
            return ((int)hp) / (((int)playerHp) > 0 ? ((int)playerHp) : 200.0f);
        }
    }

    /// <summary>
    /// SetData already reads instantiationData and calls tankController.Setup, so the controller
    /// must be fetched before it runs.
    /// </summary>
    void Awake() {
		_transform = transform;
		tankController = GetComponent<TankController>();
        SetData(GetComponentInChildren<InGameVehicleData>());
        yPos = _transform.position.y;
        weaponsController = GetComponent<WeaponsController>();
        myRigidbody = GetComponent<Rigidbody>();
    }

    void Start() {
        // Outside the tutorial a room manager is required; without one the local user is
        // disconnected.
        if (NetworkRoomManager.Instance == null && !NetworkManager.tutorial) {
            NetworkManager.Instance.DisconnectUser(true, DisconectReason.noNetworkRoomManager);
        }

        // instantiationData layout read here and in SetData: index 0 country code, 2 team, 3
        // npcId, 4 pattern, 6 decal.
        countryCode = photonView.instantiationData[0].ToString();
        team = (Team)((byte)photonView.instantiationData[2]);
        npcId = (byte)photonView.instantiationData[3];

        if (npcId != 0) {
            // Registers the NPC id with the pool; OnDestroy removes it again.
            GamePool.Instance.AddNpcId(npcId);
        }

        if (!tankController.npc) {
            playerName = this.photonView.owner.NickName;
            if (this.photonView.owner.CustomProperties["legionName"] != null) {
                legionName = this.photonView.owner.CustomProperties["legionName"].ToString();
            } else {
                // When the owner has no legion property, the string "false" is stored and passed
                // on to the life bar like a name.
                legionName = "false";
            }

        } else {
            // NPC names are looked up by npcId modulo 100, e.g. id 107 uses name entry 7.
            playerName = GamePool.NpcName(npcId % 100);
        }

        // Only the owning client announces the vehicle to the room through the AddPlayer RPC. NPCs
        // are announced with npcId instead of the actor id, but with the local profile's rank.
        if (photonView.isMine) {
            if (!tankController.npc) {
                if (NetworkRoomManager.Instance) {
                    NetworkRoomManager.Instance.photonView.RPC("AddPlayer", PhotonTargets.All, (byte)photonView.ownerId, NetworkManager.countryCode, (byte)team, (byte)Utils.GetRank(MyProfile.Instance.profile.xp));
                }

                // The local player's vehicle takes over the game over screen and the player
                // indicators, and closes a game over screen left open.
                if (GameOverScript.Instance.gameOverScreen.activeInHierarchy) {
                    GameOverScript.Instance.Hide();
                }

                GameOverScript.Instance.player = this;
                if (PlayersIndicators.Instance) {
                    PlayersIndicators.Instance.player = this;
                }

                AirstrikePlayerIndicator airstrike = GetComponentInChildren<AirstrikePlayerIndicator>();
                if (airstrike) {
                    airstrike.SetColor();
                }

                // Becomes the current vehicle only if none is recorded yet.
                if (NetworkManager.Instance.currentVehicle == null) {
                    NetworkManager.Instance.currentVehicle = gameObject;
                }
            } else {
                if (NetworkRoomManager.Instance) {
                    NetworkRoomManager.Instance.photonView.RPC("AddPlayer", PhotonTargets.All, npcId, countryCode, (byte)team, (byte)Utils.GetRank(MyProfile.Instance.profile.xp));
                }

                AirstrikePlayerIndicator airstrikeNotMine = GetComponentInChildren<AirstrikePlayerIndicator>();
                if (airstrikeNotMine) {
                    airstrikeNotMine.SetColor(team);
                }
            }

            CheckIfIsUnfair();
        } else {
            AirstrikePlayerIndicator airstrike = GetComponentInChildren<AirstrikePlayerIndicator>();
            if (airstrike) {
                airstrike.SetColor(team);
            }
        }

        // Claims a pooled life bar and fills it. A vehicle that spawns dead keeps the bar hidden.
        if (CheckLifebar()) {
            if (!dead) {
                myLifeBar.gameObject.SetActive(true);
            }
            myLifeBar.player = _transform;
            myLifeBar.SetPosition(_transform.position, countryCode, playerName, legionName, playerHp, team);
            myLifeBar.Hp = hp;
        }

        // Vehicles created after the match ended go straight into the dead state.
        if (NetworkManager.matchOver) {
            Dead();
        }

        if (NetworkManager.tutorial && tankController.npc) {
            // Each tutorial NPC starts with a local 55 percent hit. Negative damage is a
            // percentage of playerHp, so with 100 max hp and a shield multiplier of 1 it drops to
            // 45.
            AddDamage(-55, (byte)PhotonNetwork.player.ID, 5, 0);
        }

        PlayerVFXPool.Instance.StartVFX(this, PlayerState.respawn);
        // In team modes, remote copies re-read their team from the room's match info 2 seconds
        // later through CheckTeam.
        if (NetworkManager.matchType == MatchType.teamDeathMatch || NetworkManager.matchType == MatchType.domination) {
            if (!photonView.isMine) {
                Invoke("CheckTeam", 2.0f);
            }
        }
    }

    void OnDestroy() {
        // Releases the NPC id and frees the life bar so the pool can hand it out again.
        if (tankController.npc) {
            GamePool.Instance.RemoveNpcId(npcId);
        }

        if (CheckLifebar()) {
            myLifeBar.player = null;
        }
    }

    void Update() {
        if (!assetLoaded) {
            reloadAssetTimer += Time.deltaTime;
            if (reloadAssetTimer > 5.0f) {
                AssetsDownloader.Instance.LoadGameVehicle(vehicleName, transform);
                reloadAssetTimer = 0f;
            }
        }

        // An emoji chosen by the local player is broadcast once per press. Clearing the flag stops
        // the next frame from sending it again.
        if (CheckLifebar() && IsMineAndNotNpc && EmojiButtons.Instance.chatPress) {
            photonView.RPC("SendMsg", PhotonTargets.All, (byte)EmojiButtons.Instance.emojiId);
            EmojiButtons.Instance.chatPress = false;
        }

        // Owned, dead, paused and post-match vehicles are not driven by snapshots. The owner turns
        // physics off when dead or after the match, and remote copies still run SlowUpdate.
        if (dead || userPaused || photonView.isMine || NetworkManager.matchOver) {
            if (photonView.isMine) {
                if (dead || NetworkManager.matchOver) {
                    myRigidbody.isKinematic = true;
                }
            }
            if (!photonView.isMine) {
                SlowUpdate();
            }
            return;
        } 
        
        if (!photonView.isMine) {
            // A remote copy whose detail renderer is off screen enters slow mode. Once it is
            // visible again, it leaves slow mode and restores unreliable synchronization.
            if (inGameData && !inGameData.vehicleDetail.renderer.isVisible) {
                SlowUpdate();
                return;
            } else {
                if (slowUpdate) {
                    slowUpdate = false;
                    photonView.synchronization = ViewSynchronization.Unreliable;
                }
            }
        } else {
            // The owner sends its state every tick, so its view must stay on unreliable
            // synchronization.
            if (photonView.synchronization != ViewSynchronization.Unreliable) {
                photonView.synchronization = ViewSynchronization.Unreliable;
            }

        }
       
        // Target render time, slightly in the past, that the snapshot buffer is played back at.
        double interpolationTime = PhotonNetwork.time - m_InterpolationBackTime;

        // Interpolation is used when the newest snapshot is later than the target. Searching from
        // newest to oldest, the first snapshot at or before the target becomes lhs and the one
        // just newer becomes rhs. If none is old enough, the oldest filled slot is used. Example:
        // newest at 10.00, next at 9.90 and network time 10.005 give a target of 9.995, lhs 9.90,
        // rhs 10.00 and t 0.95.
        if (m_BufferedState[0].timestamp > interpolationTime) {
            for (int i = 0; i < m_TimestampCount; i++) {
                if (m_BufferedState[i].timestamp <= interpolationTime || i == m_TimestampCount - 1) {
                    // The state one slot newer than the best playback state
                    State rhs = m_BufferedState[Mathf.Max(i - 1, 0)];
                    // The best playback state
                    State lhs = m_BufferedState[i];

                    double length = rhs.timestamp - lhs.timestamp;
                    float t = 0.0F;
                    // When both snapshots are less than 0.1 ms apart, or are the same slot, t
                    // stays 0 instead of dividing by almost nothing.
                    if (length > 0.0001) {
                        t = (float)((interpolationTime - lhs.timestamp) / length);
                    }

                    // if t=0 => lhs is used directly
                    _transform.position = Vector3.Lerp(new Vector3(lhs.pos.x, yPos, lhs.pos.y), new Vector3(rhs.pos.x, yPos, rhs.pos.y), t);
                    _transform.rotation = Quaternion.Slerp(Quaternion.Euler(0f, lhs.rot, 0f), Quaternion.Euler(0f, rhs.rot, 0f), t);
                    weaponsController.activeWeapon.turret.rotation = Quaternion.Slerp(Quaternion.Euler(0f, lhs.tRot, 0f), Quaternion.Euler(0f, rhs.tRot, 0f), t);
                    // The interpolated velocity feeds the controller, which also uses it for
                    // engine sounds.
                    tankController.playerVelocity = Vector3.Lerp(lhs.vel, rhs.vel, t);
                    return;
                }
            }
        } else {
            // Extrapolation is used when the newest snapshot is older than the target. Its
            // position is projected along its velocity for at most 0.5 s and approached smoothly:
            // each frame moves Time.deltaTime*9 of the way, about 15 percent at 60 frames per
            // second.
            State latest = m_BufferedState[0];

            float extrapolationLength = Mathf.Clamp((float)(interpolationTime - latest.timestamp), 0.0f, (float)m_ExtrapolationLimit);
            _transform.position = Vector3.Lerp(_transform.position, new Vector3(latest.pos.x, yPos, latest.pos.y) + (latest.vel * extrapolationLength), Time.deltaTime * 9.0f);
            _transform.rotation = Quaternion.Slerp(_transform.rotation, Quaternion.Euler(0f, latest.rot, 0f), Time.deltaTime * 9.0f);
            weaponsController.activeWeapon.turret.rotation = Quaternion.Slerp(weaponsController.activeWeapon.turret.rotation, Quaternion.Euler(0f, latest.tRot, 0f), Time.deltaTime * 9.0f);
            tankController.playerVelocity = Vector3.Lerp(tankController.playerVelocity, latest.vel, Time.deltaTime * 9.0f);
        }
        // Reached only after extrapolation, or when the interpolation search had no filled slot,
        // because a successful interpolation returns first.
        if (tankController) {
            tankController.PlaySounds(tankController.playerVelocity.sqrMagnitude);
        }
	}

    void OnCollisionEnter(Collision coll) {
        // Projectiles owned by other clients are impacted on contact; this client's own
        // projectiles are not triggered here.
        if (coll.transform.CompareTag("bullet")) {    
            BulletScript bullet = coll.gameObject.GetComponent<BulletScript>();
            if (!bullet.isMine) {
                bullet.Impact();
            }
		} else if (coll.transform.CompareTag("missile")) {
			HomingMissile missile = coll.gameObject.GetComponent<HomingMissile>();
			if (!missile.isMine) {
				missile.Impact();
			}
        } else if (coll.transform.CompareTag("barrel") && photonView.isMine) { //explote
            int idPhoton = tankController.npc ? npcId : photonView.ownerId;
            coll.gameObject.GetPhotonView().RPC("Explode", PhotonTargets.All, (byte)idPhoton, true);
        } else if (coll.transform.CompareTag("grenade")) { //explote
			GrenadeScript grenade = coll.gameObject.GetComponent<GrenadeScript>();
			if (grenade && !grenade.isMine) {
                grenade.Explode();
			}
        } else if (coll.transform.CompareTag("tank") && IsMineAndNotNpc) {
            SoundManager.Instance.Play3D(SoundName.vehicleCrash, _transform.position);
        }
    }

    void OnTriggerEnter(Collider coll) {
        // Trigger contacts are handled only on the owning client. Any grenade explodes here,
        // whichever client owns it.
        if (photonView.isMine) {
            if (coll.CompareTag("bullet")) {
                BulletScript bullet = coll.gameObject.GetComponent<BulletScript>();
                if (!bullet.isMine) {
                    bullet.Impact();
                }
            } else if (coll.CompareTag("missile")) {
				HomingMissile missile = coll.gameObject.GetComponent<HomingMissile>();
				if (!missile.isMine) {
					missile.Impact();
				}
            } else if (coll.CompareTag("grenade")) { //explote
                coll.gameObject.GetComponent<GrenadeScript>().Explode();
            }

        }

    }

    //----------------Revives, Messages RPCs---------------------//

    public void SetData(InGameVehicleData data) {
        // Adopts the loaded model: stores its detail and pivot references, reparents both
        // explosion containers under this vehicle and hides their effects so they appear only
        // through Explode.
        this.inGameData = data;
        this.vehicleDetail = data.vehicleDetail;
        this.effectPivots = data.effectPivots;

        if (data.explotionContainer != null) {
            explosionContainer = data.explotionContainer;
            explosionContainer.parent = transform;
            for (int i = 0; i < explosionContainer.childCount; i++) {
                if (explosionContainer.GetChild(i).gameObject.activeSelf) {
                    explosionContainer.GetChild(i).gameObject.SetActive(false);
                }
            }
        }

        if (data.explosionContainerWater != null) {
            explosionContainerWater = data.explosionContainerWater;
            explosionContainerWater.parent = transform;
            for (int i = 0; i < explosionContainerWater.childCount; i++) {
                if (explosionContainerWater.GetChild(i).gameObject.activeSelf) {
                    explosionContainerWater.GetChild(i).gameObject.SetActive(false);
                }
            }
        }
     



        // Every box collider gets the same size and center: height 1.6 centered at 0.75, or
        // centered at 0 for sky vehicles. The other dimensions come from the model data.
        var cols = GetComponents<BoxCollider>();
        data.colliderSize.y = 1.6f;
        data.colliderCenter.y = 0.75f;
        if (tankController.vehicleType == VehicleType.sky) {
            data.colliderCenter.y = 0.0f;
        }

        for (int i = 0; i < cols.Length; i++) {            
            cols[i].size = data.colliderSize;
            cols[i].center = data.colliderCenter;
        }
        // Pattern and decal ids are sent one higher than stored, so a sent 0 becomes -1.
        patternId = (byte)photonView.instantiationData[4] - 1;
        data.SetPattern(patternId);
        decalId = (byte)photonView.instantiationData[6] - 1;
        data.SetDecal(decalId, tankController.vehicleType);

        // Controller setup runs only after the model, colliders and skin are bound.
        tankController.Setup();
  
        if (CheckLifebar()) {
            myLifeBar.player = transform;
        }
    }

    /// <summary>
    /// Marks the death on each client separately. The local player's kill count resets and power-up
    /// UI hides. An NPC's AI is switched off once its NPC vehicle component exists.
    /// </summary>
    public void Dead() {
        dead = true;
        hp = 0;

        if(IsMineAndNotNpc) {
            KillMessage.Instance.KillCount = 0;
            PowerUpUI.Instance.HideAll();
		} else if (tankController.npc) { //disable son
			StartCoroutine(NPCVehicleEnabled(false));
		}
        tankController.Dead();

        if (CheckLifebar()) {
            myLifeBar.Dead(true);
        }
    }

	/// <summary>
	/// Amphibious vehicles that are not ground type use the water explosion set when it exists.
	/// With effects enabled in the profile a random child effect is shown, otherwise the first one.
	/// An empty set shows nothing and plays no sound.
	/// </summary>
	public void Explode() {
		if (tankController.amphibian && (tankController.vehicleType != VehicleType.ground) && explosionContainerWater != null) {
			if (explosionContainerWater.childCount == 0) {
				return;
			}

			explosionContainerWater.transform.localPosition = Vector3.zero;
			explosionContainerWater.gameObject.SetActive(true);
			explosionContainerWater.GetChild(MyProfile.Instance.Effects ? UnityEngine.Random.Range(0, explosionContainerWater.childCount) : 0).gameObject.SetActive(true);
		} else {
			if (explosionContainer == null || explosionContainer.childCount == 0) {
				return;
			}

			explosionContainer.transform.localPosition = Vector3.zero;
			explosionContainer.gameObject.SetActive(true);
			explosionContainer.GetChild(MyProfile.Instance.Effects ? UnityEngine.Random.Range(0, explosionContainer.childCount) : 0).gameObject.SetActive(true);
		}

		SoundManager.Instance.Play3D(SoundName.generic_explotion, _transform.position);

	}

    /// <summary>
    /// Returns whether a pooled life bar is held. Without one, the first bar whose player is null
    /// is claimed, and the caller then sets its player. If the held bar now points elsewhere, a bar
    /// already pointing at this transform is adopted and refilled, and the old one is released. If
    /// no such bar exists, false is returned and myLifeBar is kept.
    /// </summary>
    bool CheckLifebar() {
        if (!myLifeBar) {
            for (int i = 0; i < GamePool.Instance.lifeBars.Length; i++) {
                var lifeBar = GamePool.Instance.lifeBars[i];
                if (lifeBar.player == null) {
                    myLifeBar = lifeBar;
                    return true;
                }
            }
            return false;
        } else {
            if (myLifeBar.player != transform) {
                for (int i = 0; i < GamePool.Instance.lifeBars.Length; i++) {
                    if (GamePool.Instance.lifeBars[i].player == transform) {
                        myLifeBar.player = null;
                        myLifeBar = GamePool.Instance.lifeBars[i];
                        myLifeBar.SetPosition(_transform.position, countryCode, playerName, legionName, playerHp, team);
                        myLifeBar.Hp = hp;
                        myLifeBar.gameObject.SetActive(true);
                        return true;
                    }
                }
            } else {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Forwards the hit direction and weapon to the controller's vehicleSnap component.
    /// </summary>
    public void AddImpactForce(Vector3 dir, WeaponType weapon) {
        tankController.vehicleSnap.AddImpactNoise(dir, weapon);
    }

    /// <summary>
    /// The local player's team is mirrored into NetworkManager.team. Any other vehicle recolours
    /// its airstrike indicator instead.
    /// </summary>
    internal void SetTeamInternal(Team t) {
        team = t;
        if (IsMineAndNotNpc) {
            NetworkManager.team = team;
        } else {
            GetComponentInChildren<AirstrikePlayerIndicator>().SetColor(team);
        }

        if (CheckLifebar()) {
            myLifeBar.ChangeTeam(team, IsMineAndNotNpc);
        }
    }

    [PunRPC]
    void SendMsg(byte msg) {
        if (CheckLifebar()) {
            myLifeBar.PlayEmoji(msg);
        }
    }

    [PunRPC]
    void AddDamage(short damage, byte enemyId, byte weapon, byte angle) {
        if (dead || NetworkManager.matchOver) {
            return;
        }

        if (NetworkManager.tutorial) {
            if (TutorialCanvas.Instance && TutorialCanvas.Instance.current == TutorialState.primary) {
                return;
            }
        }
        AddImpactForce(Utils.ByteAngleVector(angle), (WeaponType)weapon);

        if (inGameData) {
            HitSparkVehicle.Instance.Emit(inGameData.effectPivots.position);
        }

        // Only the client that dealt the hit counts it and remembers it for assists.
        if (enemyId == PhotonNetwork.player.ID) {
            iHitHim = true;
            MyProfile.Instance.inGameData.hit++;
        }

        // Negative damage is a percentage of playerHp, e.g. -20 with playerHp 300 gives 60.
        if (damage < 0) {
            damage = (short)(playerHp * damage / -100.0f);
        }

        // Damage is divided by the controller's shield multiplier and truncated, e.g. 55 with a
        // multiplier of 2 removes 27.
        hp -= (int)((float)damage / (float)tankController.shieldMulti);
    

        // The tutorial player cannot drop below 1 hp.
        if (NetworkManager.tutorial && hp <= 0 && !tankController.npc) {
            hp = 1;
        }

        // Each hit restarts regeneration: the owner starts healing 5 seconds after the last hit,
        // then heals every 2 seconds. Tutorial NPCs never regenerate.
        if (IsInvoking("AutoHeal")) {
            CancelInvoke("AutoHeal");
        }

        if (hp > 0 && photonView.isMine) {
            if (!NetworkManager.tutorial || !tankController.npc) {
                InvokeRepeating("AutoHeal", 5.0f, 2.0f);
            }
        }

        // An owned NPC turns on its attacker unless the damage came from the environment.
        if (tankController.npc && photonView.isMine && tankController.npcVehicle != null && enemyId != Const.EnviromentPhotonId) {

            tankController.npcVehicle.SetFavEnemy(enemyId, true);
        }

        if (hp <= 0) {
            Dead();

            // Kill credit goes only to the killer's client and only for an enemy; the team check
            // is skipped in the tutorial. The first-blood flag and 300 cash are given while no
            // first blood is recorded; otherwise the kill message is shown with its flag false.
            if (PhotonNetwork.player.ID == enemyId) {
                if (NetworkManager.tutorial || !NetworkRoomManager.Instance.SameTeam(enemyId, MyId())) {
                    KillMessage.Instance.killedEnemy = MyId();
                    KillMessage.Instance.KillCount++;
                    MyProfile.Instance.inGameData.kill++;

                    if (!NetworkRoomManager.firstBlood) {
                        MyProfile.Instance.inGameData.firstBlood = true;
                        CashCounter.Instance.Add(300);
                    } else {
                        KillMessage.Instance.FirstBlood(I2.Loc.LocalizationManager.GetTermTranslation("Network/You"), NetworkRoomManager.GetPlayer(MyId()).name, weapon, false);
                    }
                }
            }

            // An assist counts when the local player hit this vehicle, did not kill it, and the
            // vehicle did not kill itself.
            if (iHitHim && PhotonNetwork.player.ID != enemyId && MyId() != enemyId) {
                MyProfile.Instance.inGameData.assistedKill++;
            }

            // On the victim's own client, controls are disabled, the death is counted and the
            // camera follows the killer's vehicle if it is alive and is not this one.
            if (IsMineAndNotNpc) {
                tankController.enabled = false;
                KillMessage.Instance.killedEnemy = -1;
                KillMessage.lastKiller = enemyId;
                MyProfile.Instance.inGameData.death++;

                for (int i = 0; i < GamePool.Instance.vehicles.Count; i++) {
                    var tank = GamePool.Instance.vehicles[i].GetComponent<NetworkTank>();
                    if (tank.MyId() == enemyId) {
                        if (tank.MyId() != MyId()) {
                            if (!tank.dead) {
                                CameraSmoothFollow.Instance.killer = tank.transform;
                                break;
                            }
                        }
                    }
                }
            }

            //drop cash
            if (PhotonNetwork.isMasterClient && !NetworkManager.tutorial) {
                // Only the master client spawns the currency pickup, so each death drops it once.
                PickupsManager.Instance.AddPickup(PickupsManager.CurrencyDrop, _transform.position, 0.0f);
            }

            // Tutorial progression, with extra steps for the two listed NPC ids.
            if (NetworkManager.tutorial) {
                TutorialCanvas.Instance.TextDone();
                if (weapon == (byte)WeaponType.lightCannon || weapon == (byte)WeaponType.explosiveBarrel) {
                    TutorialCanvas.Instance.StopStateHud(TutorialHudState.secondaryShoot);
                }

                if (npcId == 105 || npcId == 101) {
                    if (npcId == 105) {
                        if (NetworkManager.Instance && NetworkManager.Instance.roomTime) {
                            NetworkManager.Instance.roomTime.SetIsOk();
                        }
                        CameraSmoothFollow.Instance.tankController.freezed = false;
                        MyAnalytics.TrackFtueInGame(4, "kill_first_npc");
                    } else {
                        MyAnalytics.TrackFtueInGame(5, "kill_second_npc");
                    }
                    TutorialCanvas.Instance.NextText();
                    PickupsManager.Instance.AddPickup(PickUpList.money, _transform.position);
                }
            }

            // The room manager records the killer, the victim and the weapon. The victim's own
            // client also shows the game over screen.
            if (NetworkRoomManager.Instance) {
                NetworkRoomManager.Instance.AddKillDead(enemyId, (byte)MyId(), weapon);
                if (IsMineAndNotNpc) {
                    GameOverScript.Instance.Show(enemyId, weapon);
                }
            }

            // The first death of the match sets the shared first-blood flag on every client. The
            // message names this vehicle unless the environment or the vehicle itself caused the
            // death.
            if (!NetworkRoomManager.firstBlood) {
                NetworkRoomManager.firstBlood = true;
                if (enemyId != Const.EnviromentPhotonId && enemyId != MyId()) {
                    KillMessage.Instance.FirstBlood(I2.Loc.LocalizationManager.GetTermTranslation("Network/You"), NetworkRoomManager.GetPlayer(MyId()).name, weapon, true, enemyId == PhotonNetwork.player.ID);
                } else {
                    KillMessage.Instance.FirstBlood("", "", 0, true, false);
                }
            }
            // Non-tutorial NPCs schedule their own revive.
            if (tankController.npc && !NetworkManager.tutorial) {
                StartCoroutine(AutoRevive());
            }
        } else {
            // Below 0.33 of max health the hp33 effect shows, and below 0.66 the hp66 effect.
            // Damage only switches between these; MedKitHeal also clears both.
            if (HpPercent < 0.33f) {
                PlayerVFXPool.Instance.StartVFX(this, PlayerState.hp33);
                PlayerVFXPool.Instance.StopVFX(this, PlayerState.hp66);
            } else if (HpPercent < 0.66f) {
                PlayerVFXPool.Instance.StopVFX(this, PlayerState.hp33);
                PlayerVFXPool.Instance.StartVFX(this, PlayerState.hp66);
            }
        }
        if (CheckLifebar()) {
            myLifeBar.Hp = hp;
        }
    }

   

    /// <summary>
    /// Replaces the buffer with 20 snapshots at the point's x and z, with zero timestamps,
    /// velocities and angles. m_TimestampCount keeps its value.
    /// </summary>
    void ResetStates(Vector3 point) {
        m_BufferedState = new State[20];
        for (int i = 0; i < m_BufferedState.Length; i++) {
            m_BufferedState[i].pos = new Vector2(point.x, point.z);
        }
    }

    [PunRPC]
    public void Revive(Vector3 point, bool pay) {
        if (!tankController) {
            tankController = GetComponent<TankController>();
        }

        // A paid revive also grants the shield pickup and the pro respawn effect.
        if (pay) {
            PlayerVFXPool.Instance.StartVFX(this, PlayerState.respawnPro);
            tankController.ShieldPicked(true);
        } else {
            PlayerVFXPool.Instance.StartVFX(this, PlayerState.respawn);
        }

        iHitHim = false;
    
        _transform.position = point;
        yPos = point.y;

        // Clearing old snapshots keeps remote copies from replaying movement from the death spot.
        ResetStates(point);

        var cols = GetComponents<BoxCollider>();
        for (int i = 0; i < cols.Length; i++) {
            cols[i].enabled = true;
        }

        // Every child is reactivated, including the explosion containers, whose effect children
        // are hidden next.
        for (int i = 0; i < _transform.childCount; i++) {
            _transform.GetChild(i).gameObject.SetActive(true);
        }

        if (explosionContainer) {
            for (int i = 0; i < explosionContainer.childCount; i++) {
                if (explosionContainer.GetChild(i).gameObject.activeSelf) {
                    explosionContainer.GetChild(i).gameObject.SetActive(false);
                }

            }

        }

        if (explosionContainerWater) {
            for (int i = 0; i < explosionContainerWater.childCount; i++) {
                if (explosionContainerWater.GetChild(i).gameObject.activeSelf) {
                    explosionContainerWater.GetChild(i).gameObject.SetActive(false);
                }

            }

        }
        if (photonView.isMine) {
            if (tankController.npc) {
                StartCoroutine(NPCVehicleEnabled(true));
            } else {
                tankController.enabled = true;
                tankController.weaponsController.Revive();
                CameraSmoothFollow.Instance.killer = null;
                WeaponButtons.Instance.Reset();
            }

            // Physics comes back on for the owner; Update made the body kinematic while dead.
            myRigidbody.isKinematic = false;

            CheckIfIsUnfair();
        }

        tankController.NotUnderBridge();
        hp = playerHp;

        if (CheckLifebar()) {
            myLifeBar.SetPosition(point, countryCode, playerName, legionName, playerHp, team);
            myLifeBar.gameObject.SetActive(true);
        }

        // Dead is cleared only after hp and the life bar are restored.
        dead = false;
        tankController.SnapEnable(true);
    }

    /// <summary>
    /// Invoked from Start for remote copies in team modes; applies the team recorded for this id,
    /// if any.
    /// </summary>
    void CheckTeam() {
        if (!photonView.isMine) {
            if (NetworkRoomManager.matchInfo.ContainsKey(MyId())) {
                SetTeamInternal(NetworkRoomManager.matchInfo[MyId()].team);
            }
        }
    }

    [PunRPC]
    void ChangeTeam(byte id, byte t) {
        if (NetworkRoomManager.Instance) {
            NetworkRoomManager.Instance.ChangePlayerTeam(id, t);            
        }
        SetTeamInternal((Team)t);
    }

    /// <summary>
    /// Throttles an off-screen remote copy. It marks slow mode and, at most every 0.5 seconds,
    /// turns unreliable synchronization back on. The next received snapshot is applied directly and
    /// switches it off again, so about one snapshot per half second is taken.
    /// </summary>
    void SlowUpdate() {
        slowUpdate = true;
        if (Time.time - slowUpdateTimer > 0.5f) {
            slowUpdateTimer = Time.time;
        } else {
            return;
        }
        photonView.synchronization = ViewSynchronization.Unreliable;
    }

    /// <summary>
    /// Invoked by UserPaused after the timeout; only the master client closes the owner's
    /// connection.
    /// </summary>
    void DestroySelf() {
        if (PhotonNetwork.isMasterClient) {
            var pp = PhotonPlayer.Find(this.photonView.ownerId);
            PhotonNetwork.CloseConnection(pp);
        }
    }

    /// <summary>
    /// After a master switch, playback restarts from the current position, slow mode ends and
    /// unreliable synchronization is restored.
    /// </summary>
    void OnMasterClientSwitched(PhotonPlayer newMasterClient) {
        ResetStates(this._transform.position);
        slowUpdate = false;
        if (photonView.synchronization != ViewSynchronization.Unreliable) {
            photonView.synchronization = ViewSynchronization.Unreliable;
        }

    }
        
    /// <summary>
    /// After 11 seconds, the owner picks a distant spawn point for the vehicle type; any other type
    /// revives at the world origin. AllViaServer makes every client, including the sender, run
    /// Revive in server order.
    /// </summary>
    IEnumerator AutoRevive() {
        yield return new WaitForSeconds(11f);
        
            if (photonView.isMine) {
                var point = Vector3.zero;
                switch (tankController.vehicleType) {
                    case VehicleType.ground:
                        point = GamePool.Instance.RandomDistantPoint(MapSettings.Instance.tankSpawn);
                    break;
                    case VehicleType.water:
                        point = GamePool.Instance.RandomDistantPoint(MapSettings.Instance.boatSpawn);
                    break;
                    case VehicleType.sky:
                        point = GamePool.Instance.RandomDistantPoint(MapSettings.Instance.heliSpawn);
                    break;
                }

                photonView.RPC("Revive", PhotonTargets.AllViaServer, point, false);
            }
    }

	/// <summary>
	/// Waits frame by frame until the NPC AI component exists, then enables or disables it.
	/// Enabling also triggers its automatic skill.
	/// </summary>
	IEnumerator NPCVehicleEnabled(bool on) {

		while (tankController.npcVehicle == null) {
			yield return null;
		}

		tankController.npcVehicle.Enabled(on);

		if (on) {
			tankController.npcVehicle.AutoSkill();
		}
	}

    /// <summary>
    /// Repeated by the InvokeRepeating in AddDamage and stops itself on death or match end. The
    /// heal is broadcast so all copies add the same amount.
    /// </summary>
    void AutoHeal() {
        if (dead || NetworkManager.matchOver) {
            CancelInvoke("AutoHeal");
            return;
        }

        if (photonView.isMine) {
            photonView.RPC("MedKitHeal", PhotonTargets.All, (short)-5);
        }
    }

    [PunRPC]
    public void MedKitHeal(short hpExtra) {
        if (dead) {
            return;
        }

        if (hpExtra < 0) {
            float percent = -hpExtra / 100.0f;
            hpExtra = (short)(playerHp * percent);
        }

        hp = hp + hpExtra;
        if (hp >= playerHp) {
            iHitHim = false;
            hp = playerHp;
            if (IsInvoking("AutoHeal")) {
                CancelInvoke("AutoHeal");
            }
        }

        if (CheckLifebar()) {
            myLifeBar.Hp = hp;
        }

        if (HpPercent < 0.33f) {
            PlayerVFXPool.Instance.StartVFX(this, PlayerState.hp33);
            PlayerVFXPool.Instance.StopVFX(this, PlayerState.hp66);
        } else if (HpPercent < 0.66f) {
            PlayerVFXPool.Instance.StopVFX(this, PlayerState.hp33);
            PlayerVFXPool.Instance.StartVFX(this, PlayerState.hp66);
        } else {
            PlayerVFXPool.Instance.StopVFX(this, PlayerState.hp33);
            PlayerVFXPool.Instance.StopVFX(this, PlayerState.hp66);
        }
    }

    /// <summary>
    /// Owner only. When the room manager reports unbalanced teams, it asks for a team for a player
    /// or an NPC, and broadcasts ChangeTeam if that differs.
    /// </summary>
    void CheckIfIsUnfair() {
        if (!photonView.isMine) {
            return;
        }

        if (NetworkRoomManager.Instance && NetworkRoomManager.Instance.AreTeamsUnfair()) {
            var team = !tankController.npc ? NetworkRoomManager.Instance.GetTeam() : NetworkRoomManager.Instance.GetNPCTeam();

            if (this.team != team) {
                photonView.RPC("ChangeTeam", PhotonTargets.All, (byte)MyId(), (byte)team);
            }
        }
    }

    /// <summary>
    /// The owner writes x and z, hull yaw and turret yaw, and readers must read them in the same
    /// order. Both sides skip while dead, paused or after the match.
    /// </summary>
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {
        if (dead || userPaused || NetworkManager.matchOver) {
            return;
        }

        if (stream.isWriting) {
            Vector2 vectorPosition = new Vector2(_transform.position.x, _transform.position.z);
            float angle = _transform.rotation.eulerAngles.y;
            float turretAngle = weaponsController.activeWeapon.turret.rotation.eulerAngles.y;

            stream.Serialize(ref vectorPosition);
            stream.Serialize(ref angle);
            stream.Serialize(ref turretAngle);
        } else {
            // Receive latest state information
            Vector2 pos = Vector2.zero;
            float rot = 0f;
            float tRot = 0f;
   

            stream.Serialize(ref pos);
            stream.Serialize(ref rot);
            stream.Serialize(ref tRot);

            // Shift buffer contents, oldest data erased, 18 becomes 19, ... , 0 becomes 1
            State latest = m_BufferedState[0];
            for (int i = m_BufferedState.Length - 1; i >= 1; i--) {
                m_BufferedState[i] = m_BufferedState[i - 1];
            }

            // Save currect received state as 0 in the buffer, safe to overwrite after shifting
            State s = new State();
            s.timestamp = info.timestamp;
            s.pos = pos;
            // Velocity comes from the last two snapshots, scaled by 0.7. From (0,0) at 1.0 to
            // (1,0) at 1.1, invTime is 10 and vel is (7,0,0).
            var invTime = (float)((1.0f / (s.timestamp - latest.timestamp)));
            s.vel = new Vector3((pos.x - latest.pos.x), 0, (pos.y - latest.pos.y)) * 0.7f * invTime;
            s.rot = rot;
            s.tRot = tRot;
            m_BufferedState[0] = s;

            m_TimestampCount = Mathf.Min(m_TimestampCount + 1, m_BufferedState.Length);

            // In slow mode the snapshot is applied at once and synchronization is turned off until
            // SlowUpdate reopens it.
            if (slowUpdate) {
                _transform.rotation = Quaternion.Euler(0f, rot, 0f);
                _transform.position = new Vector3(pos.x, yPos, pos.y);
                weaponsController.activeWeapon.turret.rotation = Quaternion.Euler(0f, tRot, 0f);
                slowUpdateTimer = Time.time;
                photonView.synchronization = ViewSynchronization.Off;
            }
        }
    }
    
    /// <summary>
    /// The owner sends current hp and position to each newly joined player that has a nickname.
    /// </summary>
    void OnPhotonPlayerConnected(PhotonPlayer newPlayer) {
        if (photonView.isMine) {
            if (String.IsNullOrEmpty(newPlayer.NickName)) {
                return;
            }
            photonView.RPC("UpdateHpAndPosition", newPlayer, (int)hp, _transform.position);
        }
    }

    [PunRPC]
    public void UpdateHpAndPosition(int health, Vector3 pos) {
        if (tankController == null) {
            tankController = GetComponent<TankController>();
        }
        hp = health;
        if (CheckLifebar()) {
            myLifeBar.Hp = hp;
        }
        _transform.position = pos;
        yPos = pos.y;
        if (hp <= 0) {
            Invoke("Dead", 0.2f);
        }
        if (IsMineAndNotNpc) {
            if (hp <= 0) {
                tankController.enabled = false;
                GameOverScript.Instance.Show(MyId(), 120);
            } else if (GameOverScript.Instance.gameOverScreen.activeInHierarchy) {
                tankController.enabled = true;
                GameOverScript.Instance.Hide();
            }
        }
    }

    [PunRPC]
    void UserPaused() {
        if (tankController.npc) {
            return;
        }

        if (this.userPaused) {
            userPaused = false;
            CancelInvoke("DestroySelf");
        } else {
            Invoke("DestroySelf", NetworkManager.timeOut);
            userPaused = true;
        }
    }

    //-------------------------------------------------//

    internal struct State {
        /// <summary>
        /// Send time of the snapshot, on the PhotonNetwork.time clock, in seconds.
        /// </summary>
        internal double timestamp;
        /// <summary>
        /// World x and z; height comes from yPos.
        /// </summary>
        internal Vector2 pos;
        /// <summary>
        /// Hull and turret yaw, in degrees.
        /// </summary>
        internal float rot;
        internal float tRot;
        /// <summary>
        /// Velocity estimated when the snapshot is received.
        /// </summary>
        internal Vector3 vel;
    }
}
