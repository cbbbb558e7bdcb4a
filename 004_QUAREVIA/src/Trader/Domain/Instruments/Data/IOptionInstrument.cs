using System;
using QUAREVIA.Trader.DataAccess.DataServer.Price;

namespace QUAREVIA.Trader.Domain.Instruments.Data
{
	/// <summary>
	/// Interface of option instrument data.
	/// </summary>
	public interface IOptionInstrument
	{
		DateTime ExpirationDate { get; }
		ScaledPrice StrikePrice { get; }
		bool IsPut { get; }
		int RelativeOrder { get; }
	}
}
