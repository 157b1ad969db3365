// Stand-in for the Facebook SDK for Unity (namespace Facebook.Unity): result interfaces, one result class, Utilities.TryGetValue.
using System.Collections.Generic;
using HSMiniJSON;
using UnityEngine;

namespace Facebook.Unity
{
    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
        string RawResult { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }

    /// <summary>
    /// Empty in this stub, whereas the SDK's login result also exposes the AccessToken the login
    /// produced.
    /// </summary>
    public interface ILoginResult : IResult { }

    /// <summary>
    /// The SDK's graph result also offers ResultList for array answers; this stub gives only
    /// Texture.
    /// </summary>
    public interface IGraphResult : IResult
    {
        Texture2D Texture { get; }
    }

    public interface IAppInviteResult : IResult { }

    public interface IShareResult : IResult
    {
        string PostId { get; }
    }

    public interface IAppLinkResult : IResult
    {
        string Url { get; }
    }

    /// <summary>One answer of the SDK: RawResult is JSON text, ResultDictionary its MiniJSON parse.</summary>
    public class FacebookResult : ILoginResult, IGraphResult, IAppInviteResult, IShareResult, IAppLinkResult
    {
        public string Error { get; private set; }
        public bool Cancelled { get; private set; }
        public string RawResult { get; private set; }
        public IDictionary<string, object> ResultDictionary { get; private set; }
        public Texture2D Texture { get; internal set; }

        public string PostId { get { return Read("postId"); } }
        public string Url { get { return Read("url"); } }

        internal static FacebookResult Of(Dictionary<string, object> answer)
        {
            string raw = Json.Serialize(answer);
            return new FacebookResult { RawResult = raw, ResultDictionary = (Dictionary<string, object>)Json.Deserialize(raw) };
        }

        internal static FacebookResult Cancel()
        {
            FacebookResult result = Of(new Dictionary<string, object> { { "cancelled", true } });
            result.Cancelled = true;
            return result;
        }

        internal static FacebookResult Fail(string error)
        {
            FacebookResult result = Of(new Dictionary<string, object> { { "error", error } });
            result.Error = error;
            return result;
        }

        string Read(string key)
        {
            string value;
            return Utilities.TryGetValue(ResultDictionary, key, out value) ? value : null;
        }
    }

    public static class Utilities
    {
        public static bool TryGetValue<T>(this IDictionary<string, object> dictionary, string key, out T value)
        {
            object obj;
            if (dictionary != null && dictionary.TryGetValue(key, out obj) && obj is T)
            {
                value = (T)obj;
                return true;
            }
            value = default(T);
            return false;
        }
    }
}
