using UnityEngine;

/// <summary>A battle map's settings: spawn points, barrels and domination points.</summary>
public class MapSettings : MonoBehaviour
{
    public static MapSettings Instance;

    public Transform[] tankSpawn = new Transform[0];
    public Transform[] boatSpawn = new Transform[0];
    public Transform[] heliSpawn = new Transform[0];
    public Vector3[] barrelSpawn = new Vector3[0];
    public int barrelAmount;
    public DominationPoint[] dominationPoints = new DominationPoint[0];
    /// <summary>The ground under the sky vehicles, for their trails.</summary>
    public TerrainType terrainTypeSky;

    void Awake()
    {
        Instance = this;
    }
}
