namespace QUAREVIA.Trader.Domain.OrderRouting.Position
{
	/// <summary>
	/// Flag tests on InstrumentError.
	/// </summary>
	public static class InstrumentErrorExtensions
	{
		/// <summary>
		/// True when every bit of flag is set in value.
		/// </summary>
		public static bool IsFlagSet(this InstrumentError value, InstrumentError flag)
		{
			return (value & flag) == flag;
		}
	}
}
