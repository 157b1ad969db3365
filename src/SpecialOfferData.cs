/*
 * Serializable shapes for store special offers. A bundle has an id, name, timestamp, price and
 * items. Its custom data holds platform flags, art, an action and a vp amount, and a separate enum
 * lists store categories.
 */
using System;
using UnityEngine;

[Serializable]
public struct SpecialOfferBundle
{
    public string itemId;
    public string name;
    public ulong timestamp;
    public SpecialOfferCustomData customData;
    public float price;
    public BundleItem[] items;
}

public enum SpecialOfferTemplate
{
    none,
    withItems
}

/// <summary>
/// none sits at 7, between vip and tech, so it is not the zero default; an unset field reads as
/// storePacks.
/// </summary>
public enum SpecialOfferAction
{
    storePacks,
    storeHC,
    storeSC,
    vehicle,
    pattern,
    decal,
    vip,
    none,
    tech
}

public enum SpecialOfferBranch
{
    dev,
    live
}

[Serializable]
public struct SpecialOfferCustomData
{
    public bool android;
    public bool ios;
    public string icon;
    public string splash;
    public SpecialOfferAction action;
    public string description;
    public uint vp;
}

public enum StoreCategory
{
    Special,
    Diamonds,
    Funds,
    VipPoints,
    VipActivate
}
