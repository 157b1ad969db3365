using System;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;

/// <summary>Helpers for Facebook Graph answers: a user's picture URL, and loading that picture.</summary>
public static class GraphUtil
{
    /// <summary>Reads ["picture"]["data"]["url"] of a Graph user object; null when absent.</summary>
    public static string DeserializePictureURL(object userObject)
    {
        var user = userObject as IDictionary<string, object>;
        object picture, data, url;
        if (user == null || !user.TryGetValue("picture", out picture)) return null;
        var pictureDict = picture as IDictionary<string, object>;
        if (pictureDict == null || !pictureDict.TryGetValue("data", out data)) return null;
        var dataDict = data as IDictionary<string, object>;
        if (dataDict == null || !dataDict.TryGetValue("url", out url)) return null;
        return url as string;
    }

    /// <summary>Fetches the image through the Graph API; the callback gets null when it cannot be loaded.</summary>
    public static void LoadImgFromURL(string imgURL, Action<Texture> callback)
    {
        if (string.IsNullOrEmpty(imgURL))
        {
            callback(null);
            return;
        }
        FB.API(imgURL, HttpMethod.GET, result => callback(result.Error == null ? result.Texture : null));
    }
}
