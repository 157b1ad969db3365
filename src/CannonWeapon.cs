using UnityEngine;
using System.Collections;

public class CannonWeapon : WeaponBase {

	/// <summary>
	/// Fires on the fire button or the Fire3 key; Shoot still gates on canShoot.
	/// </summary>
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
			int shooter = networkTank.MyId();
			// read the angle of the turret
			float yAngle = tankController.npc ? angle : AutoAimAngle();
			// The random seed is sent with the RPC so every client builds the same spread sequence
			// for the burst.
			photonView.RPC("CannonShoot", PhotonTargets.All, yAngle, (byte)shooter, (byte)Random.Range(0, 125));

			// update Stats
			if(!tankController.npc)
			MyProfile.Instance.inGameData.shot++;
		}
		
	}
	
	// Shooting button released
	public override void StopShooting () {
	}

	public override void Activate() {
		base.Activate();

	}
	
	public override void Deactivate() {
		base.Deactivate();
	}

	/// <summary>
	/// Dying clears a pending cooldown and allows firing at once on respawn.
	/// </summary>
	public override void Dead() {
		base.Dead();
		CancelInvoke("CanFireAgain");
		CanFireAgain();
	}

	[PunRPC]
	void CannonShoot(float yAngle, byte shooter, byte seed) {
		StartCoroutine(CannonShootCoroutine(yAngle, shooter, seed));
	}

	/// <summary>
	/// Runs on every client; each shell in the burst is spawned one delay apart.
	/// </summary>
	IEnumerator CannonShootCoroutine (float yAngle, byte shooter, byte seed) {
		// don't let the player shoot if the turret is destroyed
		if(!turret.gameObject.activeSelf)
			yield break;


		// adjust the turret to the correct angle
		turret.rotation = Quaternion.Euler(0, yAngle, 0);
		// initialize the burst count.
		int burstCount = weapon.burst;

		System.Random rand = new System.Random(seed);

		float shootTime = 0;
		// Only the owner tracks cooldown, which starts at the first shell and covers wait times
		// the delay modifier.
		if(photonView.isMine) {
			if(!tankController.npc)
			WeaponButtons.Instance.secondayCoolDownBar.StartCoolDown(weapon.wait * weaponsController.bulletDelayMod);
			Invoke ("CanFireAgain", weapon.wait * weaponsController.bulletDelayMod);
		}
		while(burstCount > 0) {
			burstCount--;
			// grab a bullet or light bullet from the bullet pool
			GameObject tempBullet = type == WeaponType.cannon ? ObjectPooler.bullets.GetPooledObject() : ObjectPooler.lightBullets.GetPooledObject();
			
			// place the bullet at the cannon's end
			Vector3 startPos = bulletSpawnPoint.transform.position;
			// Under a bridge shells start at a fixed low height so they stay beneath the deck.
			if(tankController.underBridge)
				startPos.y = -.25f;
			tempBullet.transform.position = startPos;
			// Spread grows with time into the burst: the cone half-width is minError plus maxError
			// times shootTime/errorTime, e.g. minError 2, maxError 6, errorTime 1 and shootTime
			// 0.5 give plus or minus 5 degrees.
			tempBullet.transform.rotation = Quaternion.Euler (0, turret.eulerAngles.y + ((float)rand.NextDouble() - .5f) * 2 * (weapon.maxError * shootTime / weapon.errorTime + weapon.minError), 0);

			// Add impact to the tank
			networkTank.AddImpactForce(turret.transform.forward, WeaponType.cannon);

			// turn it on
			tempBullet.SetActive(true);

			// update the bullet script values
			BulletScript bs = tempBullet.GetComponent<BulletScript>();

			if(tankController.vehicleType == VehicleType.water) {
				if(tankController.underBridge) {
					tempBullet.layer = 22;
					bs.hitMask = GameParams.Instance.bulletUnderBridgeMask;
				} else {
					tempBullet.layer = 26;
					bs.hitMask = GameParams.Instance.bulletWaterMask;
				}
			} else {
				tempBullet.layer = 8;
				bs.hitMask = GameParams.Instance.bulletGroundMask;
			}
			// Starting the swept check at the spawn point keeps the first frame from testing back
			// from the shell's previous pooled position.
			bs.prevPos = startPos;

			bs.SetState(tankController.weaponLevel, weaponsController.PowerUpState());

			bs.destroyTime = weapon.lifeTime;

			bs.underBridge = tankController.underBridge;

			// sky mean's we go through some docks
			bs.skyVehicle = (tankController.vehicleType == VehicleType.sky);

			// give it a velocity
			bs.velocity = tempBullet.transform.forward * weapon.speed;
			bs.isMine = photonView.isMine;
			bs.bulletDamage = (int)(weapon.damage * weaponsController.damageMultiMod);
			bs.shooterId = shooter;
			bs.shooterType = tankController.preferedType;

			// there's a rigidbody on the bullet now, so no need to rely on our own kinematics
			bs.rig.isKinematic = !photonView.isMine;
			bs.collide.isTrigger = !photonView.isMine;
			bs.type = weapon.type;
			bs.sound = weapon.sound;

			// Keeps shells from colliding with the firing vehicle's own box colliders.
			BoxCollider[] colls = GetComponents<BoxCollider>();
			for(int i = 0; i < colls.Length; i++) {
					Physics.IgnoreCollision(bs.collide, colls[i]);
		    }

			// set firing to false
			canShoot = false;

			SoundManager.Instance.Play3D(weapon.sound, transform.position);

			// muzzle fire
			if(muzzleFire) {
				MuzzleFireManager.Instance.Shoot(type, weaponsController.PowerUpState(), tankController.weaponLevel, muzzleFire);
			}
			shootTime += weapon.delay * weaponsController.bulletDelayMod;
			yield return new WaitForSeconds(weapon.delay * weaponsController.bulletDelayMod);
		}
	}

	void CanFireAgain() {
		canShoot = true;
	}
	
}
