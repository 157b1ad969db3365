using UnityEngine;

/// <summary>
/// The deploy animation's end event: each time the Animator on this object is switched on, the
/// TurretDeployListener here hears Deployed once the clip's length has played.
/// </summary>
public class DeployClip : MonoBehaviour
{
    [SerializeField] private float length = 1.5f;

    private Animator animator;
    private TurretDeployListener listener;
    private bool playing;
    private float timer;

    void Awake()
    {
        animator = GetComponent<Animator>();
        listener = GetComponent<TurretDeployListener>();
    }

    void Update()
    {
        bool on = animator && animator.enabled;
        if (on && !playing) timer = length;
        playing = on;
        if (!on || timer <= 0f) return;
        timer -= Time.deltaTime;
        if (timer <= 0f) listener.Deployed();
    }
}
