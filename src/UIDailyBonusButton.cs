/*
 * Each frame, shows the time left until the next reward as HH:MM:SS, or a translated ready label
 * with the Animator running when the profile holds pending rewards.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class UIDailyBonusButton : MonoBehaviour {

	[Header("Daily Bonus Button")]
	[SerializeField]Text timeLeft;

	Animator anim;

	System.TimeSpan t;

	void Awake()
	{
		anim = GetComponent<Animator>();
	}

	void Update() {
        bool playAnimation = false;
		if (MyProfile.Instance != null) {
			t = System.TimeSpan.FromMilliseconds(MyProfile.Instance.NextReward);
            // Hours drops whole days, so 90,000,000 ms (25 hours) shows 01:00:00.
            timeLeft.text = string.Empty + t.Hours.ToString("D2") + ":" + t.Minutes.ToString("D2") + ":" + t.Seconds.ToString("D2");
            if (MyProfile.Instance.profile.rewards != null && MyProfile.Instance.profile.rewards.Count > 0)
            {
                timeLeft.text = LocalizationManager.GetTermTranslation("READY");
                playAnimation = true;
			}
		}
        anim.enabled = playAnimation;
	}
}
