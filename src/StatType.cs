/*
 * Four stats, attack, armor, fire speed and movement, numbered 0 to 3.
 */
using UnityEngine;
using UnityEngine.UI;

public enum StatType
{
    Attack,
    Armor,
    FireSpeed,
    Movement
}
