/*
 * Ground marker for aiming missiles. Each frame it moves to the point where the touch ray hits the
 * floor, flattened to a fixed height. MissileWeapon shows and hides it, and calls Setup and
 * CanShoot to pick the missile or light variant and to show whether a shot is ready (green, with a
 * pulsing release icon) or not (red).
 */
using UnityEngine;

public class MissileAim : MonoBehaviour
{
    [Header("Missile Aim")]
    [SerializeField] GameObject normal;
    [SerializeField] GameObject lightGO;
    [SerializeField] GameObject release;

    [SerializeField] Color green = new Color (0.627f, 0.824f, 0.031f);
    [SerializeField] Color red = new Color (0.725f, 0.137f, 0.137f);

    RaycastHit hit;

    [SerializeField] Material mat; 
    Vector3 pos;

    public static MissileAim Instance;

    void Awake ()
    {
        Instance = this;
        // Instance is assigned before the object hides itself, so other scripts can still reach
        // the marker while it is inactive.
        gameObject.SetActive (false);
    }

    void Update ()
    {
        if (release.activeSelf) {
            // Pulses the scale between 0.9 and 1.1: when the sine is 1, the scale is 1 + 1/10 =
            // 1.1.
            release.transform.localScale = Vector3.one * Mathf.Sin (Time.time * 10f)/10f + Vector3.one;
        }

        // Only colliders on the floor layer (17) can place the marker.
        if (Physics.Raycast (RectTransformUtility.ScreenPointToRay(CameraSmoothFollow.Instance.cam, TouchJoystick.touchPos), out hit, Mathf.Infinity, GameParams.Instance.floor.value)) {
            pos = hit.point;
            pos.y = 0.1f;
            transform.position = pos;
        }
    }

    public void Setup (WeaponType weapon)
    {
        if (weapon == WeaponType.missile) {
            normal.SetActive (true);
            lightGO.SetActive (false);
        } else {
            normal.SetActive (false);
            lightGO.SetActive (true);
        }
    }

    public void CanShoot (bool can)
    {
        // Toggles the release icon only when its state actually changes.
        if (can != release.activeSelf)
            release.SetActive (can);

        mat.color = can ? green : red;
    }
}
