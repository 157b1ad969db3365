using UnityEngine;
using UnityEngine.UI;

#if UNITY_ANDROID
[RequireComponent(typeof(Button))]
public class UIFacebookButtonInvite : MonoBehaviour
{
    [SerializeField]
    GameObject refillGO;
    void Update()
    {
        if (MyProfile.Instance.CanInvite)
            refillGO.SetActive(true);
        else
            refillGO.SetActive(false);
    }
}
#endif
