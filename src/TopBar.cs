/*
 * Runs the in-match top bar: a pause menu opened by the home button or Escape, whose yes button
 * disconnects the player and whose no button closes it, plus a connection-quality tint, the match
 * clock and a match-type title. The static Instance points at the bar that last ran Awake. The
 * menu and the game leaderboard are kept apart: opening the menu hides the leaderboard, and Show
 * closes the menu. In tutorial mode the home and leaderboard buttons stay hidden and Escape does
 * nothing.
 */
using UnityEngine;
using I2.Loc;
using System;
using System.Text;
using UnityEngine.UI;

public class TopBar : MonoBehaviour
{
    public static TopBar Instance = null;

    [Header("Top Bar")]
    [SerializeField]
    private Button leaderBtn;     
    [SerializeField]
    private Image quality;        
    [SerializeField]
    private GameObject menu;       
    [SerializeField]
    private Button yesBtn;        
    [SerializeField]
    private Button noBtn;          
    [SerializeField]
    private Button homeBtn;       
    [SerializeField]
    private MatchEndCountDown matchEndCountDown;
    [HideInInspector]
    public BossLifeBar bossLifeBar;
    private StringBuilder matchTimerSb = new StringBuilder(50);
    public Text matchTimer;
    public GlitchText matchTypeTitle;
    private TimeSpan timeSpan;    //The timespan that will be used to store and parse the time.
    /// <summary>
    /// Last value passed to SetTime. It starts at 0, so a first call with 0 returns at once.
    /// </summary>
    private int secondsCache;

    private void Awake()
    {
        Instance = this;
        bossLifeBar = GetComponent<BossLifeBar>();

        yesBtn.onClick.AddListener(() =>
        {
            SoundManager.Instance.Play(SoundName.button_click);
            NetworkManager.Instance.DisconnectUser(false, DisconectReason.playerLeaveGame, "N/A");
        });
        noBtn.onClick.AddListener(() =>
        {
            SoundManager.Instance.Play(SoundName.button_click);
            ShowHideMenu();
        });
        if (!NetworkManager.tutorial)
        {
            homeBtn.onClick.AddListener(() =>
            {
                SoundManager.Instance.Play(SoundName.button_click);
                ShowHideMenu();
            });
        }
        else
        {
            homeBtn.gameObject.SetActive(false);
            ShowLeaderboardBtn(false);
        }
    }

    private void OnDisable()
    {
        menu.SetActive(false);
        leaderBtn.gameObject.SetActive(false);
    }

    private void Update()
    {       
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Escape is ignored once the match is over or during the tutorial.
            if (!NetworkManager.matchOver && !NetworkManager.tutorial)
            {
                ShowHideMenu();
            }
        }
    }

    /// <summary>
    /// Tints the quality image from p. Values above 50 are first reduced by 50. Below 150, red
    /// rises from 0 to 1 while green stays at 1; from 150 on, green falls by 1/150 per unit.
    /// Example: p = 100 becomes 50 and gives (0.33, 1, 0); p = 250 becomes 200 and gives (1, 0.67,
    /// 0).
    /// </summary>
    public void CheckConnection(int p)
    {
        float percent = p;
        if (percent > 50)
        {
            percent -= 50;
        }
        if (percent < 150)
        {           
            quality.color = new Color(percent / 150, 1, 0);
        }
        else
        {           
            quality.color = new Color(1, ((1 - (percent - 150) / 150)), 0);
        }
    }

    public void Show()
    {
        GameLeaderboard.Instance.gameObject.SetActive(true);
        if (menu.activeSelf)
        {
            menu.SetActive(false);
        }      
    }

    public void Hide()
    {
        // After the match ends the leaderboard stays shown.
        if (!NetworkManager.matchOver)
            GameLeaderboard.Instance.gameObject.SetActive(false);
    }

    public void ShowLeaderboardBtn(bool b)
    {
        // During the tutorial the button may be hidden but never shown.
        if (NetworkManager.tutorial && b)
        {
            return;
        }
        leaderBtn.gameObject.SetActive(b);
    }

    //This method will calculate the time from the sent seconds and then set the text.
    public void SetTime(int seconds)
    {
        if (seconds == secondsCache) return;
        secondsCache = seconds;

        // In the last ten seconds the countdown overlay is turned on and given each new value.
        if (seconds <= 10 && !NetworkManager.tutorial)
        {
            if(!matchEndCountDown.gameObject.activeSelf)
                matchEndCountDown.gameObject.SetActive(true);
            matchEndCountDown.SetTime(seconds);
        }

        // Builds mm:ss with zero padding from TimeSpan.Minutes and Seconds, so any hours are
        // dropped: 75 gives "01:15", and 3700 gives "01:40".
        timeSpan = TimeSpan.FromSeconds(seconds);
        if (timeSpan.Minutes < 10)
        {
            matchTimerSb.Append("0");
        }
        matchTimerSb.Append(timeSpan.Minutes);
        matchTimerSb.Append(":");
        if (timeSpan.Seconds < 10)
        {
            matchTimerSb.Append("0");
        }
        matchTimerSb.Append(timeSpan.Seconds);
        matchTimer.text = matchTimerSb.ToString();
        // Clears the reused builder so the next call starts from an empty string.
        matchTimerSb.Length = 0;

        if(seconds <= 0 && matchEndCountDown.gameObject.activeSelf)
        {
            matchEndCountDown.gameObject.SetActive(false);
        }
    }

    public void ShowMatchType()
    {
        // The localization key is "GameMode/" plus the integer value of the match type, so a value
        // of 2 gives "GameMode/2"; the translation is upper-cased.
        matchTypeTitle.ShowText(LocalizationManager.GetTermTranslation("GameMode/" + ((int)NetworkManager.matchType).ToString("0")).ToUpper());
    }

    private void ShowHideMenu()
    {
        if (menu.activeSelf)
        {
            menu.SetActive(false);
        }
        else
        {
            menu.SetActive(true);

            if (GameLeaderboard.Instance.gameObject.activeSelf)
            {
                // Hide leaves the leaderboard visible if the match is already over.
                Hide();
            }
        }
    }
}
