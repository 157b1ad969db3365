/*
 * Builds a tank's weapons in Awake from the catalog vehicle named by the sixth instantiation data
 * entry. It adds one primary and one secondary WeaponBase component by WeaponType, then collects
 * them, makes the primary active and picks the shoot layer mask for the vehicle type. It owns
 * damageMultiMod and bulletDelayMod, which weapons read. Pickups and EMP change these modifiers,
 * and Invoke timers restore them. Weapon switching is polled on the owner and sent to all clients
 * as a ChangeWeapon RPC.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

[RequireComponent(typeof(TankController))]
public class WeaponsController : Photon.MonoBehaviour {
	[HideInInspector]
	public LayerMask weaponShootLayers;
	[HideInInspector]
	public NetworkTank networkTank;
	[HideInInspector]
	public WeaponBase activeWeapon;
	private TankController tankController;
	private WeaponBase[] weapons;
	[HideInInspector]
	public ObscuredFloat damageMultiMod = 1f;
	[HideInInspector]
	public ObscuredFloat bulletDelayMod = 1f;
	/// <summary>
	/// Remembers the EMP value so BulletDelayReset can restore it while the EMP timer is still
	/// pending.
	/// </summary>
	private ObscuredFloat empDelayMod = 1f;
	
	private void Awake () {
		tankController = GetComponent<TankController>();
		networkTank = GetComponent<NetworkTank>();

		VehicleData d = Catalog.Instance.GetVehicle((byte)photonView.instantiationData[5]);
		if (photonView.isMine && !tankController.npc) {
			MyProfile.epValues.primary_weapon = (int)d.primaryWeapon;
			MyProfile.epValues.secondary_weapon = (int)d.secondaryWeapon;
		}

		// A primary type outside these cases adds no primary component.
		switch (d.primaryWeapon) {
		case WeaponType.LMG:
		case WeaponType.MMG:
		case WeaponType.HMG:
		case WeaponType.flameThrower:
		case WeaponType.flakCannon:
			WeaponBase machineGun = gameObject.AddComponent<MachineGunWeapon>();
			machineGun.type = d.primaryWeapon;
			machineGun.primary = true;
			machineGun.active = false;
			machineGun.SetData(GetComponentInChildren<InGameVehicleData>());
			break;
		case WeaponType.shield:
			WeaponBase shield = gameObject.AddComponent<ShieldWeapon>();
			shield.type = WeaponType.shield;
			shield.primary = true;
			// Only the shield starts active here; SetPrimaryWeapon later sets active from primary
			// for every weapon anyway.
			shield.active = true;
			shield.SetData(GetComponentInChildren<InGameVehicleData>());
			break;
		}
		if (networkTank.IsMineAndNotNpc) WeaponButtons.Instance.shootOnChange = false;

		// cannon and lightCannon share CannonWeapon, and missile and lightMissile share
		// MissileWeapon; only type differs.
		switch (d.secondaryWeapon) {
		case WeaponType.cannon:
			WeaponBase cannon = gameObject.AddComponent<CannonWeapon>();
			cannon.type = WeaponType.cannon;
			cannon.primary = false;
			cannon.active = false;
			cannon.SetData(GetComponentInChildren<InGameVehicleData>());
			break;
		case WeaponType.lightCannon:
			WeaponBase lightCannon = gameObject.AddComponent<CannonWeapon>();
			lightCannon.type = WeaponType.lightCannon;
			lightCannon.primary = false;
			lightCannon.active = false;
			lightCannon.SetData(GetComponentInChildren<InGameVehicleData>());
			break;
		case WeaponType.missile:
			if (photonView.isMine && !tankController.npc) MissileAim.Instance.Setup(WeaponType.missile);
			WeaponBase missile = gameObject.AddComponent<MissileWeapon>();
			missile.type = WeaponType.missile;
			missile.primary = false;
			missile.active = false;
			missile.SetData(GetComponentInChildren<InGameVehicleData>());
			break;
		case WeaponType.lightMissile:
			if (photonView.isMine && !tankController.npc) MissileAim.Instance.Setup(WeaponType.lightMissile);
			WeaponBase lightMissile = gameObject.AddComponent<MissileWeapon>();
			lightMissile.type = WeaponType.lightMissile;
			lightMissile.primary = false;
			lightMissile.active = false;
			lightMissile.SetData(GetComponentInChildren<InGameVehicleData>());
			break;
		case WeaponType.homingMissile:
			WeaponBase homingMissile = gameObject.AddComponent<HomingMissileWeapon>();
			homingMissile.type = WeaponType.homingMissile;
			homingMissile.primary = false;
			homingMissile.active = false;
			homingMissile.SetData(GetComponentInChildren<InGameVehicleData>());
			break;
		case WeaponType.grenadeLauncher:
			WeaponBase grenadeLauncher = gameObject.AddComponent<GrenadeLauncherWeapon>();
			grenadeLauncher.type = WeaponType.grenadeLauncher;
			grenadeLauncher.primary = false;
			grenadeLauncher.active = false;
			grenadeLauncher.SetData(GetComponentInChildren<InGameVehicleData>());
			break;
		}
		// Picks up every weapon added above; AddComponent already ran their Awake, and their Start
		// runs later, after SetData.
		weapons = GetComponents<WeaponBase>();
		SetPrimaryWeapon();
		SetShootLayers();
	}
	
	private void Start() {
		if (networkTank.IsMineAndNotNpc) {
			WeaponIndicator.Instance.weaponController = this;
			WeaponType primaryWeapon = WeaponType.cannon;
			WeaponType secondaryWeapon = WeaponType.cannon;
			for (int i = 0; i < weapons.Length; i++) {
				// Defaults to cannon if no weapon has that role.
				if (weapons[i].primary) primaryWeapon = weapons[i].type;
				else secondaryWeapon = weapons[i].type;
			}
			WeaponButtons.Instance.SetWeaponButtons(primaryWeapon, secondaryWeapon);
		} else this.enabled = false;
	}

	private void Update() {
		// Only the owner's enabled controller polls the button, and the RPC switches weapons on
		// every client.
		if (WeaponButtons.Instance.changeWeapon) {
			photonView.RPC("ChangeWeapon", PhotonTargets.All);
			WeaponButtons.Instance.changeWeapon = false;
		}
	}

	/// <summary>
	/// Damage boost wins over haste; an EMP raises the delay above baseline, so it reports none.
	/// With baseline 1 and haste 0.5, 0.5 &lt; 1 gives haste.
	/// </summary>
	public CurrentPowerUp PowerUpState() {
		CurrentPowerUp state = CurrentPowerUp.none;
		if (damageMultiMod > networkTank.playerDamageMulti) {
			state = CurrentPowerUp.damage;
		} else if (bulletDelayMod < networkTank.playerDelayMulti) {
			state = CurrentPowerUp.haste;
		}
		return state;
	}

	public void SetShootLayers(bool underBridge = false) {
		if (underBridge) {
			// The under-bridge mask ignores vehicle type.
			weaponShootLayers = GameParams.Instance.waterUnderBridge;
		} else {
			switch (tankController.vehicleType) {
			case VehicleType.ground:
				weaponShootLayers = GameParams.Instance.groundShootMask;
				break;
			case VehicleType.water:
				weaponShootLayers = GameParams.Instance.waterShootMask;
				break;
			case VehicleType.sky:
				weaponShootLayers = GameParams.Instance.skyShootMask;
				break;
			}
		}
		MachineGunCollision machineGunCollision = GetComponentInChildren<MachineGunCollision>();
		if (machineGunCollision) machineGunCollision.SetCollisionLayer();
	}

	public void SetPrimaryWeapon() {
		for (int i = 0; i < weapons.Length; i++) {
			// active becomes equal to primary, and activeWeapon ends as the last primary weapon
			// found.
			weapons[i].active = weapons[i].primary;
			if (weapons[i].active) activeWeapon = weapons[i];
		}
	}

	public void UnderBridge() {
		// Acts only while underBridge is still false, so repeated calls do nothing once the flag
		// is set.
		if (tankController.underBridge)
			return;
		SetShootLayers(true);
		for (int i = 0; i < weapons.Length; i++) {
			weapons[i].UnderBridge();
		}
	}

	public void NotUnderBridge() {
		if (!tankController.underBridge)
			return;
		SetShootLayers();
		for (int i = 0; i < weapons.Length; i++) {
			weapons[i].NotUnderBridge();
		}
	}

	public void DamageBoostPicked() {
		PlayerVFXPool.Instance.StartVFX(networkTank, PlayerState.damageMulti, 0f);
		// A repeat pickup resets the value and restarts the timer rather than stacking.
		damageMultiMod = PickUps.pickups[PickUpList.damageMulti].mod * networkTank.playerDamageMulti;
		if (IsInvoking("DamageReset")) CancelInvoke("DamageReset");
		Invoke("DamageReset", PickUps.pickups[PickUpList.damageMulti].time);
		if (networkTank.IsMineAndNotNpc) PowerUpUI.Instance.AddPowerUp(PlayerState.damageMulti, PickUps.pickups[PickUpList.damageMulti].time);
	}

	public void BulletDelayBoostPicked() {
		PlayerVFXPool.Instance.StartVFX(networkTank, PlayerState.bulletDelayMulti, 0f);
		bulletDelayMod = PickUps.pickups[PickUpList.bulletDelayMulti].mod * networkTank.playerDelayMulti;
		if (IsInvoking("BulletDelayReset")) CancelInvoke("BulletDelayReset");
		Invoke("BulletDelayReset", PickUps.pickups[PickUpList.bulletDelayMulti].time);
		if (networkTank.IsMineAndNotNpc) PowerUpUI.Instance.AddPowerUp(PlayerState.bulletDelayMulti, PickUps.pickups[PickUpList.bulletDelayMulti].time);
	}

	public void EMPAffect(float amount, float duration) {
		// amount raises the delay, e.g. amount 0.5 with base 1 gives 1.5, slowing fire; it
		// overwrites any haste pickup, which comes back if it outlasts the EMP.
		bulletDelayMod = empDelayMod = (1f + amount) * networkTank.playerDelayMulti;
		// A new EMP restarts the timer instead of adding duration.
		if (IsInvoking("EMPAffetReset")) CancelInvoke("EMPAffetReset");
		Invoke("EMPAffetReset", duration);
	}

	/// <summary>
	/// Cancels all modifier timers at once and restores baselines, so a revived tank starts without
	/// boosts or EMP.
	/// </summary>
	public void Dead() {
		this.enabled = false;
		for (int i = 0; i < weapons.Length; i++) {
			weapons[i].Dead();
		}
		SetPrimaryWeapon();
		DamageReset();
		BulletDelayReset();
		EMPAffetReset();
		if (networkTank.IsMineAndNotNpc) {
			WeaponButtons.Instance.secondayCoolDownBar.StopCoolDown();
			WeaponButtons.Instance.primaryCoolDownBar.StopCoolDown();
		}
	}

	public void Revive() {
		if (networkTank.IsMineAndNotNpc) {
			// Only the local player's components were disabled in Start, so only they are
			// re-enabled.
			this.enabled = true;
			for (int i = 0; i < weapons.Length; i++) {
				weapons[i].enabled = true;
			}
		}
	}

	private void DamageReset() {
		if (IsInvoking("DamageReset")) CancelInvoke("DamageReset");
		damageMultiMod = networkTank.playerDamageMulti;
	}

	private void BulletDelayReset() {
		if (IsInvoking("BulletDelayReset")) CancelInvoke("BulletDelayReset");
		bulletDelayMod = IsInvoking("EMPAffetReset") ? empDelayMod : networkTank.playerDelayMulti;
	}

	private void EMPAffetReset() {
		if (IsInvoking("EMPAffetReset")) CancelInvoke("EMPAffetReset");
		// With baseline 1, haste 0.5 for 10 s and an EMP of 0.5 for 3 s: the delay is 1.5 until 3
		// s, 0.5 until 10 s, then 1.
		bulletDelayMod = IsInvoking("BulletDelayReset") ? PickUps.pickups[PickUpList.bulletDelayMulti].mod * networkTank.playerDelayMulti : networkTank.playerDelayMulti;
	}

	[PunRPC]
	void ChangeWeapon() {
		// Each inactive weapon activates and each active one deactivates, so two weapons swap;
		// activeWeapon ends as the last one activated.
		for (int i = 0; i < weapons.Length; i++) {
			if (!weapons[i].active) {
				activeWeapon = weapons[i];
				weapons[i].Activate();
			}
			else {
				weapons[i].Deactivate();
			}
		}
	}

}
