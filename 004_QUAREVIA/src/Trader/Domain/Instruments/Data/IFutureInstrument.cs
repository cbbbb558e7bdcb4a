using System;

namespace QUAREVIA.Trader.Domain.Instruments.Data
{
	/// <summary>
	/// Interface of future instrument data.
	/// </summary>
	public interface IFutureInstrument
	{
		/// <summary>
		/// Gets future instrument contract month.
		/// </summary>
		int ContractMonth { get; }

		/// <summary>
		/// Gets future instrument contract year.
		/// </summary>
		int ContractYear { get; }

		/// <summary>
		/// Gets future instrument expiration date.
		/// </summary>
		DateTime ExpirationDate { get; }

		/// <summary>
		/// Gets relative order.
		/// </summary>
		int RelativeOrder { get; }

		/// <summary>
		/// Gets underlying instrument id.
		/// </summary>
		int UnderlyingInstrumentId { get; }
	}
}
