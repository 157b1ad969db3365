using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The HUD weapon buttons: cool-down bars and icons of both weapons, the switch button (read and
/// cleared by WeaponsController) and the tech buttons: the offensive one opens the airstrike view for
/// the profile's offensive tech, the defensive one launches its drone; each then waits out that tech's cool-down.
/// </summary>
public class WeaponButtons : MonoBehaviour
{
    public static WeaponButtons Instance;

    public CoolDownBar primaryCoolDownBar;
    public CoolDownBar secondayCoolDownBar;
    [SerializeField] private Image primaryIcon;
    [SerializeField] private Image secondaryIcon;
    [SerializeField] private Button switchBtn;
    public TechBtn offensiveBtn;
    public TechBtn defensiveBtn;

    [HideInInspector] public bool shootOnChange;
    [HideInInspector] public bool changeWeapon;
    [HideInInspector] public bool defensiveBlock;

    void Awake()
    {
        Instance = this;
        if (switchBtn) switchBtn.onClick.AddListener(SwitchWeapon);
        if (offensiveBtn)
        {
            offensiveBtn.btn.onClick.AddListener(LaunchOffensive);
            // The tutorial unlocks the super weapon at its own step.
            offensiveBtn.btn.interactable = !NetworkManager.tutorial;
        }
        if (defensiveBtn) defensiveBtn.btn.onClick.AddListener(LaunchDefensive);
    }

    void SwitchWeapon()
    {
        changeWeapon = true;
        SoundManager.Instance.Play(SoundName.changeWeapon);
        if (NetworkManager.tutorial) TutorialCanvas.Instance.StopStateHud(TutorialHudState.secondarySelect);
    }

    void LaunchOffensive()
    {
        if (!offensiveBtn.btn.interactable || NetworkManager.matchOver) return;
        Tech tech = (Tech)(int)MyProfile.Instance.profile.activeOffensive;
        offensiveBtn.btn.interactable = false;
        SoundManager.Instance.Play(SoundName.superweapon_tap);
        if (NetworkManager.tutorial) TutorialCanvas.Instance.StopStateHud(TutorialHudState.superWeaponSelect);
        AirStrikeCamera.Instance.Activate(PhotonNetwork.player.ID, tech);
        if (!NetworkManager.tutorial) CoolDown(offensiveBtn, tech, "OffensiveReady");
    }

    /// <summary>The drones only: for the other defensive techs nothing in the game says what the button does.</summary>
    void LaunchDefensive()
    {
        Tech tech = (Tech)(int)MyProfile.Instance.profile.activeDefensive;
        if (!defensiveBtn.btn.interactable || defensiveBlock || NetworkManager.matchOver || (tech != Tech.droneMedic && tech != Tech.droneSuicide)) return;
        // Blocked until the drone dies (DroneScript.Die).
        defensiveBlock = true;
        defensiveBtn.btn.interactable = false;
        PhotonNetwork.Instantiate("Tech/Strike_" + tech, NetworkManager.Instance.currentVehicle.transform.position, Quaternion.identity, 0, new object[] { (byte)PhotonNetwork.player.ID, PhotonNetwork.time });
        CoolDown(defensiveBtn, tech, "DefensiveReady");
    }

    void CoolDown(TechBtn button, Tech tech, string ready)
    {
        uint time = Catalog.Instance.GetTech((int)tech).coolDown;
        button.coolDown.StartCoolDown(time);
        Invoke(ready, time);
    }

    void DefensiveReady()
    {
        defensiveBtn.btn.interactable = true;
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
        if (offensiveBtn) offensiveBtn.btn.interactable = on;
    }

    public void InteractabledSwitch(bool on)
    {
        if (switchBtn) switchBtn.interactable = on;
    }
}
