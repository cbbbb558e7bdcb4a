namespace QUAREVIA.Trader.Domain.OrderRouting.Order.Chain
{
	/// <summary>
	/// How far the gateway knows an order chain item.
	/// </summary>
	public enum CompoundItemState
	{
		/// <summary>
		/// Built by the client and never confirmed by the gateway; dropped when its chain is
		/// rejected.
		/// </summary>
		InClientOnly,
		/// <summary>Held by the client, its order known to the gateway.</summary>
		InClient,
		/// <summary>Confirmed by the gateway as part of the chain.</summary>
		Accepted,
		/// <summary>The gateway is completing the chain; its orders cannot be changed.</summary>
		PendingComplete
	}
}
