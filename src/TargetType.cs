/*
 * Four target choices, pickup, tank, random and run, numbered 0 to 3.
 */
using UnityEngine;
using UnityEngine.UI;

public enum TargetType
{
    pickup,
    tank,
    random,
    run
}
