namespace VeltaLia.Cbi
{
	/// <summary>
	/// This property defines the current direction (Flat, Long, Short) of a position for a strategy.
	/// </summary>
	public enum MarketPosition
	{
		/// <summary>
		/// Long is 0, so an unset MarketPosition reads as Long, not Flat.
		/// </summary>
		Long,

		Short,

		Flat
	}
}
