/*
 * Keeps one screen-space label per pooled vehicle, showing its player name and flag and following
 * the vehicle in the airstrike camera's view. Child i of this object is paired with vehicle i, and
 * the pairing is rebuilt on enable and whenever the vehicle count changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class AirstrikePlayersName : MonoBehaviour {

	[Header("Airstrike - PlayersName")]
	[SerializeField]
	private Camera cam;

	internal struct Player
	{
		internal RectTransform rect;
		internal NetworkTank nt;
	}
	private Player[] players;

	void OnEnable()
	{
		Init ();
	}

	private void Init()
	{
		// Needs at least as many children as vehicles; each child needs a Text, and its first
		// child needs an Image for the flag.
		players = new Player[GamePool.Instance.vehicles.Count];
		Player pl;
		for (int i = 0; i < GamePool.Instance.vehicles.Count; i++)
		{
			if (!transform.GetChild (i).gameObject.activeSelf)
				transform.GetChild (i).gameObject.SetActive (true);
			pl = new Player ();
			pl.nt = GamePool.Instance.vehicles [i].GetComponent<NetworkTank> ();
			pl.rect = transform.GetChild (i).GetComponent<RectTransform> ();
			pl.rect.GetComponent<Text> ().text = pl.nt.playerName;
			pl.rect.GetChild (0).GetComponent<Image> ().sprite = FlagsManager.Instance.GetFlag(pl.nt.countryCode);
			players [i] = pl;
		}
		// Children past the vehicle count are hidden; for example, 8 children and 5 vehicles hides
		// children 5 to 7.
		for (int i = players.Length; i < transform.childCount; i++)
		{
			if (transform.GetChild (i).gameObject.activeSelf)
				transform.GetChild (i).gameObject.SetActive (false);
		}
	}
	void Update () {
		if (players.Length != GamePool.Instance.vehicles.Count)
		{
			Init ();
		}
		for (int i = 0; i < players.Length; i++)
		{
			if (!players [i].nt.dead)
			{
				if (!players [i].rect.gameObject.activeSelf)
					players [i].rect.gameObject.SetActive (true);
				Vector3 v = cam.WorldToScreenPoint (players [i].nt.transform.position);
				// The label sits Screen.height/30 above the projected point (36 pixels at 1080)
				// and each frame closes deltaTime*20 of the gap, about a third at 60 fps.
				players [i].rect.position = Vector3.Lerp (players [i].rect.position, v + Vector3.up * (Screen.height / 30f), Time.deltaTime * 20f);
			}
			else
			{
				if (players [i].rect.gameObject.activeSelf)
					players [i].rect.gameObject.SetActive (false);
			}
		}
	}
}
