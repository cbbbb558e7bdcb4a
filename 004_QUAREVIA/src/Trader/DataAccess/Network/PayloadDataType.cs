namespace QUAREVIA.Trader.DataAccess.Network
{
	/// <summary>
	/// Type of payload carried over a channel.
	/// </summary>
	public enum PayloadDataType : short
	{
		/// <summary>Legacy packet.</summary>
		LegacyPacket = 0,
		/// <summary>Packed binary.</summary>
		PackedBinary = 1,
		/// <summary>Dialogue.</summary>
		Dialogue = 2,
		/// <summary>Time series.</summary>
		TimeSeries = 3,
		/// <summary>Gateway.</summary>
		Gateway = 4,
		/// <summary>Monologue.</summary>
		Monologue = 5,

		/// <summary>Quote data of the data server, carried as packed binary.</summary>
		QuoteData = PackedBinary
	}
}
