/*
 * Shield body that follows its ShieldWeapon's turret every frame, copying the turret's position
 * and rotation and the weapon's layer, and passes each collision or trigger contact to
 * weapon.OnCollision. Setup stops the shield's own colliders from hitting the weapon's BoxCollider
 * and hides the dash effect.
 */
using UnityEngine;

public class ShieldScript : MonoBehaviour
{
    [Header("Shield Script")]
    [HideInInspector] public ShieldWeapon weapon;
    [SerializeField] GameObject dashEffect;

    Collider[] colls;

    void Awake ()
    {
        // Passing true includes colliders on inactive children, so Setup covers them as well.
        colls = GetComponentsInChildren<Collider> (true);
    }

    void Update ()
    {
        if (gameObject.layer != weapon.gameObject.layer) {
            gameObject.layer = weapon.gameObject.layer;
        }

        transform.position = weapon.turret.position;
        transform.rotation = weapon.turret.rotation;
    }

    void OnCollisionEnter (Collision coll)
    {
        weapon.OnCollision (coll.transform);
    }

    void OnTriggerEnter (Collider coll)
    {
        weapon.OnCollision (coll.transform);
    }

    public void Setup ()
    {
        // Setup does nothing until weapon has been assigned.
        if (weapon == null)
            return;

        for (int i = 0; i < colls.Length; i++) {
            Physics.IgnoreCollision (colls [i], weapon.GetComponent<BoxCollider> ());
        }

        DashEffect (false);
    }

    public void DashEffect (bool en)
    {
        if (dashEffect) {
            dashEffect.SetActive (en);
        }
    }
}
