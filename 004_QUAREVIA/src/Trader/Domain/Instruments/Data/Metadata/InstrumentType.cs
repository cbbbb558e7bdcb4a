namespace QUAREVIA.Trader.Domain.Instruments.Data.Metadata
{
	/// <summary>
	/// Kind of instrument on the trader's side; MetadataTransformationUtil maps the metadata
	/// server's instrument types onto it.
	/// </summary>
	public enum InstrumentType
	{
		Cash,
		Future,
		Put,
		Call,
		FixedIncome,
		Forward,
		ForeignExchange
	}
}
