using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A rank badge: icon and name of the rank (index = rank - 1), greyed when locked, and the xp.
/// </summary>
public class UIRankIcon : MonoBehaviour
{
    [Header("Rank Icon")]
    [SerializeField]
    private Image icon;
    [SerializeField]
    private Text nameText;
    [SerializeField]
    private Text xpText;
    [SerializeField]
    private Color lockedColor = new Color(0.3f, 0.3f, 0.3f);

    public void SetInfo(int rankIndex, bool locked, ulong xp)
    {
        icon.sprite = UISpriteManager.Instance.sprites.GetRank(rankIndex);
        icon.color = locked ? lockedColor : Color.white;
        // Same term as the level-up popup: rank 1 is "Rank/Rank00".
        nameText.text = I2.Loc.LocalizationManager.GetTermTranslation("Rank/Rank" + rankIndex.ToString("00"));
        xpText.text = xp.ToString("N0");
    }
}
