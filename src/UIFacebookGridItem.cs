using UnityEngine;
using UnityEngine.UI;

#if UNITY_ANDROID
public class UIFacebookGridItem : MonoBehaviour
{
    public Text friendName;
    public RawImage friendImg;
}
#endif
