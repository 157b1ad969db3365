/*
 * Keeps a static reference to the last VipCounter to awaken.
 */
using UnityEngine;
using SevenDaysStar;

public class VipCounter : ScoreCounterBase
{
    public static VipCounter Instance = null;

    protected override void Awake()
    {
        base.Awake();
        // Any later-awakening VipCounter overwrites this reference.
        Instance = this;
    }
}
