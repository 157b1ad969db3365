/*
 * Shows streak banners with their sounds and a killer–weapon–victim line. Setting KillCount picks
 * a banner (2 double, 3 triple, any other value above 1 mega) and triggers payback when the victim
 * was our last killer. ShowMessage makes the banner opaque, disables Update and schedules FadeOut,
 * which re-enables Update after 1.5 s. Update then fades the banner and kill line together and
 * switches itself off when done.
 */
using UnityEngine;
using UnityEngine.UI;

public class KillMessage : MonoBehaviour {
	[Header("Kill Message")]
	[SerializeField]
	Sprite[] img;

	Image image;

	Transform firstBloodTransform;

	public int killedEnemy = -1;

	public static int lastKiller = -1;

	int killCount;

	bool messageIsShowing;

	public static KillMessage Instance;

	void Awake()
	{
		Instance = this;
		image = GetComponent<Image>();
		firstBloodTransform = transform.GetChild(0);
		lastKiller = -1;
	}

	void Update()
	{
		Color c = image.color;
		// Lerping toward -0.1 instead of 0 makes alpha actually drop below zero, so the fade ends
		// in finite time.
		c.a = Mathf.Lerp(c.a, -0.1f, Time.deltaTime * 4);
		if (c.a < 0)
		{
			// Alpha is reset to 1 before hiding so the next banner starts opaque; c keeps that
			// alpha for the kill-line icon too.
			c.a = 1;
			image.color = c;
			image.enabled = false;
			enabled = false;
			messageIsShowing = false;
			if (firstBloodTransform.gameObject.activeSelf)
			{
				Color to = firstBloodTransform.GetChild(0).GetComponent<Text>().color;
				to.a = 1;
				firstBloodTransform.GetChild(0).GetComponent<Text>().color = to;
				to = firstBloodTransform.GetChild(2).GetComponent<Text>().color;
				to.a = 1;
				firstBloodTransform.GetChild(2).GetComponent<Text>().color = to;
				firstBloodTransform.GetChild(1).GetComponent<Image>().color = c;
				firstBloodTransform.gameObject.SetActive(false);
			}
		}
		// After the reset above the kill line is inactive, so this only runs while the fade is in
		// progress.
		if (firstBloodTransform.gameObject.activeSelf)
		{
			Color to = firstBloodTransform.GetChild(0).GetComponent<Text>().color;
			to.a = c.a;
			firstBloodTransform.GetChild(0).GetComponent<Text>().color = to;
			to = firstBloodTransform.GetChild(2).GetComponent<Text>().color;
			to.a = c.a;
			firstBloodTransform.GetChild(2).GetComponent<Text>().color = to;
			firstBloodTransform.GetChild(1).GetComponent<Image>().color = c;
		}
		image.color = c;
	}

	public int KillCount
	{
		get { return killCount; }
		set
		{
			killCount = value;
			switch (killCount)
			{
				case 0:
					break;
				case 1:
					break;
				case 2:
					ShowMessage(Strikes.doubleKill);
					MyProfile.Instance.inGameData.dobleKill++;
					break;
				case 3:
					ShowMessage(Strikes.tripleKill);
					MyProfile.Instance.inGameData.tripleKill++;
					break;
				default:
					ShowMessage(Strikes.megaKill);
					MyProfile.Instance.inGameData.megaKill++;
					break;
			}
			// Payback fires once per matching victim, because both ids are cleared. If a banner is
			// showing, the payback banner is delayed by 1 s instead of replacing it at once.
			if (lastKiller == killedEnemy && killedEnemy != -1)
			{
				killedEnemy = -1;
				lastKiller = -1;
				if (messageIsShowing)
				{
					Invoke("PayBack", 1);
				}
				else
				{
					PayBack();
				}
				MyProfile.Instance.inGameData.payback++;
			}
		}
	}

	public void FirstBlood(string killer, string killed, int weapon, bool first = true, bool isMine = true)
	{
		if (first)
		{
			// With isMine false only the sound plays, because ShowMessage shows the banner only
			// when isMine is true.
			ShowMessage(Strikes.firstBlood, isMine);
		}
		if (isMine)
		{
			firstBloodTransform.GetChild(0).GetComponent<Text>().text = killer;
			firstBloodTransform.GetChild(1).GetComponent<Image>().sprite = UISpriteManager.Instance.sprites.GetWeapon((WeaponType)weapon);
			firstBloodTransform.GetChild(2).GetComponent<Text>().text = killed;
			firstBloodTransform.gameObject.SetActive(true);
			// With two or more kills the kill line relies on the streak banner's own FadeOut
			// timer.
			if (killCount < 2)
				Invoke("FadeOut", 1.5f);
		}
	}

	void ShowMessage(Strikes strike, bool isMine = true)
	{
		switch (strike)
		{
			case Strikes.payBack:
				SoundManager.Instance.Play(SoundName.strike_payback);
				break;
			case Strikes.firstBlood:
				SoundManager.Instance.Play(SoundName.strike_firstBlood);
				break;
			case Strikes.doubleKill:
				SoundManager.Instance.Play(SoundName.strike_doubleKill);
				break;
			case Strikes.tripleKill:
				SoundManager.Instance.Play(SoundName.strike_tripleKill);
				break;
			case Strikes.megaKill:
				SoundManager.Instance.Play(SoundName.strike_megaKill);
				break;
		}

		if (isMine)
		{
			// The sprite index is the enum value, so img must be ordered like Strikes.
			int i = (int)strike;
			// Cancels an earlier timer so the new banner gets a full 1.5 s before fading.
			if (IsInvoking("FadeOut"))
			{
				CancelInvoke("FadeOut");
			}
			enabled = false;
			messageIsShowing = true;
			Color c = image.color;
			c.a = 1;
			image.color = c;
			image.sprite = img[i];
			image.enabled = true;
			Invoke("FadeOut", 1.5f);
		}			
	}

	void PayBack()
	{
		ShowMessage(Strikes.payBack);
	}

	void FadeOut()
	{
		enabled = true;
	}
}
