/*
 * Sets the static hurryUp flag when the button is clicked twice within minTime seconds. The first
 * click records its time and the second, if soon enough, sets the flag and clears the time.
 * Example with minTime 1: clicks at 5.0 and 5.6 give 0.6 < 1, so the flag is set. HurryReset
 * clears both.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class HurryButton : MonoBehaviour {

	[Header("Hurry Button")]
	[SerializeField]
	float minTime = 1;

	public static bool hurryUp = false;
	float hurryTime;
	Button btn;

	public static HurryButton Instance;

	void Awake()
	{
		Instance = this;
		btn = GetComponent<Button>();
		btn.onClick.AddListener(() =>
		{
			SoundManager.Instance.Play(SoundName.button_click);
			if (Time.time - hurryTime < minTime)
			{
				hurryUp = true;
				hurryTime = 0;
			}
			else
			{
				hurryTime = Time.time;
			}
		});
	}

	public void HurryReset()
	{
		hurryTime = 0;
		hurryUp = false;
	}
}
