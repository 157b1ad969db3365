using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

/// <summary>
/// Physics layers and caps shared by the weapons. Layers: 0 default obstacles, 8 ground bullets,
/// 9 ground vehicles, 10 sky vehicles, 11 props, 15 water vehicles, 17 floor (the ground tagged
/// "floor", the water surface tagged "water"), 18 bridges, 22 bullets under a bridge, 25 ramps,
/// 26 water bullets.
/// </summary>
public class GameParams
{
    public static readonly GameParams Instance = new GameParams();

    const int Default = 1 << 0, GroundVehicles = 1 << 9, SkyVehicles = 1 << 10, Props = 1 << 11,
        WaterVehicles = 1 << 15, Floor = 1 << 17, Bridges = 1 << 18;
    const int Vehicles = GroundVehicles | SkyVehicles | WaterVehicles;

    public LayerMask floor = Floor;
    public LayerMask groundShootMask = Default | Vehicles | Props | Bridges;
    public LayerMask waterShootMask = Default | Vehicles | Props | Bridges;
    /// <summary>Sky vehicles fly over obstacles and props.</summary>
    public LayerMask skyShootMask = Vehicles;
    /// <summary>A boat under a bridge cannot hit what is on the deck.</summary>
    public LayerMask waterUnderBridge = Default | WaterVehicles | Props;
    public LayerMask bulletGroundMask = Default | Vehicles | Props | Bridges | Floor;
    public LayerMask bulletWaterMask = Default | Vehicles | Props | Bridges;
    public LayerMask bulletUnderBridgeMask = Default | WaterVehicles | Props;
    /// <summary>Highest particle speed of a machine gun.</summary>
    public ObscuredFloat speedCap = 60f;
}
