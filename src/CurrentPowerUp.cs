/// <summary>
/// The power-up a vehicle's shots show. none is 0, the Inspector default.
/// </summary>
public enum CurrentPowerUp
{
    none,
    damage,
    haste
}
