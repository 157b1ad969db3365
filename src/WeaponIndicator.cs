using UnityEngine;

/// <summary>
/// Shows the local player's aim on the ground while a weapon is being aimed: it follows the active
/// weapon's turret and stretches to the weapon's auto-aim distance.
/// </summary>
public class WeaponIndicator : MonoBehaviour
{
    public static WeaponIndicator Instance;

    [HideInInspector] public WeaponsController weaponController;
    [SerializeField] private GameObject indicator;

    void Awake()
    {
        Instance = this;
    }

    void LateUpdate()
    {
        WeaponBase w = weaponController ? weaponController.activeWeapon : null;
        bool show = w && w.turret && w.aiming && !weaponController.networkTank.dead && !NetworkManager.matchOver;
        if (indicator && indicator.activeSelf != show) indicator.SetActive(show);
        if (!show) return;
        transform.position = w.turret.position;
        transform.rotation = Quaternion.Euler(0f, w.turret.eulerAngles.y, 0f);
        transform.localScale = new Vector3(1f, 1f, Mathf.Max(0.1f, (float)w.weapon.autoAimDistance));
    }
}
