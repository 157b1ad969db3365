/*
 * The static Instance is created once, when the class is first used, and every caller shares it.
 * Its fields are public and not readonly, so a change made through Instance is seen everywhere.
 */
using UnityEngine;

/// <summary>The game's UI and effect colours.</summary>
public class ColorManager
{
    public static readonly ColorManager Instance = new ColorManager();

    public Color mine = new Color(0.3f, 0.9f, 0.3f);
    public Color normal = Color.white;
    public Color redTeam = new Color(0.85f, 0.25f, 0.25f);
    public Color blueTeam = new Color(0.25f, 0.5f, 0.95f);
    /// <summary>
    /// Like indicatorDisabled, the flag colours have alpha below 1 (0.8), so they blend with what
    /// lies behind them.
    /// </summary>
    public Color redTeamFlag = new Color(0.9f, 0.2f, 0.2f, 0.8f);
    public Color blueTeamFlag = new Color(0.2f, 0.45f, 1f, 0.8f);
    public Color bulletDefault = new Color(1f, 0.85f, 0.4f);
    public Color bulletDamage = new Color(1f, 0.3f, 0.2f);
    public Color bulletHaste = new Color(0.4f, 0.8f, 1f);
    public Color flameDefault = new Color(1f, 0.55f, 0.1f);
    public Color flameDamage = new Color(1f, 0.15f, 0.1f);
    public Color flameHaste = new Color(0.3f, 0.6f, 1f);
    public Color indicatorDisabled = new Color(0.5f, 0.5f, 0.5f, 0.6f);
}
