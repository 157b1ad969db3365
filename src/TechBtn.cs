/*
 * Holds a tech button's parts; Disable sets its image back to the normal color.
 */
using UnityEngine;
using UnityEngine.UI;

public class TechBtn : MonoBehaviour
{
	[Header("Tech Btn")]
    public Text count;
    public Image icon;
    public Button btn;
    public CoolDownBar coolDown;
    public Image img;

    public void Disable()
    {
        img.color = ColorManager.Instance.normal;
    }
}
