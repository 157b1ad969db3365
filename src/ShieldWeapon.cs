/*
 * Implements a shield-dash primary weapon. Pressing fire sends the turret's yaw to every client in
 * a ShieldDash RPC. The owning client then drives the tank along that heading at rising speed
 * until a timer calls StopDashing, and a second timer holds the weapon in reloading until Reload
 * runs. The dashing and reloading flags gate input, movement and shield visibility, and alreadyHit
 * limits damage to one hit per enemy tank per dash.
 */
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class ShieldWeapon : WeaponBase {
	/// <summary>
	/// Separate unparented object made in Awake, so OnDestroy has to destroy it explicitly.
	/// </summary>
	private ShieldScript shield;
	private ObscuredBool reloading = false;
	private ObscuredBool dashing = false;
	private Vector3 dashDirection = Vector3.zero;
	private float speed;
	private float angle;

	/// <summary>
	/// Ids of tanks damaged during the current dash, cleared by Activate and Reload.
	/// </summary>
	private List<int> alreadyHit = new List<int>();

	protected override void Awake() {
		base.Awake();
		// Awake runs inside AddComponent, before WeaponsController has set type, primary or
		// SetData, so only the shield object is prepared here.
		shield = (Instantiate(Resources.Load("Weapons/Shield", typeof(GameObject))) as GameObject).GetComponent<ShieldScript>();
		shield.transform.position = transform.position;
		shield.GetComponent<ShieldScript>().weapon = this;
		shield.gameObject.SetActive(false);
	}

	protected override void Update() {
		if (!active) return;
		base.Update();
		if ((TouchJoystick.fire || Input.GetButtonDown("Fire3"))) {
			if (!reloading && !dashing) Shoot(turret.transform.eulerAngles.y, new Ray(), true);
		}
		UpdateAll();
	}

	public override void UpdateAll() {
		if (!photonView.isMine) return;
		UpdateDash();
		UpdateShield();
	}

	public override void Shoot(float angle, Ray ray, bool onRelease) {
		// The yaw is truncated to a short for the RPC, so 271.6 degrees is sent as 271.
		if (!reloading && photonView.isMine) if (onRelease) photonView.RPC("ShieldDash", PhotonTargets.All, (short)angle);
	}

	public override void StopShooting() {
	}

	public override void Activate() {
		base.Activate();
		alreadyHit.Clear();
	}

	public override void Deactivate() {
		base.Deactivate();
		ShowShield(false);
	}

	void OnDestroy() {
		if (shield) Destroy(shield.gameObject);
	}

	public override void Dead() {
		base.Dead();
		ShowShield(false);
	}

	private bool AlreadyHit(int id) {
		for (int i = 0; i < alreadyHit.Count; i++) if (alreadyHit[i] == id) return true;
		return false;
	}

	private void UpdateDash() {
		if (dashing && !reloading) {
			// Speed climbs by acceleration per second up to weapon.speed; with acceleration 20 and
			// cap 10 it reaches the cap after 0.5 s.
			speed += Time.deltaTime * weapon.acceleration;
			if (speed > weapon.speed) speed = weapon.speed;
			tankController.transform.rotation = Quaternion.Slerp(tankController.transform.rotation, Quaternion.Euler(0f, angle, 0f), Time.deltaTime * 10f);
			tankController.transform.position += dashDirection * speed * Time.deltaTime;
		}
	}

	/// <summary>
	/// The dash lasts delay / bulletDelayMod seconds and the reload lasts wait * bulletDelayMod
	/// seconds, so a mod of 0.5 doubles the dash and halves the reload.
	/// </summary>
	private void StopDashing() {
		if (networkTank.IsMineAndNotNpc) {
			tankController.enabled = true;
			WeaponButtons.Instance.primaryCoolDownBar.StartCoolDown(weapon.wait * weaponsController.bulletDelayMod);
		}
		CancelInvoke("StopDashing");
		if (shield.gameObject.activeSelf) photonView.RPC("ShowShield", PhotonTargets.All, false);
		// Reload clears alreadyHit and restores canShoot after the wait.
		dashing = false; reloading = true; canShoot = false;
		CancelInvoke("Reload"); Invoke("Reload", weapon.wait * weaponsController.bulletDelayMod);
	}

	private void Reload() {
		CancelInvoke("Reload");
		reloading = false;
		alreadyHit.Clear();
		canShoot = true;
	}

	public void OnCollision(Transform coll) {
		if (dashing) {
			if (coll.CompareTag("tank")) {
				if (photonView.isMine) {
					NetworkTank tank = coll.gameObject.GetComponent<NetworkTank>();
					// Dead tanks, tanks already hit in this dash and teammates are skipped.
					if (!tank.dead && !AlreadyHit(tank.MyId()) && !NetworkRoomManager.Instance.SameTeam(tank.MyId(), networkTank.MyId())) {
						alreadyHit.Add(tank.MyId());
						float advantage = TitleData.GetDamageBonus(networkTank.tankController.preferedType, tank.tankController.preferedType);
						// Damage is damage × damageMultiMod × type advantage, truncated to a
						// short; 40 × 1.5 × 1.2 gives 72.
						tank.photonView.RPC("AddDamage", PhotonTargets.All, (short)(weapon.damage * weaponsController.damageMultiMod * advantage), (byte)networkTank.MyId(), (byte)WeaponType.shield, Utils.ByteAngle(tank.transform.position, transform.position));
					}
				}
				// The hit effect spawns on every client that runs this, not just the owner, at the
				// shield's pose.
				GameObject shieldHit = ObjectPooler.shieldHit.GetPooledObject(null);
				shieldHit.transform.position = shield.transform.position;
				shieldHit.transform.rotation = shield.transform.rotation;
				shieldHit.SetActive(true);
			}
		}
	}

	public void UpdateShield() {
		if (!active) return;
		// && binds tighter than ||, so the shield shows while dashing, or while aiming and not
		// reloading; the RPC is sent only when visibility changes.
		if (dashing || aiming && !reloading) {
			if (!shield.gameObject.activeSelf) photonView.RPC("ShowShield", PhotonTargets.All, true);
		} else {
			if (shield.gameObject.activeSelf) photonView.RPC("ShowShield", PhotonTargets.All, false);
		}
	}

	/// <summary>
	/// Runs on all clients; cancelling StopDashing first restarts the dash timer if a dash is
	/// already running.
	/// </summary>
	[PunRPC]
	private void ShieldDash(short direction) {
		if (networkTank.IsMineAndNotNpc) tankController.enabled = false;
		shield.DashEffect(true);

		angle = direction;
		speed = 0f;
		// The yaw becomes a unit vector on the XZ plane: 0 degrees gives +z and 90 degrees gives
		// +x.
		dashDirection.x = Mathf.Sin(direction * Mathf.Deg2Rad);
		dashDirection.z = Mathf.Cos(direction * Mathf.Deg2Rad);
		dashDirection.y = 0f;
		dashing = true; reloading = false; canShoot = true;
		CancelInvoke("StopDashing");
		Invoke("StopDashing", weapon.delay / weaponsController.bulletDelayMod);
	}

	[PunRPC]
	void ShowShield(bool ena) {
		// Repeated calls with the same state do nothing, so Setup runs only when the shield turns
		// on.
		if (ena == shield.gameObject.activeSelf) return;
		shield.gameObject.SetActive(ena);
		if (ena) shield.Setup();
	}
}
