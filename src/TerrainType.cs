/*
 * Ground surface kinds; none is 0, the default for an unset field.
 */
using UnityEngine;

public enum TerrainType
{
    none,
    water,
    grass,
    mud,
    concrete,
    snow,
    puddles,
    sand,
    debris
}
