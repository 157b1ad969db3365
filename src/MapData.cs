using System;
using UnityEngine;

/// <summary>A map the game can load: its scene name, the level that unlocks it and its random weight.</summary>
[Serializable]
public class MapData
{
    public string name;
    public int tier;
    public float chance;
    public bool loaded;
    public Texture screenshot;
}
