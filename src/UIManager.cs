using System.Collections;
using UnityEngine;

/// <summary>
/// The menu's screens. A full-screen screen replaces the others; any other is shown on top of the
/// current one.
/// </summary>
public class UIManager : MonoBehaviour
{
    public static UIManager Instance;

    [Header("UI Manager")]
    [SerializeField]
    private UIScreenInfo[] screens;
    [SerializeField]
    private GameObject waitingOverlay;

    void Awake()
    {
        Instance = this;
    }

    public void ShowScreen(ScreenType type)
    {
        bool fullScreen = true;
        for (int i = 0; i < screens.Length; i++)
        {
            if (screens[i].screenType == type)
                fullScreen = screens[i].isFullScreen;
        }
        for (int i = 0; i < screens.Length; i++)
        {
            if (screens[i].screenType == type)
                screens[i].screenGO.SetActive(true);
            else if (fullScreen)
                screens[i].screenGO.SetActive(false);
        }
        ShowRewardPopup();
    }

    /// <summary>
    /// Opens the reward popup when rewards are queued; it shows them one after another.
    /// </summary>
    public void ShowRewardPopup()
    {
        if (UIRewardPopup.Instance && UIRewardPopup.pending.Count > 0)
            UIRewardPopup.Instance.gameObject.SetActive(true);
    }

    /// <summary>
    /// Blocks the menu until the profile's current request clears MyProfile.waiting.
    /// </summary>
    public void ShowWaitingOverlay()
    {
        MyProfile.Instance.waiting = true;
        waitingOverlay.SetActive(true);
        StartCoroutine(HideWaitingOverlay());
    }

    IEnumerator HideWaitingOverlay()
    {
        while (MyProfile.Instance.waiting)
            yield return null;
        waitingOverlay.SetActive(false);
    }
}
