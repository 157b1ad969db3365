using UnityEngine;

/// <summary>
/// An explosive barrel (the "ExplosiveBarrel" scene object). Shots, blasts and rams make it explode
/// on every client; the master applies the blast damage. A rammed barrel also hurts the rammer.
/// </summary>
public class BarrelScript : Photon.MonoBehaviour
{
    [SerializeField] private float explosionRadius = 3f;
    [Tooltip("Negative: percent of the target's max HP.")]
    [SerializeField] private short damage = -40;
    [SerializeField] private GameObject body;
    [SerializeField] private GameObject explosion;
    [SerializeField] private float destroyTime = 3f;

    private bool exploded;

    void Awake()
    {
        // The spawn data holds a random byte that turns the barrel, four degrees a step.
        object[] data = photonView.instantiationData;
        if (data != null && data.Length > 0 && data[0] is byte)
        {
            transform.rotation = Quaternion.Euler(0f, (byte)data[0] * 4f, 0f);
        }
        if (explosion) explosion.SetActive(false);
        if (GamePool.Instance) GamePool.Instance.barrels.Add(gameObject);
    }

    void OnDestroy()
    {
        if (GamePool.Instance) GamePool.Instance.barrels.Remove(gameObject);
    }

    [PunRPC]
    void Explode(byte shooterId, bool rammed)
    {
        if (exploded) return;
        exploded = true;
        Collider[] cols = GetComponentsInChildren<Collider>();
        for (int i = 0; i < cols.Length; i++) cols[i].enabled = false;
        if (body) body.SetActive(false);
        if (explosion) explosion.SetActive(true);
        SoundManager.Instance.Play3D(SoundName.generic_explotion, transform.position);
        if (photonView.isMine)
        {
            GamePool.Instance.AreaDamage(transform.position, explosionRadius, damage, shooterId, VehicleType.ground, (byte)WeaponType.explosiveBarrel, rammed, gameObject);
            Invoke("DestroySelf", destroyTime);
        }
    }

    void DestroySelf()
    {
        PhotonNetwork.Destroy(gameObject);
    }
}
