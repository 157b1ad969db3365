/*
 * Holds references to match-end and airstrike UI objects for other code through a static Instance,
 * which each Awake overwrites.
 */
using UnityEngine;
using UnityEngine.UI;

public class CanvasScript : MonoBehaviour {

    [Header("Canvas Script")]
	public MatchOverScreen matchOverScreen;
	public GameObject airstrikeAlert;
	public GameObject finalCamera;
    public GameObject tapOnScreen;
    public GameObject hurryButton;
    public Transform finalEmojiCont;

    public static CanvasScript Instance = null;
	void Awake()
	{
		Instance = this;
	}
}
