/*
 * Places one fill image over each pickup spawn point found at load and sets its fill to that
 * point's TimerPercent every frame; img and points share indices.
 */
using UnityEngine;
using UnityEngine.UI;

public class PickupsTimers : MonoBehaviour 
{
	[Header("Pickups Timers")]
	[SerializeField]
	private GameObject prefab;

	PickupSpawnPoint[] points;
	Image[] img;

	int arrayLenght;
	
	void Awake()
    {
		points = FindObjectsOfType<PickupSpawnPoint> ();
		arrayLenght = points.Length;
		img = new Image[arrayLenght];

		for(int i = 0; i < arrayLenght; i++)
		{
			// Rotated 90 degrees about X so the image lies flat over the point.
			GameObject go = Instantiate (prefab, points[i].transform.position, Quaternion.Euler (90,0,0));
			go.transform.SetParent(transform,true);
			Image tmp = go.GetComponent<Image>();
			tmp.fillAmount = 0;
			img[i] = tmp;
		}

		if (NetworkManager.tutorial)
			gameObject.SetActive (false);
	}

	void Update()
	{
		for(int i = 0; i < arrayLenght; i++)
		{
			img[i].fillAmount = points[i].TimerPercent();
		}
	}
}
