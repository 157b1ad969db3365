/*
 * Holds the local player's counters for one match as ObscuredInt values, plus plain flags, the
 * result and the match type. Reset returns every field to zero, false, a win and free-for-all, and
 * Clone takes a snapshot of the current values.
 */
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// The local player's statistics of the current match.
/// </summary>
public class InGameData
{
    public ObscuredInt kill;
    public ObscuredInt death;
    public ObscuredInt assistedKill;
    public ObscuredInt hit;
    public ObscuredInt shot;
    public ObscuredInt dobleKill;
    public ObscuredInt tripleKill;
    public ObscuredInt megaKill;
    public ObscuredInt payback;
    public ObscuredInt suicide;
    public ObscuredInt maxStrike;
    public ObscuredInt money;
    public ObscuredInt diamond;
    public ObscuredInt fuel;
    public ObscuredInt leaderboardPosition;
    public bool firstBlood;
    public bool matchEnded;
    public MatchResult result;
    public MatchType matchType;

    public void Reset()
    {
        kill = 0;
        death = 0;
        assistedKill = 0;
        hit = 0;
        shot = 0;
        dobleKill = 0;
        tripleKill = 0;
        megaKill = 0;
        payback = 0;
        suicide = 0;
        maxStrike = 0;
        money = 0;
        diamond = 0;
        fuel = 0;
        leaderboardPosition = 0;
        firstBlood = false;
        matchEnded = false;
        // A reset record reads as a win until the result is set.
        result = MatchResult.win;
        matchType = MatchType.freeForAll;
    }

    /// <summary>
    /// MemberwiseClone copies each field's value, so a later Reset of the original leaves the
    /// clone's values intact.
    /// </summary>
    public InGameData Clone()
    {
        return (InGameData)MemberwiseClone();
    }
}
