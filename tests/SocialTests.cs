/*
 * Tests the game's social and analytics features: Facebook login, friends and invites, the
 * Facebook reward check through a PlayFab cloud script, account linking between devices, the Swrve
 * and AWS trackers, and language codes. The constructor runs before every test, restoring launch
 * statics through Scene.Fresh and clearing the fakes. Most tests then call Menu to build the menu
 * scene, which also sets the fb and sdk fields. Cloud-script handlers are lambdas that capture
 * test locals, so a test can change the server's answer or count calls between steps. Every test
 * except the language one ends by asserting that the engine logged no exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Amazon.MobileAnalytics.MobileAnalyticsManager;
using DravaRio;
using Facebook.Unity;
using PlayFab;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class SocialTests
{
    /// <summary>
    /// Set by Menu from the persistent manager; null in a test that never calls Menu.
    /// </summary>
    FacebookMgr fb;
    DravaRioSDK sdk;

    /// <summary>
    /// xUnit builds a new instance for each test, so this reset runs before every test and no
    /// Facebook, PlayFab, profile or popup state carries over.
    /// </summary>
    public SocialTests()
    {
        Scene.Fresh();
        FB.Reset();
        FacebookMgr.Friends = null;
        FacebookMgr.FriendImages.Clear();
        FacebookMgr.GotInvitableFriends = false;
        PlayFabClientAPI.ClientLoggedIn = false;
        // Overwrites with null any handler an earlier test registered for these three scripts;
        // tests that need an answer register their own afterwards.
        foreach (string f in new[] { "checkFbRewards", "generateCustomLink", "loginWithCustomId" }) PlayFabClientAPI.RegisterCloudScript(f, null);
        DravaRioSDK.PlayerProperties = new PlayerProperties();
        MyProfile.customLinkId = null;
        UIRewardPopup.pending.Clear();
    }

    /// <summary>
    /// Looks up the AWS manager by the app id in the SDK's config, so it needs sdk and is usable
    /// only after Menu.
    /// </summary>
    MobileAnalyticsManager Aws { get { return MobileAnalyticsManager.GetOrCreateInstance(sdk.AppConfig.AwsAppId, null, null); } }
    static SwrveSDK Swrve { get { return SwrveComponent.Instance.SDK; } }
    /// <summary>
    /// Returns the most recent custom event of that type; Last throws when none was recorded, which
    /// fails the test.
    /// </summary>
    CustomEvent AwsEvent(string type) { return (CustomEvent)Aws.RecordedEvents.Last(e => ((CustomEvent)e).EventType == type); }

    // The menu scene with the objects kept across scenes: analytics SDK, Facebook, sound and profile.
    void Menu()
    {
        Engine.BuildScene(MenuScene.Build);
        fb = FacebookMgr.Instance;
        sdk = DravaRioSDK.Instance;
        // Drops events recorded before this point, so lookups see only what the test triggers
        // afterwards; app.start is still recorded on the first Engine.Step.
        Aws.RecordedEvents.Clear();
    }

    [Fact]
    public void FacebookLoginFetchesTheUserAndFriendsAndTheFacebookScreenListsThem()
    {
        // Fakes a signed-in SDK user with three friends, of whom only one is also marked as an app
        // user.
        FB.SetLocalUser("10", "Ann", ("11", "Bob"), ("12", "Cid"), ("13", "Dee"));
        FB.AppUsers.Add("11");
        Menu();
        // One step lets the Facebook SDK finish initialising; friends are not fetched until a
        // login.
        Engine.Step();
        Assert.True(FB.IsInitialized);
        Assert.Null(FacebookMgr.Friends);
        Button login = Scene.Menu<Button>("MainMenu/FacebookLogin");
        GameObject screen = Scene.Menu<Transform>("Facebook").gameObject;

        // With no session, the first click logs in and leaves the Facebook screen closed; only the
        // second click, while logged in, opens it.
        login.onClick.Invoke();
        Assert.Equal("Ann", fb.UserName);
        Assert.Equal("https://graph.example/10/picture", fb.ProfilePic.name);
        Assert.Equal(new Dictionary<string, string> { { "fb_id", "10" } }, Swrve.UserUpdates.Last());
        Assert.Equal("10", AwsEvent("player.propertieschanged").Attributes["fb_id"]);
        Assert.Equal("facebook", Swrve.NamedEvents.Last(e => e.name == "connect").payload["network"]);
        Assert.Equal("0", AwsEvent("connect").Attributes["hc_gained"]);
        Assert.False(screen.activeSelf);

        login.onClick.Invoke();
        Assert.True(screen.activeSelf && Scene.Menu<Transform>("MainMenu").gameObject.activeSelf);
        UIFacebookGridItem[] items = screen.GetComponentsInChildren<UIFacebookGridItem>(true);
        // The grid has six slots; the three friends fill the first three and the rest get empty
        // names.
        Assert.Equal(new[] { "Bob", "Cid", "Dee", "", "", "" }, items.Select(i => i.friendName.text));
        Assert.Equal("https://graph.example/12/picture", items[1].friendImg.texture.name);
        Assert.Null(items[3].friendImg.texture);

        // Friend answers without their data leave no friends cached, and the login goes through.
        fb.Logout();
        // The fake answers these graph paths without a data field, checking that the login
        // tolerates friend responses it cannot parse.
        FB.AnswersWithoutData.UnionWith(new[] { "/me/friends", "/me/invitable_friends" });
        login.onClick.Invoke();
        Assert.Null(FacebookMgr.Friends);
        Scene.NoExceptions();
    }

    [Fact]
    public void TheFacebookRewardsCheckGivesEachRewardOnlyWhenSignedInToPlayFabAndTheServerSaysOK()
    {
        string status = "CLAIMED";
        int calls = 0;
        // The handler counts each call and returns whatever status holds at call time, so setting
        // status later changes the next answer.
        PlayFabClientAPI.RegisterCloudScript("checkFbRewards", r => { calls++; return new Dictionary<string, string> { { "status", status } }; });
        FB.SetLocalUser("10", "Ann");
        Menu();
        Engine.Step();
        PlayerProfile p = MyProfile.Instance.profile;
        ulong diamond = p.diamond, money = p.money;

        // Not signed in to PlayFab yet, so the Facebook login makes no reward check.
        fb.Login();
        Assert.Equal(0, calls);
        PlayFabClientAPI.ClientLoggedIn = true;
        // Logging out and in again reruns the check, now that PlayFab is signed in.
        fb.Logout();
        fb.Login();
        Assert.Equal(1, calls);
        // A CLAIMED answer grants nothing.
        Assert.Equal(diamond, (ulong)p.diamond);

        status = "OK";
        fb.Logout();
        fb.Login();
        // OK grants 10 diamonds and 500 money at once.
        Assert.Equal(diamond + 10, (ulong)p.diamond);
        Assert.Equal(money + 500, (ulong)p.money);
        // The top bar shows money with the N0 format, which inserts group separators and no
        // decimals.
        Assert.Equal(((ulong)p.money).ToString("N0"), Scene.Menu<UITopBar>("TopBar").Get<Text>("moneyText").text);
        // The popup shows one reward at a time, diamonds first; OK moves it on to the money.
        Assert.Contains("+10", UIRewardPopup.Instance.Get<Text>("text").text);
        UIRewardPopup.Instance.Get<Button>("okButton").onClick.Invoke();
        Assert.Contains("+500", UIRewardPopup.Instance.Get<Text>("text").text);
        Scene.NoExceptions();
    }

    [Fact]
    public void ARememberedSignInGetsItsWaitingRewardsInTheMenusRewardPopup()
    {
        PlayFabClientAPI.RegisterCloudScript("checkFbRewards", r => new Dictionary<string, string> { { "status", "OK" } });
        PlayFabClientAPI.ClientLoggedIn = true;
        // The SDK remembers the sign-in of an earlier session.
        FB.SetLocalUser("10", "Ann");
        // Logging in before the menu exists models a session remembered from an earlier run, so
        // the manager finds the user logged in when it starts.
        FB.LogInWithReadPermissions(new[] { "public_profile" }, null);
        Menu();
        // Read before the step, because the reward is applied during it.
        ulong diamond = MyProfile.Instance.profile.diamond;
        Engine.Step();
        Assert.Equal(diamond + 10, (ulong)MyProfile.Instance.profile.diamond);
        Assert.True(UIRewardPopup.Instance.gameObject.activeSelf);
        Assert.Contains("+10", UIRewardPopup.Instance.Get<Text>("text").text);
        UIRewardPopup.Instance.Get<Button>("okButton").onClick.Invoke();
        Assert.Contains("+500", UIRewardPopup.Instance.Get<Text>("text").text);
        Scene.NoExceptions();
    }

    [Fact]
    public void AfterLogoutAnotherAccountSignsInWithOnlyItsOwnFriends()
    {
        FB.SetLocalUser("10", "Ann", ("11", "Bob"));
        Menu();
        Engine.Step();
        fb.Login();
        fb.Logout();
        Assert.False(FB.IsLoggedIn);
        // A second logout while already logged out must not throw; the final NoExceptions checks
        // this.
        fb.Logout();

        FB.SetLocalUser("20", "Eve", ("21", "Fay"));
        fb.Login();
        Assert.Equal("Eve", fb.UserName);
        // Friends holds the parsed graph dictionaries; only the new account's friend id may
        // remain.
        Assert.Equal(new[] { "21" }, FacebookMgr.Friends.Select(f => (string)((Dictionary<string, object>)f)["id"]));
        Scene.NoExceptions();
    }

    [Fact]
    public void AnAppInviteFillsTheTankAndHidesTheRefillBadgeUntilTheNextDay()
    {
        FB.SetLocalUser("10", "Ann");
        Menu();
        Button invite = Scene.Menu<Button>("MainMenu/FacebookInvite");
        GameObject refill = invite.GetComponent<UIFacebookButtonInvite>().Get<GameObject>("refillGO");
        Engine.Step();
        // The refill badge shows while an invite can still refill the tank.
        Assert.True(refill.activeSelf);
        PlayerProfile p = MyProfile.Instance.profile;
        // Fuel of 1 makes a refill to fuelMax visible.
        p.fuel = 1;

        // An invite dialog closed without sending fills nothing.
        FB.Mobile.InviteCompleted = false;
        invite.onClick.Invoke();
        Assert.Equal(1, (int)p.fuel);
        Engine.Step();
        Assert.True(refill.activeSelf);

        FB.Mobile.InviteCompleted = true;
        invite.onClick.Invoke();
        // The fake records each dialog opened, the cancelled one included, so this invite sits at
        // index 1.
        Assert.Equal("https://fb.me/APP_LINK_ID", FB.Mobile.AppInvites[1].ToString());
        Assert.Equal((int)p.fuelMax, (int)p.fuel);
        Engine.Step();
        Assert.False(refill.activeSelf);

        // A second invite within the cooldown fills nothing.
        p.fuel = 1;
        fb.Login();
        invite.onClick.Invoke();
        // The third dialog opens with the app link URL, but the cooldown leaves fuel at 1.
        Assert.Equal(new Uri(FB.AppLinkUrl), FB.Mobile.AppInvites[2]);
        Assert.Equal(1, (int)p.fuel);
        Scene.NoExceptions();
    }

    [Fact]
    public void TheProfilePictureShowsTheUsersPictureAgainAfterTheMenuReloads()
    {
        FB.SetLocalUser("10", "Ann");
        Menu();
        Engine.Step();
        fb.Login();
        Engine.Step();
        Assert.NotNull(fb.ProfilePic);
        Assert.Same(fb.ProfilePic, Scene.Menu<RawImage>("MainMenu/ProfilePicture").texture);

        // Loads the menu scene again; FacebookMgr survives the load, and the new RawImage must be
        // given the same cached texture.
        SceneManager.LoadScene(2);
        Engine.Step();
        Engine.Step();
        Assert.Same(fb.ProfilePic, Scene.Menu<RawImage>("MainMenu/ProfilePicture").texture);
        Scene.NoExceptions();
    }

    // The menu with its link popup opened from the main menu.
    UILinkAccount OpenLinkPopup(out Button top, out Button down, out Text desc)
    {
        // Clicking the main menu's link button opens the popup; the out parameters expose its two
        // buttons and its text.
        Menu();
        Engine.Step();
        Scene.Menu<Button>("MainMenu/LinkAccount").onClick.Invoke();
        var link = Scene.Menu<UILinkAccount>("LinkAccount");
        top = link.Get<Button>("topButton");
        down = link.Get<Button>("downButton");
        desc = link.Get<Text>("descText");
        return link;
    }

    [Fact]
    public void TheOldDeviceNeedsASignInThenGetsALinkCodeOnceAndShowsIt()
    {
        string answer = "FAIL", registered = null;
        int calls = 0;
        PlayFabClientAPI.RegisterCloudScript("generateCustomLink", r =>
        {
            calls++;
            registered = (string)((Dictionary<string, object>)r.FunctionParameter)["customId"];
            return new Dictionary<string, string> { { "status", answer } };
        });
        FB.SetLocalUser("10", "Ann");
        UILinkAccount link = OpenLinkPopup(out Button top, out Button down, out Text desc);
        GameObject overlay = UIManager.Instance.Get<GameObject>("waitingOverlay");
        top.onClick.Invoke();
        // Without a Facebook login, the top button only asks for a sign-in and makes no server
        // call.
        Assert.Equal("Sign in with Google+ on your Android device first.", desc.text);
        down.onClick.Invoke();
        Assert.False(link.gameObject.activeSelf);

        fb.Login();
        link.gameObject.SetActive(true);
        // Logged in, but the server answers FAIL, so no link id is stored and the waiting overlay
        // is hidden again.
        top.onClick.Invoke();
        Engine.Step();
        Assert.Null(MyProfile.customLinkId);
        Assert.False(overlay.activeSelf);

        answer = "OK";
        top.onClick.Invoke();
        Engine.Step();
        // The id the game generated and sent to the server must pass the game's own id check.
        Assert.True(Utils.ValidateCustomId(registered));
        Assert.Equal(registered, MyProfile.customLinkId);
        Assert.Equal("Your code: " + registered + "\nEnter it on your new device.", desc.text);
        Assert.False(overlay.activeSelf);
        link.gameObject.SetActive(false);
        link.gameObject.SetActive(true);
        // calls stays at 2: once an id is stored, reopening shows it without asking the server
        // again.
        top.onClick.Invoke();
        Assert.Equal(2, calls);
        Assert.Contains(registered, desc.text);

        // An account flagged as not linkable gets the already-linked message instead of a code.
        MyProfile.Instance.canLinkWithOther = false;
        link.gameObject.SetActive(false);
        link.gameObject.SetActive(true);
        top.onClick.Invoke();
        Assert.Equal("This account is already linked to another device.", desc.text);
        Scene.NoExceptions();
    }

    [Fact]
    public void TheNewDeviceLogsInOnlyWithAWellFormedCode()
    {
        string asked = null;
        JsonNode old = null;
        PlayFabClientAPI.RegisterCloudScript("loginWithCustomId", r =>
        {
            asked = (string)((Dictionary<string, object>)r.FunctionParameter)["customId"];
            return old;
        });
        FB.SetLocalUser("10", "Ann");
        UILinkAccount link = OpenLinkPopup(out _, out Button down, out Text desc);
        InputField input = link.Get<InputField>("inputText");
        GameObject mini = UIPopupManager.Instance.Get<GameObject>("popupMini");
        PlayerProfile p = MyProfile.Instance.profile;
        p.name = "Veteran";
        // The server answers with the profile saved as Veteran; a successful code login must
        // replace the local profile, renamed Newcomer, with it.
        old = JsonNode.Parse(JsonUtility.ToJson(p.ToData()));
        p.name = "Newcomer";
        fb.Login();
        down.onClick.Invoke();
        Assert.True(input.gameObject.activeSelf);
        Assert.Equal("Enter the code shown on your old device.", desc.text);

        // Each of these codes is rejected before any server call: empty, too short, missing the
        // hyphen, or containing the letter O. Each rejection shows the mini popup.
        foreach (string code in new[] { "", "ABCD-EFG", "ABCDEFGHJ", "ABCD-EFGO" })
        {
            input.text = code;
            down.onClick.Invoke();
            Assert.True(mini.activeSelf);
            Assert.Null(asked);
        }
        // The mini popup hides itself within about two seconds of play.
        Engine.Run(2.1f);
        Assert.False(mini.activeSelf);

        // The input is trimmed and upper-cased before the check, so " abcd-efgh " reaches the
        // server as "ABCD-EFGH".
        input.text = " abcd-efgh ";
        down.onClick.Invoke();
        Assert.Equal("ABCD-EFGH", asked);
        Assert.Equal("Veteran", MyProfile.Instance.profile.name);
        // A device logged in with a code can no longer hand out a link code itself.
        Assert.False(MyProfile.Instance.canLinkWithOther);
        Scene.NoExceptions();
    }

    [Fact]
    public void TheSdkStartsBothTrackersAndTheGamesEventsReachThem()
    {
        // A property set before the SDK starts must appear in the app.start events of both
        // trackers.
        DravaRioSDK.SetPlayerKnownProperty(PlayerProperties.KnownProperties.InGameName, "Ann");
        Menu();
        Engine.Step();
        CustomEvent start = AwsEvent("app.start");
        Assert.Equal(sdk.Tpdid, start.Attributes["player_id"]);
        Assert.Equal("Android", start.Attributes["platform"]);
        Assert.Equal("Ann", start.Attributes["ingame_name"]);
        Assert.True(start.Attributes.ContainsKey("registration_duration"));
        Assert.Equal(sdk.AppConfig.SwrveAppId, SwrveComponent.Instance.AppId);
        Assert.Equal(sdk.Tpdid, Swrve.UserId);
        Assert.Contains(Swrve.UserUpdates, u => u.TryGetValue("ingame_name", out string n) && n == "Ann");
        Assert.Equal(sdk.Tpdid, Swrve.NamedEvents.Single(e => e.name == "app.start").payload["tpdid"]);

        MyAnalytics.TrackFtueInGame(4, "kill_first_npc");
        MyAnalytics.TrackIAPStoreOpen("results_vip");
        MyAnalytics.TrackMatchMakingQuit(new EventParamsMatchmakingQuit { battle_type = "team", reason = "cancel" });
        Assert.Equal("4", AwsEvent("ftue.step").Attributes["step_id"]);
        Assert.Equal("results_vip", AwsEvent("iap.storeopen").Attributes["store_source"]);
        Assert.Equal("cancel", AwsEvent("matchmaking.quit").Attributes["reason"]);
        // Skip(1) passes over the app.start event, so the game's three calls must reach Swrve in
        // the order made.
        Assert.Equal(new[] { "ftue.step", "iap.storeopen", "matchmaking.quit" }, Swrve.NamedEvents.Skip(1).Select(e => e.name));
        Assert.Equal(sdk.Tpdid, Swrve.NamedEvents[1].payload["tpdid"]);

        // Pausing ends the AWS session and resuming starts a new one.
        Engine.Pause(true);
        Assert.False(Aws.SessionActive);
        Engine.Pause(false);
        Assert.True(Aws.SessionActive);
        Scene.NoExceptions();
    }

    [Fact]
    public void TheSwrveTrackerRecordsSpendingAsPurchasesAndIapsWithTheirRewards()
    {
        Menu();
        Engine.Step();
        var swrve = new SwrveTracker();
        // Spending 50 diamonds with a product id is recorded as one purchase of that product
        // costing 50, while the 300 gained money is recorded as currency given.
        swrve.TrackGameCurrencyChange(new List<EconomyWrapper>
        {
            EconomyWrapper.CreateHardCurrency("diamond", -50),
            EconomyWrapper.CreateSoftCurrency("money", 300)
        }, new Dictionary<string, string> { { "product_id", "tank_2" } });
        Assert.Equal(("tank_2", "diamond", 50, 1), Assert.Single(Swrve.Purchases));
        Assert.Equal(("money", 300d), Assert.Single(Swrve.CurrenciesGiven));

        var rewards = new List<EconomyWrapper> { EconomyWrapper.CreateHardCurrency("diamond", 100) };
        // Of the three IAP calls, only the failed one is left out of Swrve's list, so it holds two
        // entries.
        swrve.TrackIAP(DravaRioSDK.IapTrackingTypes.PurchaseFailed, 4.99, "USD", "pack", null, "t0", new Dictionary<string, string>(), rewards);
        swrve.TrackIAP(DravaRioSDK.IapTrackingTypes.Success, 4.99, "USD", "pack", null, "t1", new Dictionary<string, string>(), rewards);
        // The receipt's json and signature fields become the purchase data and signature of the
        // second entry.
        swrve.TrackIAP(DravaRioSDK.IapTrackingTypes.SuccessAutoDetermineTestMode, 4.99, "USD", "pack", "{\"json\":\"{}\",\"signature\":\"sig\"}", "t2", new Dictionary<string, string>());
        Assert.Equal(2, Swrve.Iaps.Count);
        Assert.Equal(100, Swrve.Iaps[0].rewards.currencies["diamond"]);
        Assert.Equal(("{}", "sig"), (Swrve.Iaps[1].purchaseData, Swrve.Iaps[1].signature));
        Scene.NoExceptions();
    }

    [Fact]
    public void TheAwsTrackerAddsTheEconomyToRewardsAndRecordsPurchasesAndPush()
    {
        Menu();
        Engine.Step();
        var aws = new AWSTracker(sdk.gameObject);
        aws.TrackClaimedReward(new List<EconomyWrapper>
        {
            EconomyWrapper.CreateHardCurrency("diamond", 5),
            EconomyWrapper.CreateItem("crate", 2)
        }, new Dictionary<string, string>());
        CustomEvent reward = AwsEvent("reward.claimed");
        // Soft currency absent from the list is reported as "0", and items become a JSON object
        // mapping each name to its count as a string.
        Assert.Equal(("5", "0", "{\"crate\":\"2\"}"), (reward.Attributes["hc_gained"], reward.Attributes["sc_gained"], reward.Attributes["items_gained"]));

        // A successful IAP is recorded as a monetization event, not a custom one.
        aws.TrackIAP(DravaRioSDK.IapTrackingTypes.Success, 4.99, "USD", "pack", null, "t1", new Dictionary<string, string>());
        var sale = (MonetizationEvent)Aws.RecordedEvents.Last();
        Assert.Equal(("pack", 4.99, "USD", "t1"), (sale.ProductId, sale.ItemPrice.Value, sale.Currency, sale.TransactionId));
        // A failed verification is recorded instead as a custom event carrying the transaction id.
        aws.TrackIAP(DravaRioSDK.IapTrackingTypes.VerificationFailed, 4.99, "USD", "pack", null, "t2", new Dictionary<string, string>());
        Assert.Equal("t2", AwsEvent("iap.verificationfail").Attributes["transaction_id"]);

        aws.EnablePush();
        Assert.Equal("pushnotifs.enable", ((CustomEvent)Aws.RecordedEvents.Last()).EventType);
        Scene.NoExceptions();
    }

    [Fact]
    public void LanguageCodesFollowTheSystemLanguageWithEnglishForTheRest()
    {
        Application.systemLanguage = SystemLanguage.French;
        Assert.Equal("FR", LanguageHelper.Get2LetterISOCodeFromSystemLanguage());
        // A language with no mapping falls back to "EN".
        Application.systemLanguage = SystemLanguage.Unknown;
        Assert.Equal("EN", LanguageHelper.Get2LetterISOCodeFromSystemLanguage());
        Application.systemLanguage = SystemLanguage.English;
    }
}
