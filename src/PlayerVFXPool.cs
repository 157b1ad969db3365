/*
 * Pools visual effects attached to players. PlayerVFXPool prebuilds pooledAmount copies of every
 * prefab and ticks all entries each frame, while StartVFX and StopVFX hand entries to or take them
 * from a player. Each PlayerVFX follows its player's effect pivot and ends either by a countdown
 * or, once started with time 0, when its particle system stops playing.
 */
using UnityEngine;
using System.Collections.Generic;
using Random = UnityEngine.Random;

public class PlayerVFX
{
    public GameObject vfx;
    public NetworkTank linkedPlayer;
    public float timeOut;
    public PlayerState type;
    public Transform pivot;
    /// <summary>
    /// Cached only when a start uses time 0; once set, the entry ends by particle playback instead
    /// of timeOut, even on later timed starts.
    /// </summary>
    ParticleSystem ps;

    public PlayerVFX(GameObject vfx, NetworkTank player, PlayerState type, float timeOut)
    {
        this.vfx = vfx;
        this.linkedPlayer = player;
        this.type = type;
        if (linkedPlayer != null)
        {
            this.pivot = player.effectPivots;
        }
        this.timeOut = timeOut;
        if (timeOut == 0 && ps == null)
            this.ps = vfx.GetComponent<ParticleSystem>();
    }

    public void Start(NetworkTank player, float timeOut)
    {
        vfx.SetActive(true);
        this.linkedPlayer = player;
        if (linkedPlayer != null)
        {
            pivot = linkedPlayer.effectPivots;
        }
        this.timeOut = timeOut;
        if (timeOut == 0 && ps == null)
            this.ps = vfx.GetComponent<ParticleSystem>();
    }

    public void Update()
    {
        if (!vfx.activeSelf)
            return;

        // Entries built with no player, as in the pool's prefill, are switched off on their first
        // Update.
        if (linkedPlayer == null || pivot == null)
        {
            vfx.SetActive(false);
            return;
        }

        // Without a particle system, an entry ends on its player's death or when the countdown
        // expires.
        if (linkedPlayer.dead || timeOut <= 0)
        {
            if (ps == null)
            {
                linkedPlayer = null;
                vfx.SetActive(false);
                return;
            }
        }

        if(ps != null && linkedPlayer.dead)
        {
			linkedPlayer = null;
            vfx.SetActive(false);
            return;
        }

        if (ps == null)
            timeOut -= Time.deltaTime;
        else if (!ps.isPlaying)
        {
            vfx.SetActive(false);
        }
        // The position is still copied on the frame the particle system is found stopped.
        vfx.transform.position = pivot.position;
        vfx.transform.rotation = pivot.rotation;
    }

    /// <summary>
    /// A time of 0 restarts the particle system from the beginning; any other value only replaces
    /// the countdown.
    /// </summary>
    public void ResetTime(float t)
    {
        this.timeOut = t;
        if (timeOut == 0)
        {
            if (ps == null)
                ps = vfx.GetComponent<ParticleSystem>();
            ps.Stop();
            ps.Play();
        }
    }

    public void Stop()
    {
        if (vfx.activeSelf)
            vfx.SetActive(false);

		// Clearing linkedPlayer keeps StartVFX from matching this entry to the player again.
		if (linkedPlayer) 
		{
			linkedPlayer = null;
		}
    }

}

public class PlayerVFXPool : MonoBehaviour {

	[Header("Player VFX Pool")]
	[SerializeField]
    private GameObject[] prefabs;
    [SerializeField]
    private int pooledAmount = 1;

    private List<PlayerVFX> pool;
    public static PlayerVFXPool Instance;

    void Awake()
    {
        Instance = this;
    }
	
	void Start ()
    {
        pool = new List<PlayerVFX>();

        for (int i = 0; i < pooledAmount; i++)
        {
            for (int j = 0; j < prefabs.Length; j++)
            {
                // Type is the prefab index, so prefabs must be ordered by PlayerState value; the
                // nonzero timeout leaves ps uncached.
                pool.Add(new PlayerVFX(Instantiate(prefabs[j]), null,(PlayerState)j, -10));
            }
        }
	}

    void Update()
    {
        for (int i = 0; i < pool.Count; i++)
            pool[i].Update();
    }

    /// <summary>
    /// A time of 0 means the duration comes from GetTime. An entry of the type already on this
    /// player is refreshed, else the first idle one starts, so one player's effect is never doubled.
    /// </summary>
    public void StartVFX(NetworkTank player, PlayerState type, float time = 0f)
    {
        int idle = -1;
        for (int i = 0; i < pool.Count; i++)
        {
            // The first idle entry of the type is remembered, but an active one already on this
            // player wins even if found later.
            if (!pool[i].vfx.activeSelf && pool[i].type == type)
            {
                if (idle == -1)
                    idle = i;
            }
            else if(pool[i].vfx.activeSelf && pool[i].type == type && pool[i].linkedPlayer == player)
            {
                pool[i].ResetTime(time == 0 ? GetTime(type) : time);
                return;
            }
        }
        if (idle != -1)
        {
            pool[idle].Start(player, time == 0 ? GetTime(type) : time);
            return;
        }

        // With no idle entry the pool grows by one new instance.
        pool.Add(new PlayerVFX(Instantiate(prefabs[((int)type)]), player, type, time == 0 ? GetTime(type) : time));
    }

    public void StopVFX(NetworkTank player, PlayerState type)
    {
        for (int i = 0; i < pool.Count; i++)
        {
            if (pool[i].type == type && pool[i].linkedPlayer == player)
            {
                pool[i].Stop();
            }
        }
    }

    /// <summary>
    /// The three pickup states are cast straight to PickUpList, so their numeric values must match.
    /// The shield returns its tech lifetime truncated to an integer, and any other state returns 0,
    /// which makes the effect particle-driven.
    /// </summary>
    float GetTime(PlayerState sta)
    {
        switch (sta)
        {
            case PlayerState.damageMulti:
            case PlayerState.playerSpeedMulti:
            case PlayerState.bulletDelayMulti:
                return PickUps.pickups[(PickUpList)sta].time;
            case PlayerState.shieldMulti:
                return (int)Catalog.Instance.GetTech((int)Tech.shield).lifeTime;
            default:
                return 0;
        }

        
    }

}
