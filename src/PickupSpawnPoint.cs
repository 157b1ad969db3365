/*
 * Tracks one pickup spawn point's cooldown against the room clock and picks what it may spawn.
 * SetNewTime starts a countdown to an absolute room time, Update advances a local clock until room
 * time passes it and then calls Ready, and SetAvailable resets to idle. TimerPercent turns this
 * state into a 0 to 1 fill.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class PickupSpawnPoint : MonoBehaviour 
{
	[Header("Pickup Spawn Point")]
	public Vector2 minMaxTime;
    public PickUpList[] pickups;
	[HideInInspector]
	public bool available;
	float totalWaitTime;
	float internalClock;

	//network
	float startSpawnTime;


	List<PickUpList> chances = new List<PickUpList>();
	/// <summary>
	/// In the tutorial, points not under a TutorialManager are switched off.
	/// </summary>
	void Awake()
	{
		if(NetworkManager.tutorial)
		{
			if(GetComponentInParent<TutorialManager>() == null)
			{
				gameObject.SetActive (false);
			}
		}

		SetAvailable ();
	}

	void Update()
	{
		if (available || NetworkManager.matchOver)
			return;
		
		if(!NetworkRoomManager.Instance)
			return;
		if(!NetworkManager.Instance.roomTime.isOk)
			return;

		internalClock += Time.deltaTime;

		// Readiness is judged by room time; internalClock only drives the progress fill.
		if(NetworkManager.Instance.roomTime.RoomTime > startSpawnTime)
		{
			Ready ();
		}
	}

	/// <summary>
	/// Example: SetNewTime(130) at room time 100 gives totalWaitTime 30, so after 15 seconds this
	/// returns 0.5. Ready makes it 1 and SetAvailable 0.
	/// </summary>
	public float TimerPercent()
	{
		if(available)
			return 0;
		
        float perc = 0;

		if(totalWaitTime != 0)
			perc = internalClock/totalWaitTime;

        return perc;
    }

	public void SetNewTime (float spawnTime)
	{
		startSpawnTime = spawnTime;
		totalWaitTime = spawnTime - NetworkManager.Instance.roomTime.RoomTime;
		available = false;
		internalClock = 0;
		enabled = true;
	}

	public void SetAvailable()
	{
		internalClock = 0;
		totalWaitTime = 1;
		available = true;
		enabled = false;
	}

	public void Ready()
	{
		available = false;
		totalWaitTime = 1;
		internalClock = 1;
		enabled = false;
	}

	public PickUpList? GetPickup()
	{
		chances.Clear ();

		for(int i = 0; i < pickups.Length; i ++)
		{
			if(PickupsManager.Instance.IsPickUpAvailable(pickups[i]))
			{
				chances.Add (pickups[i]);
			}
		}

		if(chances.Count == 0)
			return null;
		
		// Integer Random.Range excludes the upper bound, so every index is valid.
		return chances[Random.Range(0,chances.Count)];
	}

    public float SpawnDelay()
    {
        return Random.Range(minMaxTime.x, minMaxTime.y);
    }
}
