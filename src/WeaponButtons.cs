using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The HUD weapon buttons: cool-down bars and icons of both weapons, the switch button (read and
/// cleared by WeaponsController) and the offensive super-weapon button, which opens the airstrike
/// view for the profile's offensive tech and then waits out that tech's cool-down.
/// </summary>
public class WeaponButtons : MonoBehaviour
{
    public static WeaponButtons Instance;

    public CoolDownBar primaryCoolDownBar;
    public CoolDownBar secondayCoolDownBar;
    [SerializeField] private Image primaryIcon;
    [SerializeField] private Image secondaryIcon;
    [SerializeField] private Button switchBtn;
    public Button offensiveBtn;

    [HideInInspector] public bool shootOnChange;
    [HideInInspector] public bool changeWeapon;
    [HideInInspector] public bool defensiveBlock;

    void Awake()
    {
        Instance = this;
        if (switchBtn) switchBtn.onClick.AddListener(SwitchWeapon);
        if (offensiveBtn)
        {
            offensiveBtn.onClick.AddListener(LaunchOffensive);
            // The tutorial unlocks the super weapon at its own step.
            offensiveBtn.interactable = !NetworkManager.tutorial;
        }
    }

    void SwitchWeapon()
    {
        changeWeapon = true;
        SoundManager.Instance.Play(SoundName.changeWeapon);
        if (NetworkManager.tutorial) TutorialCanvas.Instance.StopStateHud(TutorialHudState.secondarySelect);
    }

    void LaunchOffensive()
    {
        if (!offensiveBtn.interactable || NetworkManager.matchOver) return;
        Tech tech = (Tech)(int)MyProfile.Instance.profile.activeOffensive;
        offensiveBtn.interactable = false;
        SoundManager.Instance.Play(SoundName.superweapon_tap);
        if (NetworkManager.tutorial) TutorialCanvas.Instance.StopStateHud(TutorialHudState.superWeaponSelect);
        AirStrikeCamera.Instance.Activate(PhotonNetwork.player.ID, tech);
        if (!NetworkManager.tutorial) Invoke("OffensiveReady", (uint)Catalog.Instance.GetTech((int)tech).coolDown);
    }

    void OffensiveReady()
    {
        RefreshSuperWeaponBtn(true);
    }

    public void SetWeaponButtons(WeaponType primary, WeaponType secondary)
    {
        if (primaryIcon) primaryIcon.sprite = UISpriteManager.Instance.sprites.GetWeapon(primary);
        if (secondaryIcon) secondaryIcon.sprite = UISpriteManager.Instance.sprites.GetWeapon(secondary);
    }

    /// <summary>After a revive: no pending switch and both weapons ready.</summary>
    public void Reset()
    {
        changeWeapon = false;
        primaryCoolDownBar.StopCoolDown();
        secondayCoolDownBar.StopCoolDown();
    }

    public void RefreshSuperWeaponBtn(bool on)
    {
        if (offensiveBtn) offensiveBtn.interactable = on;
    }

    public void InteractabledSwitch(bool on)
    {
        if (switchBtn) switchBtn.interactable = on;
    }
}
