/*
 * Shows the profile's money and diamonds; OnEnable refreshes them whenever the bar appears, and
 * UpdateInfo can be called again through Instance after a change.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The menu's top bar with the player's money and diamonds.
/// </summary>
public class UITopBar : MonoBehaviour
{
    public static UITopBar Instance;

    [Header("Top Bar")]
    [SerializeField]
    private Text moneyText;
    [SerializeField]
    private Text diamondText;

    void Awake()
    {
        Instance = this;
    }

    void OnEnable()
    {
        UpdateInfo();
    }

    public void UpdateInfo()
    {
        // Before a profile loads, the texts keep their previous values.
        if (!MyProfile.Instance || MyProfile.Instance.profile == null)
            return;
        moneyText.text = ((ulong)MyProfile.Instance.profile.money).ToString("N0");
        diamondText.text = ((ulong)MyProfile.Instance.profile.diamond).ToString("N0");
    }
}
