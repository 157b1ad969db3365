/*
 * Chooses which trail effect a vehicle shows by terrain type. SetTrail spawns the matching prefab
 * on first use, turns its emitters on, turns the other entries' emitters off and marks those
 * entries so Update hides them after ten seconds. Update also hides the active trail while the
 * vehicle's renderer is not visible. For sky vehicles it checks every half second for water below
 * and picks either the water trail or the map's sky terrain trail.
 */
using UnityEngine;
using System.Collections.Generic;

public class TrailsList : MonoBehaviour {

    [Header("Trails List")]
    [SerializeField]
    private Trails[] trails;

    private InGameVehicleData ig;
    private GameObject current;
    private TankController tankController;
    private float rayCastTimer;
    private RaycastHit hit;
    private TerrainType currentType;
    private Transform _transform;

    private bool effects = true;

    void Awake()
    {
        _transform = transform;
        tankController = GetComponentInParent<TankController>();
        // When effects are off in the profile, the component disables itself and the public
        // SetTrail does nothing; with no profile, effects default to on.
        effects = MyProfile.Instance ? MyProfile.Instance.Effects : true;
        enabled = effects;
    }
    void Update()
    {
        if (!effects)
            return;
        bool visible = ig ? ig.vehicleDetail.renderer.isVisible : false;
        if (ig && current && current.activeSelf != visible)
        {
            current.gameObject.SetActive(ig.vehicleDetail.renderer.isVisible);
        }
        //Cleans pixel effect after 10 seconds of deserving.
        for (int i = 0; i < trails.Length; i++)
        {
            if (trails[i].disableThis && trails[i].m_trail)
            {
                trails[i].disableTimer += Time.deltaTime;
                if (trails[i].disableTimer > 10f)
                {
                    if (trails[i].m_trail.activeSelf)
                        trails[i].m_trail.SetActive(false);
                    trails[i].disableThis = false;
                }
            }
        }
        if (visible)
        {
            // Other vehicle types get no terrain check here; their trail changes only when
            // SetTrail is called.
            if (tankController && tankController.vehicleType == VehicleType.sky)
            {
                rayCastTimer += Time.deltaTime;
                if (rayCastTimer > 0.5f)
                {
                    if (Utils.OnWater(tankController.transform.position, 2f))
                    {
                        SetTrail(TerrainType.water);
                    }
                    else
                    {
                        SetTrail(MapSettings.Instance.terrainTypeSky);
                    }
                    rayCastTimer = 0f;
                }
            }
            else
            {
                if (!tankController)
                    tankController = GetComponentInParent<TankController>();
            }
        }
    }
    public void SetTrail(TerrainType type)
    {
        if (!effects)
            return;

        // Repeated calls with the same type return here, so per-frame callers do no work.
        if (currentType == type)
            return;

        if (ig == null)
        {
            ig = GetComponentInParent<InGameVehicleData>();
        }
        for (int i = 0; i < trails.Length; i++)
        {
            if (type == trails[i].type)
            {
                if (trails[i].trail)
                {
                    if (trails[i].m_trail == null)
                    {
                        // Each entry is spawned once and then reused; the local position and
                        // rotation set afterwards put the offset in this transform's own axes.
                        trails[i].m_trail = Instantiate(trails[i].trail, _transform.position + trails[i].offset, _transform.rotation, base.transform);
                        trails[i].m_trail.transform.localPosition = trails[i].offset;
                        trails[i].m_trail.transform.localRotation = Quaternion.identity;

                        // Emitters are cached including inactive children, so they can be toggled
                        // even before the trail object is active.
                        trails[i].pe = trails[i].m_trail.GetComponentsInChildren<TrailEmitter>(true);
                    }
                    trails[i].disableThis = false;
                    current = trails[i].m_trail;
                    if (!current.activeSelf)
                    {
                        current.SetActive(true);
                    }
                    SwitchTrails(trails[i].pe, true);
                }
            }
            else
            {
                // Entries that are not chosen stop emitting but stay active for ten seconds before
                // Update deactivates them.
                SwitchTrails(trails[i].pe, false);
                trails[i].disableThis = true;
                trails[i].disableTimer = 0f;
            }
        }
        currentType = type;
    }
    private void SwitchTrails(TrailEmitter[] emitters, bool enabled)
    {
        if (emitters != null)
        {
            for (int j = 0; j < emitters.Length; j++)
            {
                emitters[j].enabled = enabled;
            }
        }
    }
}
