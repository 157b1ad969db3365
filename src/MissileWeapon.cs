/*
 * Fires a ground-targeted missile burst on touch release and keeps the aim marker in step with the
 * weapon. Shoot projects the touch onto the floor and sends one RPC, through the server to all
 * clients, carrying the target, the owner id and a random seed. Each client then runs
 * MissileShootCoroutine, which spawns pooled missiles with spread drawn from that seed, so every
 * client computes the same spread. Firing clears canShoot, and a delayed MissileCanFireAgain call
 * sets it again; that call is scheduled only on the owning client.
 */
using UnityEngine;
using System.Collections;

public class MissileWeapon : WeaponBase
{
    RaycastHit hit;

    protected override void Start ()
    {
        base.Start ();
    }

    public override void Shoot (float angle, Ray ray, bool onRelease)
    {
        if (!active)
            return;

        // Firing needs all three: a ready weapon, no bridge overhead, and a released touch rather
        // than a held one.
        if (canShoot && !tankController.underBridge && onRelease) {
            RaycastHit targetHit;
            if (Physics.Raycast (ray, out targetHit, Mathf.Infinity, GameParams.Instance.floor.value)) {
                Vector2 target = new Vector2 (targetHit.point.x, targetHit.point.z);

                // NPC tanks are identified by their npcId and player tanks by the view owner; both
                // are sent as a byte.
                int _owner = tankController.npc ? networkTank.npcId : photonView.ownerId;

                // Random.Range with int arguments excludes its maximum, so the seed runs from 0 to
                // 124.
                photonView.RPC ("MissileShoot", PhotonTargets.AllViaServer, target, (byte)_owner, (byte)Random.Range (0, 125));

                canShoot = false;
                if (!tankController.npc) {
                    MissileAim.Instance.CanShoot (false);
                    MyProfile.Instance.inGameData.shot++;
                    CanvasScript.Instance.tapOnScreen.SetActive (false);
                }
            }
        } else if (tankController.underBridge && tankController.npc && onRelease) {
            // An NPC that releases under a bridge calls SetWeapon(true) on its vehicle instead of
            // firing.
            tankController.npcVehicle.SetWeapon (true);
        }
    }

    protected override void Update ()
    {
        if (!active)
            return;

        // When the match finishes, the weapon deactivates itself and skips the rest of the frame.
        if (NetworkManager.matchOver) {
            Deactivate ();
            return;
        }

        MyProfile.epValues.secondary_weapon_used += Time.deltaTime;

        MissileAimMovement ();

        // While the fire flag is set, Shoot is called every frame with onRelease true and is gated
        // by canShoot.
        if (TouchJoystick.touchFire) {
            Shoot (turret.rotation.eulerAngles.y, RectTransformUtility.ScreenPointToRay(CameraSmoothFollow.Instance.cam, TouchJoystick.touchPos), true);
        }
    }

    public override void NotUnderBridge ()
    {
        base.NotUnderBridge ();

        if (canShoot && networkTank.IsMineAndNotNpc)
            MissileAim.Instance.CanShoot (true);
    }

    public override void UnderBridge ()
    {
        base.UnderBridge ();

        if (canShoot && networkTank.IsMineAndNotNpc)
            MissileAim.Instance.CanShoot (false);
    }

    public override void Activate ()
    {
        base.Activate ();

        if (networkTank.IsMineAndNotNpc) {
            CanvasScript.Instance.tapOnScreen.SetActive (true);
        }
    }

    public override void Deactivate ()
    {
        base.Deactivate ();
        
        StopAllCoroutines ();

        if (networkTank.IsMineAndNotNpc) {
            CanvasScript.Instance.tapOnScreen.SetActive (false);
            MissileAim.Instance.gameObject.SetActive (false);
        }
    }

    public override void Dead ()
    {
        base.Dead ();

        StopAllCoroutines ();
        CancelInvoke ("MissileCanFireAgain");
        // Cancelling the pending re-enable and setting canShoot directly means a death during
        // cooldown does not leave the weapon locked.
        canShoot = true;

        if (networkTank.IsMineAndNotNpc) {
            CanvasScript.Instance.tapOnScreen.SetActive (false);
            MissileAim.Instance.gameObject.SetActive (false);
        }
    }

    public override void StopShooting ()
    {
    }

    void MissileAimMovement ()
    {
        // A zero touch position means no touch, so the marker is hidden and aimDeltaPos is reset.
        if (TouchJoystick.touchPos.sqrMagnitude != 0) {

            if (!MissileAim.Instance.gameObject.activeSelf)
                MissileAim.Instance.gameObject.SetActive (true);

            if (canShoot && !tankController.underBridge) {
                MissileAim.Instance.CanShoot (true);
            } else if (!canShoot || tankController.underBridge) {
                MissileAim.Instance.CanShoot (false);
            }

            // The aim offset scales the touch delta by the weapon's maxSpeed.
            aimDeltaPos = TouchJoystick.touchDelta * weapon.maxSpeed;

        } else if (MissileAim.Instance.gameObject.activeSelf) {
            MissileAim.Instance.gameObject.SetActive (false);
            aimDeltaPos = Vector3.zero;
        }
    }

    void MissileCanFireAgain ()
    {
        canShoot = true;
        if (!tankController.underBridge && !tankController.npc) {
            MissileAim.Instance.CanShoot (true);
        }
    }

    [PunRPC]
    void MissileShoot (Vector2 target, byte owner, byte seed)
    {
        StartCoroutine (MissileShootCoroutine (target, owner, seed));
    }

    IEnumerator MissileShootCoroutine (Vector2 target, byte owner, byte seed)
    {
        // A hidden turret fires nothing and schedules no cooldown, because it exits before the
        // Invoke.
        if (!turret.gameObject.activeSelf) {
            yield break;
        }

        int burstCount = weapon.burst;

        // Seeding System.Random with the RPC seed gives every client the same error sequence for
        // the burst.
        System.Random rand = new System.Random (seed);

        if (photonView.isMine) {
            if (!tankController.npc) {
                WeaponButtons.Instance.secondayCoolDownBar.StartCoolDown (weapon.wait * weaponsController.bulletDelayMod);
            } else if (tankController.npcVehicle != null) {
                tankController.npcVehicle.SetWeapon (true);
            }

            // Scheduled only on the view's owner, because canShoot is reset only there.
            Invoke ("MissileCanFireAgain", weapon.wait * weaponsController.bulletDelayMod);
        }

        while (burstCount > 0) {
            burstCount--;

            var tempMissile = weapon.type == WeaponType.missile ? ObjectPooler.missiles.GetPooledObject () : ObjectPooler.lightMissiles.GetPooledObject ();

            Vector3 startPoint = bulletSpawnPoint.position;
            startPoint.y = 0.25f;
            tempMissile.transform.position = startPoint;
            MissileScript ms = tempMissile.GetComponent<MissileScript> ();

            ms.type = weapon.type;
            ms.shooterType = tankController.preferedType;
            ms.SetState (tankController.weaponLevel, weaponsController.PowerUpState ());

            // Each axis gets an offset in [-maxError, maxError). For example, NextDouble 0.75 with
            // maxError 2 gives 2 * 0.25 * 2 = 1.
            Vector2 error = new Vector2 (weapon.maxError * ((float)rand.NextDouble () - 0.5f) * 2f, weapon.maxError * ((float)rand.NextDouble () - 0.5f) * 2f);
            Vector3 tar = new Vector3 (target.x + error.x, 0f, target.y + error.y);

            // Casting down from 2 units above the aim point finds the floor height there and
            // whether it is tagged water; on a miss, tar keeps y = 0.
            if (Physics.Raycast (tar + Vector3.up * 2f, Vector3.down, out hit, Mathf.Infinity, GameParams.Instance.floor.value)) {
                ms.onWater = hit.collider.CompareTag ("water");
                tar.y = hit.point.y + 0.05f;
            }

            ms.target = tar;
            ms.startSpeed = weapon.minSpeed;
            ms.speed = weapon.speed;
            ms.acceleration = weapon.acceleration;
            tempMissile.SetActive (true);
            ms.isMine = photonView.isMine;
            ms.bulletDamage = (int)(weapon.damage * weaponsController.damageMultiMod);
            ms.shooterId = owner;

            SoundManager.Instance.Play3D (weapon.sound, transform.position);

            if (muzzleFire) {
                MuzzleFireManager.Instance.Shoot (weapon.type, weaponsController.PowerUpState (), tankController.weaponLevel, muzzleFire);
            }
            
            // Missiles in a burst are spaced by delay, scaled by the same bulletDelayMod as the
            // cooldown.
            yield return new WaitForSeconds (weapon.delay * weaponsController.bulletDelayMod);
        }
    }
}
