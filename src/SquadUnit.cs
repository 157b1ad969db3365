/*
 * Drives one drone of a squad toward its controller's target, weaving sideways on a cosine/sine
 * pattern timed by the Photon network clock, and damages a tank it touches. Awake leaves the
 * object inactive until StartAt arms it. Explode asks the controller by RPC to destroy the unit by
 * id. ExplodeInternal disables the unit either at once or after showing the explosion for two
 * seconds.
 */
using System;
using UnityEngine;

public class SquadUnit : MonoBehaviour {

    internal int id;
    internal bool alive = false;
    internal SquadController controller;

    [SerializeField]
    GameObject body;
    [SerializeField]
    GameObject explosion;

    [HideInInspector]
    public Vector3 velocity;
    internal float offset;
    internal float rotDir;
    Collider coll;
    Vector3 pos;
    Transform _transform;

   void Awake(){

        coll = GetComponent<Collider>();
		_transform = transform;
        gameObject.SetActive(false);
        alive = false;
   }

    void Update(){

        if (controller == null || controller.target == null || NetworkManager.matchOver) return;

        Vector3 dir = (controller.target.position - transform.position);
        dir.y = 0f;
        dir.Normalize();
        // Using PhotonNetwork.time means units with the same offset and rotDir get the same phase
        // on every client. rotDir of ±1 flips the weave direction.
        float angle = (float)PhotonNetwork.time * controller.frecuency * rotDir + offset;
        velocity = Vector3.zero;

        velocity += dir*(Time.deltaTime * controller.speed) ;

        velocity += dir * (Mathf.Cos(angle) * controller.amplitude * Time.deltaTime);

        // Rotates dir 90 degrees in the XZ plane, using y as scratch, so (x,z) becomes (-z,x); for
        // example (1,0,0) becomes (0,0,1).
        dir.y = dir.x;
        dir.x = -dir.z;
        dir.z = dir.y;
        dir.y = 0;

        velocity += dir * (Mathf.Sin(angle) * controller.amplitude * Time.deltaTime);

        // Position is built up in the pos field rather than read back from the transform, with
        // height pinned at 0.3.
        pos += velocity;
        pos.y = 0.3f;
		_transform.position = pos;
		_transform.forward = velocity.normalized;
    }

    void OnCollisionEnter(Collision coll)
    {
        if (controller == null) return;

        if (coll.transform.CompareTag("tank"))
        {
            PhotonView photonView = coll.transform.GetComponent<NetworkTank>().photonView;

            // Only the client owning the tank sends the damage RPC, so the hit is applied once.
            if (photonView.isMine)
            {
                photonView.RPC("AddDamage", PhotonTargets.All, (short)-controller.damage, Const.EnviromentPhotonId, (byte)WeaponType.droneSuicide, Utils.ByteAngle(photonView.transform.position, transform.position));
                Explode();
            }

        }
    }

    internal void ExplodeInternal(bool fast = false)
    {
        // Makes a repeated call do nothing once the unit is no longer alive.
        if (!alive) return;

        alive = false;
        enabled = false;
        coll.enabled = false;

        if (fast)
            Disable();
        else
        {
            explosion.SetActive(true);
            body.SetActive(false);
            Invoke("Disable", 2);
        }
        
    }

    public void Explode()
    {
        if (controller && alive)
        controller.photonView.RPC("DestroyUnit", PhotonTargets.All, (byte)id);
    }

    public void StartAt(Vector3 position, float randOffset, float randDir)
    {
        // Cancels a pending Disable from an earlier explosion, which would otherwise hide the
        // reused unit.
        CancelInvoke();
        // A randOffset of 0.75 gives a phase of (0.25)·4π = π. A randDir below 0.5 gives rotDir
        // -1, above it gives 1.
        offset = (randOffset - 0.5f) * Mathf.PI * 4;
        rotDir = Mathf.Sign(randDir - 0.5f);
        pos = position;
        transform.position = position;

        if (coll ==null)
            coll = GetComponent<Collider>();

        coll.enabled = true;

        enabled = true;
        alive = true;

        if (explosion.activeSelf)
            explosion.SetActive(false);
        if (!body.activeSelf)
            body.SetActive(true);
        if (!gameObject.activeSelf)
            gameObject.SetActive(true);
    }

    void Disable()
    {
        gameObject.SetActive(false);
    }

}
