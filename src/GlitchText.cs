/*
 * Writes a string into every child Text, including inactive ones, shows the object at once, and
 * after three seconds calls Fade(false, 4) from FadeScript.
 */
using UnityEngine;
using UnityEngine.UI;

public class GlitchText : FadeScript
{

	Text[] txt;

	protected override void Awake()
	{
		base.Awake();
		txt = GetComponentsInChildren<Text>(true);
	}

	void OnDisable()
	{
		// Cancels a pending FadeOut so a disabled object is not faded later.
		CancelInvoke();
	}

	public void ShowText(string s)
	{
		// Covers a call that arrives before Awake has filled the Text list.
		if (txt == null || txt.Length == 0)
		{
			Awake();
		}
		for (int i = 0; i < txt.Length; i++)
		{
			txt[i].text = s;
		}
		gameObject.SetActive(true);
		ShowForce(true);
		Invoke("FadeOut", 3);
	}

	void FadeOut()
	{
		Fade(false, 4);
	}
}
