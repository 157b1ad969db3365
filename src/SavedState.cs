/// <summary>
/// A player's state kept by NetworkManager for a rejoin.
/// </summary>
public struct SavedState
{
}
