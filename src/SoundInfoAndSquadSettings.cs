/*
 * Inspector-editable sound entries, each keyed by a sound name with one or several clips, volume,
 * pitch range and distance, plus settings for squad spawning and movement.
 */
using UnityEngine;
using System;

[Serializable]
public struct SoundInfo
{
    public SoundName name;
    public AudioClip clip;
    public AudioClip[] clips;
    /// <summary>
    /// Range only limits the inspector slider; values assigned from code are not clamped.
    /// </summary>
    [Range(0, 1)]
    public float volume;
    [Range(0, 1)]
    public float pitchRange;
    public bool loop;
    [Range(1, 50)]
    public float minDistance;
    public int mixer;
}

[Serializable]
public struct SquadSettings
{
    public bool enabled;
    public float spawnRadius;
    public float speed;
    public float moveFrecuency;
    public float moveAmplitude;
    public int damage;
    public float respawnTime;
}
