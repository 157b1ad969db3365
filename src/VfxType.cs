/*
 * Graphics options that can be toggled, and three vehicle weight classes from light to heavy.
 */
using UnityEngine;
using UnityEngine.UI;

public enum VfxType
{
	Shadows,
	Antialias,
	Fog,
	Effects,
	Anisotropic,
	Shader,
    ShadowRes,
    ShadowPro
}


public enum VehicleClass
{
	light,
	medium,
	heavy
}
