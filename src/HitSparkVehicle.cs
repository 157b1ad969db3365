using UnityEngine;

/// <summary>
/// Shared spark emitter shown where a vehicle takes damage.
/// </summary>
public class HitSparkVehicle : MonoBehaviour
{
    public static HitSparkVehicle Instance;

    [SerializeField] private ParticleSystem particles;
    [SerializeField] private int count = 10;

    void Awake()
    {
        Instance = this;
        if (!particles) particles = GetComponent<ParticleSystem>();
    }

    public void Emit(Vector3 position)
    {
        transform.position = position;
        if (particles) particles.Emit(count);
    }
}
