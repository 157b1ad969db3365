/*
 * The owning client turns the child animator's fire flag into start and stop RPCs sent to all
 * clients, and the shooting flag makes each change send only one RPC. Each client that receives an
 * RPC enables or disables emission on the collision component under the turret. That component
 * does the actual firing, and a looped sound is started only for flame throwers. Setup must run
 * before any start RPC arrives, because the RPC handlers and the sound methods read machineGun and
 * weapon, which Setup fills.
 */
using UnityEngine;
using Photon;
using CodeStage.AntiCheat.ObscuredTypes;

public class SuperWeaponMachineGun : Photon.MonoBehaviour
{
    [HeaderAttribute("SuperWeapon - MachineGun")]
    public WeaponType weaponName;
    public WeaponType weaponBase;
    public Transform turret;
    public Transform muzzleFire;
    public Transform bulletSpawnPoint;
    public int owner;
    [HideInInspector]
    public SuperWeaponMachineGunCollision machineGun;
    [HideInInspector]
    public WeaponSettings weapon;
    [HideInInspector]
    public bool shooting;
    [HideInInspector]
    public LayerMask weaponShootLayers;

    [HideInInspector]
    public BossAnim anim;
    [HideInInspector]
    public bool shootWithAnim = false;

    AudioSource audioSource;
    [HideInInspector]
    public ObscuredShort damagePercent = 0;

    void Awake()
    {
        anim = GetComponentInChildren<BossAnim>(true);
    }

    void Update()
    {
        // Only the owner decides when to fire; the other clients follow the RPCs.
        if (!photonView.isMine)
            return;
        if(anim)
        {
            if (anim.fire)
                Shoot();
            else
                StopShooting();
        }
    }

    void OnDisable()
    {
        StopShooting();
    }

    public void Setup(UIStats stats)
    {
        // The search includes inactive children, so it finds the collision component even while
        // the turret is hidden.
        machineGun = turret.GetComponentInChildren<SuperWeaponMachineGunCollision>(true);
        weapon = WeaponsData.Instance.GetSetting(weaponBase, stats);
        machineGun.Setup();
    }

    public void Shoot()
    {
        if (shooting)
            return;
        shooting = true;
        photonView.RPC("StartSuperWeaponMachineGun", PhotonTargets.All);
    }

    public void StopShooting()
    {
        if (!shooting)
            return;
        shooting = false;
        photonView.RPC("StopSuperWeaponMachineGun", PhotonTargets.All);
    }

    public void StartMachineGunSound()
    {
        if(weapon.type == WeaponType.flameThrower)
        {
            // The looped source is kept so that StopMachineGunSound, which the collision component
            // also calls between bursts, can stop it later.
            audioSource = SoundManager.Instance.Play3DLoop(weapon.sound, transform.position, 0);
        }
        
    }

    public void StopMachineGunSound()
    {
        if(audioSource == null)
        {
            return;
        }
        if (audioSource.isPlaying)
            audioSource.Stop();
        audioSource = null;
    }

    [PunRPC]
    void StartSuperWeaponMachineGun()
    {
        if (!turret.gameObject.activeSelf)
            return;
        // Because emission must still be disabled, a repeated start RPC does not start the loop
        // sound a second time.
        if(!machineGun.pSystemEmission.enabled && machineGun.gameObject.activeSelf)
        {
            machineGun.pSystemEmission.enabled = true;
            StartMachineGunSound();
        }
    }

    [PunRPC]
    void StopSuperWeaponMachineGun()
    {
        // Cleared before the active check so a later Shoot can send a new start even when this
        // turret is currently hidden; the loop sound stops there too, so a turret hidden while
        // firing does not keep it playing.
        shooting = false;
        StopMachineGunSound();
        if (!turret.gameObject.activeSelf)
            return;
        if (machineGun.pSystemEmission.enabled && machineGun.gameObject.activeSelf)
        {
            machineGun.pSystemEmission.enabled = false;
        }
    }
}
