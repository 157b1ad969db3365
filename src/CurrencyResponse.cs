using System;

/// <summary>
/// Diamonds, money, fuel and VIP points granted by a reward.
/// </summary>
[Serializable]
public struct CurrencyResponse
{
    public int dm;
    public int mn;
    public int fl;
    public int vp;
}
