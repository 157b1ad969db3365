/*
 * Lets a player choose a ground point for a super weapon through a dedicated camera and overlay,
 * then spawns the matching networked strike prefab there. Activate swaps the main canvas for the
 * airstrike view, sets the weapon icon and starts a countdown. Update then waits for a click or
 * for the countdown to run out, raycasts onto layer 17 and passes the hit's x/z to Init. Init
 * spawns the prefab with PhotonNetwork.Instantiate, settling ground units on floor or water first.
 * After a pick, GoToGame waits for the target marker before Disable restores the main view; ids of
 * 100 or more skip the UI entirely.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using System.Collections;

public class AirStrikeCamera : MonoBehaviour
{
	[SerializeField]
	private Vector2 xOffset = new Vector2(-8.1f, -18.7f);
	public Camera cam;
	public Canvas canvas;
	public Canvas airStrikeCanvas;
	[SerializeField]
	private RectTransform leftBanner;
	[SerializeField]
	private Text timerText;
	[SerializeField]
	private Text coordText;
	[SerializeField]
	private Image icon;
	[SerializeField]
	private AirstrikeTarget airTarget;
	[SerializeField]
	private float time = 30;
	[SerializeField]
	private LayerMask raycastMask;
	private Tech superWeaponType;
	/// <summary>
	/// Seconds left before the automatic strike; Activate resets it to time.
	/// </summary>
	private float clock = 30;
	/// <summary>
	/// Sent as the first instantiation datum; values of 100 or more mark a caller with no UI in
	/// Activate and Init.
	/// </summary>
	private int id;
	/// <summary>
	/// Only changes the height shown in coordText.
	/// </summary>
	private bool onWater;

	public static AirStrikeCamera Instance;

	private void Awake()
	{
		AirStrikeCamera.Instance = this;
	}

	private void Update ()
	{
		bool airStrike = false;
		// In the tutorial the countdown is frozen, so only a click can trigger a strike.
		if (!NetworkManager.tutorial)
		{
			clock -= Time.deltaTime;
			if (clock < 0)
			{
				clock = 0;
				airStrike = true;
			}
		}

		timerText.text = "Airstrike in: " + ((int) clock);
		
		if (Input.GetButtonDown("Fire1") || airStrike)
		{
			RaycastHit hit;
			// The automatic strike casts from a random point in a 10x10 square at height 7, e.g.
			// random values 0.2 and 0.9 give (-3, 7, 4); a click casts from the mouse's world
			// position.
			Vector3 origin = airStrike ? new Vector3(Random.value * 10f - 5f, 7f, Random.value * 10f - 5f)
				: cam.ScreenToWorldPoint(Input.mousePosition);

			// On a miss nothing happens; after the countdown expires, clock stays at zero and each
			// later frame retries from a new random point.
			if (Physics.Raycast(origin, transform.forward, out hit, Mathf.Infinity, 1 << 17))
			{
				if (NetworkManager.tutorial)
				{
					// in tutorial we only want 6x6 limitation of attack
					Vector3 diff = hit.point - GamePool.Instance.vehicles[2].transform.position;
					// Drops height so the 6-unit limit is horizontal; 36 is that limit squared.
					diff.y = 0;
					if (diff.sqrMagnitude > 36)
					{
						return;
					}
					// Tutorial strikes always land on the vehicle at index 2, wherever the click
					// was.
					hit.point = GamePool.Instance.vehicles[2].transform.position;
				}

				if (hit.collider.CompareTag("water"))
					onWater = true;
				if (!airStrike)
				{
					airTarget.transform.position = Input.mousePosition;
					SoundManager.Instance.Play(SoundName.superweapon_tap);
				}

				Init(new Vector2(hit.point.x, hit.point.z));
				// Stops Update so no second strike fires while GoToGame is still running.
				enabled = false;

				// arbitrary wait time - wait for the little red circle to scale up but not take too long
				StartCoroutine(GoToGame());
			}
		}
	}
	
	public void Activate(int playerId, Tech type)
	{
		id = playerId;
		superWeaponType = type;

		// These callers strike at once at a random point within radius 10 and return before the
		// camera or overlay is switched on.
		if (id >= 100)
		{
			Init(Random.insideUnitCircle * 10f);
			return;
		}

		switch (type)
		{
			case Tech.defenseTurret:
				icon.sprite = UISpriteManager.Instance.sprites.GetWeapon(WeaponType.defenseTurret);
				break;
			case Tech.nuke:
				icon.sprite = UISpriteManager.Instance.sprites.GetWeapon(WeaponType.nuke);
				break;
			case Tech.godzilla:
				icon.sprite = UISpriteManager.Instance.sprites.GetWeapon(WeaponType.godzilla);
				break;
			case Tech.ignis:
				icon.sprite = UISpriteManager.Instance.sprites.GetWeapon(WeaponType.ignis);
				break;
			case Tech.abaddon:
				icon.sprite = UISpriteManager.Instance.sprites.GetWeapon(WeaponType.abaddon);
				break;
		}

		cam.enabled = true;
		canvas.enabled = false;
		clock = time;
		enabled = true;
		airStrikeCanvas.gameObject.SetActive(true);

		onWater = false;
		
		Vector3 pos = transform.position;
		// Aspect 1.333 (4:3) gives t = 0 and x = -8.1; 1.778 (16:9) gives t = 1 and x = -18.7;
		// Lerp clamps t, so other aspects stay at the nearer end.
		pos.x = Mathf.Lerp(xOffset.x, xOffset.y, (cam.aspect - 1.3333334f) / 0.44444445f);
		transform.position = pos;
		
		// The banner takes the canvas width minus 600 and is moved right by half its own width.
		leftBanner.sizeDelta = new Vector2(airStrikeCanvas.GetComponent<RectTransform>().sizeDelta.x - 600, 600);
		leftBanner.anchoredPosition = new Vector2(leftBanner.sizeDelta.x / 2f, 0);
	}

	public void Disable()
	{
		// Reverses Activate: hides the marker and overlay, turns the strike camera off and the
		// main canvas back on.
		airTarget.gameObject.SetActive(false);
		airStrikeCanvas.gameObject.SetActive(false);
		cam.enabled = false;
		canvas.enabled = true;
	}

	private void Init(Vector2 pos)
	{
		Vector3 spawn = new Vector3(pos.x, 0.2f, pos.y);
		object[] instantiationData = new object[1];
		// Read back as a byte by the spawned object, e.g. DefenseTurret.Awake, as its owner.
		instantiationData[0] = (byte) id;

		if (id < 100)
		{
			airTarget.gameObject.SetActive(true);
			if (coordText.gameObject.activeInHierarchy)
			{
				// Shows the y value as 0 on water and 0.5 otherwise, each part to three decimals.
				coordText.text = pos.x.ToString("N3") + "," + (onWater ? 0 : 0.5f).ToString("N3") + "," + pos.y.ToString("N3");
			}
		}

		switch (superWeaponType)
		{
			case Tech.nuke:
				PhotonNetwork.Instantiate("Tech/Strike_Nuke", spawn, Quaternion.identity, 0, instantiationData);
				break;
			case Tech.defenseTurret:
				// Turret and Godzilla stand on the ground, so their point is first moved onto a
				// floor or water surface.
				spawn = FinalSpawnPosition(spawn);
				PhotonNetwork.Instantiate("Tech/Strike_DefenseTurret", spawn, Quaternion.identity, 0, instantiationData);
				break;
			case Tech.godzilla:
				spawn = FinalSpawnPosition(spawn);
				PhotonNetwork.Instantiate("Tech/Strike_Godzilla", spawn, Quaternion.identity, 0, instantiationData);
				break;
			case Tech.abaddon:
				instantiationData = new object[2];
				instantiationData[0] = (byte) id;
				// Abaddon also receives a random int, shared with every client through the
				// instantiation data.
				instantiationData[1] = Random.Range(0, int.MaxValue);
				PhotonNetwork.Instantiate("Tech/Strike_Abaddon", spawn, Quaternion.identity, 0, instantiationData);
				break;
			case Tech.ignis:
				PhotonNetwork.Instantiate("Tech/Strike_Ignis", spawn, Quaternion.identity, 0, instantiationData);
				break;
		}
	}

	// Used for stuff that spawns on the ground
	// we move it in a direction(random, but in level of the first object hit...
	// down to the floor, where a layered raycast tells us what kind of floor it is
	private Vector3 FinalSpawnPosition(Vector3 reference)
	{
		// Clamps the point into the map's ±25 square, casts down from 17 units above, and shifts
		// it by up to ±0.5 per axis until the ray hits floor or water; it then snaps to the
		// nearest navmesh point within 5 units.
		Vector3 ret = reference;
		RaycastHit hit;
		int mask = 1; // default walk
		// This local hides the field, so the field keeps its value.
		bool onWater = false;

		while (true)
		{
			// clamp into map
			reference.x = Mathf.Clamp(reference.x, -25f, 25f);
			reference.z = Mathf.Clamp(reference.z, -25f, 25f);

			if (Physics.Raycast(reference + Vector3.up * 17f, Vector3.down, out hit, Mathf.Infinity, raycastMask.value))
			{
				// if we find water, we set mask to path only and onWater to true and exit loop
				if (hit.collider.CompareTag("water"))
				{
					mask = 8;
					onWater = true;
					break;
				}

				// else we exit loop
				if (hit.collider.CompareTag("floor"))
					break;
			}

			reference.x += Random.value - 0.5f;
			reference.z += Random.value - 0.5f;
		}

		NavMeshHit navHit;
		NavMesh.SamplePosition(reference, out navHit, 5f, mask);
		// x and z come from the navmesh sample; y is overwritten right after: -0.5 on water, 0 on
		// floor.
		ret = navHit.position;

		if (onWater)
			ret.y = -0.5f;
		else
			ret.y = 0;

		return ret;
	}

	private IEnumerator GoToGame()
	{
		// Polled once per frame until the marker reports ready.
		while (!airTarget.ready)
		{
			yield return null;
		}
		
		// A further 0.3 seconds pass before the main view returns.
		yield return new WaitForSeconds(0.3f);
		Disable();
	}
}
