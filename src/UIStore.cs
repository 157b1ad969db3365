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

    public void ShowScreen(StorePage page)
    {
        for (int i = 0; i < pages.Length; i++)
            pages[i].SetActive(i == (int)page);
    }
}
