using System;
using UnityEngine;

/// <summary>
/// The body, explosion and trail objects of one weapon level, for each power-up look.
/// </summary>
[Serializable]
public struct BulletState
{
    public GameObject bodyDefault;
    public GameObject explosionDefault;
    public GameObject trailDefault;
    public GameObject bodyDamage;
    public GameObject explosionDamage;
    public GameObject trailDamage;
    public GameObject bodyHaste;
    public GameObject explosionHaste;
    public GameObject trailHaste;
}
