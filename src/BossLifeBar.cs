/*
 * Shows a boss's name, weapon icon and health bar. Activate stores the maximum health that every
 * later UpdateBar divides by, so it has to run first.
 */
using UnityEngine;
using UnityEngine.UI;

public class BossLifeBar : MonoBehaviour
{
    [Header("Boss - LifeBar")]
    [SerializeField]
    private Text bossName;
	[SerializeField]
	private GameObject separator;
    [SerializeField]
    private Image bar;
    private int maxHp;

    public void Activate(string bName, int maxHp, int hp, WeaponType weapon)
    {
		separator.SetActive (false);
        bossName.text = bName;
        this.maxHp = maxHp;
        bossName.gameObject.SetActive(true);
        bossName.GetComponentInChildren<Image>().sprite = UISpriteManager.Instance.sprites.GetWeapon(weapon);
        bar.transform.parent.gameObject.SetActive(true);
        bar.color = ColorManager.Instance.redTeam;
        // The backing uses the red-team colour at half brightness; the multiplication also halves
        // alpha, so alpha is set back to 1.
        Color c = ColorManager.Instance.redTeam * .5f;
        c.a = 1;
        bar.transform.parent.GetComponent<Image>().color = c;
        UpdateBar(hp);
    }
    public void UpdateBar(int hp)
    {
        // For example, hp 250 of a maxHp of 1000 gives a fill of 0.25.
        bar.fillAmount = (float)hp / maxHp;
    }
}
