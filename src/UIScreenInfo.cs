/*
 * Links a screen kind to its root object and a full-screen flag.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public struct UIScreenInfo
{
    public ScreenType screenType;
    public GameObject screenGO;
    public bool isFullScreen;
}
