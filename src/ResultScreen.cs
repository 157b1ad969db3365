/*
 * Runs the end-of-match tally screen. OnEnable reads the static match data and fills the title,
 * reward texts, division and rank icons. It also computes the XP each row counts up to and the
 * target fills of the league and level bars, then clears the data and starts MainCoroutine. The
 * coroutine reveals the title, each row, each reward item and the buttons one after another, and
 * finally fades in the VIP offer for players without VIP. Update animates each row's number once
 * its row is visible and animates both bars, and Escape acts like the continue button.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class ResultScreen : MonoBehaviour
{
    public static ResultScreen Instance;

    /// <summary>
    /// Match results handed to this screen; when none were set, a fresh reset instance is used, and
    /// OnEnable resets it once read, so the next showing starts from cleared values unless new ones
    /// are set.
    /// </summary>
    public static InGameData data = null;

    [Header("Result Screen")]
    [SerializeField]
    private ResultScreenRow[] rightGridRows;
    [SerializeField]
    private GameObject[] rewardsGrid;
    [SerializeField]
    private GameObject[] vipGos;

    [Header("Speed")]
    [SerializeField]
    private float addSpeed = 200;

    [Header("Sounds")]
    [SerializeField]
    private SoundName sound = SoundName.tallyScreen;
    [SerializeField]
    private float delayBetween = 0.2f;

    /// <summary>
    /// Progress of each row's count-up from 0 to 1, used as the Lerp factor in Update.
    /// </summary>
    private float killCurrent = 0;
    private float streakCurrent = 0;
    private float suicideCurrent = 0;
    private float paybackCurrent = 0;

    /// <summary>
    /// XP each row counts up to, set in OnEnable from the match stats times the title-data
    /// multipliers.
    /// </summary>
    private float killTarget = 0;
    private float streakTarget = 0;
    private float suicideTarget = 0;
    private float paybackTarget = 0;
    private ObscuredFloat totalTarget = 0f;
    private float totalCurrent = 0;

    /// <summary>
    /// Last value written to each row, so its text is rebuilt only when the shown number changes.
    /// </summary>
    private int killCache = 0;
    private int streakCache = 0;
    private int suicideCache = 0;
    private int paybackCache = 0;
    private int totalCache = 0;

    private int tempVal;

    [SerializeField]
    private GameObject title;
    [SerializeField]
    private GameObject rewardPanel;
    [SerializeField]
    private GameObject buttonPanel;

    [SerializeField]
    private Text rewardDiamonds;
    [SerializeField]
    private Text rewardMoney;
    [SerializeField]
    private Text rewardFuel;

    [Header("Division")]
    [SerializeField]
    private Text rewardDivision;
    [SerializeField]
    private UIMedalItem divisionIcon;
    [SerializeField]
    private Image myLeagueBar;

    [Header("Level")]

    [SerializeField]
    private Image myLevelBar;
    [SerializeField]
    private UIRankIcon rankIcon;

    [Header("Rewards")]
    [SerializeField]
    private Text rewardMoneyVip;
    [SerializeField]
    private Text rewardDiamondsVip;

    [SerializeField]
    private Text resultTitle;

    [SerializeField]
    private Text leagueTitle;

    //Cache
    private Graphic[] vipGraphics;
    /// <summary>
    /// Time spent on each bar's fill animation; a bar reaches its target after about one second.
    /// </summary>
    private float leagueProgress;
    /// <summary>
    /// Fraction of the current division's XP band already earned; starts at 1 and is only
    /// recomputed when a profile exists.
    /// </summary>
    private float targetLeagueFill = 1;
    private float xpProgress;
    private float targetXpFill = 1;
    private bool showVip;
    /// <summary>
    /// League XP change shown as the division reward, written with a sign.
    /// </summary>
    public static int leagueXP = 0;

    void Awake()
    {
        Instance = this;

        //Cache...
        leagueTitle.text = LocalizationManager.GetTermTranslation("Title/MyLeagueTitle").ToUpper();
        // Collects every Graphic under the VIP objects, inactive ones included, so VipFadeIn can
        // fade them all together.
        List<Graphic> graph = new List<Graphic>();
        for (int i = 0; i < vipGos.Length; i++)
        {
            Graphic[] temp = vipGos[i].GetComponentsInChildren<Graphic>(true);
            for (int j = 0; j < temp.Length; j++)
            {
                graph.Add(temp[j]);
            }
        }

        vipGraphics = graph.ToArray();
        // The screen stays hidden until something activates it, and OnEnable then sets up each
        // showing.
        gameObject.SetActive(false);
    }

    void OnEnable()
    {
        if (NetworkManager.matchOver)
        {
            //Just to be sure, Disable Emojis
            if (EmojiButtons.Instance)
            {
                EmojiButtons.Instance.gameObject.SetActive(false);
            }
        }
        // The VIP offer is shown only outside the tutorial and when the player is not already VIP;
        // a missing profile counts as non-VIP.
        showVip = !NetworkManager.tutorial && !(MyProfile.Instance && MyProfile.Instance.VIPEnabled);
        // Everything starts hidden so MainCoroutine can reveal it step by step.
        title.SetActive(false);
        buttonPanel.SetActive(false);
        rewardPanel.SetActive(false);

        for (int i = 0; i < rightGridRows.Length; i++)
            rightGridRows[i].gameObject.SetActive(false);
        for (int i = 0; i < rewardsGrid.Length; i++)
            rewardsGrid[i].SetActive(false);

        // Hides the VIP offer without starting the fade.
        ActiveVip(false);

        if (data == null)
        {
            data = new InGameData();
            data.Reset();
        }
        switch (data.result)
        {
            case MatchResult.win:
                resultTitle.text = "<color=#E5CF4AFF>" + LocalizationManager.GetTermTranslation("VICTORY") + "</color>";
                break;
            case MatchResult.lose:
                resultTitle.text = "<color=#CC3E3EFF>" + LocalizationManager.GetTermTranslation("DEFEAT") + "</color>";
                break;
            case MatchResult.tie:
                resultTitle.text = "<color=#FFFFFFFF>" + LocalizationManager.GetTermTranslation("TIE") + "</color>";
                break;
        }
        if (NetworkManager.tutorial)
        {
            data.leaderboardPosition = 1;
        }
        switch (data.matchType)
        {
            case MatchType.freeForAll:
            case MatchType.boss:
                // Free-for-all and boss matches add the finishing place, looked up as a two-digit
                // term, e.g. place 3 reads MatchOverPlace03.
                resultTitle.text += "\n<color=#FFFFFFFF><size=27>" + LocalizationManager.GetTermTranslation("MatchOverPlace" + ((int)data.leaderboardPosition).ToString("00")) + "</size></color> ";
                break;
        }

        //CALCULATE TALLY SCREEN
        killTarget = ((int)data.kill) * TitleData.xpMulti.kills;
        streakTarget = (
            ((int)data.dobleKill) * TitleData.xpMulti.dobleKill +
            ((int)data.tripleKill) * TitleData.xpMulti.tripleKill +
            ((int)data.megaKill) * TitleData.xpMulti.megaKill
            );
        paybackTarget = ((int)data.payback) * TitleData.xpMulti.paybacks;
        leagueProgress = 0;
        xpProgress = 0;

        //CALCULATE REWARDS
        suicideTarget = ((int)data.suicide) * TitleData.xpMulti.suicide;
        // The total row counts up to the sum of all four rows, suicides included.
        totalTarget = killTarget + streakTarget + paybackTarget + suicideTarget;

        killCurrent = 0;
        streakCurrent = 0;
        suicideCurrent = 0;
        paybackCurrent = 0;
        totalCurrent = 0;

        if (MyProfile.Instance)
        {
            rewardDiamonds.text = data.diamond.ToString("N0");
            rewardMoney.text = data.money.ToString("N0");

            // Show the VIP matching money and diamonds
            if (!MyProfile.Instance.VIPEnabled && !NetworkManager.tutorial)
            {
                // VIP level is 1-based, so one is subtracted to index the extra-reward arrays;
                // e.g. an extra of 0.5 on 100 diamonds shows 150.
                int index = (int)Utils.GetVipLevel(MyProfile.Instance.profile.vp) - 1;
                rewardDiamondsVip.text = ((1f + TitleData.vipData.extraDm[index]) * ((int)data.diamond)).ToString("N0");
                rewardMoneyVip.text = ((1f + TitleData.vipData.extraMn[index]) * ((int)data.money)).ToString("N0");
            }

            int myDivision = (int)MyProfile.Instance.profile.division;
            divisionIcon.SetInfo(UISpriteManager.Instance.sprites.GetDivision(myDivision), "", TitleData.divisionName[myDivision], myDivision);

            // Rank is also 1-based and is passed on as a zero-based index.
            rankIcon.SetInfo((int)Utils.GetRank((ulong)MyProfile.Instance.profile.xp) - 1,false,(ulong)MyProfile.Instance.profile.xp);
            rewardFuel.text = data.fuel.ToString("N0");
            rewardDivision.text = "+ 0";


            // Picks the division's XP band from the division table; div is clamped to 1 through
            // Length-1 so both div-1 and div are valid indices.
            int div = MyProfile.Instance.profile.division + 1;
            if (div < 1) div = 1;
            if (div >= TitleData.division.Length) div = TitleData.division.Length - 1;

            int min = (int)TitleData.division[div - 1];
            int max = (int)TitleData.division[div];
            // Fill is the earned share of the band: with min 100, max 300 and 250 league XP, 1 -
            // 50/200 gives 0.75.
            targetLeagueFill = 1f - ((float)(max - (int)MyProfile.Instance.profile.leagueXP) / (max - min));
            int myRank = (int)Utils.GetRank((ulong)MyProfile.Instance.profile.xp);
            // Past the last rank there is no next threshold, so the level bar keeps its previous
            // target, which is 1 on the first showing.
            if (myRank < TitleData.rankTable.Length)
            {
                // Same share for the level bar between the previous and next rank thresholds, e.g.
                // 1000 to 2000 with 1500 XP gives 0.5.
                targetXpFill = 1f - ((float)((ulong)TitleData.rankTable[myRank] - (ulong)MyProfile.Instance.profile.xp) / (float)((ulong)TitleData.rankTable[myRank] - (ulong)TitleData.rankTable[myRank - 1]));
            }
        }

        rewardDivision.text = leagueXP.ToString("+0;-#;");
        // Rows show their raw counts now and a zero XP value that Update then counts up.
        for (int i = 0; i < rightGridRows.Length; i++)
        {
            switch (rightGridRows[i].type)
            {
                case ResultRowType.kills:
                    rightGridRows[i].resultRaw.text = data.kill.ToString();
                    rightGridRows[i].resultXp.text = (0).ToString("N0");
                    break;
                case ResultRowType.streaks:
                    rightGridRows[i].resultRaw.text = ((int)data.dobleKill + (int)data.tripleKill + (int)data.megaKill).ToString();
                    rightGridRows[i].resultXp.text = (0).ToString("N0");
                    break;
                case ResultRowType.suicides:
                    rightGridRows[i].resultRaw.text = data.suicide.ToString();
                    rightGridRows[i].resultXp.text = (0).ToString("N0");
                    break;
                case ResultRowType.paybacks:
                    rightGridRows[i].resultRaw.text = data.payback.ToString();
                    rightGridRows[i].resultXp.text = (0).ToString("N0");
                    break;
                case ResultRowType.total:
                    rightGridRows[i].resultXp.text = (0).ToString("N0");
                    break;
            }
        }

        // Cleared after reading so this static data does not carry into the next result screen.
        data.Reset();
        StartCoroutine(MainCoroutine());
    }

    void Update()
    {
        // Escape acts as continue and skips the rest of this frame's animation.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            OnClickContinue();
            return;
        }

        for (int i = 0; i < rightGridRows.Length; i++)
        {
            // Rows count up only after MainCoroutine has revealed them, so each starts from zero
            // as it appears.
            if (rightGridRows[i].gameObject.activeSelf)
            {
                switch (rightGridRows[i].type)
                {
                    case ResultRowType.kills:
                        if (killCurrent < 1)
                        {
                            killCurrent += Time.deltaTime * addSpeed;
                            // Mathf.Lerp clamps its factor, so progress past 1 still gives exactly
                            // the target.
                            tempVal = (int)Mathf.Lerp(0, killTarget, killCurrent);
                        }
                        else {
                            tempVal = (int)killTarget;
                        }
                        if (tempVal != killCache)
                        {
                            killCache = tempVal;
                            rightGridRows[i].resultXp.text = tempVal.ToString("+0;-#;");
                        }
                        break;
                    case ResultRowType.streaks:
                        if (streakCurrent < 1)
                        {
                            streakCurrent += Time.deltaTime * addSpeed;
                            tempVal = (int)Mathf.Lerp(0, streakTarget, streakCurrent);
                        }
                        else {
                            tempVal = (int)streakTarget;
                        }
                        if (tempVal != streakCache)
                        {
                            streakCache = tempVal;
                            rightGridRows[i].resultXp.text = tempVal.ToString("+0;-#;");
                        }
                        break;
                    case ResultRowType.suicides:
                        if (suicideCurrent < 1)
                        {
                            suicideCurrent += Time.deltaTime * addSpeed;
                            tempVal = (int)Mathf.Lerp(0, suicideTarget, suicideCurrent);
                        }
                        else {
                            tempVal = (int)suicideTarget;
                        }
                        if (tempVal != suicideCache)
                        {
                            suicideCache = tempVal;
                            rightGridRows[i].resultXp.text = tempVal.ToString("+0;-#;");
                        }
                        break;
                    case ResultRowType.paybacks:
                        if (paybackCurrent < 1)
                        {
                            paybackCurrent += Time.deltaTime * addSpeed;
                            tempVal = (int)Mathf.Lerp(0, paybackTarget, paybackCurrent);
                        }
                        else {
                            tempVal = (int)paybackTarget;
                        }
                        if (tempVal != paybackCache)
                        {
                            paybackCache = tempVal;
                            rightGridRows[i].resultXp.text = tempVal.ToString("+0;-#;");
                        }
                        break;
                    case ResultRowType.total:
                        if (totalCurrent < 1)
                        {
                            totalCurrent += Time.deltaTime * addSpeed;
                            tempVal = (int)Mathf.Lerp(0, (float)totalTarget, totalCurrent);
                        }
                        else {
                            tempVal = (int)(float)totalTarget;
                        }
                        if (tempVal != totalCache)
                        {
                            totalCache = tempVal;
                            rightGridRows[i].resultXp.text = tempVal.ToString("+0;-#;");
                        }
                        break;
                }
            }
        }

        //Bars
        if (myLevelBar.gameObject.activeInHierarchy && xpProgress <= 1)
        {
            // Bars fill only while visible, from empty toward their target over about one second,
            // and stop once progress passes 1.
            myLevelBar.fillAmount = Mathf.Lerp(0, targetXpFill, xpProgress);
            xpProgress += Time.deltaTime;
        }
        if (myLeagueBar.gameObject.activeInHierarchy && leagueProgress <= 1)
        {
            myLeagueBar.fillAmount = Mathf.Lerp(0, targetLeagueFill, leagueProgress);
            leagueProgress += Time.deltaTime;
        }
    }

    /// <summary>
    /// Shows or hides every VIP offer object; only showing starts the fade-in.
    /// </summary>
    private void ActiveVip(bool ac)
    {
        for (int i = 0; i < vipGos.Length; i++)
        {
            vipGos[i].SetActive(ac);
        }
        if (ac) StartCoroutine(VipFadeIn());
    }

    private IEnumerator VipFadeIn()
    {
        float startTime = Time.time;
        float progress = 0;
        while (true)
        {
            // Alpha follows doubled elapsed time, so the offer is fully opaque after half a
            // second; Lerp clamps any overshoot.
            progress = (Time.time - startTime) * 2f;
            for (int i = 0; i < vipGraphics.Length; i++)
            {
                Color c = vipGraphics[i].color;
                c.a = Mathf.Lerp(0f, 1f, progress);
                vipGraphics[i].color = c;
            }
            if (progress >= 1) break;
            yield return null;
        }
    }

    /// <summary>
    /// Reveal order is the title, the sound, each row, the reward panel, each reward item, the
    /// buttons and finally the VIP offer, with waits of delayBetween between steps.
    /// </summary>
    private IEnumerator MainCoroutine()
    {
        title.SetActive(true);
        yield return new WaitForSeconds(delayBetween);
        SoundManager.Instance.Play(sound);

        for (int i = 0; i < rightGridRows.Length; i++)
        {
            rightGridRows[i].gameObject.SetActive(true);
            yield return new WaitForSeconds(delayBetween);
        }

        rewardPanel.SetActive(true);
        for (int i = 0; i < rewardsGrid.Length; i++)
        {
            rewardsGrid[i].SetActive(true);
            yield return new WaitForSeconds(delayBetween);
        }
        yield return new WaitForSeconds(delayBetween * 3);
        buttonPanel.SetActive(true);

        yield return new WaitForSeconds(delayBetween * 10);

        //if non vip show the FADEIN vip promotion
        ActiveVip(showVip);
    }

    /// <summary>
    /// Loads scene 2 once; disabling afterwards stops Update and makes later clicks or Escape
    /// presses return early.
    /// </summary>
    public void OnClickContinue()
    {
        if (!this.enabled) return;
        LoaderScreen.Instance.LoadScene(2);
        this.enabled = false;
    }

    public void OnClickShare()
    {
        FacebookMgr.Instance.ShareLink();
    }

    public void OnClickVIP()
    {
        // Hands the store-opening steps to MyProfile before leaving the screen through
        // OnClickContinue.
        MyProfile.Instance.EnqueueFirst(() =>
        {
            UIManager.Instance.ShowScreen(ScreenType.Store);
            UIStore.Instance.ShowScreen(StorePage.IAP);
            MyAnalytics.TrackIAPStoreOpen("results_vip");
        });
        OnClickContinue();
    }
}
