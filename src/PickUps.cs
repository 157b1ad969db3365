/*
 * Holds the modifier and duration for each pick-up type, starting from built-in defaults that Set
 * replaces all at once with values parsed from a JSON string.
 */
using System.Collections.Generic;
using UnityEngine;

public class PickUps
{
    public static Dictionary<PickUpList, PickUpData> pickups = new Dictionary<PickUpList, PickUpData>() {
        {PickUpList.medkit, new PickUpData(){mod=250, time = 0}},
        {PickUpList.damageMulti, new PickUpData(){mod=1.5f, time = 15}},
        {PickUpList.shieldMulti, new PickUpData(){mod=2.5f, time = 15}},
        {PickUpList.playerSpeedMulti, new PickUpData(){mod=1.5f, time = 15}},
        {PickUpList.bulletDelayMulti, new PickUpData(){mod=0.5f, time = 15}},
    };
    
    /// <summary>
    /// Clears first because Dictionary.Add throws on a key already present; the five keys are then
    /// re-added from the matching fields of the parsed object, replacing every default.
    /// </summary>
    public static void Set(string s)
    {
        var pickupsJson = JsonUtility.FromJson<PickupsJson>(s);
        pickups.Clear();
        pickups.Add(PickUpList.medkit, pickupsJson.medkit);
        pickups.Add(PickUpList.bulletDelayMulti, pickupsJson.bulletDelayMulti);
        pickups.Add(PickUpList.shieldMulti, pickupsJson.shieldMulti);
        pickups.Add(PickUpList.damageMulti, pickupsJson.damageMulti);
        pickups.Add(PickUpList.playerSpeedMulti, pickupsJson.playerSpeedMulti);
    }
    
}
