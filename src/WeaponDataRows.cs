/*
 * Rows of string arrays: WCap holds lower and upper lists, and WDat holds one list, w.
 */
using System;
using UnityEngine;

[Serializable]
public struct WCap
{
    public string[] lower;
    public string[] upper;
}

[Serializable]
public struct WDat
{
    public string[] w;
}
