/*
 * Abstract base for a tank's weapon components, which WeaponsController adds at runtime. SetData
 * must run before Start, because Start reads tankController.stats to fetch scaled settings from
 * WeaponsData. Start also disables the component on tanks that are not local non-NPC players. Each
 * frame an active weapon adds usage time to profile counters and turns the turret from right-stick
 * input, setting aiming. Subclasses supply Shoot and StopShooting. Activate and Deactivate toggle
 * active, and Deactivate also stops shooting. AutoAimAngle picks a yaw toward the nearest visible
 * valid target.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

[RequireComponent(typeof(WeaponsController))]

public abstract class WeaponBase : Photon.MonoBehaviour {
	[Header("WeaponBase")]
	public Transform turret;
	/// <summary>
	/// Per-tank copy built in Start, with damage and timings already scaled by the tank's stats.
	/// </summary>
	public WeaponSettings weapon;
	public Transform muzzleFire;
	protected TankController tankController;
	protected NetworkTank networkTank;
	protected WeaponsController weaponsController;
	public Transform bulletSpawnPoint;
	[HideInInspector]
	public Vector3 aimDeltaPos;
	[SerializeField]
	public WeaponType type;
	/// <summary>
	/// Selects which InGameVehicleData slot SetData reads and which usage counter Update adds to.
	/// </summary>
	public ObscuredBool primary = false;
	[HideInInspector]
	public ObscuredBool active = false;
	public ObscuredBool aiming = false;
	public ObscuredBool canShoot = true;
	/// <summary>
	/// With 60 fps the turret Lerp factor is about 0.67 per frame; at 40 fps or lower the factor
	/// reaches 1 and the turret snaps.
	/// </summary>
	private ObscuredFloat lerpSpeed = 40f;

	protected virtual void Awake () {	}

	public virtual void SetData(InGameVehicleData ingameData) {
		if (primary) {
			turret = ingameData.primaryWeapon.turret;
			muzzleFire = ingameData.primaryWeapon.muzzfleFire;
			bulletSpawnPoint = ingameData.primaryWeapon.bulletSpawnPoint;
		} else {
			turret = ingameData.secondaryWeapon.turret;
			muzzleFire = ingameData.secondaryWeapon.muzzfleFire;
			bulletSpawnPoint = ingameData.secondaryWeapon.bulletSpawnPoint;
		}
		tankController = GetComponent<TankController>();
		weaponsController = GetComponent<WeaponsController>();
		networkTank = GetComponent<NetworkTank>();
	}

	protected virtual void Start () {
		weapon = WeaponsData.Instance.GetSetting(type, tankController.stats);
		// Update therefore runs only on the local player's own tank.
		if (!networkTank.IsMineAndNotNpc) this.enabled = false;
	}

	public virtual void Activate() {
		active = true;
	}

	public virtual void Deactivate() {
		active = false;
		StopShooting();
	}

	protected virtual void Update () {
		if (!active) return;
		// Once the match is over the weapon deactivates and stays off, since Update returns on
		// !active.
		if (NetworkManager.matchOver) {
			Deactivate();
			return;
		}
		if (primary) MyProfile.epValues.primary_weapon_used += Time.deltaTime;
		else MyProfile.epValues.secondary_weapon_used += Time.deltaTime;
		WeaponUpdate();
	}

	public abstract void Shoot(float angle, Ray ray, bool onRelease);
	public abstract void StopShooting();
	public virtual void UpdateAll() { }

	public virtual void Dead() {
		this.enabled = false;
	}

	public virtual void NotUnderBridge() {
		if (!tankController.underBridge)
			return;

	}

	public virtual void UnderBridge() {
		if (tankController.underBridge)
			return;

	}

	/// <summary>
	/// The three pools are walked as one index range; with 3 vehicles, 2 super weapons and 4
	/// barrels, i 0–2 are vehicles, 3–4 are super weapons and 5–8 are barrels. Squared distances
	/// avoid square roots. The method returns the current turret yaw when nothing qualifies.
	/// </summary>
	public float AutoAimAngle() {
		float minDistance = weapon.autoAimDistance * weapon.autoAimDistance;
		float angle = turret.rotation.eulerAngles.y;
		for (int i = 0; i < GamePool.Instance.vehicles.Count + GamePool.Instance.superWeapons.Count + GamePool.Instance.barrels.Count; i++) {
			Transform potentialTarget;

			if (i < GamePool.Instance.vehicles.Count) potentialTarget = GamePool.Instance.vehicles[i].transform;
			else if ((i - GamePool.Instance.vehicles.Count) < GamePool.Instance.superWeapons.Count) potentialTarget = GamePool.Instance.superWeapons[i - GamePool.Instance.vehicles.Count].transform;
			else potentialTarget = GamePool.Instance.barrels[i - GamePool.Instance.vehicles.Count - GamePool.Instance.superWeapons.Count].transform;
			
			if (potentialTarget != transform) {
				Vector3 target = new Vector3(potentialTarget.position.x - turret.position.x, 0f, potentialTarget.position.z - turret.position.z);
				float sqrDist = target.sqrMagnitude;
				if (sqrDist < minDistance) {
					target.Normalize();
					// Vector3.Angle gives 0 to 180 degrees, which must be under autoAimRange.
					float tAngle = Vector3.Angle(target, turret.forward);
					if (Mathf.Abs(tAngle) < weapon.autoAimRange && RayCastOtherPlayer(potentialTarget)) {
						NetworkTank t = potentialTarget.GetComponent<NetworkTank>();
						// Tanks are filtered by team unless in the tutorial; other targets are
						// accepted as they are.
						if (t) {
							if (NetworkManager.tutorial || !NetworkRoomManager.Instance.SameTeam(t.MyId(), networkTank.MyId())) {
								// Shrinking minDistance means each later target must be closer to
								// replace this one.
								minDistance = sqrDist;
								angle = Quaternion.LookRotation(target).eulerAngles.y;
							}
						}
						else {
							minDistance = sqrDist;
							angle = Quaternion.LookRotation(target).eulerAngles.y;
						}
					}
				}
			}
		}
		return angle;
	}

	/// <summary>
	/// Linecasts at a fixed height, -0.25 under a bridge and 0.25 otherwise, and returns true only
	/// if the first collider hit belongs to the target's own transform.
	/// </summary>
	public bool RayCastOtherPlayer(Transform t) {
		if (t == null || t == transform) return false;
		RaycastHit hit;
		Vector3 p = bulletSpawnPoint.position;
		p.y = tankController.underBridge ? -0.25f: 0.25f;
		if (Physics.Linecast(p, new Vector3(t.position.x, p.y, t.position.z), out hit, weaponsController.weaponShootLayers.value))	
		if (hit.collider.transform == t) return true;
		return false;
	}

	private void WeaponUpdate() {
		// Touch joystick and gamepad axes are summed.
		float xAxis = TouchJoystick.rightAxis.x + Input.GetAxis("Horizontal2");
		float yAxis = TouchJoystick.rightAxis.y + Input.GetAxis("Vertical2");
		// Reset every frame, so aiming is true only while a stick is off centre.
		aiming = false;
		if (xAxis != 0 || yAxis != 0) {
			TurretMovement(xAxis, yAxis);
			aiming = true;
		}
	}

	private void TurretMovement(float xAxis, float yAxis) {
		float angle = Quaternion.LookRotation((xAxis * Vector3.right) + (yAxis * Vector3.forward)).eulerAngles.y;

		turret.rotation = Quaternion.Lerp(turret.rotation, Quaternion.Euler(0, angle, 0), Time.deltaTime * lerpSpeed);
		angle = turret.rotation.eulerAngles.y;
	}

}
