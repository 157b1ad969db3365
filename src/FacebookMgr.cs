using UnityEngine;
using System;
using System.Collections.Generic;
using Facebook.Unity;
using PlayFab.ClientModels;
using PlayFab;

#if UNITY_ANDROID
public class FacebookMgr : MonoBehaviour
{
    public static Dictionary<string, Texture> FriendImages = new Dictionary<string, Texture>();
    public static List<object> InvitableFriends = new List<object>();
    public static bool GotInvitableFriends = false;

    [Header("Debug")]
    [SerializeField] private bool debug;

    private string userName;
    private Texture profilePic;
    private string appLinkURL;

    public static List<object> Friends;
    private System.Uri[] imagesSmall = new System.Uri[]
    {
        new System.Uri("https://images.example/mw_fb_share/mw_facebook_img01_small.jpg"),
        new System.Uri("https://images.example/mw_fb_share/mw_facebook_img02_small.jpg"),
        new System.Uri("https://images.example/mw_fb_share/mw_facebook_img03_small.jpg"),
        new System.Uri("https://images.example/mw_fb_share/mw_facebook_img04_small.jpg")
    };
    private System.Uri[] imagesLarge = new System.Uri[]
    {
        new System.Uri("https://images.example/mw_fb_share/mw_facebook_img01_large.jpg"),
        new System.Uri("https://images.example/mw_fb_share/mw_facebook_img02_large.jpg"),
        new System.Uri("https://images.example/mw_fb_share/mw_facebook_img03_large.jpg"),
        new System.Uri("https://images.example/mw_fb_share/mw_facebook_img04_large.jpg")
    };

    public static FacebookMgr Instance = null;
    public string UserName { get { return userName; } }
    public Texture ProfilePic { get { return profilePic; } }

    void Awake()
    {
        //check here to avoid double versions.
        if (Instance == null)
            Instance = this;
        else
        {
            DestroyImmediate(gameObject);
            return;
        }

        //init
        DontDestroyOnLoad(gameObject);
        Instance = this;
        if (!FB.IsInitialized)
        {
            if (debug) Debug.Log("FacebookMgr Awake> Init");
            FB.Init(FBInitCallback, OnHideUnity);
        }
    }

    public void Login()
    {
        if (!FB.IsInitialized)
        {
            if (debug) Debug.Log("FB not initialized yet.");
            return;
        }
        else if (FB.IsLoggedIn)
        {
            if (UIManager.Instance)
                UIManager.Instance.ShowScreen(ScreenType.Facebook);
            return;
        }
        if (debug) Debug.Log("FacebookMgr> Login");
        var perms = new List<string>() { "public_profile", "email", "user_friends" };
        FB.LogInWithReadPermissions(perms, FBAuthCallback);
    }

    public void Logout()
    {
        if (!FB.IsInitialized)
        {
            if (debug) Debug.Log("FB not initialized yet.");
            return;
        }
        else if (!FB.IsLoggedIn)
        {
            if (debug) Debug.Log("already logged out");
            return;
        }
        if (debug) Debug.Log("Logging out...");
        FB.LogOut();
    }

    /*
     * A Facebook URL that users are directed to in order to share.
     */
    public void ShareLink()
    {
        System.Uri contentURL = new System.Uri("http://game.example");
        string contentTitle = "Massive Warfare";
        string contentDescription = I2.Loc.LocalizationManager.GetTermTranslation("Facebook/Share");
        FB.ShareLink(contentURL, contentTitle, contentDescription, GetImgUri(), FBShareCallback);
    }

    public void OnInviteFriend()
    {
        if (debug) Debug.Log("TODO: invite friend");
    }

    /*
     * Use Facebook App Invites to promote your mobile app.
     */
    public void OnAppInvite()
    {
        //fall back to a fixed url when no app link is ready
        if (!string.IsNullOrEmpty(appLinkURL))
            FB.Mobile.AppInvite(new System.Uri(appLinkURL), GetImgUri(), FBAppInviteCallback);
        else
            FB.Mobile.AppInvite(new System.Uri("https://fb.me/APP_LINK_ID"), GetImgUri(), FBAppInviteCallback);
    }

    System.Uri GetImgUri()
    {
        return imagesSmall[UnityEngine.Random.Range(0, imagesSmall.Length)];
    }

    private void OnHideUnity(bool isGameShown)
    {
        if (!isGameShown)
            Time.timeScale = 0;
        else
            Time.timeScale = 1;
    }

    void GetPlayerInfo()
    {
        var query = "/me?fields=id,first_name,picture.width(120).height(120)";
        FB.API(query, HttpMethod.GET, FBGetPlayerInfoCallback);
    }

    void GetFriends()
    {
        //get a max of 100 friends
        var query = "/me/friends?fields=id,first_name,picture.width(128).height(128)&limit=100";
        FB.API(query, HttpMethod.GET, FBGetFriendsCallback);
    }

    void GetInvitableFriends()
    {
        var query = "/me/invitable_friends?fields=id,first_name,picture.width(128).height(128)&limit=100";
        FB.API(query, HttpMethod.GET, FBGetInvitableFriendsCallback);
    }

    void GetAppLink()
    {
        FB.GetAppLink(callback: FBGetAppLinkCallback);
    }

    void CacheFriends(List<object> newFriends)
    {
        if (Friends != null && Friends.Count > 0)
        {
            Friends.AddRange(newFriends); //combine lists
        }
        else
        {
            Friends = newFriends;
        }
    }

    void CheckRewards()
    {
        //check rewards only if player is already logged in
        if (PlayFabClientAPI.IsClientLoggedIn())
        {
            var request = new ExecuteCloudScriptRequest();
            request.FunctionName = "checkFbRewards";
            MyProfile.SetCloudScriptRevision(ref request);
            PlayFabClientAPI.ExecuteCloudScript(request, (resp) =>
            {
                if (resp.FunctionResult != null)
                {
                    var response = JsonUtility.FromJson<SimpleResponse>(resp.FunctionResult.ToString());
                    if (response.status == "OK")
                    {
                        //alert player with an awesome Reward Popup
                        if (MyProfile.Instance != null && MyProfile.Instance.profile != null && TitleData.facebookRewards != null)
                        {
                            var reward_text = I2.Loc.LocalizationManager.GetTermTranslation("FacebookReward");

                            for (var i = 0; i < TitleData.facebookRewards.Length; i++)
                            {
                                switch (TitleData.facebookRewards[i].reward)
                                {
                                    case RewardType.Diamonds:
                                        if (UIRewardPopup.Instance)
                                        {
                                            UIRewardPopup.Push(RewardType.Diamonds, reward_text + " +" + TitleData.facebookRewards[i].amount.ToString("N0") + " " + I2.Loc.LocalizationManager.GetTermTranslation("Diamond"));
                                        }
                                        MyProfile.Instance.profile.diamond = (ulong)MyProfile.Instance.profile.diamond + (ulong)TitleData.facebookRewards[i].amount;
                                        if (UITopBar.Instance)
                                        {
                                            UITopBar.Instance.UpdateInfo();
                                        }
                                        if (UIManager.Instance)
                                        {
                                            UIManager.Instance.ShowRewardPopup();
                                        }
                                        break;
                                    case RewardType.Money:
                                        if (UIRewardPopup.Instance)
                                        {
                                            UIRewardPopup.Push(RewardType.Money, reward_text + " +" + TitleData.facebookRewards[i].amount.ToString("N0") + " " + I2.Loc.LocalizationManager.GetTermTranslation("Cash"));
                                        }
                                        MyProfile.Instance.profile.money = (ulong)MyProfile.Instance.profile.money + (ulong)TitleData.facebookRewards[i].amount;
                                        if (UITopBar.Instance)
                                        {
                                            UITopBar.Instance.UpdateInfo();
                                        }
                                        if (UIManager.Instance)
                                        {
                                            UIManager.Instance.ShowRewardPopup();
                                        }
                                        break;
                                }
                            }
                        }
                    }
                }
            },
            (error) =>
            {
                Debug.LogError("CheckRewards Error: " + error.ErrorMessage);
            });
        }
    }

    #region FB.Init() Callbacks

    /*
     * Callback when facebook sdk is ready to be used.
     */
    private void FBInitCallback()
    {
        if (debug) Debug.Log("FBInitCallback");
        if (FB.IsInitialized)
        {
            if (!Application.isEditor)
            {
                //mark this app as launched, when the app is not active
                FB.ActivateApp();
            }
            //tilting, tag iOS/Android FBconnect
            if (FB.IsLoggedIn)
            {
                if (!string.IsNullOrEmpty(AccessToken.CurrentAccessToken.UserId))
                    DravaRio.DravaRioSDK.SetPlayerKnownProperty(DravaRio.PlayerProperties.KnownProperties.FacebookId, AccessToken.CurrentAccessToken.UserId);

                CheckRewards();
                GetPlayerInfo();
                Friends = null;
                GetFriends();
                GetInvitableFriends();
                GetAppLink();
            }
        }
        else
        {
            if (debug) Debug.Log("Failed to Initialize the Facebook SDK");
        }
    }

    /*
     * Callback for handling player auth
     */
    private void FBAuthCallback(ILoginResult result)
    {
        if (result.Error != null)
        {
            Debug.LogError("AuthCallback Error: " + result.Error);
        }
        else if (result.Cancelled)
        {
            if (debug) Debug.Log("AuthCallback Cancelled.");
        }
        else if (FB.IsLoggedIn)
        {
            var token = AccessToken.CurrentAccessToken;
            if (debug)
            {
                Debug.Log("FB is logged in");
                Debug.Log("userId: " + token.UserId);
                foreach (var permission in token.Permissions)
                {
                    Debug.Log("permission: " + permission);
                }
            }
            MyAnalytics.TrackConnect(DravaRio.DravaRioSDK.ConnectedNetworks.Facebook);
            FBInitCallback();
        }
        else if (debug) Debug.Log("FB is not logged in");
    }

    /*
     * Callback for when the share dialog completes.
     * @param IShareResult
     */
    private void FBShareCallback(IShareResult result)
    {
        if (result.Error != null)
        {
            Debug.LogError("ShareLink Error: " + result.Error);
            return;
        }
        if (result.Cancelled)
        {
            if (debug) Debug.Log("ShareLink Cancelled");
            return;
        }
        if (!string.IsNullOrEmpty(result.PostId))
        {
            if (debug) Debug.Log("ShareLink success! PostId:" + result.PostId);
        }
        else if (debug) Debug.Log("ShareLink success! (without postId)");
    }

    void FBGetPlayerInfoCallback(IGraphResult result)
    {
        if (result.Error != null)
        {
            Debug.LogError("GetPlayerInfo Error: " + result.Error);
            return;
        }
        if (result.Cancelled)
        {
            if (debug) Debug.Log("GetPlayerInfo Cancelled");
            return;
        }
        if (debug) Debug.Log("GetPlayerInfo success! " + result.RawResult);

        // Name of User
        if (Facebook.Unity.Utilities.TryGetValue(result.ResultDictionary, "first_name", out userName))
        {
            if (debug) Debug.Log("GetPlayerInfo success, Username: " + userName);
        }
        else if (debug) Debug.Log("GetPlayerInfo success, empty 'first_name'");
        // Profile Pic of User
        var url = GraphUtil.DeserializePictureURL(result.ResultDictionary);
        GraphUtil.LoadImgFromURL(url, ((Texture pictureTexture) =>
        {
            if (pictureTexture != null)
            {
                profilePic = pictureTexture;
            }
        }));
    }

    /*
     * Callback for friends data via Graph API
     * @param IGraphResult
     */
    private void FBGetFriendsCallback(IGraphResult result)
    {
        if (result.Error != null)
        {
            Debug.LogError("GetFriends Error: " + result.Error);
            return;
        }
        if (result.Cancelled)
        {
            if (debug) Debug.Log("GetFriends Cancelled");
            return;
        }
        if (debug) Debug.Log("GetFriends success! " + result.RawResult);

        object obj;
        if (result.ResultDictionary.TryGetValue("data", out obj))
        {
            var friends = (List<object>)obj;
            CacheFriends(friends);
        }
    }

    /*
     * Callback for invitable friends data via Graph API
     * @param IGraphResult
     */
    private void FBGetInvitableFriendsCallback(IGraphResult result)
    {
        if (result.Error != null)
        {
            Debug.LogError("GetInvitableFriends Error: " + result.Error);
            return;
        }
        if (result.Cancelled)
        {
            if (debug) Debug.Log("GetInvitableFriends Cancelled");
            return;
        }
        if (debug) Debug.Log("GetInvitableFriends success! " + result.RawResult);

        object obj;
        if (result.ResultDictionary.TryGetValue("data", out obj))
        {
            var friends = (List<object>)obj;
            CacheFriends(friends);
        }
        if (Friends != null && Friends.Count > 0) GotInvitableFriends = true;
    }

    /*
    * Callback for AppInvite
    */
    private void FBAppInviteCallback(IAppInviteResult result)
    {
        if (result.Error != null)
        {
            Debug.LogError("AppInvite Error: " + result.Error);
            return;
        }
        if (result.Cancelled)
        {
            if (debug) Debug.Log("AppInvite Cancelled");
            return;
        }
        if (debug) Debug.Log("AppInvite success! " + result.RawResult);

        object didComplete = false;
        if (result.ResultDictionary.TryGetValue("didComplete", out didComplete) && true.Equals(didComplete))
        {
            if (debug) Debug.Log("didComplete=" + didComplete);
            SoundManager.Instance.Play(SoundName.fill_fuel, 0);
            MyProfile.Instance.AddFuel(true);
        }
    }

    void FBGetAppLinkCallback(IAppLinkResult result)
    {
        if (result.Error != null)
        {
            Debug.LogError("GetAppLink Error: " + result.Error);
            return;
        }
        if (result.Cancelled)
        {
            if (debug) Debug.Log("GetAppLink Cancelled");
            return;
        }

        appLinkURL = result.Url;
        if (debug) Debug.Log("GetAppLink success! " + result.RawResult);
        if (debug) Debug.Log("appLinkURL: " + appLinkURL);
        if (debug && string.IsNullOrEmpty(appLinkURL)) Debug.Log("empty appLink :(");
    }
    #endregion
}
#endif
