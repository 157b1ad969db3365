/*
 * Fills one medal view: SetInfo writes its arguments straight into the assigned Image and Text
 * fields.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A division medal: icon, caption, division name and number.
/// </summary>
public class UIMedalItem : MonoBehaviour
{
    [Header("Medal Item")]
    [SerializeField]
    private Image icon;
    [SerializeField]
    private Text infoText;
    [SerializeField]
    private Text nameText;
    [SerializeField]
    private Text numberText;

    public void SetInfo(Sprite iconSprite, string text, string name, int division)
    {
        icon.sprite = iconSprite;
        infoText.text = text;
        nameText.text = name;
        // Division 0 shows "I", 9 shows "X", and 12 shows "13" in digits.
        numberText.text = Utils.GetDivisionNumberText(division);
    }
}
