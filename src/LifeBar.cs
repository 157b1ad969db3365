/*
 * Drives a floating bar above a tank, turret or monster. It follows the target's screen
 * projection, parks at (2000, 2000, 2000) when off screen, and shows HP fill, name, flag, legion,
 * team colour and the top-player and last-killer icons. SetPosition configures the bar; OnEnable
 * resets its state; the room's leaderboard event refreshes the icons. GetCorners stores the icon
 * offsets that OnSreen uses, so the bar stays visible while any icon is on screen.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections;

public class LifeBar : MonoBehaviour
{
	[Header("LifeBar")]
	public Transform player;
	[SerializeField]
	public Camera cam;
	[SerializeField]
	private Image bar;
	[SerializeField]
	private Text nameText;
	[SerializeField]
	private Text legionText;
	Graphic[] graphics;
	[SerializeField]
	private Transform emojiCont;
	[SerializeField]
	private GameObject topPlayerIcon;
	[SerializeField]
	private GameObject lastKillerIcon;

	/// <summary>
	/// Returns 230 when there is no target, its component is missing, or its tag is "boss" or
	/// unlisted.
	/// </summary>
	private int OwnerId
	{
		get
		{
			if (player == null)
			{
				return 230;
			}
			switch (player.tag)
			{
				case "tank":
					NetworkTank n = player.GetComponent<NetworkTank>();
					if (n == null) { return 230; }
					return n.MyId();
				case "defenseturret":
					DefenseTurret d = player.GetComponent<DefenseTurret>();
					if (d == null) { return 230; }
					return d.owner;
				case "monster":
					NPCMonster m = player.GetComponent<NPCMonster>();
					if (m == null) { return 230; }
					return m.owner;
				case "boss":
					break;
			}
			return 230;
		}
	}

	private Vector3 pos;
	private Rect screenRect;
	private Transform _transform;
	private Vector3[] corners = new Vector3[3];

	private int _hp = 100;
	public int Hp
	{
		get { return _hp; }
		// Example: maxHp 200 and hp 50 give a fill of 0.25.
		set
		{
			_hp = value;
			bar.fillAmount = (float)_hp / maxHp;
		}
	}

	private int maxHp = 100;
	/// <summary>
	/// Height above the target as a fraction of screen height; on a 1080-pixel screen it is about
	/// 83 pixels.
	/// </summary>
	private float offset = 0.07692f;
	private Vector3 defaultPosition = Vector3.one * 2000;
	private bool outOfScreen = true;

	void Awake()
	{
		_transform = transform;
		screenRect = new Rect(0, 0, Screen.width, Screen.height);
		graphics = GetComponentsInChildren<Graphic>(true);
		transform.position = defaultPosition;
	}

	void Start()
	{
		if (!NetworkManager.tutorial && NetworkRoomManager.Instance)
		{
			NetworkRoomManager.Instance.LeaderBoardUpdate += LeaderBoardUpdate;
		}
	}

	void Update()
	{
		if (player == null)
		{
			StopEmojis();
			gameObject.SetActive(false);
			return;
		}

		pos = cam.WorldToScreenPoint(player.position);

		if (!OnSreen())
		{
			if (!outOfScreen)
			{
				outOfScreen = true;
				_transform.position = defaultPosition;
			}
			return;
		}
		// On the first frame back on screen the bar snaps into place instead of lerping in from
		// the parking point.
		if (outOfScreen)
		{
			outOfScreen = false;
			_transform.position = pos + Vector3.up * (Screen.height * offset);
		}
		else
			_transform.position = Vector3.Lerp(_transform.position, pos + Vector3.up * (Screen.height * offset), Time.deltaTime * 20);
	}

	void OnEnable()
	{
		Dead(false);
		UnderBridge(false, 0.5f);
		LeaderBoardUpdate();
		StartCoroutine(GetCorners());
	}

	void OnDestroy()
	{
		if (!NetworkManager.tutorial && NetworkRoomManager.Instance)
		{
			NetworkRoomManager.Instance.LeaderBoardUpdate -= LeaderBoardUpdate;
		}
	}

	void OnDisable()
	{
		StopEmojis();
	}

	public void Dead(bool d)
	{
		bar.transform.parent.gameObject.SetActive(!d);
		nameText.gameObject.SetActive(!d);
		if (d)
		{
			StopEmojis();
		}
	}

	public void SetPosition(Vector3 pos, string countryCode, string playerName, string legionName, int lMaxHp, Team team, bool final = false, float offset = 0.07692f, bool? isMine = null)
	{
		Vector3 offsetPos = cam.WorldToScreenPoint(pos);
		this.offset = offset;
		if (!final)
		{
			transform.position = offsetPos + Vector3.up * (Screen.height * offset);
		}
		else
		{
			// Final bars sit a seventh of the screen height above the target and turn off Update
			// so they stay put.
			transform.position = offsetPos + Vector3.up * (Screen.height / 7f);
			enabled = false;
		}

		nameText.transform.GetChild(0).gameObject.SetActive(countryCode != null);
		if (countryCode != null)
		{
			nameText.transform.GetChild(0).GetComponent<Image>().sprite = FlagsManager.Instance.GetFlag(countryCode);
		}

		legionText.text = legionName;

		nameText.text = playerName;
		// An explicit isMine wins; otherwise ownership is read from the target.
		ChangeTeam(team, isMine != null ? (bool)isMine : OwnerId == PhotonNetwork.player.ID);
		// maxHp is set before Hp so the fill starts full.
		maxHp = lMaxHp;
		Hp = lMaxHp;
        LeaderBoardUpdate();

		Dead(false);
		if (gameObject.activeSelf)
		{
			StartCoroutine(GetCorners());
		}
	}

	public void ChangeTeam(Team team, bool isMine)
	{
		if (isMine)
		{
			SetColor(ColorManager.Instance.mine);
		}
		else if (team == Team.none || team != NetworkManager.team)
		{
			SetColor(ColorManager.Instance.redTeam);
		}
		else
		{
			SetColor(ColorManager.Instance.blueTeam);
		}
	}

	public void UnderBridge(bool under, float opa = 0.5f)
	{
		for (int i = 0; i < graphics.Length; i++)
		{
			Color c = graphics[i].color;
			// Passing false restores full opacity on every graphic, including inactive ones.
			c.a = under ? opa : 1;
			graphics[i].color = c;
		}
	}

	public void PlayEmoji(byte id)
	{
		EmojiManager.Instance.StopEmoji(emojiCont);
		// After the match, with the leaderboard visible, the emoji plays on the final screen's
		// container instead.
		if (NetworkManager.matchOver && GameLeaderboard.Instance.gameObject.activeInHierarchy)
		{
			EmojiManager.Instance.StopEmoji(CanvasScript.Instance.finalEmojiCont);
			EmojiManager.Instance.PlayEmoji(id, CanvasScript.Instance.finalEmojiCont);
			return;
		}
		if (!player)
		{
			return;
		}
		pos = cam.WorldToScreenPoint(player.position);
		if (!OnSreen())
		{
			return;
		}
		EmojiManager.Instance.PlayEmoji(id, emojiCont);
	}

	public void DebugText(string text)
	{
		return;
	}

	IEnumerator GetCorners()
	{
		// Waits for the end of the frame so layout has placed the icons before their offsets are
		// read.
		yield return new WaitForEndOfFrame();
		Vector3 p = transform.position;
		corners[0] = topPlayerIcon.transform.position - p;
		corners[1] = lastKillerIcon.transform.position - p;
		corners[2] = emojiCont.position - p;
	}

	bool OnSreen()
	{
		if (screenRect.Contains(pos))
		{
			return true;
		}
		// Checks the three stored icon offsets around the projected point.
		for (int i = 0; i < 3; i++)
		{
			if (screenRect.Contains(corners[i] + pos))
			{
				return true;
			}
		}
		return false;
	}

	void SetColor(Color c)
	{
		legionText.color = c;
		bar.color = c;
		// The background is the bar colour at half brightness, kept opaque; (1, 0, 0, 1) becomes
		// (0.5, 0, 0, 1).
		c *= 0.5f;
		c.a = 1;
		bar.transform.parent.GetComponent<Image>().color = c;
	}

	void StopEmojis()
	{
		EmojiManager.Instance.StopEmoji(emojiCont);
	}

	void LeaderBoardUpdate()
	{
		// Inactive bars skip the refresh; OnEnable runs it again when they come back.
		if (!this.gameObject || !this.gameObject.activeInHierarchy)
		{
			return;
		}
		int id = OwnerId;
		if (id == NetworkRoomManager.bestPlayer)
		{
			// Icons are toggled only when their state differs.
			if (topPlayerIcon && !topPlayerIcon.activeSelf)
			{
				topPlayerIcon.SetActive(true);
			}
		}
		else
		{
			if (topPlayerIcon && topPlayerIcon.activeSelf)
			{
				topPlayerIcon.SetActive(false);
			}
		}
		if (id == KillMessage.lastKiller)
		{
			if (lastKillerIcon && !lastKillerIcon.activeSelf)
			{
				lastKillerIcon.SetActive(true);
			}
		}
		else
		{
			if (lastKillerIcon && lastKillerIcon.activeSelf)
			{
				lastKillerIcon.SetActive(false);
			}
		}
	}
}
