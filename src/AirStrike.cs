/*
 * Runs a networked air strike. After a plane from AirDropScript drops, one or more bombs fall
 * under simple integrated gravity. Each bomb that reaches y = 0 explodes once, shows its effect,
 * shakes the camera and, on the owning client, sends damage RPCs through MakeDamage. Awake reads
 * tech stats and builds the bomb set, using a seeded random spread for abaddon; Start waits for
 * the drop and sets initialized, and Update then moves and detonates bombs. Damage either scans
 * pooled targets by flat distance or, when the object has a collider, hits what the trigger
 * callbacks collected. Once every bomb object is inactive, Hide disables the component and the
 * owner destroys the network object.
 */
using UnityEngine;
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections.Generic;
using I2.Loc;

[System.Serializable]
public class Bomb
{
	public Transform bomb;
	public GameObject marker;

	[HideInInspector]
	public bool exploded;
	[HideInInspector]
	public float explotionTime;
	[HideInInspector]
	public Vector3 velocity = Vector3.zero;
	[HideInInspector]
	public Vector3 force = Vector3.zero;
}

public class AirStrike : Photon.MonoBehaviour 
{
	[Header("AirStrike")]
	[SerializeField]
	UIStats stats;
	
	[SerializeField]
	private float gravity = 1;

    [SerializeField]
    private WeaponType type = WeaponType.nuke;

	[SerializeField]
	private Bomb[] bombs;

	[SerializeField]
	private float waitTime = 3;

	/// <summary>
	/// Radius for the first distance-scan hit; later residual hits lerp toward minExplosionRadius
	/// as residualDecay grows.
	/// </summary>
	[SerializeField]
	private float explosionRadius;
	[SerializeField]
	private float minExplosionRadius;
	[SerializeField]
	private float disableTime = 10;

    [SerializeField]
    private Tech techType;

    [Header("Damage")]
    [SerializeField]
    private Vector2 damageRange;
    [SerializeField][Range(0,1)]
    private float damagePerSecondPercent;

    [Header("Shake Params")]
    [SerializeField]
    private float shakeIntensity = 0.25f;
    [SerializeField]
    private float shakeDecay = 0.05f;

    [Header("Sounds")]
    [SerializeField]
    private SoundName sirenSound;
    [SerializeField]
    private SoundName explosionSound;

    float residualTimer = 1;

    int shooterId;

    //local, no netwrok, play in all clients
    bool initialized;
    bool addingResidualDamage;
    /// <summary>
    /// Lerp factor from explosionRadius to minExplosionRadius. MakeDamage adds 0.2 per owner call
    /// while residual damage is on, and Mathf.Lerp clamps it, so after five calls the radius stays
    /// at the minimum.
    /// </summary>
    float residualDecay = 0;

    /// <summary>
    /// Targets currently inside the trigger, filled only when the object has a collider; MakeDamage
    /// hits each one at full dRange.y.
    /// </summary>
    List<NetworkTank> playerOnRadius = new List<NetworkTank>();
    List<DefenseTurret> turretOnRadius = new List<DefenseTurret>();
    List<NPCMonster> monsterOnRadius = new List<NPCMonster>();
    List<DroneScript> droneOnRadius = new List<DroneScript>();

    /// <summary>
    /// Chooses between trigger-list damage and the distance scan in MakeDamage.
    /// </summary>
    bool useCollider;
    Vector3 residualPos;

	void Awake()
	{
		// Copies the tech's stats into the UI stats component; attack scales damage below and
		// fireSpeed sets the abaddon bomb count.
		TechData tech = Catalog.Instance.GetTech((int)techType);
		
		stats.attack = tech.attack;
		stats.armor = tech.armor;
		stats.fireSpeed = tech.fireSpeed;
		stats.movement = tech.movement;

        // Negates and scales by attack: (10, 50) with attack 2 becomes (-20, -100), and MakeDamage
        // passes these values on unchanged.
        damageRange *= -stats.attack;

        if (GetComponent<Collider>() != null)
            useCollider = true;

		switch(techType)
		{
			case Tech.abaddon:
				// Bomb count is fireSpeed halved and truncated, so 7 gives 3. Below 2 it gives 0,
				// leaving bombs empty, so Update hides the strike on its first initialized frame.
				int amount = (int)(stats.fireSpeed / 2);
				
				GameObject originalBomb = bombs[0].bomb.gameObject;

				GameObject marker = bombs[0].marker;

				Bomb[] bs = new Bomb[amount];

				// The seed comes from instantiation data, so each client running this Awake draws
				// the same offsets and forces.
				int seed = (int)photonView.instantiationData[1];

				System.Random r = new System.Random(seed);

				for(int i = 0; i < amount; i ++)
				{
					bs[i] = new Bomb();

					// The first bomb reuses the authored bomb and marker; the rest are clones
					// parented under this object.
					if( i == 0)
					{
						bs[i].bomb = originalBomb.transform;
						bs[i].marker = marker;
					}
					else
					{
						bs[i].bomb = Instantiate(originalBomb).transform;
						bs[i].bomb.parent = transform;
						bs[i].marker = Instantiate(marker);
						bs[i].marker.transform.parent = transform;
					}

					// x and z are r.Next(-1000,1000)/100, so -10 to 9.99 units from the strike
					// center; y keeps the authored drop height.
					Vector3 posOffset = new Vector3(r.Next(-1000,1000)/100f, originalBomb.transform.localPosition.y, r.Next(-1000,1000)/100f);
					// r.Next(400) is 0 to 399, so force.y ends up between -6.99 and -3.
					bs[i].force = new Vector3(0,-r.Next(400)/100f -3,0);

					bs[i].bomb.localPosition = posOffset;
					// The marker sits on the local ground plane directly beneath its bomb.
					posOffset.y = 0;
					bs[i].marker.transform.localPosition = posOffset;
				}

				bombs = bs;
			break;

            case Tech.nuke:
            case Tech.ignis:
            break;
		}

        // Slot 0 of instantiation data must unbox as a byte holding the shooter's player id.
        shooterId = (byte)photonView.instantiationData[0];

        for (int i = 0; i < bombs.Length; i++)
        {
            // Bombs stay hidden until Start sees the drop; child 1 is shown while falling and
            // child 0 only after impact.
            bombs[i].bomb.gameObject.SetActive(false);
            bombs[i].bomb.GetChild(0).gameObject.SetActive(false);
            bombs[i].bomb.GetChild(1).gameObject.SetActive(true);
        }
	}

    /// <summary>
    /// Coroutine: shows the siren alert, asks AirDropScript for a plane over this XZ point, and
    /// waits frame by frame for that plane's drop flag.
    /// </summary>
    IEnumerator Start()
    {
        CanvasScript.Instance.airstrikeAlert.GetComponent<SoundPlayer>().sound = sirenSound;

        CanvasScript.Instance.airstrikeAlert.SetActive(true);

        Vector2 pos = new Vector2(transform.position.x, transform.position.z);
        int index = AirDropScript.Instance.StartDrop(pos, waitTime);

        while (!AirDropScript.Instance.planes[index].drop)
            yield return null;

        // Set before the bombs are activated, with no yield between, so Update never sees every
        // bomb inactive and hides early.
        initialized = true;

        MatchNotification.Instance.AddNotification(NetworkRoomManager.GetPlayer(shooterId).name + " " + LocalizationManager.GetTermTranslation("Network/NukeLaunched"));

        if (NetworkManager.tutorial)
            CameraSmoothFollow.Instance.killer = GamePool.Instance.networkTank[2].transform;

        for (int i = 0; i < bombs.Length; i++)
        {
            bombs[i].bomb.gameObject.SetActive(true);
        }
    }

	void Update()
	{
        if (!initialized)
            return;

        // At match end the strike is removed without detonating any bombs still falling.
        if (NetworkManager.matchOver)
		{
			Hide();
            if (CanvasScript.Instance.airstrikeAlert.activeSelf)
                CanvasScript.Instance.airstrikeAlert.SetActive(false);

			return;
		}

        
		// Residual damage is armed inside MakeDamage, and impacts call it only on the owner, so
		// this timer runs only there. Each tick restarts a one-second wait.
		if(addingResidualDamage && damagePerSecondPercent > 0)
		{
			residualTimer -= Time.deltaTime;

			if (residualTimer <= 0)
            {
				residualTimer = 1;
                MakeDamage(damageRange * damagePerSecondPercent, residualPos);
			}
		}

		bool ended = true;

		for(int i = 0; i < bombs.Length; i ++)
		{
			Bomb bomb = bombs[i];
			// Reaching world y = 0 counts as impact.
			if(bomb.bomb.position.y <= 0)
			{
                if(!bomb.exploded)
                {
                    bomb.exploded = true;
					if(photonView.isMine)
					{
                        // Only the owning client applies damage; the visuals and sound below run
                        // on every client.
                        MakeDamage(damageRange, bomb.bomb.position);			
					}
					bomb.explotionTime = Time.time;
					bomb.bomb.GetChild(0).gameObject.SetActive(true);
					bomb.bomb.GetChild(1).gameObject.SetActive(false);
					Vector3 pos = bomb.bomb.position;
					pos.y = 0;
					// Clamps the bomb to y = 0, since the last frame's step can carry it below
					// ground.
					bomb.bomb.position = pos;
					if(bomb.marker != null)
					{
						if(bomb.marker.activeSelf)
							bomb.marker.SetActive(false);
                    }
                    if (CanvasScript.Instance.airstrikeAlert.activeSelf)
                        CanvasScript.Instance.airstrikeAlert.SetActive(false);

                    CameraSmoothFollow.Instance.Shake(shakeIntensity, shakeDecay);

                    SoundManager.Instance.Play3D(explosionSound, bomb.bomb.position, 0);

                    // In the tutorial every impact ends the match through TutorialManager.
                    if (NetworkManager.tutorial)
                        TutorialManager.Instance.MatchEnd();
                }
				else if(bomb.bomb.gameObject.activeSelf && bomb.explotionTime <= Time.time - disableTime)
				{
					// Turning the bomb off after disableTime is what later lets ended become true.
					bomb.bomb.gameObject.SetActive(false);
				}
			}
			else
			{
				// Explicit Euler step: velocity gains (gravity down plus force) times dt, then
				// position moves by velocity times dt. With gravity 1 and force.y -3, speed grows
				// by 4 units per second each second.
				bomb.velocity += Vector3.down * gravity * Time.deltaTime + bomb.force * Time.deltaTime;
				bomb.bomb.position += bomb.velocity * Time.deltaTime;
			}

			if(bomb.bomb.gameObject.activeSelf)
				ended = false;
		}
		
		// ended stays true only when every bomb object is inactive, that is, each has exploded and
		// timed out.
		if(ended)
		{
			Hide();
		}
	}

    /// <summary>
    /// Keeps trigger lists of live targets by tag without duplicates; entries that die later are
    /// pruned in MakeDamage.
    /// </summary>
    void OnTriggerEnter(Collider coll)
    {
        if (!useCollider)
            return;

        if(coll.CompareTag("tank"))
        {
            NetworkTank tank = coll.GetComponent<NetworkTank>();
            if(!tank.dead && !playerOnRadius.Contains(tank))
                playerOnRadius.Add(tank);
        }
        if (coll.CompareTag("defenseturret"))
        {
            DefenseTurret turret = coll.GetComponent<DefenseTurret>();
            if (!turret.dead && !turretOnRadius.Contains(turret))
                turretOnRadius.Add(turret);
        }
        if (coll.CompareTag("monster"))
        {
            NPCMonster monster = coll.GetComponent<NPCMonster>();
            if (!monster.dead && !monsterOnRadius.Contains(monster))
                monsterOnRadius.Add(monster);
        }
        if (coll.CompareTag("drone"))
        {
            DroneScript drone = coll.GetComponent<DroneScript>();
            if (!drone.dead && !droneOnRadius.Contains(drone))
                droneOnRadius.Add(drone);
        }
    }

    /// <summary>
    /// Removes targets that leave the trigger so later residual ticks no longer reach them.
    /// </summary>
    void OnTriggerExit(Collider coll)
    {
        if (!useCollider)
            return;

        if (coll.CompareTag("tank"))
        {
            NetworkTank tank = coll.GetComponent<NetworkTank>();
            if(playerOnRadius.Contains(tank))
                playerOnRadius.Remove(tank);
        }
        if (coll.CompareTag("defenseturret"))
        {
            DefenseTurret turret = coll.GetComponent<DefenseTurret>();
            if (turretOnRadius.Contains(turret))
                turretOnRadius.Remove(turret);
        }
        if (coll.CompareTag("monster"))
        {
            NPCMonster monster = coll.GetComponent<NPCMonster>();
            if (monsterOnRadius.Contains(monster))
                monsterOnRadius.Remove(monster);
        }
        if (coll.CompareTag("drone"))
        {
            DroneScript drone = coll.GetComponent<DroneScript>();
            if (droneOnRadius.Contains(drone))
                droneOnRadius.Remove(drone);
        }
    }

    /// <summary>
    /// Checks that the canvas and its alert still exist before hiding the alert.
    /// </summary>
    void OnDestroy()
    {
        if(CanvasScript.Instance && CanvasScript.Instance.airstrikeAlert)
            if (CanvasScript.Instance.airstrikeAlert.activeSelf)
                CanvasScript.Instance.airstrikeAlert.SetActive(false);
    }

    /// <summary>
    /// Arms residual damage on any client that calls it, but only the owner sends damage. Without a
    /// collider, targets are found by horizontal distance and damage falls off linearly; with one,
    /// each collected target gets dRange.y.
    /// </summary>
    void MakeDamage(Vector2 dRange, Vector3 center)
    {
        if (damagePerSecondPercent > 0)
        {
            residualPos = center;
            addingResidualDamage = true;
        }

        if (photonView.isMine)
        {
            if (!useCollider)
            {
                // Example: radius 10, minimum 4 and residualDecay 0.4 give 7.6.
                float actualRadius = Mathf.Lerp(explosionRadius, minExplosionRadius, residualDecay);

                for (int j = 0; j < GamePool.Instance.vehicles.Count; j++)
                {
                    // y is zeroed so only horizontal distance counts; comparing squared values
                    // avoids a square root for misses.
                    Vector3 pos = center - GamePool.Instance.vehicles[j].transform.position;
                    pos.y = 0;
                    float magnitude = pos.sqrMagnitude;
                    if (magnitude <= actualRadius * actualRadius)
                    {
                        NetworkTank t = GamePool.Instance.vehicles[j].GetComponent<NetworkTank>();

                        if (!t.dead)
                        {
                            // t is 1 at the center and 0 at the edge, so dRange.y is center damage
                            // and dRange.x edge damage. Radius 10, distance 5 and dRange (-20,
                            // -100) give t 0.5 and -60.
                            float dam = Mathf.Lerp(dRange.x, dRange.y, (actualRadius - Mathf.Sqrt(magnitude)) / actualRadius);

                            // Damage is sent as a short, so the float is truncated toward zero;
                            // the last argument is ByteAngle of the target position and the
                            // center.
                            t.photonView.RPC("AddDamage", PhotonTargets.All, new object[]
                                    {
                                (short)dam,
                                (byte) shooterId,
                                (byte) type,
								t.transform.position.ByteAngle(center)
                                    });
                        }
                    }
                }

                for (int j = 0; j < GamePool.Instance.superWeapons.Count; j++)
                {
                    Vector3 pos = center - GamePool.Instance.superWeapons[j].transform.position;
                    pos.y = 0;
                    float magnitude = pos.sqrMagnitude;
                    if (magnitude <= actualRadius * actualRadius)
                    {
                        float dam = Mathf.Lerp(dRange.x, dRange.y, (actualRadius - Mathf.Sqrt(magnitude)) / actualRadius);
                        // Super weapons are dispatched by tag, and other tags are skipped; drones
                        // receive no weapon type.
                        switch (GamePool.Instance.superWeapons[j].tag)
                        {
                            case "monster":
                                GamePool.Instance.superWeapons[j].GetPhotonView().RPC("AddMonsterDamage", PhotonTargets.All, new object[]
                                    {
                                    (short)dam,
                                    (byte) shooterId,
									(byte) type
                                    });
                                break;
                            case "defenseturret":
                                GamePool.Instance.superWeapons[j].GetPhotonView().RPC("AddTurretDamage", PhotonTargets.All, new object[]
                                    {
                                    (short)dam,
                                    (byte) shooterId,
									(byte) type
                                    });
                                break;
                            case "drone":
                                GamePool.Instance.superWeapons[j].GetPhotonView().RPC("AddDroneDamage", PhotonTargets.All, new object[]
                                    {
                                    (short)dam,
                                    (byte) shooterId
                                    });
                                break;
                        }
                    }
                }

                // Barrels in range get an Explode RPC carrying only the shooter, with no damage
                // value.
                for (int j = 0; j < GamePool.Instance.barrels.Count; j++)
                {
                    Vector3 pos = center - GamePool.Instance.barrels[j].transform.position;
                    pos.y = 0;
                    float magnitude = pos.sqrMagnitude;
                    if (magnitude <= actualRadius * actualRadius)
                    {
                        GamePool.Instance.barrels[j].GetComponent<BarrelScript>().photonView.RPC("Explode", PhotonTargets.All, new object[]
                                {
                                (byte) shooterId,
                                false

                                });
                    }
                }

                // Squad units use a strict less-than test and have Explode called directly rather
                // than through an RPC.
                if (SquadController.Instance && SquadController.Instance.gameObject.activeSelf)
                {
                    for (int j = 0; j < SquadController.Instance.unit.Length; j++)
                    {
                        if (SquadController.Instance.unit[j].alive)
                        {
                            Vector3 pos = center - SquadController.Instance.unit[j].transform.position;
                            pos.y = 0;
                            if (pos.sqrMagnitude < actualRadius * actualRadius)
                                SquadController.Instance.unit[j].Explode();
                        }
                    }
                }
            }
            else
            {
                for (int j = 0; j < playerOnRadius.Count; j++)
                {
                    NetworkTank target = playerOnRadius[j];
                    if (target && !target.dead)
                    {
                        // Trigger mode ignores distance: each target takes the full dRange.y.
                        float dam = dRange.y;
                        target.photonView.RPC("AddDamage", PhotonTargets.All, new object[]
                        {
                        (short)dam,
                        (byte) shooterId,
						(byte) type,
						target.transform.position.ByteAngle(center)
                        });
                    }
                    else
                    {
                        // Dead or destroyed entries are removed during the loop; j steps back so
                        // the next entry is not skipped.
                        playerOnRadius.Remove(target);
                        j--;
                    }
                }
                for (int j = 0; j < turretOnRadius.Count; j++)
                {
                    DefenseTurret target = turretOnRadius[j];
                    if (target && !target.dead)
                    {
                        float dam = dRange.y;
                        target.photonView.RPC(
                            "AddTurretDamage",
                            PhotonTargets.All,
                            new object[]
                            {
                                (short)dam,
                                (byte)shooterId,
								(byte) type
                            });
                    }
                    else
                    {
                        turretOnRadius.Remove(target);
                        j--;
                    }
                }
                for (int j = 0; j < monsterOnRadius.Count; j++)
                {
                    NPCMonster target = monsterOnRadius[j];
                    if (target && !target.dead)
                    {
                        float dam = dRange.y;
                        target.photonView.RPC("AddMonsterDamage", PhotonTargets.All, new object[]
                    {
                    (short)dam,
                    (byte) shooterId,
					(byte) type
                    });
                    }
                    else
                    {
                        monsterOnRadius.Remove(target);
                        j--;
                    }
                }
                for (int j = 0; j < droneOnRadius.Count; j++)
                {
                    DroneScript target = droneOnRadius[j];
                    if (target && !target.dead)
                    {
                        float dam = dRange.y;
                        target.photonView.RPC("AddDroneDamage", PhotonTargets.All, new object[]
                    {
                    (short)dam,
                    (byte) shooterId
                    });
                    }
                    else
                    {
                        droneOnRadius.Remove(target);
                        j--;
                    }
                }
            }

            // Each owner call moves the next scan radius a fifth of the way toward
            // minExplosionRadius.
            if (damagePerSecondPercent > 0)
                residualDecay += 0.2f;
        }
    }
	
	/// <summary>
	/// Stops Update on this client; only the owner calls PhotonNetwork.Destroy, which removes the
	/// object on all clients.
	/// </summary>
	void Hide()
	{
		enabled = false;
		if(photonView.isMine)
		{
            PhotonNetwork.Destroy(gameObject);
        }
		
	}
}
