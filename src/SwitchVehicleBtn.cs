/*
 * Lets the player cycle the active vehicle among owned vehicles with left and right buttons, and
 * shows the selected vehicle's screenshot, localized name and both weapon icons. Each click finds
 * the active vehicle in the owned list and steps with wraparound. It then stores the new id on the
 * profile, refreshes the display and records the change in MyProfile.epValues.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class SwitchVehicleBtn : MonoBehaviour
{
	[Header("SwitchVehicle Btn")]
    [SerializeField]
    private RawImage vehicleImage;
    [SerializeField]
    private Image primaryWeapon;
    [SerializeField]
    private Image secondaryWeapon;
    [SerializeField]
    private Button leftBtn;
    [SerializeField]
    private Button rightBtn;
    [SerializeField]
    private Text vehicleName;

    //Cache
    private VehicleData data;

    void Awake()
    {
        leftBtn.onClick.AddListener(() =>
        {
            SoundManager.Instance.Play(SoundName.button_click);
            OnClickBtn(true);
        });
        rightBtn.onClick.AddListener(() =>
        {
            SoundManager.Instance.Play(SoundName.button_click);
            OnClickBtn(false);
        });
    }

    void OnEnable()
    {
        ChangeSwitchBtnSprite((int)MyProfile.Instance.profile.activeVehicle);
    }

    void OnClickBtn(bool left)
    {
        int current = 0;
        // If the active id is not found, stepping starts from index 0.
        for (int i = 0; i < MyProfile.Instance.profile.vehicles.Count; i++)
        {
            if (MyProfile.Instance.profile.vehicles[i].id == MyProfile.Instance.profile.activeVehicle)
            {
                current = i;
            }
        }
        if (left)
        {
            current--;
            // Both directions wrap, e.g. with 3 vehicles right from index 2 gives 0 and left from
            // index 0 gives 2.
            if (current < 0) current = MyProfile.Instance.profile.vehicles.Count - 1;
        }
        else {
            current++;
        }
        current = current % MyProfile.Instance.profile.vehicles.Count;

        MyProfile.Instance.profile.activeVehicle = MyProfile.Instance.profile.vehicles[current].id;
        ChangeSwitchBtnSprite((int)MyProfile.Instance.profile.activeVehicle);
        MyProfile.epValues.vehicle_changed = true;
        MyProfile.epValues.vehicle_used = (int)MyProfile.Instance.profile.activeVehicle;
    }

    void ChangeSwitchBtnSprite(int vehicleId)
    {
        data = Catalog.Instance.GetVehicle(vehicleId);
        // The lowercased name keys both the screenshot load and the Vehicle/ localization term.
        string n = data.name.ToLower();
        AssetsDownloader.Instance.LoadVehicleScreenshot(n, vehicleImage);
        //A bit of cheating here, getting real name from locman, because I don't know a better way..
        vehicleName.text = LocalizationManager.GetTermTranslation("Vehicle/"+ n).ToUpper();
        primaryWeapon.sprite = UISpriteManager.Instance.sprites.GetWeapon(data.primaryWeapon);
        secondaryWeapon.sprite = UISpriteManager.Instance.sprites.GetWeapon(data.secondaryWeapon);
    }
}
