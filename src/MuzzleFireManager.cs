/*
 * Plays muzzle flash effects from per-entry object pools. Shoot finds the first entry whose type,
 * level and power-up all match, with level forced to 0 whenever a power-up is active. It then
 * reuses an inactive flash from that entry's pool, rebuilds a destroyed slot in place, or adds a
 * new instance, and parents the flash to the given muzzle transform.
 */
using System.Collections.Generic;
using UnityEngine;

public class MuzzleFireManager : MonoBehaviour
{
    [Header("MuzzleFire Manager")]
    [SerializeField] MuzzleStruct[] muzzleFire;
    public static MuzzleFireManager Instance;

    bool effects = true;

    void Awake ()
    {
        Instance = this;
        // Effects default to on when no profile instance exists.
        effects = MyProfile.Instance ? MyProfile.Instance.Effects : true;
    }

    public void Shoot (WeaponType type, CurrentPowerUp pu, int level, Transform trans)
    {
        if (!effects)
            return;

        int i;

        for (i = 0; i < muzzleFire.Length; i++) {
            if (pu != CurrentPowerUp.none)
                level = 0;
            
            if (muzzleFire [i].type == type && muzzleFire [i].level == level && muzzleFire [i].powerUp == pu) {
                break;
            }
        }

        // No matching entry means no flash is shown.
        if (i >= muzzleFire.Length)
            return;

        GameObject flash = null;

        if (muzzleFire [i].pool == null)
            muzzleFire [i].pool = new List<GameObject> ();

        for (int j = 0; j < muzzleFire [i].pool.Count; j++) {
            // A destroyed pooled object compares as null in Unity, so its slot is refilled with a
            // fresh instance.
            if (muzzleFire [i].pool [j]) {
                if (!muzzleFire [i].pool [j].activeSelf) {
                    flash = muzzleFire [i].pool [j];
                    break;
                }
            } else {
                flash = Instantiate (muzzleFire [i].pSystem);
                muzzleFire [i].pool [j] = flash;
                break;
            }
        }

        if (flash == null) {
            flash = Instantiate (muzzleFire [i].pSystem);
            muzzleFire [i].pool.Add (flash);
        }
        // The flash is parented to the muzzle so it follows the turret while it plays.
        flash.transform.position = trans.position;
        flash.transform.rotation = trans.rotation;
        flash.transform.parent = trans;
        flash.SetActive (true);
    }
}
