namespace QUAREVIA.Market.Domain.Data.Quote
{
	/// <summary>
	/// Provides methods for searching <see cref="SalesSubProperty"/> enums.
	/// </summary>
	public class SalesSubPropertySearcher
	{
		/// <summary>
		/// Determines whether number is a <see cref="SalesSubProperty"/>.
		/// </summary>
		public static bool IsDefined(int number)
		{
			// Truncating to a byte means, for example, 256 is checked as 0. Only the four listed
			// sub-properties count as defined.
			switch ((SalesSubProperty)((byte)number))
			{
				case SalesSubProperty.Regular:
				case SalesSubProperty.Spread:
				case SalesSubProperty.ExchangeForPhysical:
				case SalesSubProperty.StrategyLeg:
					return true;
				default:
					return false;
			}
		}
	}
}
