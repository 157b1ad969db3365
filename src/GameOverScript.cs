/*
 * Runs the death screen for the local player's tank. It shows who or what caused the death, fades
 * that message out, counts down ten seconds and then respawns at a random distant spawn point,
 * unless the paid button respawns the player near where they died. Show records the active vehicle
 * and starts the countdown; both Respawn overloads compare that record with the current active
 * vehicle to choose between a "Revive" RPC and destroying and re-creating the tank. Hide stops
 * every coroutine and restores the screen's widgets for the next Show.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

public class GameOverScript : MonoBehaviour
{
	[Header("GameOver Script")]
	[HideInInspector]
	public NetworkTank player;
	[SerializeField]
	public GameObject gameOverScreen;
	[SerializeField]
	Button respawnNowBtn;
	[SerializeField]
	Text timer, killYouTxt, personalRanking;
	Text killYouRealTxt;
	Graphic[] killYouGraphics;
	Color[] killYouColors;
	int currentVehicle = 0;
	public static GameOverScript Instance;
	int count = 10;
	/// <summary>
	/// Price of the next paid respawn in diamonds; it rises by one after each paid respawn and
	/// never resets here.
	/// </summary>
	ObscuredInt reviveCost = 1;

	void Awake ()
	{
		Instance = this;
		
		SetRespawnCostText();
		
		respawnNowBtn.onClick.AddListener(() => 
		{
			SoundManager.Instance.Play(SoundName.button_click);
			// Match diamonds are spent first and the profile covers the rest. Example: cost 3,
			// counter 1, profile 5 fails this test, passes the next one (5 + 1 >= 3), takes the
			// counter's 1 and 2 from the profile, zeroes the counter and raises the cost to 4.
			if (DiamondCounter.diamond >= reviveCost)
			{
				DiamondCounter.Instance.Add(-reviveCost);
				reviveCost++;
			}
			else if ((int)(ulong)MyProfile.Instance.profile.diamond + DiamondCounter.diamond >= reviveCost)
			{
				MyProfile.Instance.SubstractDiamond(DiamondCounter.diamond);
				MyProfile.Instance.profile.diamond -= (ulong)(reviveCost - DiamondCounter.diamond);
				DiamondCounter.Instance.Add(-reviveCost, true);
				DiamondCounter.diamond = 0;
				reviveCost++;
			}
			else
			{
				// Too few diamonds in total: nothing is charged and the countdown keeps running.
				return;
			}
			SetRespawnCostText();
			// Uses the tank's current position, so the revive point is picked near where it died.
			Respawn(player.transform.position);

            MyProfile.epValues.respawn++;
            // The cost was already incremented above, so reviveCost - 1 is the amount just paid.
            MyProfile.epValues.hc_spend += (reviveCost - 1);
		});
		// Original colours are captured once so every fade-out can restore full opacity before
		// fading again.
		killYouGraphics = killYouTxt.GetComponentsInChildren<Graphic>();
		killYouColors = new Color[killYouGraphics.Length];
		for (int i = 0; i < killYouColors.Length; i++)
		{
			killYouColors[i] = killYouGraphics[i].color;
		}
		// The second child receives the same string as killYouTxt, so both texts always match.
		killYouRealTxt = killYouTxt.transform.GetChild(1).GetComponent<Text>();
	}

	void SetRespawnCostText()
	{
		respawnNowBtn.GetComponentInChildren<Text>().text = I2.Loc.LocalizationManager.GetTermTranslation("RESPAWN") + "  -" + reviveCost;
	}
	
	void SetKillMessage(string s, string ps = "")
	{
		killYouTxt.text = s;
		killYouRealTxt.text = s;
		// An empty ranking string hides the ranking's whole parent panel.
		if (ps != string.Empty)
		{
			personalRanking.transform.parent.gameObject.SetActive(true);
			personalRanking.text = ps;
		}
		else
		{
			personalRanking.transform.parent.gameObject.SetActive(false);
		}
		StartCoroutine(KillYouTextFadeOut());
	}

	/// <summary>
	/// Show sets count to 10. After 1 s it shows 9, after 10 s it shows 0, and on the eleventh tick
	/// count reaches -1, which hides the button and timer and respawns automatically.
	/// </summary>
	IEnumerator CountDown()
	{
		while (true)
		{
			yield return new WaitForSeconds(1);
			count--;
			if (count < 0)
			{
				respawnNowBtn.gameObject.SetActive(false);
				timer.gameObject.SetActive(false);
				Respawn();
				break;
			}
			timer.text = count.ToString();
		}
	}

	IEnumerator KillYouTextFadeOut()
	{
		// If there are no graphics, c stays fully transparent and the loop below exits on its
		// first pass.
		Color c = Color.clear;
		for (int i = 0; i < killYouGraphics.Length; i++)
		{
			killYouGraphics[i].color = killYouColors[i];
		}
		yield return new WaitForSeconds(4);
		float startTime = Time.time;
		while (true)
		{
			for (int i = 0; i < killYouGraphics.Length; i++)
			{
				c = killYouColors[i];
				// The lerp factor reaches 1 half a second after the four-second wait, so the fade
				// lasts 0.5 s.
				c.a = Mathf.Lerp(killYouColors[i].a, 0, (Time.time - startTime) * 2);
				killYouGraphics[i].color = c;
			}
			// Only the last graphic's alpha is tested; they all fade at the same rate.
			if (c.a <= 0)
			{
				killYouTxt.gameObject.SetActive(false);
				TopBar.Instance.Show();
				break;
			}
			yield return null;
		}
	}

	public void Respawn()
	{
		// Nothing happens once the match is over or when no tank is assigned.
		if (NetworkManager.matchOver || player == null) { return; }
		// If the player picked another vehicle while dead, the old tank is destroyed and a new one
		// is instantiated instead of revived.
		if (currentVehicle == (int)MyProfile.Instance.profile.activeVehicle)
		{
			Vector3 spawnPoint = Vector3.zero;
			switch (player.tankController.vehicleType)
			{
				case VehicleType.ground:
					spawnPoint = GamePool.Instance.RandomDistantPoint(MapSettings.Instance.tankSpawn);
					break;
				case VehicleType.water:
					spawnPoint = GamePool.Instance.RandomDistantPoint(MapSettings.Instance.boatSpawn);
					break;
				case VehicleType.sky:
					spawnPoint = GamePool.Instance.RandomDistantPoint(MapSettings.Instance.heliSpawn);
					break;
			}
			player.photonView.RPC("Revive", PhotonTargets.AllViaServer, spawnPoint, false);
		}
		else
		{
			PhotonNetwork.Destroy(player.gameObject);
			NetworkManager.Instance.InstaTank();
		}
		Hide();
	}

	public void Respawn(Vector3 pos)
	{
		if (NetworkManager.matchOver || player == null) { return; }
		// Picks the spawn point nearest the given position for this vehicle type.
		if (currentVehicle == (int)MyProfile.Instance.profile.activeVehicle)
			player.photonView.RPC("Revive", PhotonTargets.AllViaServer, GamePool.Instance.RandomNearestPoint(player.tankController.vehicleType, pos), true);
		else
		{
			PhotonNetwork.Destroy(player.gameObject);
			NetworkManager.Instance.InstaTank(pos);
		}
		Hide();
	}

	public void Hide()
	{
		// Stops both the countdown and the kill-text fade so neither acts after the screen closes.
		StopAllCoroutines();
		// The joystick is brought back only when the leaderboard is not open.
		if (!GameLeaderboard.Instance.gameObject.activeSelf)
		{
			TouchJoystick.Instance.gameObject.SetActive(true);
		}
		respawnNowBtn.gameObject.SetActive(true);
		killYouTxt.gameObject.SetActive(true);
		timer.gameObject.SetActive(true);
		gameOverScreen.SetActive(false);
		TopBar.Instance.Hide();
	}
	
	static string windowDMProfileStr = null;

	public void Show(int enemyId = -1, int weapon = -1)
	{
		TouchJoystick.Instance.gameObject.SetActive(false);
		// Stored so Respawn can detect a vehicle change made during the death screen.
		currentVehicle = (int)MyProfile.Instance.profile.activeVehicle;
		gameOverScreen.SetActive(true);
		count = 10;
		timer.text = 10.ToString();

		// Our own id means suicide, the environment id means a super weapon named from weapon, and
		// any other id is an enemy player, whose ranking is also shown.
		if (enemyId == PhotonNetwork.player.ID)
		{
			SetKillMessage(I2.Loc.LocalizationManager.GetTermTranslation("Network/KilledYourself"), string.Empty);
			MyProfile.Instance.inGameData.suicide++;
		}
		else if (enemyId != Const.EnviromentPhotonId)
		{
			SetKillMessage(NetworkRoomManager.GetPlayer(enemyId).name + " " + I2.Loc.LocalizationManager.GetTermTranslation("Network/KilledYou"), NetworkRoomManager.Instance.GetGameOverResult(enemyId));
		}
		else
		{
			SetKillMessage(GamePool.SuperWeaponName((WeaponType)weapon) + " " + I2.Loc.LocalizationManager.GetTermTranslation("Network/KilledYou"));
		}

		// Profile and match diamonds together decide affordability; child 2 of the button is shown
		// only when the player cannot pay.
		if ((int)(ulong)MyProfile.Instance.profile.diamond + DiamondCounter.diamond >= reviveCost)
		{
			respawnNowBtn.interactable = true;
			respawnNowBtn.transform.GetChild(2).gameObject.SetActive(false);
		}
		else
		{
			respawnNowBtn.interactable = false;
			respawnNowBtn.transform.GetChild(2).gameObject.SetActive(true);
		}
		StartCoroutine(CountDown());
	}
}
