using System;

namespace QUAREVIA.Trader.Domain.OrderRouting.EnvironmentChange
{
	/// <summary>
	/// What changed for an account during one aggregation window; flags are merged with |.
	/// </summary>
	[Flags]
	public enum EnvironmentChangeMask
	{
		None = 0,
		Position = 1,
		Balance = 2,
		Statement = 4
	}
}
