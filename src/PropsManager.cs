/*
 * Lets the player's profile hide scene props: every Transform under this object, its own included,
 * is collected once and toggled together by ShowProps.
 */
using UnityEngine;

public class PropsManager : MonoBehaviour {

	Transform[] props;

	public static PropsManager Instance;

	void Awake()
	{
		Instance = this;
		// Passing true includes inactive children, so props already hidden are still collected.
		props = GetComponentsInChildren<Transform> (true);
	}

	void Start()
	{
		if(MyProfile.Instance)
		{
			if(!MyProfile.Instance.Props)
			{
				ShowProps(false);
			}
		}
	}

	public void ShowProps(bool val)
	{
		for(int i = 0; i < props.Length; i ++)
		{
			props[i].gameObject.SetActive(val);
		}
	}
}
