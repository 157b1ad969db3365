/*
 * Launches pooled grenades. Shoot sends the aim angle and shooter id over an RPC, and each
 * client's GrenadeShoot spawns weapon.burst grenades in one frame at the spawn point with that
 * heading. Only the owning client schedules CoolDown, so canShoot returns after weapon.delay
 * scaled by bulletDelayMod. Dead cancels that timer and re-arms at once.
 */
using UnityEngine;

public class GrenadeLauncherWeapon : WeaponBase {

	protected override void Update () {
		if(!active) return;

		base.Update ();
		// if the user is firing, let the turret rotate and fire.
		if(TouchJoystick.fire || Input.GetButtonDown("Fire3")) {
			Shoot (turret.rotation.eulerAngles.y, new Ray(), true);
		}
	}
	
	// Shooting button pressed
	public override void Shoot(float angle, Ray ray, bool onRelease) {
		if(!active) return;

		if(canShoot && onRelease) {
			// read the angle of the turret
			float yAngle = tankController.npc ? angle : AutoAimAngle();
			photonView.RPC("GrenadeShoot", PhotonTargets.All, yAngle, (byte)networkTank.MyId());
			
			// update Stats
			if(!tankController.npc)
			MyProfile.Instance.inGameData.shot++;
		}
	}

	public override void StopShooting () {
	}

	public override void Dead() {
		base.Dead();
		CancelInvoke("CoolDown");
		CoolDown();
	}

	private void CoolDown() {
		canShoot = true;
	}

	[PunRPC]
	void GrenadeShoot(float yAngle, byte shooter) {
		if(!turret.gameObject.activeSelf)
			return;

		GameObject grenade = null;
		// Every grenade in a burst shares the same position and rotation, with no delay between
		// them.
		for(int i = 0; i < weapon.burst; i++) {
			grenade = ObjectPooler.grenade.GetPooledObject();
			grenade.transform.position = bulletSpawnPoint.transform.position;
			grenade.transform.rotation = Quaternion.Euler(0, yAngle, 0);

			// The layer depends on the vehicle type and, for water vehicles, on whether the tank
			// is under a bridge.
			if(tankController.vehicleType == VehicleType.water) {
				if(tankController.underBridge) {
					grenade.layer = 22;
				} else {
					grenade.layer = 26;
				}
			} else {
				grenade.layer = 8;
			}

			// it's a projectile, it's floating
			grenade.SetActive(true);
			
			GrenadeScript gs = grenade.GetComponent<GrenadeScript>();
			gs.SetState(tankController.weaponLevel, weaponsController.PowerUpState());
			gs.speed = weapon.speed;
			gs.maxSpeed = weapon.maxSpeed;
			gs.acceleration = weapon.acceleration;
			gs.isMine = photonView.isMine;
			
			gs.direction = grenade.transform.forward;
			gs.bulletDamage =  (int)(weapon.damage * weaponsController.damageMultiMod);
			gs.shooterId = shooter;
			gs.shooterType = tankController.preferedType;
			
			// there's a rigidbody on the bullet now, so no need to rely on our own kinematics
			gs.rig.isKinematic = !photonView.isMine;

			// Copies not owned here get a kinematic body and a trigger collider. Each grenade
			// ignores this tank's box colliders so it cannot hit its launcher.
			if(gs.GetComponent<Collider>()) {
				gs.GetComponent<Collider>().isTrigger = !photonView.isMine;

				BoxCollider[] colls = GetComponents<BoxCollider>();
				for(int j = 0; j < colls.Length; j++) {
					Physics.IgnoreCollision(gs.GetComponent<Collider>(), colls[j]);
				}
			}

			gs.destroyTime = weapon.lifeTime;
			
			// set firing to false
			canShoot = false;
			// This runs once per grenade, but all the calls happen in the same frame, so their
			// CoolDown calls land together.
			if(photonView.isMine) {
				if(!tankController.npc)
					WeaponButtons.Instance.secondayCoolDownBar.StartCoolDown(weapon.delay * weaponsController.bulletDelayMod);
				Invoke("CoolDown", weapon.delay * weaponsController.bulletDelayMod);
			}
			SoundManager.Instance.Play3D(weapon.sound, transform.position);

			if(muzzleFire) {
				MuzzleFireManager.Instance.Shoot(type, weaponsController.PowerUpState(), tankController.weaponLevel, muzzleFire);
			}
		}
		
	}
}
