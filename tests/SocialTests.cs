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
    FacebookMgr fb;
    DravaRioSDK sdk;

    public SocialTests()
    {
        Scene.Fresh();
        FB.Reset();
        FacebookMgr.Friends = null;
        FacebookMgr.FriendImages.Clear();
        FacebookMgr.GotInvitableFriends = false;
        PlayFabClientAPI.ClientLoggedIn = false;
        foreach (string f in new[] { "checkFbRewards", "generateCustomLink", "loginWithCustomId" }) PlayFabClientAPI.RegisterCloudScript(f, null);
        DravaRioSDK.PlayerProperties = new PlayerProperties();
        MyProfile.customLinkId = null;
        Aws.RecordedEvents.Clear();
    }

    static MobileAnalyticsManager Aws { get { return MobileAnalyticsManager.GetOrCreateInstance("aws-app", null, null); } }
    static SwrveSDK Swrve { get { return SwrveComponent.Instance.SDK; } }
    static CustomEvent AwsEvent(string type) { return (CustomEvent)Aws.RecordedEvents.Last(e => ((CustomEvent)e).EventType == type); }

    // The managers a menu scene holds: analytics SDK, Facebook, sound and profile.
    void AddManagers()
    {
        sdk = Scene.Add<DravaRioSDK>("DravaRio");
        sdk.AppConfig = new DravaRioSDK.Configuration { AwsAppId = "aws-app", SwrveAppId = 7, SwrveApiKey = "key" };
        fb = Scene.Add<FacebookMgr>("Facebook");
        Scene.Add<SoundManager>("Sound");
        Scene.Add<MyProfile>("Profile");
    }

    static T WithText<T>(string name, Transform parent) where T : Component
    {
        T c = Scene.Add<T>(name, parent);
        Scene.Add<Text>("Label", c.transform);
        return c;
    }

    [Fact]
    public void FacebookLoginFetchesTheUserAndFriendsAndTheFacebookScreenListsThem()
    {
        FB.SetLocalUser("10", "Ann", ("11", "Bob"), ("12", "Cid"), ("13", "Dee"));
        FB.AppUsers.Add("11");
        UIFacebookGridItem[] items = new UIFacebookGridItem[4];
        GameObject screen = null;
        Engine.BuildScene(() =>
        {
            AddManagers();
            screen = new GameObject("FacebookScreen");
            var grid = Scene.Add<UIFacebookGrid>("Grid", screen.transform);
            for (int i = 0; i < items.Length; i++)
            {
                items[i] = Scene.Add<UIFacebookGridItem>("Friend", grid.transform);
                items[i].friendName = Scene.Add<Text>("Name", items[i].transform);
                items[i].friendImg = Scene.Add<RawImage>("Picture", items[i].transform);
            }
            screen.SetActive(false);
            Scene.Add<UIManager>("UI").Set("screens", new[] { new UIScreenInfo { screenType = ScreenType.Facebook, screenGO = screen } });
        });
        Engine.Step();
        Assert.True(FB.IsInitialized);
        Assert.Null(FacebookMgr.Friends);

        fb.Login();
        Assert.Equal("Ann", fb.UserName);
        Assert.Equal("https://graph.example/10/picture", fb.ProfilePic.name);
        Assert.Equal(new Dictionary<string, string> { { "fb_id", "10" } }, Swrve.UserUpdates.Last());
        Assert.Equal("10", AwsEvent("player.propertieschanged").Attributes["fb_id"]);
        Assert.Equal("facebook", Swrve.NamedEvents.Last(e => e.name == "connect").payload["network"]);
        Assert.Equal("0", AwsEvent("connect").Attributes["hc_gained"]);
        Assert.False(screen.activeSelf);

        fb.Login();
        Assert.True(screen.activeSelf);
        Assert.Equal(new[] { "Bob", "Cid", "Dee", "" }, items.Select(i => i.friendName.text));
        Assert.Equal("https://graph.example/12/picture", items[1].friendImg.texture.name);
        Assert.Null(items[3].friendImg.texture);
        Scene.NoExceptions();
    }

    [Fact]
    public void TheFacebookRewardsCheckGivesEachRewardOnlyWhenSignedInToPlayFabAndTheServerSaysOK()
    {
        string status = "CLAIMED";
        int calls = 0;
        PlayFabClientAPI.RegisterCloudScript("checkFbRewards", r => { calls++; return new Dictionary<string, string> { { "status", status } }; });
        FB.SetLocalUser("10", "Ann");
        Engine.BuildScene(AddManagers);
        Engine.Step();
        PlayerProfile p = MyProfile.Instance.profile;
        ulong diamond = p.diamond, money = p.money;

        fb.Login();
        Assert.Equal(0, calls);
        PlayFabClientAPI.ClientLoggedIn = true;
        fb.Logout();
        fb.Login();
        Assert.Equal(1, calls);
        Assert.Equal(diamond, (ulong)p.diamond);

        status = "OK";
        fb.Logout();
        fb.Login();
        Assert.Equal(diamond + 10, (ulong)p.diamond);
        Assert.Equal(money + 500, (ulong)p.money);
        Scene.NoExceptions();
    }

    [Fact]
    public void AfterLogoutAnotherAccountSignsInWithOnlyItsOwnFriends()
    {
        FB.SetLocalUser("10", "Ann", ("11", "Bob"));
        Engine.BuildScene(AddManagers);
        fb.Login();
        fb.Logout();
        Assert.False(FB.IsLoggedIn);
        fb.Logout();

        FB.SetLocalUser("20", "Eve", ("21", "Fay"));
        fb.Login();
        Assert.Equal("Eve", fb.UserName);
        Assert.Equal(new[] { "21" }, FacebookMgr.Friends.Select(f => (string)((Dictionary<string, object>)f)["id"]));
        Scene.NoExceptions();
    }

    [Fact]
    public void AnAppInviteFillsTheTankAndHidesTheRefillBadgeUntilTheNextDay()
    {
        FB.SetLocalUser("10", "Ann");
        GameObject refill = null;
        Engine.BuildScene(() =>
        {
            AddManagers();
            var invite = Scene.Add<UIFacebookButtonInvite>("Invite");
            refill = new GameObject("Refill");
            invite.Set("refillGO", refill);
        });
        Engine.Step();
        Assert.True(refill.activeSelf);
        PlayerProfile p = MyProfile.Instance.profile;
        p.fuel = 1;

        fb.OnAppInvite();
        Assert.Equal("https://fb.me/APP_LINK_ID", FB.Mobile.AppInvites[0].ToString());
        Assert.Equal((int)p.fuelMax, (int)p.fuel);
        Engine.Step();
        Assert.False(refill.activeSelf);

        // A second invite within the cooldown fills nothing.
        p.fuel = 1;
        fb.Login();
        fb.OnAppInvite();
        Assert.Equal(new Uri(FB.AppLinkUrl), FB.Mobile.AppInvites[1]);
        Assert.Equal(1, (int)p.fuel);
        Scene.NoExceptions();
    }

    [Fact]
    public void TheProfilePictureShowsTheUsersPictureAgainAfterTheMenuReloads()
    {
        FB.SetLocalUser("10", "Ann");
        SceneManager.sceneBuilder = name => Scene.Add<FacebookProfilePicture>("Picture");
        Engine.BuildScene(() =>
        {
            AddManagers();
            Scene.Add<FacebookProfilePicture>("Picture");
        });
        fb.Login();
        Engine.Step();
        Assert.Same(fb.ProfilePic, UnityEngine.Object.FindObjectOfType<RawImage>().texture);

        SceneManager.LoadScene(2);
        Engine.Step();
        Engine.Step();
        Assert.Same(fb.ProfilePic, UnityEngine.Object.FindObjectOfType<RawImage>().texture);
        Scene.NoExceptions();
    }

    // The link popup as the menu holds it, with the UI manager's waiting overlay and the mini popup.
    UILinkAccount BuildLinkPopup(out Button top, out Button down, out Text desc, out InputField input, out GameObject overlay, out GameObject mini)
    {
        UILinkAccount link = null;
        Button t = null, d = null;
        Text dt = null;
        InputField i = null;
        GameObject o = null, m = null;
        Engine.BuildScene(() =>
        {
            AddManagers();
            o = new GameObject("Waiting");
            Scene.Add<UIManager>("UI").Set("screens", new UIScreenInfo[0]).Set("waitingOverlay", o);
            m = new GameObject("Mini");
            Scene.Add<Text>("Label", m.transform);
            Scene.Add<UIPopupManager>("Popups").Set("popupMini", m);
            link = Scene.Add<UILinkAccount>("LinkAccount");
            t = WithText<Button>("Top", link.transform);
            d = WithText<Button>("Down", link.transform);
            dt = Scene.Add<Text>("Desc", link.transform);
            i = Scene.Add<InputField>("Input", link.transform);
            link.Set("topButton", t).Set("downButton", d).Set("descText", dt).Set("inputText", i).Set("secondaryDescText", new GameObject("Hint"));
        });
        top = t; down = d; desc = dt; input = i; overlay = o; mini = m;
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
        UILinkAccount link = BuildLinkPopup(out Button top, out Button down, out Text desc, out _, out GameObject overlay, out _);
        Engine.Step();
        top.onClick.Invoke();
        Assert.Equal("Sign in with Google+ on your Android device first.", desc.text);
        down.onClick.Invoke();
        Assert.False(link.gameObject.activeSelf);

        fb.Login();
        link.gameObject.SetActive(true);
        top.onClick.Invoke();
        Engine.Step();
        Assert.Null(MyProfile.customLinkId);
        Assert.False(overlay.activeSelf);

        answer = "OK";
        top.onClick.Invoke();
        Engine.Step();
        Assert.True(Utils.ValidateCustomId(registered));
        Assert.Equal(registered, MyProfile.customLinkId);
        Assert.Equal("Your code: " + registered + "\nEnter it on your new device.", desc.text);
        Assert.False(overlay.activeSelf);
        link.gameObject.SetActive(false);
        link.gameObject.SetActive(true);
        top.onClick.Invoke();
        Assert.Equal(2, calls);
        Assert.Contains(registered, desc.text);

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
        BuildLinkPopup(out _, out Button down, out Text desc, out InputField input, out _, out GameObject mini);
        Engine.Step();
        PlayerProfile p = MyProfile.Instance.profile;
        p.name = "Veteran";
        old = JsonNode.Parse(JsonSerializer.Serialize(p.ToData(), TitleData.jsonOptions));
        p.name = "Newcomer";
        fb.Login();
        down.onClick.Invoke();
        Assert.True(input.gameObject.activeSelf);
        Assert.Equal("Enter the code shown on your old device.", desc.text);

        foreach (string code in new[] { "", "ABCD-EFG", "ABCDEFGHJ", "ABCD-EFGO" })
        {
            input.text = code;
            down.onClick.Invoke();
            Assert.True(mini.activeSelf);
            Assert.Null(asked);
        }
        Engine.Run(2.1f);
        Assert.False(mini.activeSelf);

        input.text = " abcd-efgh ";
        down.onClick.Invoke();
        Assert.Equal("ABCD-EFGH", asked);
        Assert.Equal("Veteran", MyProfile.Instance.profile.name);
        Assert.False(MyProfile.Instance.canLinkWithOther);
        Scene.NoExceptions();
    }

    [Fact]
    public void TheSdkStartsBothTrackersAndTheGamesEventsReachThem()
    {
        DravaRioSDK.SetPlayerKnownProperty(PlayerProperties.KnownProperties.InGameName, "Ann");
        Engine.BuildScene(AddManagers);
        Engine.Step();
        CustomEvent start = AwsEvent("app.start");
        Assert.Equal(sdk.Tpdid, start.Attributes["player_id"]);
        Assert.Equal("Android", start.Attributes["platform"]);
        Assert.Equal("Ann", start.Attributes["ingame_name"]);
        Assert.True(start.Attributes.ContainsKey("registration_duration"));
        Assert.Equal(7, SwrveComponent.Instance.AppId);
        Assert.Equal(sdk.Tpdid, Swrve.UserId);
        Assert.Contains(Swrve.UserUpdates, u => u.TryGetValue("ingame_name", out string n) && n == "Ann");
        Assert.Equal(sdk.Tpdid, Swrve.NamedEvents.Single(e => e.name == "app.start").payload["tpdid"]);

        MyAnalytics.TrackFtueInGame(4, "kill_first_npc");
        MyAnalytics.TrackIAPStoreOpen("results_vip");
        MyAnalytics.TrackMatchMakingQuit(new EventParamsMatchmakingQuit { battle_type = "team", reason = "cancel" });
        Assert.Equal("4", AwsEvent("ftue.step").Attributes["step_id"]);
        Assert.Equal("results_vip", AwsEvent("iap.storeopen").Attributes["store_source"]);
        Assert.Equal("cancel", AwsEvent("matchmaking.quit").Attributes["reason"]);
        Assert.Equal(new[] { "ftue.step", "iap.storeopen", "matchmaking.quit" }, Swrve.NamedEvents.Skip(1).Select(e => e.name));
        Assert.Equal(sdk.Tpdid, Swrve.NamedEvents[1].payload["tpdid"]);

        Engine.Pause(true);
        Assert.False(Aws.SessionActive);
        Engine.Pause(false);
        Assert.True(Aws.SessionActive);
        Scene.NoExceptions();
    }

    [Fact]
    public void TheSwrveTrackerRecordsSpendingAsPurchasesAndIapsWithTheirRewards()
    {
        Engine.BuildScene(AddManagers);
        Engine.Step();
        var swrve = new SwrveTracker();
        swrve.TrackGameCurrencyChange(new List<EconomyWrapper>
        {
            EconomyWrapper.CreateHardCurrency("diamond", -50),
            EconomyWrapper.CreateSoftCurrency("money", 300)
        }, new Dictionary<string, string> { { "product_id", "tank_2" } });
        Assert.Equal(("tank_2", "diamond", 50, 1), Assert.Single(Swrve.Purchases));
        Assert.Equal(("money", 300d), Assert.Single(Swrve.CurrenciesGiven));

        var rewards = new List<EconomyWrapper> { EconomyWrapper.CreateHardCurrency("diamond", 100) };
        swrve.TrackIAP(DravaRioSDK.IapTrackingTypes.PurchaseFailed, 4.99, "USD", "pack", null, "t0", new Dictionary<string, string>(), rewards);
        swrve.TrackIAP(DravaRioSDK.IapTrackingTypes.Success, 4.99, "USD", "pack", null, "t1", new Dictionary<string, string>(), rewards);
        swrve.TrackIAP(DravaRioSDK.IapTrackingTypes.SuccessAutoDetermineTestMode, 4.99, "USD", "pack", "{\"json\":\"{}\",\"signature\":\"sig\"}", "t2", new Dictionary<string, string>());
        Assert.Equal(2, Swrve.Iaps.Count);
        Assert.Equal(100, Swrve.Iaps[0].rewards.currencies["diamond"]);
        Assert.Equal(("{}", "sig"), (Swrve.Iaps[1].purchaseData, Swrve.Iaps[1].signature));
        Scene.NoExceptions();
    }

    [Fact]
    public void TheAwsTrackerAddsTheEconomyToRewardsAndRecordsPurchasesAndPush()
    {
        Engine.BuildScene(AddManagers);
        Engine.Step();
        var aws = new AWSTracker(sdk.gameObject);
        aws.TrackClaimedReward(new List<EconomyWrapper>
        {
            EconomyWrapper.CreateHardCurrency("diamond", 5),
            EconomyWrapper.CreateItem("crate", 2)
        }, new Dictionary<string, string>());
        CustomEvent reward = AwsEvent("reward.claimed");
        Assert.Equal(("5", "0", "{\"crate\":\"2\"}"), (reward.Attributes["hc_gained"], reward.Attributes["sc_gained"], reward.Attributes["items_gained"]));

        aws.TrackIAP(DravaRioSDK.IapTrackingTypes.Success, 4.99, "USD", "pack", null, "t1", new Dictionary<string, string>());
        var sale = (MonetizationEvent)Aws.RecordedEvents.Last();
        Assert.Equal(("pack", 4.99, "USD", "t1"), (sale.ProductId, sale.ItemPrice.Value, sale.Currency, sale.TransactionId));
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
        Application.systemLanguage = SystemLanguage.Unknown;
        Assert.Equal("EN", LanguageHelper.Get2LetterISOCodeFromSystemLanguage());
        Application.systemLanguage = SystemLanguage.English;
    }
}
