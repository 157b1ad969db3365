/// <summary>
/// Static access to the latest awakened counter's count, which is held as an ObscuredInt.
/// </summary>
public class CashCounter : ScoreCounterBase
{
	internal static CodeStage.AntiCheat.ObscuredTypes.ObscuredInt cash
	{
		get
		{
			if (Instance)
			{
				return Instance.count;
			}
			// With no instance, reads give zero and writes are dropped.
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

	internal static CashCounter Instance = null;

	protected override void Awake()
	{
		base.Awake();
		Instance = this;
	}
}
