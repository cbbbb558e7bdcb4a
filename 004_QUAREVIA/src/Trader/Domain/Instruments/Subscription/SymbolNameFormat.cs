namespace QUAREVIA.Trader.Domain.Instruments.Subscription
{
	/// <summary>
	/// How a proposed symbol of a resolution request is written.
	/// </summary>
	public enum SymbolNameFormat
	{
		/// <summary>The instrument's full name in gateway format.</summary>
		Gateway,
		/// <summary>A name the user typed.</summary>
		Custom,
		/// <summary>The beginning of a name, for symbol look-up.</summary>
		Prefix
	}
}
