using System.Collections;
using UnityEngine;

/// <summary>
/// The monster's animation driver. Attacks set fire while they play (SuperWeaponMachineGun shoots
/// then), the melee attack raises MeleeAttack at its hit frame, and death becomes true when the
/// death animation has ended. Finished attacks fall back to idle (state 0).
/// </summary>
public class BossAnim : MonoBehaviour
{
    public event System.Action MeleeAttack;

    [HideInInspector] public BossAnimState currentAnim;
    [HideInInspector] public bool death;
    [HideInInspector] public bool fire;

    [SerializeField] private float attackTime = 2f;
    [SerializeField] private float aoeTime = 2.5f;
    [SerializeField] private float meleeHitTime = 0.4f;
    [SerializeField] private float meleeTime = 1f;
    [SerializeField] private float deathTime = 2f;

    private Animator animator;

    void Awake()
    {
        animator = GetComponent<Animator>();
    }

    public void PlayAnim(BossAnimState state)
    {
        // A melee attack plays out to its end unless death comes; death is final.
        if (currentAnim == BossAnimState.death || (currentAnim == BossAnimState.attack_melee && state != BossAnimState.death)) return;
        currentAnim = state;
        fire = false;
        if (animator && System.Enum.IsDefined(typeof(BossAnimState), state)) animator.Play(state.ToString());
        if (!gameObject.activeInHierarchy)
        {
            death = state == BossAnimState.death;
            return;
        }
        StopAllCoroutines();
        switch (state)
        {
            case BossAnimState.attack:
                StartCoroutine(Attack(attackTime));
                break;
            case BossAnimState.attack_aoe:
                StartCoroutine(Attack(aoeTime));
                break;
            case BossAnimState.attack_melee:
                StartCoroutine(Melee());
                break;
            case BossAnimState.death:
                StartCoroutine(Death());
                break;
        }
    }

    IEnumerator Attack(float time)
    {
        fire = true;
        yield return new WaitForSeconds(time);
        fire = false;
        currentAnim = (BossAnimState)0;
    }

    IEnumerator Melee()
    {
        yield return new WaitForSeconds(meleeHitTime);
        if (MeleeAttack != null) MeleeAttack();
        yield return new WaitForSeconds(Mathf.Max(0f, meleeTime - meleeHitTime));
        currentAnim = (BossAnimState)0;
    }

    IEnumerator Death()
    {
        yield return new WaitForSeconds(deathTime);
        death = true;
    }
}
