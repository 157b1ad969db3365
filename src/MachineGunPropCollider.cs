/*
 * Holds the weapon type, damage and shooter id for a collider.
 */
using UnityEngine;

public class MachineGunPropCollider : MonoBehaviour {

	[Header("MachineGun Prop Collider")]
	public WeaponType weaponType;
	public int damage;
	public int shooterId;
}
