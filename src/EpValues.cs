/// <summary>
/// Per-match values reported to analytics ("event parameters"), held in MyProfile.epValues.
/// </summary>
public struct EpValues
{
    public int starting_vehicle;
    public int vehicle_used;
    public int defend_equip;
    public int attack_equip;
    public int primary_weapon;
    public int secondary_weapon;
    public int reconnect;
    public int respawn;
    public int hc_spend;
    public int team_score;
    public int opponent_team_score;
    public float matchmaking_time;
    public float primary_weapon_used;
    public float secondary_weapon_used;
    public bool bot_battle;
    public bool vehicle_changed;

    /// <summary>Back to the start of a match; a match counts as a bot battle until a human joins.</summary>
    public void Clear()
    {
        this = new EpValues();
        bot_battle = true;
    }
}
