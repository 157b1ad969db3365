/*
 * Track identifiers, from none at 0 through levelUp at 6.
 */
using UnityEngine;

public enum Track
{
    none,
    home,
    game,
    end,
    victory,
    defeat,
    levelUp
}
