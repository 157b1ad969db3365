/*
 * Drives the death, result and level-up screens and a few menu widgets through scenes built by
 * Engine.BuildScene, moving simulated time forward with Engine.Step and Engine.Run and reading or
 * writing named fields through Get and Set. The constructor resets the static state these screens
 * share: match type, tutorial flag, result data, level-up data, pending reward popups and the
 * matchOver cloud script. Static fields outlive each test instance, so without this reset one
 * test's leftovers would change another's screens. Helpers build a death-screen scene, replay a
 * match end in MatchEnded's order, or end a match and load the menu scene. Each test finishes with
 * Scene.NoExceptions.
 */
using System.Linq;
using Amazon.MobileAnalytics.MobileAnalyticsManager;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The death, result and level-up screens and the small UI pieces.</summary>
public class HudScreenTests
{
    public HudScreenTests()
    {
        // The scene is made fresh first, then the statics. Each static reset here is read by a
        // screen these tests open, and a value left over from another test would change what that
        // screen shows.
        Scene.Fresh();
        NetworkManager.matchType = MatchType.freeForAll;
        NetworkManager.tutorial = false;
        ResultScreen.data = null;
        ResultScreen.leagueXP = 0;
        UILevelUp.data = new LevelUpResponse();
        UIRewardPopup.pending.Clear();
        // With no handler registered, the match-over level-up rewards come from the title data, as
        // the first half of the level-up rewards test expects.
        PlayFab.PlayFabClientAPI.RegisterCloudScript("matchOver", null);
    }

    /// <summary>The battle HUD with the player's (inactive) vehicle and a spawn point.</summary>
    static NetworkTank DeathScreenScene()
    {
        // Assigned inside the build callback, so the caller gets the tank component once the scene
        // exists.
        NetworkTank me = null;
        Engine.BuildScene(() =>
        {
            HudScene.Match();
            // The map gets one spawn point for the respawn to use.
            Scene.Add<MapSettings>("Map").tankSpawn = new[] { Scene.Add<Transform>("Spawn") };
            var tank = new GameObject("Me");
            // The vehicle is deactivated before its components are added, so Unity runs none of
            // their Awake, OnEnable or Start; only the fields GameOverScript reads are wired.
            tank.SetActive(false);
            tank.AddComponent<PhotonView>();
            me = tank.AddComponent<NetworkTank>();
            me.tankController = tank.AddComponent<TankController>();
        });
        // One step lets the built components run Start before the caller uses their singletons.
        Engine.Step();
        return me;
    }

    [Fact]
    public void DeathScreenCountsDownThenPaidRespawnsCostOneMoreEachTime()
    {
        NetworkTank me = DeathScreenScene();
        GameOverScript over = GameOverScript.Instance;
        over.player = me;
        // Killer id 2 matches Show's first argument below. killYouTxt and personalRanking are read
        // from this entry, so iKilled 1 and killedMe 2 give "1 - 2".
        NetworkRoomManager.matchInfo[2] = new Player { name = "Ann", team = Team.none, iKilled = 1, killedMe = 2 };
        Button respawn = over.Get<Button>("respawnNowBtn");
        Text timer = over.Get<Text>("timer");

        // Show takes the killer's id and a weapon type, as the nuke call in the next test shows.
        over.Show(2, 3);
        Assert.True(over.gameOverScreen.activeSelf);
        Assert.StartsWith("Ann ", over.Get<Text>("killYouTxt").text);
        Assert.Equal("1 - 2", over.Get<Text>("personalRanking").text);
        Assert.True(respawn.interactable);
        // About three seconds into the countdown the timer reads 7. After 8.5 more seconds the
        // screen has closed without any click, so an unpaid respawn just waits the countdown out.
        Engine.Run(3.05f);
        Assert.Equal("7", timer.text);
        Engine.Run(8.5f);
        Assert.False(over.gameOverScreen.activeSelf);

        // Paid respawns: the counter holds 3 diamonds and the profile none, so only the counter
        // can pay. The first click costs 1 (3 to 2) and the second costs 2 (2 to 0). The label
        // then ends in -3 for the next price, and with nothing left the button is not interactable
        // and a click leaves the screen open.
        DiamondCounter.Instance.Add(3);
        MyProfile.Instance.profile.diamond = 0;
        over.Show(2, 3);
        respawn.onClick.Invoke();
        Assert.False(over.gameOverScreen.activeSelf);
        Assert.Equal(2, (int)DiamondCounter.diamond);
        over.Show(2, 3);
        respawn.onClick.Invoke();
        Assert.Equal(0, (int)DiamondCounter.diamond);
        Assert.EndsWith("-3", respawn.GetComponentInChildren<Text>().text);
        over.Show(2, 3);
        Assert.False(respawn.interactable);
        respawn.onClick.Invoke();
        Assert.True(over.gameOverScreen.activeSelf);
        Scene.NoExceptions();
    }

    [Fact]
    public void PaidRespawnTakesTheShortfallFromTheProfile()
    {
        NetworkTank me = DeathScreenScene();
        GameOverScript.Instance.player = me;
        // The revive cost is 5 against only 2 diamonds in the counter. The counter is emptied, the
        // missing 3 come out of the profile, which ends at 17, and the screen still closes.
        GameOverScript.Instance.Set("reviveCost", (CodeStage.AntiCheat.ObscuredTypes.ObscuredInt)5);
        DiamondCounter.Instance.Add(2);
        // Killed by the environment with a nuke: no matchInfo entry is added for this killer id.
        GameOverScript.Instance.Show(Const.EnviromentPhotonId, (int)WeaponType.nuke);
        GameOverScript.Instance.Get<Button>("respawnNowBtn").onClick.Invoke();
        Assert.Equal(0, (int)DiamondCounter.diamond);
        Assert.Equal(17UL, (ulong)MyProfile.Instance.profile.diamond);
        Assert.False(GameOverScript.Instance.gameOverScreen.activeSelf);
        Scene.NoExceptions();
    }

    /// <summary>
    /// Finds the row of the given type in the result screen's rightGridRows. If no row has that
    /// type, Array.Find returns null and reading resultXp throws.
    /// </summary>
    static Text Xp(ResultRowType t) => System.Array.Find(ResultScreen.Instance.Get<ResultScreenRow[]>("rightGridRows"), r => r.type == t).resultXp;

    /// <summary>The match end as NetworkRoomManager.MatchEnded hands it on, then the board's continue button.</summary>
    static void EndMatchAndContinue()
    {
        // The steps follow the summary's order: board shown, a clone of the match's inGameData
        // handed to ResultScreen before MatchOverCall runs, then the board closed and its continue
        // button pressed, which brings up the result screen.
        NetworkManager.matchOver = true;
        GameLeaderboard.Instance.ShowLeaderBoardInfo(true);
        ResultScreen.data = MyProfile.Instance.inGameData.Clone();
        MyProfile.Instance.MatchOverCall();
        GameLeaderboard.Instance.ShowLeaderBoardInfo(false);
        GameLeaderboard.Instance.Get<GameObject>("continueButton").GetComponent<Button>().onClick.Invoke();
    }

    [Fact]
    public void ResultScreenTalliesTheMatchFillsTheBarsAndOffersVip()
    {
        // FacebookMgr joins the match HUD for the Share button pressed later.
        Engine.BuildScene(() => { HudScene.Match(); Scene.Add<FacebookMgr>("Facebook"); });
        Engine.Step();
        ResultScreen result = ResultScreen.Instance;
        NetworkRoomManager.matchInfo[1] = new Player { name = "Me", xp = 170, rank = 1 };
        InGameData d = MyProfile.Instance.inGameData;
        // Three kills and one double kill become the kill and streak XP rows, +150 and +20 (50 per
        // kill), summing to +170. Money 120 and diamonds 4 are shown as they are, and the VIP
        // money figure 132 is 120 plus a tenth.
        d.kill = 3; d.dobleKill = 1; d.money = 120; d.diamond = 4;

        EndMatchAndContinue();
        Assert.True(result.gameObject.activeSelf);
        Assert.Equal("+30", result.Get<Text>("rewardDivision").text);
        Assert.Contains("VICTORY", result.Get<Text>("resultTitle").text);
        Assert.Contains("You finished 1st", result.Get<Text>("resultTitle").text);
        Assert.Equal(("120", "4", "132"), (result.Get<Text>("rewardMoney").text, result.Get<Text>("rewardDiamonds").text, result.Get<Text>("rewardMoneyVip").text));
        GameObject totalRow = Xp(ResultRowType.total).transform.parent.gameObject;
        // At 1.25 s the total row is on screen but still counting up; by 5.25 s every row has
        // reached its final figure.
        Engine.Run(1.25f);
        Assert.True(totalRow.activeSelf);
        Assert.NotEqual("+170", Xp(ResultRowType.total).text);
        Engine.Run(4f);
        Assert.Equal(("+150", "+20", "+170"), (Xp(ResultRowType.kills).text, Xp(ResultRowType.streaks).text, Xp(ResultRowType.total).text));
        Assert.Equal(0.3f, result.Get<Image>("myLeagueBar").fillAmount, 2);
        Assert.Equal(0.85f, result.Get<Image>("myLevelBar").fillAmount, 2);
        Assert.True(result.Get<GameObject[]>("vipGos")[0].activeSelf);

        // A second showing counts its rows up again.
        result.gameObject.SetActive(false);
        // Turning the screen off, swapping its data and turning it on again restarts the count-up.
        // At 1.25 s the total is still below +170, and at 2.25 s the same +150 and +170 are back.
        ResultScreen.data = new InGameData { kill = 3, dobleKill = 1 };
        result.gameObject.SetActive(true);
        Engine.Run(1.25f);
        Assert.NotEqual("+170", Xp(ResultRowType.total).text);
        Engine.Run(1f);
        Assert.Equal(("+150", "+170"), (Xp(ResultRowType.kills).text, Xp(ResultRowType.total).text));

        Transform buttons = result.Get<GameObject>("buttonPanel").transform;
        // Waits up to 5 s for the button panel to appear after the rows finish.
        Scene.RunUntil(() => buttons.gameObject.activeSelf, 5f);
        // Cleared so exactly one link can be counted from the Share press.
        Facebook.Unity.FB.SharedLinks.Clear();
        buttons.Find("Share").GetComponent<Button>().onClick.Invoke();
        Assert.Single(Facebook.Unity.FB.SharedLinks);
        buttons.Find("VIP").GetComponent<Button>().onClick.Invoke();
        Engine.Step();
        Engine.Step();
        Assert.True(Scene.Menu<Transform>("Store/IAP").gameObject.activeInHierarchy);
        Assert.False(Scene.Menu<Transform>("MainMenu").gameObject.activeSelf);
        // Opening the store is recorded as an analytics custom event whose store_source attribute
        // names the result screen's VIP button.
        var aws = MobileAnalyticsManager.GetOrCreateInstance(DravaRio.DravaRioSDK.Instance.AppConfig.AwsAppId, null, null);
        Assert.Equal("results_vip", ((CustomEvent)aws.RecordedEvents.Last()).Attributes["store_source"]);
        // The match's level-up waits behind the store, and shows once the store's back button leads to the main menu.
        Engine.Step();
        Assert.False(UILevelUp.Instance.gameObject.activeSelf);
        // Leaving the store by its back button returns to the main menu, and only then does the
        // queued level-up popup show.
        Scene.Menu<Button>("Store/Back").onClick.Invoke();
        Engine.Step();
        Assert.True(Scene.Menu<Transform>("MainMenu").gameObject.activeSelf && UILevelUp.Instance.gameObject.activeSelf);
        Assert.False(Scene.Menu<Transform>("Store").gameObject.activeSelf);
        Scene.NoExceptions();
    }

    /// <summary>
    /// Counts the UILevelUpItem rows under a scroll's content. GetComponentsInChildren without
    /// includeInactive skips inactive rows, so only shown rows count.
    /// </summary>
    static int Rows(UILevelUp popup, string scroll) => popup.Get<ScrollRect>(scroll).content.GetComponentsInChildren<UILevelUpItem>().Length;

    [Fact]
    public void RankUpAtMatchEndOpensThePopupInTheMenuWithTheUnlocks()
    {
        Engine.BuildScene(HudScene.Match);
        Engine.Step();
        // Four kills at match end give both a level-up to 2 and a rank-up to rank 2.
        MyProfile.Instance.inGameData.kill = 4;
        MyProfile.Instance.MatchOverCall();
        Assert.True(UILevelUp.isRankUp);
        Assert.Equal((2, 2), (UILevelUp.data.level, UILevelUp.data.rank));

        // Scene 2 is the menu the game returns to; two steps let it load and the queued popup
        // open.
        UnityEngine.SceneManagement.SceneManager.LoadScene(2);
        Engine.Step();
        Engine.Step();
        UILevelUp popup = UILevelUp.Instance;
        // queueActionIsActive is set while the popup is open. Close clears it and resets
        // UILevelUp.data.rank to 0.
        Assert.True(popup.gameObject.activeSelf && MyProfile.Instance.queueActionIsActive);
        Assert.Equal("Private", popup.Get<Text>("rankText").text);
        Assert.True(popup.Get<Image>("rankIcon").gameObject.activeSelf && popup.Get<Image>("rankIcon").sprite != null);
        Assert.Equal(5, Rows(popup, "scrollUnlocks"));
        // Any unlock row whose image is shown must have a sprite; rows with a hidden image need
        // none.
        Assert.All(popup.Get<ScrollRect>("scrollUnlocks").content.GetComponentsInChildren<UILevelUpItem>(), i => Assert.True(!i.img.gameObject.activeSelf || i.img.sprite != null));
        Assert.True(popup.Get<GameObject>("containerUnlocks").activeSelf);
        Assert.False(popup.Get<GameObject>("containerRewards").activeSelf);

        Scene.Menu<Button>("LevelUp/Close").onClick.Invoke();
        Assert.False(MyProfile.Instance.queueActionIsActive);
        Assert.Equal(0, UILevelUp.data.rank);
        Scene.NoExceptions();
    }

    /// <summary>
    /// The reward rows' texts in display order, for comparing against expected labels.
    /// </summary>
    static string[] RewardRows() => UILevelUp.Instance.Get<ScrollRect>("scrollRewards").content.GetComponentsInChildren<UILevelUpItem>().Select(i => i.text.text).ToArray();

    /// <summary>A match with these kills ends and the game goes back to the menu.</summary>
    static PlayerProfile EndMatchWithKills(int kills)
    {
        Engine.BuildScene(HudScene.Match);
        Engine.Step();
        PlayerProfile p = MyProfile.Instance.profile;
        // Fuel starts at 1 so a Full Tank reward shows as a rise, to 5 in the level-up test.
        p.fuel = 1;
        MyProfile.Instance.inGameData.kill = kills;
        MyProfile.Instance.MatchOverCall();
        // The level-up data set by MatchOverCall survives the load of menu scene 2, where two
        // steps open the popup.
        UnityEngine.SceneManagement.SceneManager.LoadScene(2);
        Engine.Step();
        Engine.Step();
        return p;
    }

    [Fact]
    public void LevelUpRewardsComeFromTheTitleDataOrTheBackendsAnswerAndItsVipPointsOpenTheVipScreen()
    {
        // Two kills give level 2 with title-data rewards of 5 diamonds and a full tank, fuel going
        // from 1 to 5.
        PlayerProfile p = EndMatchWithKills(2);
        Assert.Equal("2", UILevelUp.Instance.Get<Text>("levelText").text);
        Assert.Equal(new[] { "5 Diamonds", "Full Tank" }, RewardRows());
        Assert.Equal((25UL, 5), ((ulong)p.diamond, (int)p.fuel));

        // Another player's match, whose backend answers with its own rank-up: diamonds and VIP points.
        Scene.Fresh();
        UIRewardPopup.pending.Clear();
        // The handler's answer replaces the title data: a rank-up to 2 with 3 diamonds and 5 VIP
        // points, listed as "3 Diamonds" and a bare "5".
        PlayFab.PlayFabClientAPI.RegisterCloudScript("matchOver", r => new LevelUpResponse { levelUp = true, level = 2, rankUp = true, rank = 2, rankRewards = new CurrencyResponse { dm = 3, vp = 5 }, success = true });
        p = EndMatchWithKills(4);
        Assert.Equal("Private", UILevelUp.Instance.Get<Text>("rankText").text);
        Assert.Equal(new[] { "3 Diamonds", "5" }, RewardRows());
        Assert.Equal((23UL, 5UL), ((ulong)p.diamond, (ulong)p.vp));
        // Because the rewards held VIP points, closing the popup opens the Vip screen, while the
        // reward popup shows the diamonds.
        Scene.Menu<Button>("LevelUp/Close").onClick.Invoke();
        Engine.Step();
        Assert.True(Scene.Menu<Transform>("Vip").gameObject.activeSelf);
        Assert.Equal("3 Diamonds", UIRewardPopup.Instance.Get<Text>("text").text);
        // The handler is removed again so later code in this class gets the title-data path; the
        // constructor does the same.
        PlayFab.PlayFabClientAPI.RegisterCloudScript("matchOver", null);
        Scene.NoExceptions();
    }

    [Fact]
    public void LevelUpRewardsAreListedPushedAndShownByTheRewardPopup()
    {
        // Level 3 with three currencies (diamonds 5, money 1000, fuel 1) and no rank-up. The data
        // is set before the menu scene is built, which reads it.
        UILevelUp.data = new LevelUpResponse { levelUp = true, level = 3, levelRewards = new CurrencyResponse { dm = 5, mn = 1000, fl = 1 } };
        UILevelUp.isRankUp = false;
        Engine.BuildScene(MenuScene.Build);
        Engine.Step();
        UILevelUp popup = UILevelUp.Instance;
        // In the menu the popup starts hidden, so it is turned on by hand.
        Assert.False(popup.gameObject.activeSelf);
        popup.gameObject.SetActive(true);
        // Each scroll gets a 600-wide viewport over 1000-wide content, so it can move at most 400
        // units. The right arrow takes the rewards content to x = -400 and the left arrow back to
        // 0, each within 0.3 s.
        foreach (string s in new[] { "scrollRewards", "scrollUnlocks" })
        {
            popup.Get<ScrollRect>(s).GetComponent<RectTransform>().sizeDelta = new Vector2(600, 100);
            popup.Get<ScrollRect>(s).content.sizeDelta = new Vector2(1000, 100);
        }
        Assert.Equal("3", popup.Get<Text>("levelText").text);
        // Three reward rows, one per currency, and one unlock row. One reward popup is queued per
        // currency.
        Assert.Equal(3, Rows(popup, "scrollRewards"));
        Assert.Equal(1, Rows(popup, "scrollUnlocks"));
        Assert.Equal(3, UIRewardPopup.pending.Count);
        // Within 1.1 s the level bar has filled completely.
        Engine.Run(1.1f);
        Assert.Equal(1f, popup.Get<Image>("levelFiller").fillAmount);

        popup.Get<GameObject[]>("arrowsRewards")[1].GetComponent<Button>().onClick.Invoke();
        Engine.Run(0.3f);
        Assert.Equal(-400f, popup.Get<ScrollRect>("scrollRewards").content.anchoredPosition.x);
        popup.Get<GameObject[]>("arrowsRewards")[0].GetComponent<Button>().onClick.Invoke();
        Engine.Run(0.3f);
        Assert.Equal(0f, popup.Get<ScrollRect>("scrollRewards").content.anchoredPosition.x);

        popup.gameObject.SetActive(false);
        // Showing the main menu lets the queued reward popups appear, diamonds first. Three OK
        // presses work through all three, and the popup then hides.
        UIManager.Instance.ShowScreen(ScreenType.MainMenu);
        Text text = UIRewardPopup.Instance.Get<Text>("text");
        Assert.StartsWith("5 ", text.text);
        UIRewardPopup.Instance.Get<Button>("okButton").onClick.Invoke();
        UIRewardPopup.Instance.Get<Button>("okButton").onClick.Invoke();
        UIRewardPopup.Instance.Get<Button>("okButton").onClick.Invoke();
        Assert.False(UIRewardPopup.Instance.gameObject.activeSelf);
        Scene.NoExceptions();
    }

    [Fact]
    public void SmallUiReadsTheProfileAndAnimates()
    {
        GlitchText glitch = null;
        PropsManager props = null;
        Engine.BuildScene(() =>
        {
            MenuScene.Build();
            glitch = Scene.Add<GlitchText>("Glitch");
            Scene.Add<Text>("Text", glitch.transform);
            props = Scene.Add<PropsManager>("Props");
            Scene.Add<Transform>("Tree", props.transform);
        });
        // Menu widgets are found by path; the profile values set below feed the main menu's
        // labels.
        Text daily = Scene.Menu<UIDailyBonusButton>("MainMenu/DailyBonus").Get<Text>("timeLeft");
        Text division = Scene.Menu<Text>("MainMenu/Division"), accuracy = Scene.Menu<Text>("MainMenu/Progress_ShotAccuracy"), kills = Scene.Menu<Text>("MainMenu/Progress_Kills");
        UpDownPong pong = Scene.Menu<UpDownPong>("Vip/Arrow");
        PlayerProfile p = MyProfile.Instance.profile;
        // Division 2 is shown as III, 2 hits out of 3 shots as 66% (66.7 cut, not rounded), and
        // 12345 kills as 12.3K.
        p.division = 2; p.hits = 2; p.shots = 3; p.kills = 12345;
        Engine.Step();
        // With no reward in the profile the daily bonus shows a countdown as hh:mm:ss. One added
        // reward makes it READY and enables its parent's Animator.
        Assert.Matches(@"^\d\d:\d\d:\d\d$", daily.text);
        p.rewards.Add(new ObscuredReward());
        Engine.Step();
        Assert.Equal("READY", daily.text);
        Assert.True(daily.transform.parent.GetComponent<Animator>().enabled);

        UIManager.Instance.ShowScreen(ScreenType.Store);
        UIManager.Instance.ShowScreen(ScreenType.MainMenu);
        UIManager.Instance.ShowScreen(ScreenType.Vip);
        Assert.Equal(("III", "66%", "12.3K"), (division.text, accuracy.text, kills.text));

        // The glitch text puts the string in its child Text, and 8 s later its object is hidden.
        glitch.ShowText("DOMINATION");
        Assert.Equal("DOMINATION", glitch.GetComponentInChildren<Text>().text);
        Engine.Run(8f);
        Assert.False(glitch.gameObject.activeSelf);

        Engine.Run(2f);
        // After 2 s of bobbing, the VIP arrow stays within one unit of local y 0.
        Assert.InRange(pong.transform.localPosition.y, -1f, 1f);
        // With the Props setting off, ShowProps(false) hides the prop children, here the single
        // Tree.
        MyProfile.Instance.Props = false;
        props.ShowProps(false);
        Assert.False(props.transform.GetChild(0).gameObject.activeSelf);
        Scene.NoExceptions();
    }
}
