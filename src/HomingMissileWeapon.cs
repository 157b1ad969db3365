/*
 * Fires homing missiles for a vehicle over Photon. Update turns fire input into Shoot, which sends
 * HomingMissileShoot via the server with the turret yaw, the shooter id and a target id from
 * AutoAimId. Every client then takes a pooled missile and configures it, and the owner schedules
 * CanFireAgain. canShoot is the shared gate: cleared on send and again on receipt, restored after
 * the delay or at once on Dead.
 */
using UnityEngine;

public class HomingMissileWeapon : WeaponBase 
{
	#region shooting
	public override void Shoot(float angle, Ray ray, bool onRelease)
	{
		if(active == false)
		{
			return;
		}
		if(canShoot == true)
		{
			if(onRelease)
			{
				// Sent as a byte, so ids must fit in 0–255.
				int shooter = tankController.npc == true ? networkTank.npcId : photonView.ownerId;
				// AllViaServer delivers to every client, sender included; canShoot is cleared now
				// to block repeats before the RPC comes back.
				photonView.RPC("HomingMissileShoot", PhotonTargets.AllViaServer, angle, (byte)shooter, AutoAimId());
				canShoot = false;
				if(tankController.npc == false)
				{
					MyProfile.Instance.inGameData.shot++;
				}
			}
		}
	}

	public override void StopShooting()
	{
		
	}
	#endregion

	protected override void Update()
	{
		if(active == false)
		{
			return;
		}
		base.Update();

		if(TouchJoystick.fire || Input.GetButtonDown("Fire3"))
		{
			// Shoot ignores the ray, and onRelease is true, so each fire input shoots whenever
			// canShoot allows.
			Shoot(turret.rotation.eulerAngles.y, new Ray() , true);
		}
	}

	public override void Activate()
	{
		base.Activate();
	}

	public override void Deactivate()
	{
		base.Deactivate();
	}

	public override void Dead()
	{
		base.Dead();
		// Drops the pending cooldown and re-enables firing immediately after death.
		CancelInvoke("CanFireAgain");
		CanFireAgain();
	}

	[PunRPC]
	void HomingMissileShoot(float yAngle, byte shooter, byte targetId)
	{
        if (turret.gameObject.activeSelf == false)
            return;
		Transform target = null;
		// 250 is AutoAimId's "no target" value; an id with no matching vehicle also leaves target
		// null, so the missile flies straight.
		if(targetId != 250)
		{
			for(int i = 0 ; i < GamePool.Instance.vehicles.Count; i++)
			{
				NetworkTank tank = GamePool.Instance.vehicles[i].GetComponent<NetworkTank>();
				if(tank.MyId() == targetId)
				{
					target = tank.transform;
					break;
				}
			}
		}
		GameObject bullet = ObjectPooler.homingMissile.GetPooledObject();
		Vector3 pos = bulletSpawnPoint.transform.position;
		if(tankController.underBridge)
		{
			pos.y = -0.25f;
		}
		bullet.transform.position = pos;
		bullet.transform.rotation = Quaternion.Euler(0, yAngle, 0);
		HomingMissile bulletScript = bullet.GetComponent<HomingMissile>();

		if(tankController.vehicleType == VehicleType.water)
		{
			if(tankController.underBridge)
			{
				bullet.layer = 22;
				bulletScript.hitMask = GameParams.Instance.bulletUnderBridgeMask;
			}
			else 
			{
				bullet.layer = 26;
				bulletScript.hitMask = GameParams.Instance.bulletWaterMask;
			}
		}
		else 
		{
			bullet.layer = 8;
			bulletScript.hitMask = GameParams.Instance.bulletGroundMask;
		}

		// Steering values are set before SetActive so OnEnable picks up the new steeringStart;
		// isMine and shooterId are assigned after it because OnEnable resets them.
		bulletScript.steeringStart = weapon.minError;
		bulletScript.steeringEnd = weapon.maxError;
		bulletScript.steeringAcceleration = weapon.errorTime;
		bullet.SetActive(true);
		bulletScript.SetState(tankController.weaponLevel, weaponsController.PowerUpState());
		bulletScript.underBridge = tankController.underBridge;
		bulletScript.skyVehicle = tankController.vehicleType == VehicleType.sky;
		bulletScript.speed = weapon.speed;
		bulletScript.maxSpeed = weapon.maxSpeed;
		bulletScript.acceleration = weapon.acceleration;
		bulletScript.isMine = photonView.isMine;
		bulletScript.bulletDamage = (int)(weapon.damage * weaponsController.damageMultiMod);
		bulletScript.shooterId = shooter;
		bulletScript.shooterType = tankController.preferedType;
		// Non-owner copies are kinematic triggers, so their hits only play the impact and never
		// apply damage twice.
		bulletScript.rig.isKinematic = !photonView.isMine;

		bulletScript.GetComponent<Collider>().isTrigger = !photonView.isMine;
		bulletScript.target = target;

		// Makes the first linecast start at the spawn point.
		bulletScript.prevPos = pos;

		// Stops the missile from hitting its own vehicle's box colliders at spawn.
		BoxCollider[] cols = GetComponents<BoxCollider>();
		for (int i = 0; i < cols.Length; i++)
		{
			Physics.IgnoreCollision(bulletScript.GetComponent<Collider>(), cols[i]);
		}

		canShoot = false;
		if(photonView.isMine)
		{
			if(!tankController.npc)
			{
				WeaponButtons.Instance.secondayCoolDownBar.StartCoolDown(weapon.delay * weaponsController.bulletDelayMod);
			}
			// Only the owner schedules the cooldown, e.g. delay 2 × mod 0.5 = 1 s.
			Invoke("CanFireAgain", weapon.delay * weaponsController.bulletDelayMod);
		}

		if (muzzleFire)
		{
			MuzzleFireManager.Instance.Shoot(weapon.type,
											 weaponsController.PowerUpState(), tankController.weaponLevel, muzzleFire);
		}
       
        SoundManager.Instance.Play3D (weapon.sound, transform.position, 0);
	}

	void CanFireAgain()
	{
		canShoot = true;
	}

	#region auto aim

	byte AutoAimId()
	{
		// Compares squared distances to avoid square roots, e.g. range 20 gives 400. dist shrinks
		// to each accepted candidate, so the nearest enemy inside the cone and passing
		// RayCastOtherPlayer wins.
		float dist = weapon.autoAimDistance * weapon.autoAimDistance;
        byte closest = 250;
		for (int i = 0; i < GamePool.Instance.vehicles.Count; i++)
		{
			Transform tank = GamePool.Instance.vehicles[i].transform;
			if(tank != transform)
			{
	            Vector3 dir = new Vector3(tank.position.x - turret.position.x, 0, tank.position.z - turret.position.z);
	            float d = dir.sqrMagnitude;
				if (d < dist)
	            {
	                dir.Normalize();
	                float angle = Vector3.Angle(dir, turret.forward);
	                if (Mathf.Abs(angle) < weapon.autoAimRange && RayCastOtherPlayer(tank))
	                {
						NetworkTank tankScript = tank.GetComponent<NetworkTank>();
						if(NetworkRoomManager.Instance.SameTeam(networkTank.MyId(), tankScript.MyId()) == false)
						{
							dist = d;
							closest = (byte)tankScript.MyId();
	                	}
					}
				}
			}
		}
		return closest;
	}
	#endregion
}
