/*
 * Flies a pooled missile from the point where it was enabled to target along a sine arc, then
 * shows its blast and disables itself two seconds later. OnEnable resets the flight state on every
 * reuse, SetState chooses the child visuals, Update advances the missile by horizontal distance
 * travelled, and Explode then Disable end the cycle. Only the instance with isMine set applies
 * damage.
 */
using UnityEngine;

/// <summary>
/// A pooled missile: it climbs in an arc toward its ground target, speeding up from startSpeed by
/// acceleration up to speed, and explodes there. The shooter's client applies the blast damage.
/// </summary>
public class MissileScript : MonoBehaviour
{
    [HideInInspector] public WeaponType type;
    [HideInInspector] public VehicleType shooterType;
    [HideInInspector] public bool onWater;
    [HideInInspector] public Vector3 target;
    [HideInInspector] public float startSpeed = 5f;
    [HideInInspector] public float speed = 20f;
    [HideInInspector] public float acceleration = 20f;
    [HideInInspector] public bool isMine;
    [HideInInspector] public int bulletDamage = 10;
    [HideInInspector] public int shooterId = -1;

    [SerializeField] private float explosionRadius = 2.5f;
    [SerializeField] private float arcHeight = 3f;
    [SerializeField] private GameObject waterSplash;
    [SerializeField] [Header("Level States")] private BulletState[] states = new BulletState[0];

    private GameObject body;
    private GameObject explosion;
    private GameObject trail;
    private Vector3 start;
    private float travelled;
    private float currentSpeed;
    private bool exploded;

    void OnEnable()
    {
        // Cancels a Disable still pending from the previous flight, so a reused missile is not
        // switched off mid-air.
        CancelInvoke();
        // The start point is taken at enable time, so set the position before activating the
        // object.
        start = transform.position;
        travelled = 0f;
        currentSpeed = startSpeed;
        exploded = false;
        if (waterSplash) waterSplash.SetActive(false);
    }

    public void SetState(int level, CurrentPowerUp powerUp)
    {
        // With no states, the visuals chosen earlier stay in use.
        if (states.Length == 0) return;
        // Levels past the table reuse its last entry.
        if (level >= states.Length) level = states.Length - 1;
        switch (powerUp)
        {
            case CurrentPowerUp.damage:
                body = states[level].bodyDamage; explosion = states[level].explosionDamage; trail = states[level].trailDamage;
                break;
            case CurrentPowerUp.haste:
                body = states[level].bodyHaste; explosion = states[level].explosionHaste; trail = states[level].trailHaste;
                break;
            default:
                body = states[level].bodyDefault; explosion = states[level].explosionDefault; trail = states[level].trailDefault;
                break;
        }
        if (body) body.SetActive(true);
        if (trail) trail.SetActive(true);
        if (explosion) explosion.SetActive(false);
    }

    void Update()
    {
        if (exploded) return;
        // With the defaults, 5 + 20 × 0.25 gives 10 after a quarter second, and the speed reaches
        // the cap of 20 after 0.75 s.
        currentSpeed = Mathf.Min(currentSpeed + acceleration * Time.deltaTime, speed);
        Vector3 flat = target - start;
        flat.y = 0f;
        float length = flat.magnitude;
        travelled += currentSpeed * Time.deltaTime;
        // Progress is horizontal distance travelled over horizontal length. With length 10 and 5
        // travelled, t = 0.5. A target within 0.01 horizontally explodes on the first frame.
        float t = length > 0.01f ? Mathf.Clamp01(travelled / length) : 1f;
        Vector3 pos = Vector3.Lerp(start, target, t);
        // At t = 0.5, sin(π/2) = 1, so the peak sits arcHeight above the straight line. At t = 0
        // and t = 1 the offset is zero.
        pos.y += Mathf.Sin(t * Mathf.PI) * arcHeight;
        // Rotation is skipped when the position does not change, since LookRotation needs a
        // non-zero direction.
        if (pos != transform.position) transform.rotation = Quaternion.LookRotation(pos - transform.position);
        transform.position = pos;
        if (t >= 1f) Explode();
    }

    void Explode()
    {
        // Set first, so Update stops moving the missile for the two seconds before Disable.
        exploded = true;
        SoundManager.Instance.Play3D(SoundName.weapon_missileExplode, transform.position);
        if (isMine)
        {
            // hitShooter is false, so the blast never damages the shooter.
            GamePool.Instance.AreaDamage(transform.position, explosionRadius, bulletDamage, shooterId, shooterType, (byte)type, false);
        }
        if (body) body.SetActive(false);
        if (trail) trail.SetActive(false);
        // On water the splash replaces the explosion effect.
        if (onWater && waterSplash) waterSplash.SetActive(true);
        else if (explosion) explosion.SetActive(true);
        Invoke("Disable", 2f);
    }

    void Disable()
    {
        if (explosion) explosion.SetActive(false);
        if (waterSplash) waterSplash.SetActive(false);
        gameObject.SetActive(false);
    }
}
