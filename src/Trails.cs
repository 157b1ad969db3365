/*
 * Trail setup for each terrain type. The prefab and offset are edited in the inspector, while the
 * runtime instance, emitters and disable timer are hidden from it.
 */
using System;
using UnityEngine;


[System.Serializable]
public struct Trails
{
    public TerrainType type;
    public GameObject trail;
    [HideInInspector] public GameObject m_trail;
    [HideInInspector] public TrailEmitter[] pe;
    [HideInInspector] public float disableTimer;
    [HideInInspector] public bool disableThis;
    public Vector3 offset;
}
