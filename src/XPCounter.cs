/// <summary>
/// The match HUD's xp counter: each kill's xp pops up and is added to the total.
/// </summary>
public class XPCounter : ScoreCounterBase
{
    public static XPCounter Instance = null;

    protected override void Awake()
    {
        base.Awake();
        Instance = this;
    }
}
