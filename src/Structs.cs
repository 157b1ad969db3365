/*
 * Shapes used by the inspector and at runtime for vehicle UI: stat values and hit points kept in
 * obscured floats, a snap direction for scroll views, graphics option toggles, icons, and material
 * slots per renderer.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

[Serializable]
public struct UIStats
{
    public ObscuredFloat attack;
    public ObscuredFloat armor;
    public ObscuredFloat fireSpeed;
    public ObscuredFloat movement;
}

[Serializable]
 public struct VehicleStat
{
    public ObscuredFloat hp;
    public ObscuredFloat speed;
}

public enum UIScrollRectSnapMode { Vertical, Horizontal }

/// <summary>
/// Groups the objects to switch for one graphics option, with separate lists to turn on or off in
/// the modern case.
/// </summary>
[Serializable]
public struct VfxMenuElement {
    public VfxType vfxType;
    public GameObject[] elementsToActivate;
	public GameObject[] elementsToActivateOnModern;
	public GameObject[] elementsToDectivateOnModern;
}

[Serializable]
public struct VfxIcon {
    public ObscuredInt value;
    public Sprite sprite;
}

/// <summary>
/// Plain floats, unlike the obscured stat structs above.
/// </summary>
[Serializable]
public struct VehicleCaps
{
    public float hpFactor;
    public float speedMin;
    public float speedMax;
}

[Serializable]
public struct VehicleDetailMesh {
    public Renderer renderer;
    public int materialId;
}
