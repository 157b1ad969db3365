using System.Collections;
using UnityEngine;

/// <summary>
/// A prop that can be shot down, set on fire or run over. Each PropState switches its own set of
/// objects (states); a state's destroyTime ends a passing hit effect, or hides a dead prop.
/// Tutorial obstacles cannot be run over: they must be shot.
/// </summary>
public class DestructibleProp : MonoBehaviour
{
    [SerializeField] private int maxHp = 100;
    [SerializeField] private float fireDamagePerSecond = 5f;
    [SerializeField] private PropStateStruct[] states = new PropStateStruct[0];

    [HideInInspector] public PropState currentState = PropState.normal;
    [HideInInspector] public bool tutorialObstacle;

    private int hp;
    private float fireDamage;
    private LifeBar lifeBar;

    void Awake()
    {
        hp = maxHp;
    }

    void Update()
    {
        // A burning prop keeps losing HP.
        if (currentState != PropState.onFire && currentState != PropState.ranOverOnFire) return;
        fireDamage += fireDamagePerSecond * Time.deltaTime;
        if (fireDamage >= 1f)
        {
            int d = (int)fireDamage;
            fireDamage -= d;
            AddDamage(d, false);
        }
    }

    /// <summary>Negative damage is a percentage of max HP.</summary>
    public void AddDamage(int damage, bool isMine)
    {
        if (currentState == PropState.dead) return;
        if (damage < 0) damage = maxHp * -damage / 100;
        hp -= damage;
        if (lifeBar) lifeBar.Hp = Mathf.Max(hp, 0);
        if (hp <= 0)
        {
            SetState(PropState.dead, false, false);
            if (isMine && tutorialObstacle && NetworkManager.tutorial) TutorialCanvas.Instance.TextDone();
        }
        else
        {
            if (currentState == PropState.normal && hp * 2 <= maxHp) SetState(PropState.halfHp, false, false);
            SetState(damage * 4 >= maxHp ? PropState.strongHit : PropState.weakHit, false, false);
        }
    }

    /// <summary>
    /// A dead prop takes no state (every caller passes false for force and instant). Hits only
    /// flash their objects for the state's destroyTime and leave currentState as it was.
    /// </summary>
    public void SetState(PropState state, bool force, bool instant)
    {
        if (currentState == PropState.dead) return;
        bool hit = state == PropState.weakHit || state == PropState.strongHit;
        if (state == PropState.onFire && currentState == PropState.ranOver) state = PropState.ranOverOnFire;
        if (state == PropState.onFire && currentState == PropState.ranOverOnFire) return;
        if (!hit)
        {
            StopAllCoroutines();
            currentState = state;
        }
        for (int i = 0; i < states.Length; i++)
        {
            if (states[i].state != state) continue;
            Switch(states[i].turnOff, false);
            Switch(states[i].turnOn, true);
            if (states[i].destroyTime > 0f && gameObject.activeInHierarchy)
            {
                StartCoroutine(EndState(states[i]));
            }
        }
        if (state == PropState.dead)
        {
            if (lifeBar) lifeBar.player = null;
            lifeBar = null;
        }
    }

    IEnumerator EndState(PropStateStruct s)
    {
        yield return new WaitForSeconds(s.destroyTime);
        if (s.state == PropState.dead)
        {
            gameObject.SetActive(false);
        }
        else if (s.state == PropState.weakHit || s.state == PropState.strongHit)
        {
            Switch(s.turnOn, false);
            Switch(s.turnOff, true);
        }
    }

    static void Switch(GameObject[] objects, bool on)
    {
        if (objects == null) return;
        for (int i = 0; i < objects.Length; i++)
        {
            if (objects[i]) objects[i].SetActive(on);
        }
    }

    void OnCollisionEnter(Collision coll)
    {
        RunOver(coll.gameObject);
    }

    void OnTriggerEnter(Collider coll)
    {
        RunOver(coll.gameObject);
    }

    void RunOver(GameObject other)
    {
        if (tutorialObstacle || !other.CompareTag("tank")) return;
        if (currentState == PropState.dead || currentState == PropState.ranOver || currentState == PropState.ranOverOnFire) return;
        SetState(currentState == PropState.onFire ? PropState.ranOverOnFire : PropState.ranOver, false, false);
    }

    /// <summary>Shows a life bar over the prop (the tutorial's crashed helicopter).</summary>
    public void ActiveLifeBar()
    {
        if (lifeBar || currentState == PropState.dead) return;
        for (int i = 0; i < GamePool.Instance.lifeBars.Length; i++)
        {
            if (GamePool.Instance.lifeBars[i].player == null)
            {
                lifeBar = GamePool.Instance.lifeBars[i];
                lifeBar.player = transform;
                lifeBar.SetPosition(transform.position, null, "", "", maxHp, Team.none);
                lifeBar.Hp = hp;
                lifeBar.gameObject.SetActive(true);
                return;
            }
        }
    }
}
