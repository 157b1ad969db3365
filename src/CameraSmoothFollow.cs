using UnityEngine;

/// <summary>
/// The battle camera: it glides after the local player's vehicle, or after the killer while one is
/// set, and shakes on blasts. SetTransfrom jumps to a fixed view, from which it glides back.
/// </summary>
public class CameraSmoothFollow : MonoBehaviour
{
    public static CameraSmoothFollow Instance;

    public Camera cam;
    [HideInInspector] public TankController tankController;
    [HideInInspector] public Transform killer;

    [SerializeField] private Vector3 offset = new Vector3(0f, 14f, -8f);
    [SerializeField] private float followSpeed = 5f;

    private Vector3 followPos;
    private Quaternion followRot;
    private float shakeIntensity;
    private float shakeDecay;

    void Awake()
    {
        Instance = this;
        if (!cam) cam = GetComponentInChildren<Camera>();
        followPos = transform.position;
        followRot = transform.rotation;
    }

    void LateUpdate()
    {
        Transform target = killer ? killer : (tankController ? tankController.transform : null);
        float t = Time.deltaTime * followSpeed;
        if (target)
        {
            followPos = Vector3.Lerp(followPos, target.position + offset, t);
            followRot = Quaternion.Slerp(followRot, Quaternion.LookRotation(-offset), t);
        }
        Vector3 shake = Vector3.zero;
        if (shakeIntensity > 0f)
        {
            shake = Random.insideUnitSphere * shakeIntensity;
            shakeIntensity = Mathf.Max(0f, shakeIntensity - shakeDecay * Time.deltaTime);
        }
        transform.position = followPos + shake;
        transform.rotation = followRot;
    }

    /// <summary>Jumps to a fixed camera view (tutorial cut-scenes).</summary>
    public void SetTransfrom(Transform t)
    {
        followPos = t.position;
        followRot = t.rotation;
        transform.position = followPos;
        transform.rotation = followRot;
    }

    /// <summary>Shakes by intensity units, fading by decay per second; a stronger shake wins.</summary>
    public void Shake(float intensity, float decay)
    {
        if (intensity < shakeIntensity) return;
        shakeIntensity = intensity;
        shakeDecay = decay;
    }
}
