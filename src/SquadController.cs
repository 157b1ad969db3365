/*
 * Runs a networked squad of units that spawns near a human tank, chases the nearest living tank
 * and respawns after being wiped out. The owner of the photonView makes every decision and
 * broadcasts it by RPC: SpawnSquad sends a shared seed so each client builds the same layout, and
 * SetNewTarget sends a tank id. Late joiners and clients resuming from pause get a full snapshot
 * through SendData and SyncAllUnits. Awake must run before Start, since it caches the unit count
 * and applies title settings.
 */
using System;
using UnityEngine;
using System.Collections;

public class SquadController : Photon.MonoBehaviour {
	/// <summary>
	/// Array order defines each unit's id, which is the index used by DestroyUnit and by the
	/// snapshot arrays.
	/// </summary>
	[SerializeField] internal SquadUnit[] unit;
	[SerializeField] private float spawnRadius = 8;

	[SerializeField] internal float speed = 2;
	[SerializeField] internal float frecuency = 2;
	[SerializeField] internal float amplitude = 2;

	[SerializeField] internal int damage = 5;
	/// <summary>
	/// 125 is the "no target" sentinel, shared by GetClosestPlayer and SetNewTarget.
	/// </summary>
	private byte targetId = 125;
	internal Transform target;
	private float respawnTime = 5;
	/// <summary>
	/// Cached once in Awake, so units added to the array later are ignored.
	/// </summary>
	private int unitsCount;
	public static SquadController Instance;

	private void Awake () {
		unitsCount = unit.Length;
		Instance = this;

		// When disabled, the object is deactivated before Start runs, so the squad loop never
		// starts.
		if (!TitleData.squadSettings.enabled) {
			gameObject.SetActive (false);
			return;
		}
			
		spawnRadius = TitleData.squadSettings.spawnRadius;
		frecuency = TitleData.squadSettings.moveFrecuency;
		speed = TitleData.squadSettings.speed;
		amplitude = TitleData.squadSettings.moveAmplitude;
		damage = TitleData.squadSettings.damage;
		respawnTime = TitleData.squadSettings.respawnTime;
	}

	private IEnumerator Start () {
		// The loop waits until NetworkManager exists and its room time reports ready.
		while (NetworkManager.Instance == null || NetworkManager.Instance.roomTime == null || !NetworkManager.Instance.roomTime.isOk) {
			yield return null;
		}

		yield return new WaitForSeconds (2);

		if (photonView.isMine) {
			// Random.Range with int bounds excludes the maximum, so the seed is 0 to 32766 and
			// always fits in a short.
			photonView.RPC ("SpawnSquad", PhotonTargets.AllViaServer, GetSpawnPoint (), (short) UnityEngine.Random.Range (0, Int16.MaxValue));
		}

		yield return new WaitForSeconds (0.5F);

		while (true) {
			if (GamePool.Instance == null || GamePool.Instance.vehicles.Count == 0) {
				yield return null;
				continue;
			}

			if (NetworkManager.matchOver) {
				for (int u = 0; u < unitsCount; u++) {
					if (unit[u].alive) {
						unit[u].ExplodeInternal (true);
					}
				}

				break;
			}

			// Only the owner steers and respawns the squad. Other clients just idle here and
			// follow the RPCs.
			if (photonView.isMine) {
				//Get center
				Vector3 center = Vector3.zero;
				Vector3 velocity = Vector3.zero;
				int totalCount = 0;
				// Respawn stays true only if no unit is alive and none is still active, so a dying
				// unit whose object is active delays the respawn.
				bool respawn = true;

				for (int u = 0; u < unitsCount; u++) {
					if (unit[u].alive) {
						center += unit[u].transform.position;
						velocity += unit[u].velocity;
						totalCount ++;
						respawn = false;
					} else if (unit [u].gameObject.activeSelf) {
						respawn = false;
					}
				}

				if (totalCount > 0) {
					velocity /= totalCount;
					center /= totalCount;

					// The center is averaged before this wait, so the target is chosen from
					// positions half a second old.
					yield return new WaitForSeconds (0.5F);

					byte id = GetClosestPlayer (center);

					// The RPC is sent only on a change, so an unchanged target costs no traffic.
					if (id != targetId) {
						photonView.RPC ("SetNewTarget", PhotonTargets.AllViaServer, id);
					}
				} else if (respawn) {
					yield return new WaitForSeconds (respawnTime);

					photonView.RPC ("SpawnSquad", PhotonTargets.AllViaServer, GetSpawnPoint (), (short) UnityEngine.Random.Range (0, Int16.MaxValue));
				}

				yield return new WaitForSeconds (0.5F);
			} else {
				yield return new WaitForSeconds (respawnTime);
			}
		}
	}

	private void OnApplicationPause (bool pause) {
		if (!pause && gameObject.activeSelf) {
			// Restarting Start runs it from the top, so after the waits the owner sends SpawnSquad
			// again.
			StopAllCoroutines ();
			StartCoroutine (Start ());

			if (!photonView.isMine) {
				photonView.RPC ("RequestData", photonView.owner, PhotonNetwork.player.ID);
			}
		}
	}

	/// <summary>
	/// Compares squared distances and skips dead tanks. The nearest human tank wins; the nearest
	/// bot is used only when no human is alive. If no tank qualifies, it returns the sentinel 125.
	/// </summary>
	private byte GetClosestPlayer (Vector3 center) {
		int targetNetIndex = -1;
		int botIndex = -1;

		float distance = float.PositiveInfinity;
		float botDistance = float.PositiveInfinity;

		for (int c = 0; c < GamePool.Instance.networkTank.Count; c ++) {
			if (GamePool.Instance.networkTank [c].dead) {
				continue;
			}

			Vector3 p = GamePool.Instance.networkTank [c].transform.position - center;

			float d = p.sqrMagnitude;

			if (!GamePool.Instance.networkTank [c].tankController.npc) {
				if (d < distance) {
					targetNetIndex = c;
					distance = d;
				}
			} else {
				if (d < botDistance) {
					botIndex = c;
					botDistance = d;
				}
			}
		}

		byte id = 125;

		if (targetNetIndex != -1) {
			id = (byte) GamePool.Instance.networkTank [targetNetIndex].MyId ();
		} else if (botIndex != -1) {
			id = (byte) GamePool.Instance.networkTank [botIndex].MyId ();
		}

		return id;
	}

	private Vector3 GetClosestRealPlayerPosition () {
		int targetNetIndex = -1;

		float distance = float.PositiveInfinity;
		// Gives a horizontal point within 10 units of the origin. When a human is alive, the point
		// only picks which human is closest; otherwise the point itself is returned.
		Vector3 randomTarget = UnityEngine.Random.onUnitSphere * 10;

		randomTarget.y = 0;

		for (int c = 0; c < GamePool.Instance.networkTank.Count; c ++) {
			if (GamePool.Instance.networkTank [c].dead) {
				continue;
			}

			Vector3 p = GamePool.Instance.networkTank [c].transform.position - randomTarget;

			float d = p.sqrMagnitude;

			if (!GamePool.Instance.networkTank [c].tankController.npc) {
				if (d < distance) {
					targetNetIndex = c;
					distance = d;
				}
			}
		}

		if (targetNetIndex != -1) {
			return GamePool.Instance.networkTank [targetNetIndex].transform.position;
		}

		return randomTarget;
	}

	private Vector2 GetSpawnPoint () {
		Vector3 center = GetClosestRealPlayerPosition ();

		// The offset is on a sphere, so its y part is dropped on return, and the horizontal
		// distance can be less than 20.
		Vector3 offset = UnityEngine.Random.onUnitSphere * 20;

		for (int t = 0; t < 3; t ++) {
			Vector3 possibleSpawn = center + offset;
			bool rejected = false;

			for (int c = 0; c < GamePool.Instance.networkTank.Count; c ++) {
				if (!GamePool.Instance.networkTank [c].tankController.npc) {
					Vector3 d = GamePool.Instance.networkTank [c].transform.position - possibleSpawn;
					d.y = 0;

					// 400 is 20 squared, so a human tank within 20 units horizontally forces a new
					// offset and marks the spawn rejected. After the third try the
					// freshly drawn offset is returned without a check.
					if (d.sqrMagnitude < 400) {
						offset = UnityEngine.Random.onUnitSphere * 20;
						rejected = true;
						break;	
					}
				}
			}


			if (!rejected) {
				break;
			}
		}

		// Returns x and z as the Vector2, which SpawnSquad maps back to x and z.
		return new Vector2 (center.x + offset.x, center.z + offset.z);
	}
	#region RPC
	private void SendData (PhotonPlayer player) {
		Vector3[] positions = new Vector3 [unitsCount];
		bool[] alive = new bool [unitsCount];
		bool[] dir = new bool [unitsCount];

		for (int u = 0; u < unitsCount; u ++) {
			alive [u] = unit [u].alive;
			positions [u] = unit [u].transform.position;
			// The y slot carries the unit's offset instead of height, and SyncAllUnits unpacks it
			// the same way.
			positions [u].y = unit [u].offset;
			dir [u] = unit [u].rotDir == 1;
		}

		photonView.RPC ("SyncAllUnits", player, positions, alive, dir, targetId);
	}

	[PunRPC] private void SpawnSquad (Vector2 center, short seed) {
		// Every client draws the same sequence from this seed, so the number and order of
		// NextDouble calls below must match on all clients.
		System.Random r = new System.Random (seed);

		//Generate ground offset
		for (int u = 0; u < unitsCount; u ++) {
			Vector3 offset = new Vector3 ((float)r.NextDouble () - 0.5F, 0, (float)r.NextDouble () - 0.5F);
			// The direction comes from a square and is scaled by a random fraction, so each unit
			// lands within spawnRadius of the center. For example, with spawnRadius 8 and a draw
			// of 0.5, the unit sits 4 units away.
			offset = offset.normalized * spawnRadius * (float)r.NextDouble ();

			Vector3 finalPos = new Vector3 (center.x, 0, center.y) + offset;
			finalPos.y = 0.3F;

			unit [u].id = u;
			unit [u].controller = this;
			unit [u].StartAt (finalPos, (float)r.NextDouble (), (float)r.NextDouble ());
		}
	}

	[PunRPC] private void DestroyUnit (byte id) {
		// The id comes from the network, so out-of-range values are dropped.
		if (id >= unitsCount) {
			return;
		}

		unit [id].ExplodeInternal (false);
	}

	[PunRPC] private void SetNewTarget (byte id) {
		targetId = id;

		if (id == 125) {
			target = null;
			return;
		}

		// If no tank has the id, targetId still updates but target keeps its previous transform.
		for (int c = 0; c < GamePool.Instance.networkTank.Count; c ++) {
			if (GamePool.Instance.networkTank [c].MyId () == id) {
				target = GamePool.Instance.networkTank [c].transform;
				break;
			}
		}
	}

	[PunRPC] private void SyncAllUnits (Vector3[] pos, bool[] alive, bool[] dir, byte tId) {
		// Short or missing arrays are dropped without applying anything, so units keep their
		// current state.
		if (pos == null || alive == null || dir == null || pos.Length < unitsCount || alive.Length < unitsCount || dir.Length < unitsCount) {
			return;
		}

		for (int u = 0; u < unitsCount; u ++) {
			unit [u].controller = this;
			unit [u].id = u;

			if (alive [u]) {
				Vector3 finalPos = pos [u];
				finalPos.y = 0.3F;

				unit [u].StartAt (finalPos, 0, 0);
				unit [u].offset = pos [u].y;
				// Restores the direction sign: true becomes 1, false becomes -1.
				unit [u].rotDir = dir [u] ? 1 : -1;
			} else {
				unit [u].ExplodeInternal (true);
			}
		}

		SetNewTarget (tId); 
	}

	[PunRPC] private void RequestData (int playerId) {
		// Only the owner holds the authoritative state, so other clients ignore the request.
		if (!photonView.isMine) {
			return;
		}

		for (int p = 0; p < PhotonNetwork.playerList.Length; p ++) {
			if (PhotonNetwork.playerList [p].ID == playerId) {
				SendData (PhotonNetwork.playerList [p]);
				break;
			}
		}
	}

	private void OnPhotonPlayerConnected (PhotonPlayer player) {
		if (!gameObject.activeSelf) {
			return;
		}

		if (photonView.isMine) {
			SendData (player);
		}
	}
	#endregion
}
