using Facebook.Unity;
using System;
using System.Collections.Generic;
using UnityEngine;

#if UNITY_ANDROID
public class UIFacebookGrid : MonoBehaviour
{
    UIFacebookGridItem[] items;

    void Awake()
    {
        items = GetComponentsInChildren<UIFacebookGridItem>();
    }

    void OnEnable()
    {
        FillInItems();
    }

    public void CachedFriendsRedraw()
    {
        for (var i = 0; i < items.Length; i++)
        {
            if (i >= FacebookMgr.Friends.Count) break; //we have more grids than friends

            var friend = FacebookMgr.Friends[i] as Dictionary<string, object>;
            string friendId = friend["id"] as string;
            if (FacebookMgr.FriendImages.ContainsKey(friendId))
            {
                items[i].friendImg.texture = FacebookMgr.FriendImages[friendId];
            }
        }
    }

    void FillInItems()
    {
        if (!FacebookMgr.Instance || FacebookMgr.Friends == null)
            return;
        if (!FacebookMgr.GotInvitableFriends)
        {
            Debug.Log("still not got Invitable Friends. Try calling FillInItems on Update and add a done flag.");
            return;
        }

        //fill in here with the items available in FacebookMgr.Friends
        for (var i = 0; i < items.Length; i++)
        {
            if (i >= FacebookMgr.Friends.Count) break; //we have more grids than friends

            var friend = FacebookMgr.Friends[i] as Dictionary<string, object>;
            string friendName = friend["first_name"] as string;
            string friendId = friend["id"] as string;
            items[i].friendName.text = friendName;

            if (FacebookMgr.FriendImages.ContainsKey(friendId))
            {
                items[i].friendImg.texture = FacebookMgr.FriendImages[friendId];
            }
            else
            {
                var url = GraphUtil.DeserializePictureURL(friend);
                GraphUtil.LoadImgFromURL(url, ((UnityEngine.Texture pictureTexture) =>
                {
                    if (pictureTexture != null)
                    {
                        //cache this image
                        FacebookMgr.FriendImages[friendId] = pictureTexture;
                        //update our current images
                        CachedFriendsRedraw();
                    }
                }));
            }
        }
    }
}
#endif
