/*
 * Weapon parameters tuned in the inspector for each weapon type: damage, projectile speed and its
 * limits, aim error, lifetime, auto-aim, release firing and the firing sound, stored in obscured
 * types.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public struct WeaponSettings
{
    public WeaponType type;

    /// <summary>
    /// delay, burst and wait are hidden from the inspector, while the AnimationCurve beside each
    /// one stays visible.
    /// </summary>
    [HideInInspector]
    public ObscuredFloat delay;
    public AnimationCurve delayCurve;
    public ObscuredFloat damage;
    public ObscuredFloat speed;
    public ObscuredFloat minSpeed;
    public ObscuredFloat maxSpeed;
    public ObscuredFloat speedError;
    public ObscuredFloat acceleration;

    [HideInInspector]
    public ObscuredInt burst;
    public AnimationCurve burstCurve;

    [HideInInspector]
    public ObscuredFloat wait;
    public AnimationCurve waitCurve;
    public ObscuredFloat minError;
    public ObscuredFloat maxError;
    public ObscuredFloat errorTime;
    public ObscuredFloat lifeTime;
    public ObscuredFloat autoAimRange;
    public ObscuredFloat autoAimDistance;

    
    public ObscuredBool shootOnRelease;

    public SoundName sound;
}

[Serializable]
public struct WeaponImage
{
    public WeaponType type;
    public Sprite sprite;
}
