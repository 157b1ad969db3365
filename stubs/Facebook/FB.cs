// Stand-in for the Facebook SDK for Unity (namespace Facebook.Unity): FB signs in a local user set by the host and answers the Graph API from it.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod
    {
        GET,
        POST,
        DELETE
    }

    public static class FB
    {
        const string PictureHost = "https://graph.example/";

        static string localUserId;
        static string localFirstName;
        static (string id, string firstName)[] localFriends = new (string, string)[0];

        /// <summary>Host extra: the links shared through ShareLink.</summary>
        public static readonly List<Uri> SharedLinks = new List<Uri>();
        /// <summary>Host extra: the app link GetAppLink answers.</summary>
        public static string AppLinkUrl = "https://fb.me/app";
        /// <summary>Host extra: ids of the friends who play the game (/me/friends lists them, /me/invitable_friends the others).</summary>
        public static readonly HashSet<string> AppUsers = new HashSet<string>();
        /// <summary>Host extra: Graph paths that answer with no "data" entry.</summary>
        public static readonly HashSet<string> AnswersWithoutData = new HashSet<string>();

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

        /// <summary>Host extra: the user that LogInWithReadPermissions signs in (null: the login is cancelled).</summary>
        public static void SetLocalUser(string userId, string firstName, params (string id, string firstName)[] friends)
        {
            localUserId = userId;
            localFirstName = firstName;
            localFriends = friends ?? new (string, string)[0];
        }

        /// <summary>Host extra: back to a fresh, uninitialised SDK with no user and no records.</summary>
        public static void Reset()
        {
            SetLocalUser(null, null);
            IsInitialized = false;
            AccessToken.CurrentAccessToken = null;
            SharedLinks.Clear();
            AppUsers.Clear();
            AnswersWithoutData.Clear();
            Mobile.AppInvites.Clear();
            Mobile.InviteCompleted = true;
        }

        // As the SDK, Init answers on a later frame, from an object of its own.
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            var go = new GameObject("FacebookInit");
            UnityEngine.Object.DontDestroyOnLoad(go);
            go.AddComponent<InitAnswer>().onInitComplete = onInitComplete;
        }

        sealed class InitAnswer : MonoBehaviour
        {
            internal InitDelegate onInitComplete;

            void Start()
            {
                IsInitialized = true;
                Destroy(gameObject);
                if (onInitComplete != null) onInitComplete();
            }
        }

        // App events go to no one here.
        public static void ActivateApp() { }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            FacebookResult result;
            if (string.IsNullOrEmpty(localUserId))
            {
                result = FacebookResult.Cancel();
            }
            else
            {
                var perms = new List<string>(permissions ?? new string[0]);
                AccessToken.CurrentAccessToken = new AccessToken(localUserId, perms);
                result = FacebookResult.Of(new Dictionary<string, object>
                {
                    { "user_id", localUserId },
                    { "access_token", "token-" + localUserId },
                    { "permissions", string.Join(",", perms) }
                });
            }
            if (callback != null) callback(result);
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
        }

        public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null,
            FacebookDelegate<IShareResult> callback = null)
        {
            // A signed-in user's share answers its post id; without a sign-in the dialog shares with no id.
            SharedLinks.Add(contentURL);
            var answer = new Dictionary<string, object>();
            if (IsLoggedIn) answer["postId"] = AccessToken.CurrentAccessToken.UserId + "_" + SharedLinks.Count;
            if (callback != null) callback(FacebookResult.Of(answer));
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, IDictionary<string, string> formData = null)
        {
            if (callback != null) callback(Graph(query));
        }

        public static void GetAppLink(FacebookDelegate<IAppLinkResult> callback)
        {
            if (callback != null) callback(FacebookResult.Of(new Dictionary<string, object> { { "url", AppLinkUrl } }));
        }

        static FacebookResult Graph(string query)
        {
            if (query != null && query.StartsWith(PictureHost))
            {
                var image = FacebookResult.Of(new Dictionary<string, object>());
                image.Texture = new Texture2D(128, 128) { name = query };
                return image;
            }
            if (!IsLoggedIn) return FacebookResult.Fail("An active access token must be used to query information about the current user.");
            string path = query ?? string.Empty;
            int q = path.IndexOf('?');
            if (q >= 0) path = path.Substring(0, q);
            if (path == "/me")
            {
                return FacebookResult.Of(User(localUserId, localFirstName));
            }
            if (AnswersWithoutData.Contains(path)) return FacebookResult.Of(new Dictionary<string, object>());
            if (path == "/me/friends" || path == "/me/invitable_friends")
            {
                var data = new List<object>();
                bool invitable = path.EndsWith("invitable_friends");
                foreach (var friend in localFriends)
                    if (AppUsers.Contains(friend.id) != invitable) data.Add(User(friend.id, friend.firstName));
                return FacebookResult.Of(new Dictionary<string, object> { { "data", data } });
            }
            return FacebookResult.Fail("Unsupported get request: " + query);
        }

        static Dictionary<string, object> User(string id, string firstName)
        {
            return new Dictionary<string, object>
            {
                { "id", id },
                { "first_name", firstName },
                { "picture", new Dictionary<string, object> { { "data", new Dictionary<string, object> { { "url", PictureHost + id + "/picture" } } } } }
            };
        }

        public static class Mobile
        {
            /// <summary>Host extra: the app links invitations were sent for.</summary>
            public static readonly List<Uri> AppInvites = new List<Uri>();
            /// <summary>Host extra: whether the invite dialog answers as completed (false: closed without sending).</summary>
            public static bool InviteCompleted = true;

            public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl = null, FacebookDelegate<IAppInviteResult> callback = null)
            {
                AppInvites.Add(appLinkUrl);
                if (callback != null) callback(FacebookResult.Of(new Dictionary<string, object> { { "didComplete", InviteCompleted } }));
            }
        }
    }
}
