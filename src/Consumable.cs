using System;

/// <summary>
/// Plain twin of ObscuredConsumable: an owned decal or pattern and when it expires (0 = never).
/// </summary>
[Serializable]
public struct Consumable
{
    public uint id;
    public ulong expiration;
}
