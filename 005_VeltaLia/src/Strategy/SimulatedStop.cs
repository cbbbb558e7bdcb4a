namespace VeltaLia.Strategy
{
	/// <summary>
	/// A stop (or stop limit) held on the client: its market (or limit) order is submitted when the
	/// market touches the stop price.
	/// </summary>
	public class SimulatedStop : SubmitIfTouched
	{
	}
}
