/*
 * Drives the match HUD through the Scene and Engine helpers: each test builds a scene, steps or
 * runs simulated time, calls HUD components directly or through their button events, and checks
 * text, colours, fill amounts and active flags. HudMatchTests wires one LifeBar to a
 * DestructibleProp by hand, while HudMatchFlowTests builds the whole HUD with HudScene.Match and
 * reaches its parts through their Instance members and string-named Get and Set. Static state such
 * as the NetworkManager settings, NetworkRoomManager.matchInfo and MyProfile.Instance.inGameData
 * persists between calls. Within a test, later assertions therefore depend on the calls made
 * before them.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The match HUD: life bars, counters, kill messages, top bar.</summary>
public class HudMatchTests
{
    /// <summary>
    /// xUnit creates a new instance for every test, so Scene.Fresh() runs before each one.
    /// </summary>
    public HudMatchTests() { Scene.Fresh(); }

    static GameObject Child(string name, Transform parent)
    {
        var go = new GameObject(name);
        // Passing false keeps the new object's local position, rotation and scale instead of
        // preserving its world pose.
        go.transform.SetParent(parent, false);
        return go;
    }

    [Fact]
    public void PropLifeBarFollowsOnScreenShowsHpAndHidesWhenThePropDies()
    {
        // Declared outside the builder lambda so that it can assign them and the assertions after
        // Engine.Step() can read them.
        Camera cam = null;
        LifeBar life = null;
        Image fill = null, bg = null;
        DestructibleProp prop = null;
        Engine.BuildScene(() =>
        {
            Scene.Add<EmojiManager>("Emoji");
            cam = Scene.Add<Camera>("Cam");
            cam.transform.position = new Vector3(0, 0, -10);
            var pool = Scene.Add<GamePool>("Pool");
            life = Scene.Add<LifeBar>("LifeBar", pool.transform);
            bg = Scene.Add<Image>("Bg", life.transform);
            fill = Scene.Add<Image>("Fill", bg.transform);
            var name = Scene.Add<Text>("Name", life.transform);
            Scene.Add<Image>("Flag", name.transform);
            // Wires the bar's members by name: the Fill image becomes bar, and the Name text,
            // which holds the Flag image, becomes nameText.
            life.Set("cam", cam).Set("bar", fill).Set("nameText", name).Set("legionText", Scene.Add<Text>("Legion", life.transform))
                .Set("emojiCont", Child("Emojis", life.transform).transform)
                .Set("topPlayerIcon", Child("Top", life.transform)).Set("lastKillerIcon", Child("Killer", life.transform));
            // Starting inactive lets the next checks prove that ActiveLifeBar is what turns the
            // bar on.
            life.gameObject.SetActive(false);
            prop = Scene.Add<DestructibleProp>("Heli");
            prop.transform.position = new Vector3(1, 0, 0);
        });
        Engine.Step();

        prop.ActiveLifeBar();
        Engine.Step();
        // The bar sits 7.692% of the screen height above the prop's screen point; at a height of
        // 1080 that is about 83.07 units.
        Vector3 above = Vector3.up * (Screen.height * 0.07692f);
        Assert.True(life.gameObject.activeSelf);
        // Assert.Equal compares Vector3 through its exact field-by-field Equals, not the tolerant
        // ==, so the first placement must match to the last bit.
        Assert.Equal(cam.WorldToScreenPoint(prop.transform.position) + above, life.transform.position);
        Assert.Equal(ColorManager.Instance.redTeam, fill.color);
        Assert.Equal(1f, fill.fillAmount);

        // After the move, the check allows up to one unit of distance after a second of play, so
        // the bar may settle over several frames.
        prop.transform.position = new Vector3(-2, 1, 0);
        Engine.Run(1f);
        Assert.True(Vector3.Distance(cam.WorldToScreenPoint(prop.transform.position) + above, life.transform.position) < 1f);

        // At x = 100 the prop is off screen, and one step parks the bar at (2000, 2000, 2000).
        prop.transform.position = new Vector3(100, 0, 0);
        Engine.Step();
        Assert.Equal(Vector3.one * 2000, life.transform.position);

        // With true the bar takes the mine colour whatever the team; with false it takes the team
        // colour once NetworkManager.team is set to blue.
        life.ChangeTeam(Team.blue, true);
        Assert.Equal(ColorManager.Instance.mine, fill.color);
        NetworkManager.team = Team.blue;
        life.ChangeTeam(Team.blue, false);
        Assert.Equal(ColorManager.Instance.blueTeam, fill.color);
        // Only alpha is checked, to three decimals, because 0.3 may not survive exactly as a
        // float.
        life.UnderBridge(true, 0.3f);
        Assert.Equal(0.3f, fill.color.a, 3);
        // Hiding Bg also hides Fill, which is parented under it.
        life.Dead(true);
        Assert.False(bg.gameObject.activeSelf);

        // A prop with 100 hit points fits the numbers: (100 - 40) / 100 = 0.6; the next 60 bring
        // it to zero, and after one step the whole bar is off.
        prop.AddDamage(40, false);
        Assert.Equal(0.6f, fill.fillAmount, 3);
        prop.AddDamage(60, false);
        Engine.Step();
        Assert.False(life.gameObject.activeSelf);
        Scene.NoExceptions();
    }
}

public class HudMatchFlowTests
{
    /// <summary>
    /// The match settings are set before HudScene.Match builds the HUD, so anything the HUD reads
    /// while it is built or on the first step sees free-for-all, no team and no tutorial.
    /// </summary>
    public HudMatchFlowTests()
    {
        Scene.Fresh();
        NetworkManager.matchType = MatchType.freeForAll;
        NetworkManager.team = Team.none;
        NetworkManager.tutorial = false;
        Engine.BuildScene(HudScene.Match);
        Engine.Step();
    }

    static void AddPlayer(int id, string name, int xp, Team team = Team.none, int kills = 0, int deads = 0)
    {
        // Writing to the same id replaces the player; every test player gets the same country,
        // rank and an empty legion.
        NetworkRoomManager.matchInfo[id] = new Player { name = name, xp = xp, team = team, kills = kills, deads = deads, countryCode = "US", rank = 1, legionName = "" };
    }

    [Fact]
    public void DiamondPickupShowsProfileDiamondsPlusTheMatchCount()
    {
        Text total = DiamondCounter.Instance.Get<Text>("totalTxt"), added = DiamondCounter.Instance.Get<Text>("addedTxt");
        // The total shows the profile's diamonds and, in brackets, those taken this match.
        Assert.Equal("20(+0)", total.text);
        DiamondCounter.Instance.Add(1);
        DiamondCounter.Instance.Add(2);
        // The added text sums the pickups at once, 1 + 2 = 3, while the total catches up only
        // after the four-second run.
        Assert.Equal("+3", added.text);
        Engine.Run(4f);
        Assert.Equal("20(+3)", total.text);
        Assert.Equal(3, (int)DiamondCounter.diamond);
        Scene.NoExceptions();
    }

    [Fact]
    public void KillStreaksShowTheirStrikeCountThemAndFade()
    {
        KillMessage km = KillMessage.Instance;
        Image image = km.GetComponent<Image>();
        Sprite[] img = km.Get<Sprite[]>("img");
        // Two seconds are run first, so the message image has settled hidden before any kill is
        // counted.
        Engine.Run(2f);
        Assert.False(image.enabled);

        // The first kill of a streak shows nothing; the second raises the double-kill sprite.
        km.killedEnemy = 5; km.KillCount++;
        Assert.False(image.enabled);
        km.killedEnemy = 6; km.KillCount++;
        Assert.True(image.enabled);
        Assert.Same(img[(int)Strikes.doubleKill], image.sprite);
        // At 1.4 s the image is still fully opaque; by 3.4 s it is disabled.
        Engine.Run(1.4f);
        Assert.Equal(1f, image.color.a);
        Engine.Run(2f);
        Assert.False(image.enabled);

        // Two quick kills after the double jump straight to the mega-kill sprite, yet the profile
        // counts one double, one triple and one mega kill.
        km.killedEnemy = 7; km.KillCount++;
        km.killedEnemy = 8; km.KillCount++;
        Assert.Same(img[(int)Strikes.megaKill], image.sprite);
        InGameData d = MyProfile.Instance.inGameData;
        Assert.Equal((1, 1, 1), ((int)d.dobleKill, (int)d.tripleKill, (int)d.megaKill));
        Scene.NoExceptions();
    }

    [Fact]
    public void PaybackWaitsForAShowingStrikeAndFirstBloodRowFadesAway()
    {
        KillMessage km = KillMessage.Instance;
        Image image = km.GetComponent<Image>();
        Sprite[] img = km.Get<Sprite[]>("img");
        // killedEnemy matches lastKiller, so the kill is also a payback; lastKiller drops to -1 as
        // soon as it is used.
        KillMessage.lastKiller = 9;
        km.killedEnemy = 9; km.KillCount = 2;
        Assert.Same(img[(int)Strikes.doubleKill], image.sprite);
        Assert.Equal(-1, KillMessage.lastKiller);
        // The payback sprite waits until the showing double kill has run about a second.
        Engine.Run(1.1f);
        Assert.Same(img[(int)Strikes.payBack], image.sprite);
        Assert.Equal(1, (int)MyProfile.Instance.inGameData.payback);
        Engine.Run(4f);

        // KillCount is zeroed so the first-blood message does not sit behind a streak.
        km.KillCount = 0;
        km.FirstBlood("You", "Rex", 3);
        Transform row = km.transform.GetChild(0);
        Assert.Same(img[(int)Strikes.firstBlood], image.sprite);
        Assert.True(row.gameObject.activeSelf);
        // Child 2 of the row holds the victim's name.
        Assert.Equal("Rex", row.GetChild(2).GetComponent<Text>().text);
        Engine.Run(4f);
        Assert.False(row.gameObject.activeSelf);
        // Once the row is hidden, its first text is back at alpha 1, so the next first-blood row
        // starts opaque.
        Assert.Equal(1f, row.GetChild(0).GetComponent<Text>().color.a);
        Scene.NoExceptions();
    }

    [Fact]
    public void TopBarClockCountsDownPingColoursBossBarAndLeaveMenuDisconnects()
    {
        TopBar top = TopBar.Instance;
        var end = top.Get<MatchEndCountDown>("matchEndCountDown");
        // 245 seconds is 4 × 60 + 5, shown as 04:05 with no countdown; at 9 the end countdown
        // appears with 9, and at 0 it hides again.
        top.SetTime(245);
        Assert.Equal("04:05", top.matchTimer.text);
        Assert.False(end.gameObject.activeSelf);
        top.SetTime(9);
        Assert.Equal("00:09", top.matchTimer.text);
        Assert.True(end.gameObject.activeSelf);
        Assert.Equal("9", end.Get<Text>("countText").text);
        top.SetTime(0);
        Assert.False(end.gameObject.activeSelf);

        top.CheckConnection(40);
        // The red channel rises with ping over 150 (40 gives 40/150) and 350 gives plain red;
        // Assert.Equal uses Color.Equals, which is exact, so the code must produce the same float
        // as 40f / 150.
        Assert.Equal(new Color(40f / 150, 1, 0), top.Get<Image>("quality").color);
        top.CheckConnection(350);
        Assert.Equal(new Color(1, 0, 0), top.Get<Image>("quality").color);

        top.bossLifeBar.Activate("Kaiju", 200, 150, WeaponType.godzilla);
        // Fill is current over max: 150 / 200 = 0.75, then 50 / 200 = 0.25, so UpdateBar keeps the
        // maximum given to Activate.
        Assert.Equal(0.75f, top.bossLifeBar.Get<Image>("bar").fillAmount);
        top.bossLifeBar.UpdateBar(50);
        Assert.Equal(0.25f, top.bossLifeBar.Get<Image>("bar").fillAmount);

        string loaded = null;
        // The hook records the scene name that would be loaded, so leaving the match is checked
        // without a real load.
        UnityEngine.SceneManagement.SceneManager.sceneBuilder = s => loaded = s;
        GameObject menu = top.Get<GameObject>("menu");
        top.Get<Button>("homeBtn").onClick.Invoke();
        Assert.True(menu.activeSelf);
        top.Get<Button>("noBtn").onClick.Invoke();
        Assert.False(menu.activeSelf);
        top.Get<Button>("homeBtn").onClick.Invoke();
        top.Get<Button>("yesBtn").onClick.Invoke();
        // The load is checked only after a step.
        Engine.Step();
        Assert.Equal("2", loaded);
        Scene.NoExceptions();
    }

    [Fact]
    public void ScoreboardHeldByTheButtonAndHurryDoubleTap()
    {
        AddPlayer(1, "Me", 50);
        AddPlayer(2, "Ann", 120);
        var btn = TopBar.Instance.Get<Button>("leaderBtn").GetComponent<LeaderboardBtn>();
        // The board shows only while the button is held; null event data is accepted.
        btn.OnPointerDown(null);
        Assert.True(GameLeaderboard.Instance.gameObject.activeSelf);
        btn.OnPointerUp(null);
        Assert.False(GameLeaderboard.Instance.gameObject.activeSelf);

        Button hurry = HurryButton.Instance.GetComponent<Button>();
        // One tap after two seconds does not hurry; a second tap half a second later sets hurryUp,
        // and HurryReset clears it.
        Engine.Run(2f);
        hurry.onClick.Invoke();
        Assert.False(HurryButton.hurryUp);
        Engine.Run(0.5f);
        hurry.onClick.Invoke();
        Assert.True(HurryButton.hurryUp);
        HurryButton.Instance.HurryReset();
        Assert.False(HurryButton.hurryUp);
        Scene.NoExceptions();
    }

    /// <summary>
    /// Row i is the first child of the table's i-th entry, and its children are the cells.
    /// </summary>
    static Transform Row(int i) => GameLeaderboard.Instance.Get<Transform>("table").GetChild(i).GetChild(0);
    static string Cell(int row, int cell) => Row(row).GetChild(cell).GetComponent<Text>().text;

    [Fact]
    public void ScoreboardSortsByXpAndWritesTheFreeForAllResultAtMatchEnd()
    {
        AddPlayer(1, "Me", 50, kills: 2, deads: 1);
        AddPlayer(2, "Ann", 120);
        AddPlayer(101, "Rex", 80);
        AddPlayer(102, "Bo", 90);
        TopBar.Instance.Show();
        // Rows are sorted by xp descending: Ann 120, Bo 90, Rex 80, Me 50; cell 4 is the name.
        Assert.Equal(new[] { "Ann", "Bo", "Rex", "Me" }, new[] { Cell(0, 4), Cell(1, 4), Cell(2, 4), Cell(3, 4) });
        // Cells 1, 5, 6 and 7 hold place, xp, kills and deaths.
        Assert.Equal(("4", "50", "2", "1"), (Cell(3, 1), Cell(3, 5), Cell(3, 6), Cell(3, 7)));
        // The fifth row stays hidden with only four players.
        Assert.False(Row(4).gameObject.activeSelf);
        // Player 1, fourth of four, gets 0.75; 50 is no player's id and gets -1.
        Assert.Equal(0.75f, GameLeaderboard.Instance.GetMyPosPercent(1));
        Assert.Equal(-1f, GameLeaderboard.Instance.GetMyPosPercent(50));

        NetworkManager.matchOver = true;
        GameLeaderboard.Instance.ShowLeaderBoardInfo(true);
        Assert.False(GameLeaderboard.Instance.gameObject.activeSelf);
        InGameData d = MyProfile.Instance.inGameData;
        Assert.Equal((4, MatchResult.lose, true), ((int)d.leaderboardPosition, d.result, d.matchEnded));
        // With 85 xp, Me moves above Rex to third, and third place counts as a win here.
        NetworkRoomManager.matchInfo[1].xp = 85;
        GameLeaderboard.Instance.ShowLeaderBoardInfo(true);
        Assert.Equal((3, MatchResult.win), ((int)d.leaderboardPosition, d.result));
        Scene.NoExceptions();
    }

    [Fact]
    public void TeamScoreboardSplitsTeamsAndDecidesWinLoseOrTie()
    {
        NetworkManager.matchType = MatchType.teamDeathMatch;
        NetworkManager.team = Team.red;
        AddPlayer(1, "Me", 50, Team.red);
        AddPlayer(2, "Ann", 120, Team.blue);
        AddPlayer(101, "Rex", 40, Team.red);
        TopBar.Instance.Show();
        // Red players fill the rows from 0, sorted by xp; the blue side starts at row 5.
        Assert.Equal(("Me", "Rex", "Ann"), (Cell(0, 4), Cell(1, 4), Cell(5, 4)));
        // Places are ranked over all players: Ann 1, Me 2, Rex 3.
        Assert.Equal(("2", "3", "1"), (Cell(0, 1), Cell(1, 1), Cell(5, 1)));
        // blueTeamScore shows 90, the red side's 50 + 40, and redTeamScore shows the blue side's
        // 120.
        Assert.Equal("90", GameLeaderboard.Instance.Get<Text>("blueTeamScore").text);
        Assert.Equal("120", GameLeaderboard.Instance.Get<Text>("redTeamScore").text);

        NetworkManager.matchOver = true;
        InGameData d = MyProfile.Instance.inGameData;
        GameLeaderboard.Instance.ShowLeaderBoardInfo(true);
        // Red 90 against blue 120 loses. Raising Rex to 70 makes red 50 + 70 = 120, equal to blue,
        // so the result becomes a tie.
        Assert.Equal((MatchResult.lose, 2), (d.result, (int)d.leaderboardPosition));
        NetworkRoomManager.matchInfo[101].xp = 70;
        GameLeaderboard.Instance.ShowLeaderBoardInfo(true);
        Assert.Equal(MatchResult.tie, d.result);

        // In domination the team scores come from DominationManager, and red 3 against 1 is a win
        // for red.
        NetworkManager.matchType = MatchType.domination;
        DominationManager.redScore = 3; DominationManager.blueScore = 1;
        GameLeaderboard.Instance.ShowLeaderBoardInfo(false);
        Assert.Equal(MatchResult.win, d.result);
        Assert.Equal("3", GameLeaderboard.Instance.Get<Text>("blueTeamScore").text);
        Assert.True(GameLeaderboard.Instance.Get<GameObject>("continueButton").activeSelf);
        Scene.NoExceptions();
    }
}
