using UnityEngine;

/// <summary>
/// The store screen's pages (indexed by StorePage); one is shown at a time.
/// </summary>
public class UIStore : MonoBehaviour
{
    public static UIStore Instance;

    [Header("Store")]
    [SerializeField]
    private GameObject[] pages;

    void Awake()
    {
        Instance = this;
    }

    void OnDisable()
    {
        // Closing the store lets the profile's queued actions run again, as the level-up popup's closing does.
        if (MyProfile.Instance.queueActionIsActive)
            MyProfile.Instance.queueActionIsActive = false;
    }

    public void ShowScreen(StorePage page)
    {
        for (int i = 0; i < pages.Length; i++)
            pages[i].SetActive(i == (int)page);
    }
}
