using System;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order.Bracket
{
	/// <summary>
	/// The entry order of a bracket, as the caller places it; the bracket controller keeps it to
	/// place the stop-loss and target legs when the entry fills, and stores on it the distances,
	/// offset and algorithm id it works out.
	/// </summary>
	public sealed class FirstLeg
	{
		public FirstLeg(Guid guidFromClient, int accountId, string symbol, int size, OrderSide side, OrderType type,
			ScaledPrice primaryPrice, OrderDuration duration, DateTime goodTillDate)
		{
			GuidFromClient = guidFromClient;
			AccountId = accountId;
			Symbol = symbol;
			Size = size;
			Side = side;
			Type = type;
			PrimaryPrice = primaryPrice;
			Duration = duration;
			GoodTillDate = goodTillDate;
			TrailingPeg = TrailingPeg.Undefined;
		}

		public Guid GuidFromClient { get; set; }

		public int AccountId { get; private set; }

		/// <summary>
		/// Instrument in gateway format.
		/// </summary>
		public string Symbol { get; private set; }

		public int Size { get; set; }

		public OrderSide Side { get; private set; }

		public OrderType Type { get; set; }

		/// <summary>
		/// Entry price; for a market entry it is replaced by the market price when the legs are
		/// built.
		/// </summary>
		public ScaledPrice PrimaryPrice { get; set; }

		public OrderDuration Duration { get; private set; }

		public DateTime GoodTillDate { get; private set; }

		public TrailingPeg TrailingPeg { get; set; }

		public PlaceOrderMetrics PlaceOrderMetrics { get; set; }

		/// <summary>
		/// Price distance of the stop-loss leg from the fill price.
		/// </summary>
		public ScaledPrice DistanceStopLossOrder { get; set; }

		/// <summary>
		/// Price distance of the target leg from the fill price.
		/// </summary>
		public ScaledPrice DistanceTargetOrder { get; set; }

		/// <summary>
		/// Ticks between the stop and the limit price of a stop-limit stop-loss leg.
		/// </summary>
		public int OffsetTick { get; set; }

		/// <summary>
		/// Visible size of an iceberg target leg.
		/// </summary>
		public int VisibleSizeTargetOrder { get; set; }

		/// <summary>
		/// Algorithm id of the bracket; null until the first leg pair is placed.
		/// </summary>
		public AlgorithmId AlgorithmId { get; set; }
	}
}
