using UnityEngine;

/// <summary>
/// The vehicle model's own data, on its visual child: weapon mounts, effect and explosion
/// containers, collider box, water height, and its pattern and decal skins.
/// </summary>
public class InGameVehicleData : MonoBehaviour
{
    public InGameWeaponSetting primaryWeapon;
    public InGameWeaponSetting secondaryWeapon;
    public VehicleDetailMesh vehicleDetail;
    public Transform effectPivots;
    public Transform explotionContainer;
    public Transform explosionContainerWater;
    public Vector3 colliderSize = new Vector3(1.4f, 1.6f, 2.2f);
    public Vector3 colliderCenter = new Vector3(0f, 0.75f, 0f);
    public float inWaterHeight = 0f;

    [Header("Skins")]
    [SerializeField] private Material[] patterns = new Material[0];
    [SerializeField] private Renderer decalRenderer;
    [SerializeField] private Material[] decals = new Material[0];

    private Material baseMaterial;

    /// <summary>Puts pattern id on the body's material slot; -1 restores the plain paint.</summary>
    public void SetPattern(int id)
    {
        Renderer r = vehicleDetail.renderer;
        if (!r) return;
        Material[] mats = r.materials;
        int slot = vehicleDetail.materialId;
        if (slot < 0 || slot >= mats.Length) return;
        if (baseMaterial == null) baseMaterial = mats[slot];
        mats[slot] = id >= 0 && id < patterns.Length && patterns[id] ? patterns[id] : baseMaterial;
        r.materials = mats;
    }

    /// <summary>Shows decal id on the decal mount (which every vehicle type has); -1 hides it.</summary>
    public void SetDecal(int id, VehicleType type)
    {
        if (!decalRenderer) return;
        bool show = id >= 0 && id < decals.Length && decals[id];
        decalRenderer.enabled = show;
        if (show) decalRenderer.material = decals[id];
    }
}
