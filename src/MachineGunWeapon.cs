/*
 * Runs a continuous-fire weapon whose particle emission and looping sound are switched on every
 * client through Photon RPCs. SetData must run before firing, since it creates the emitter on
 * first call and attaches it to the turret at the bullet spawn point. While aiming, Update calls
 * Shoot each frame, but the MachineGunShoot RPC is sent only once, until StopShooting or Dead
 * stops it. StopMachineGun clears the started flag, disables emission and stops the sound.
 */
using UnityEngine;

public class MachineGunWeapon : WeaponBase {

	AudioSource audioSource;
	MachineGunCollision machineGun;
	bool machineGunStarted = false;

	public override void SetData (InGameVehicleData ingameData)
	{
		base.SetData (ingameData);
		if (machineGun == null) {
			
			// The prefab path joins the weapon type and the tank's weapon level, for example level
			// 2 gives "Weapons/<type>_2".
			GameObject machineGunObj = Instantiate (Resources.Load ("Weapons/" + type.ToString () + "_" + tankController.weaponLevel, typeof(GameObject))) as GameObject;
			machineGun = machineGunObj.GetComponent<MachineGunCollision>();
		}
		machineGun.transform.parent = turret;
		machineGun.transform.localRotation = bulletSpawnPoint.localRotation;
		machineGun.SetPosition (bulletSpawnPoint.position);
	}

	protected override void Start ()
	{
		base.Start ();
	}

	protected override void Update () 
	{
		if (!active) {
			return;
		}
		base.Update ();

		if (audioSource != null) {
			audioSource.transform.position = transform.position;
		}
		if (aiming) {
			Shoot (turret.rotation.eulerAngles.y, new Ray (), false);
			if (NetworkManager.tutorial) TutorialCanvas.Instance.StopStateHud(TutorialHudState.primaryShoot);
		} else {
			// The stop RPC is sent only if firing had started.
			if(machineGunStarted){
				StopShooting();
			}
		}
	}

	public override void Activate ()
	{
		base.Activate ();
	}

	public override void Deactivate ()
	{
		base.Deactivate ();
	}

	public override void StopShooting ()
	{
		if (machineGunStarted == false) {
			return;
		}
		// machineGunStarted is cleared inside StopMachineGun, not here.
		photonView.RPC ("StopMachineGun", PhotonTargets.All);
	}

	public override void Shoot (float angle, Ray ray, bool onRelease)
	{
		if(!active){
			return;
		}

		if(NetworkManager.tutorial){
			// In the tutorial, firing is blocked during movement, and during the secondary step
			// until it is finished.
			if(TutorialCanvas.Instance.current == TutorialState.secondary && !TutorialCanvas.Instance.secondaryFinish || TutorialCanvas.Instance.current == TutorialState.movement){
				return;
			}
		}

		if (machineGunStarted == false && onRelease == false) {
			photonView.RPC ("MachineGunShoot",photonView.isMine?PhotonTargets.All:PhotonTargets.All);
			machineGunStarted = true;
		}
	}

	public override void Dead()
	{
		base.Dead ();
		// A direct call, so only this client stops emission and sound.
		StopMachineGun ();
	}

	public override void NotUnderBridge ()
	{
		// The base is called only when the bridge state actually changes.
		if (tankController.underBridge == false) {
			return;
		}
		base.NotUnderBridge ();
	}

	public override void UnderBridge ()
	{
		if (tankController.underBridge) {
			return;
		}
		base.UnderBridge ();
	}

	[PunRPC]
	void MachineGunShoot()
	{
		if(turret.gameObject.activeSelf == false){
			return;
		}

		// Repeated RPCs leave the already enabled emission and the running sound alone.
		if(machineGun.pSystemEmission.enabled == false && machineGun.gameObject.activeSelf == true){
			machineGun.pSystemEmission.enabled = true;
			//start sound
			StartMachineGunSound();
		}
	}

	[PunRPC]
	void StopMachineGun()
	{
		// Cleared before the turret check so that firing can start again even while the turret is
		// inactive.
		machineGunStarted = false;

		if(turret.gameObject.activeSelf == false){
			return;
		}

		if(machineGun.pSystemEmission.enabled == true && machineGun.gameObject.activeSelf == true){
			machineGun.pSystemEmission.enabled = false;
		}
		StopMachineGunSound ();
	}

	public void StartMachineGunSound()
	{
		// Only flame throwers get a looping sound, and other types leave audioSource null.
		if (weapon.type == WeaponType.flameThrower) {
			audioSource = SoundManager.Instance.Play3DLoop (weapon.sound, transform.position, 0ul);
		}
	}

	public void StopMachineGunSound()
	{
		if (audioSource == null) {
			return;
		}
		if (audioSource.isPlaying) {
			audioSource.Stop ();
		}
		// A null audioSource means no sound, so Update and later stops skip it.
		audioSource = null;
	}

	void OnEnable()
    {
        StopMachineGunSound();
    }

    void OnDestroy()
    {
        StopMachineGunSound();
    }
}
