/*
 * Shows up to four timed power-up slots on the HUD, each a child object with an icon and a radial
 * fill image. AddPowerUp picks a slot for a player state, restarts its timer, swaps its icon
 * between buff and debuff versions and flashes a localized message. Update then drains each
 * visible slot's fill and hides the slot when its time runs out. The component disables itself
 * once no slot is visible, which also hides the message text, and AddPowerUp enables it again.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class PowerUpUI : MonoBehaviour
{
    public static PowerUpUI Instance = null;
    [Header("PowerUp UI")]
    [SerializeField]
    private Sprite[] normal;
    [SerializeField]
    private Sprite[] inverted;
    [SerializeField]
    private GlitchText glitchText;
    internal struct PUFiller
    {
        internal float timer;
        internal float maxTime;
        internal Image img;
        internal Image icon;
        internal GameObject go;
    }

    /// <summary>
    /// One entry per child slot, filled in Awake from the transform's children in order.
    /// </summary>
    private PUFiller[] imgs = new PUFiller[4];
    // Use this for initialization
    void Awake()
    {
        Instance = this;
        // Each child must hold the icon as its first child and the fill image as the first child
        // of its second child; every slot starts hidden.
        for (int i = 0; i < transform.childCount; i++)
        {
            imgs[i] = new PUFiller();
            imgs[i].go = transform.GetChild(i).gameObject;
            imgs[i].icon = imgs[i].go.transform.GetChild(0).GetComponent<Image>();
            imgs[i].img = imgs[i].go.transform.GetChild(1).GetChild(0).GetComponent<Image>();
            if (imgs[i].go.activeSelf)
            {
                imgs[i].go.SetActive(false);
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        bool hide = true;
        for (int i = 0; i < imgs.Length; i++)
        {
            if (imgs[i].go.activeSelf)
            {
                if (imgs[i].timer <= 0)
                {
                    imgs[i].go.SetActive(false);
                }
                // Fill is remaining time over full time, e.g. 6 s left of 10 s gives 0.6.
                imgs[i].img.fillAmount = imgs[i].timer / imgs[i].maxTime;
                imgs[i].timer -= Time.deltaTime;
                hide = false;
            }
        }
        // Disabling also runs OnDisable, which hides the message text.
        if (hide) this.enabled = false;
    }

    void OnDisable()
    {
        glitchText.gameObject.SetActive(false);
    }

    public void AddPowerUp(PlayerState p, float timeOverride)
    {
        this.enabled = true;
        // States not handled by the switch stay on slot 0.
        int index = 0;
        switch (p)
        {
            case PlayerState.damageMulti:
                index = 0;
                break;
            case PlayerState.playerSpeedMulti:
            case PlayerState.debuffRadiation:
                if (p == PlayerState.playerSpeedMulti)
                {
                    imgs[1].icon.sprite = normal[1];
                }
                else {
                    imgs[1].icon.sprite = inverted[1];
                }
                index = 1;
                break;
            case PlayerState.bulletDelayMulti:
            case PlayerState.empAffect:
                if (p == PlayerState.bulletDelayMulti)
                {
                    imgs[2].icon.sprite = normal[2];
                }
                else {
                    imgs[2].icon.sprite = inverted[2];
                }
                index = 2;
                break;
            case PlayerState.shieldMulti:
                index = 3;
                break;
        }
        ShowMsg(p);
        // Calling again for a slot that is already showing restarts it at the full new time rather
        // than adding to what is left.
        imgs[index].timer = timeOverride;
        imgs[index].maxTime = timeOverride;
        if (!imgs[index].go.activeSelf)
        {
            imgs[index].go.SetActive(true);
        }
    }

    public void HideAll()
    {
        // Zeroing the timers lets the next Update hide each visible slot.
        if (!this.enabled) return;
        for (int i = 0; i < imgs.Length; i++)
        {
            imgs[i].timer = 0;
        }
    }

    public void ShowMsg(PlayerState sta)
    {
        // The localization term is the state's enum name under Powerup/, e.g. Powerup/shieldMulti.
        glitchText.ShowText(LocalizationManager.GetTermTranslation("Powerup/" + sta.ToString()));
    }
}
