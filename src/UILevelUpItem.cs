/*
 * Holds the text, raw image and image filled for one level-up row.
 */
using UnityEngine;
using UnityEngine.UI;

public class UILevelUpItem : MonoBehaviour
{
    [Header("UI Level Up Item")]
    public Text text;
    public RawImage rawImg;
    public Image img;
}
