/*
 * Tutorial steps, texts and states, plus inspector shapes that list objects to switch off, on or
 * animate, and the button, hand rotation and related step or NPC for each state.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public enum TutorialStep
{
    /// <summary>
    /// none is set to -1 so that buyVehicle starts at 0; as a result default(TutorialStep) is
    /// buyVehicle, not none.
    /// </summary>
    none = -1,
    buyVehicle,
    buyUpgrade,
    buyDeliver
}

public enum TutorialText
{
    Collect,
    DestroyProp,
    killNpc_5,
    killNpc_1,
    keepMoving,
    nuke
}

public enum TutorialState
{
    movement,
    primary,
    secondary,
    superweapon
}

[Serializable]
public struct TutorialCanvasStates
{
    public GameObject[] turnOff;
    public GameObject[] turnOn;
    public GameObject[] animatedOn;
}

public enum TutorialHudState
{
    movement,
    primaryShoot,
    secondarySelect,
    secondaryShoot,
    superWeaponSelect,
    superweaponShoot
}

[Serializable]
public struct UITutorialState
{
    public GameObject buttonsContainer;
    public Button btn;
    public Button altBtn;
    public float handRotation;
    public TutorialStep relatedStep;
    public MetaGameNpc relatedNpc;
    public bool isBackBtn;
    public bool keepUpdated;
    public bool block;
}
