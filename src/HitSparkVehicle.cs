using UnityEngine;

/// <summary>
/// Shared spark emitter shown where a vehicle takes damage.
/// </summary>
public class HitSparkVehicle : MonoBehaviour
{
    public static HitSparkVehicle Instance;

    [SerializeField] private int count = 10;

    private ParticleSystem particles;

    void Awake()
    {
        Instance = this;
        particles = GetComponent<ParticleSystem>();
    }

    public void Emit(Vector3 position)
    {
        transform.position = position;
        if (particles) particles.Emit(count);
    }
}
