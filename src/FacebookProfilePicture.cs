using UnityEngine;
using UnityEngine.UI;

#if UNITY_ANDROID
[RequireComponent(typeof(RawImage))]
public class FacebookProfilePicture : MonoBehaviour
{
    RawImage img;
    bool imgSet = false;

    void Awake()
    {
        img = GetComponent<RawImage>();
    }

    void Update()
    {
        if (!imgSet && FacebookMgr.Instance.ProfilePic != null)
        {
            img.texture = FacebookMgr.Instance.ProfilePic;
            imgSet = true;
        }
    }
}
#endif
