using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Short hint popups: the mini popup shows a text at a position for some seconds.
/// </summary>
public class UIPopupManager : MonoBehaviour
{
    public static UIPopupManager Instance;

    [Header("Popup Manager")]
    [SerializeField]
    private GameObject popupMini;   // holds a Text

    void Awake()
    {
        Instance = this;
    }

    public void ShowPopupMini(string text, Vector3 pos, float seconds)
    {
        popupMini.GetComponentInChildren<Text>(true).text = text;
        popupMini.transform.position = pos;
        popupMini.SetActive(true);
        CancelInvoke("HidePopupMini");
        Invoke("HidePopupMini", seconds);
    }

    void HidePopupMini()
    {
        popupMini.SetActive(false);
    }
}
