/*
 * A diamond score counter that reloads extraCount from the profile's diamond total on Awake and
 * before every Add, then hands the work to the base counter.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class DiamondCounter : ScoreCounterBase
{
    internal static DiamondCounter Instance = null;

	/// <summary>
	/// Gives static access to the live counter's count; while no instance exists, reads return 0
	/// and writes are dropped.
	/// </summary>
	internal static ObscuredInt diamond
    {
        get
        {
            if (Instance)
            {
                return Instance.count;
            }
            return 0;
        }
        set
        {
            if (Instance)
            {
                Instance.count = value;
            }
        }
    }
    protected override void Awake()
    {
        extraCount = (long)(ulong)MyProfile.Instance.profile.diamond;
        useExtra = true;
        base.Awake();
        Instance = this;
    }

    internal override void Add(ObscuredInt c, bool onlyVisual = false)
    {
        extraCount = (long)(ulong)MyProfile.Instance.profile.diamond;
        base.Add(c, onlyVisual);
    }
}
