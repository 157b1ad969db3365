using UnityEngine;

/// <summary>
/// Shared spark emitter for machine-gun hits: moved to the hit point, facing the ricochet.
/// </summary>
public class HitSpark : MonoBehaviour
{
    public static HitSpark Instance;

    [SerializeField] private int count = 6;

    private ParticleSystem particles;

    void Awake()
    {
        Instance = this;
        particles = GetComponent<ParticleSystem>();
    }

    public void Emit(Vector3 position, Vector3 direction)
    {
        transform.position = position;
        if (direction.sqrMagnitude > 0.0001f) transform.rotation = Quaternion.LookRotation(direction);
        if (particles) particles.Emit(count);
    }
}
