namespace QUAREVIA.Trader.DataAccess.Gateway
{
	/// <summary>
	/// Possible transaction types.
	/// </summary>
	public enum OrderTransactionType
	{
		/// <summary>
		/// Order is in transit.
		/// </summary>
		InTransit,

		/// <summary>
		/// This order was rejected by the gateway.
		/// </summary>
		RejectedByGateway,

		/// <summary>
		/// Order placement was acknowledged.
		/// </summary>
		AckPlaced,

		/// <summary>
		/// A report that timeout occurred before order delivery could be confirmed.
		/// </summary>
		InTransitTimeout,

		/// <summary>
		/// Order was rejected by the FCM.
		/// </summary>
		RejectedByFCM,

		/// <summary>
		/// Order expired.
		/// </summary>
		Expired,

		/// <summary>
		/// Order is in the process of being canceled.
		/// </summary>
		InCancel,

		/// <summary>
		/// Order is in the process of being modified.
		/// </summary>
		InModify,

		/// <summary>
		/// Order was modified at the exchange.
		/// </summary>
		AckModified,

		/// <summary>
		/// Unmatched order was removed successfully from exchange.
		/// </summary>
		AckCancelled,

		/// <summary>
		/// Order was (at least in part) filled.
		/// </summary>
		Fill,

		/// <summary>
		/// Modify was rejected by exchange.
		/// </summary>
		ModifyRejected,

		/// <summary>
		/// Order cancellation was rejected by exchange.
		/// </summary>
		CancelRejected,
		
		/// <summary>
		/// Cancel request has timed out.
		/// </summary>
		InCancelTimeout,

		/// <summary>
		/// Modify request has timed out.
		/// </summary>
		InModifyTimeout,
		
		/// <summary>
		/// Gateway is possibly not operational at this time
		/// </summary>
		ParkedByGateway,

		/// <summary>
		/// Order resulted in a linked order change.
		/// </summary>
		LinkedOrderChange,

		/// <summary>
		/// A past fill had its size modified.
		/// </summary>
		FillModified,

		/// <summary>
		/// We disconnected from the Liffe with no Ack for this order.
		/// </summary>
		DisconnectedLiffeDisconnect,

		/// <summary>
		/// A past fill was cancelled.
		/// </summary>
		FillCancelled,

		/// <summary>
		/// A past fill was busted.
		/// </summary>
		FillBusted,
		
		/// <summary>
		/// Notification that at least part of the order has been ACK'd and
		/// active at an exchange.
		/// </summary>
		AckActiveAt,
		
		/// <summary>
		/// Notification that the synthetic order has been released from the
		/// synthetic order processor and is going to the best exchange.
		/// </summary>
		SyntheticActivated,
		
		/// <summary>
		/// Linked order change has resulted in a rejection.
		/// </summary>
		LinkedChangeRejected,

		/// <summary>
		/// Message from gateway to client application for notification about
		/// some changes at services that gateway connect to.
		/// </summary>
		SpecialFixServiceStatusResponse,

		/// <summary>
		/// Order can not be sent because service to determine nearest exchange is
		/// not operational.
		/// </summary>
		NotOperational,

		/// <summary>
		/// Synthetic Order can not be sent by the SyntheticOrderProcesser
		/// </summary>
		SyntheticFailed,

		/// <summary>
		/// Synthetic Order can not be released
		/// </summary>
		SyntheticHang,

		/// <summary>
		/// Synthetic can not be Released because position would be overfilled
		/// </summary>
		SyntheticOverfill,

		/// <summary>
		/// Information message that marks new trader's attribute information for
		/// order.
		/// </summary>
		SetUserAttributes,

		/// <summary>
		/// Corrected order transaction information.
		/// </summary>
		InformationChanged,

		/// <summary>
		/// Information message about new trader's attribute information for
		/// order.
		/// </summary>
		InformationMessage,

		/// <summary>
		/// Undefined transaction type.
		/// </summary>
		Undefined
	}
	
	/// <summary>
	/// Possible order types.  Used in sort and filter specifications.
	/// Not the same as order action values.
	/// </summary>
	public enum OrderType
	{
		/// <summary> Limit orders are used to buy or sell at a certain price or better. </summary>
		Limit,

		/// <summary>
		/// Buy or sell at the best price that can be found by the system.</summary>
		Market,

		/// <summary>
		/// Stop order, executed once the stop price is reached.</summary>
		Stop,

		/// <summary>
		/// A stop limit order is a combination of buy-stop and limit order that
		/// allows you to specify two prices - limit and stop prices. The order is placed in two steps.
		/// First the order waits for the stop price to be reached and then it executes as a limit order. </summary>
		StopLimit,
	}
	/// <summary>
	/// The sort order.
	/// </summary>
	public enum SortOrder
	{
		/// <summary>
		/// Sort ascending.
		/// </summary>
		Ascend,
		
		/// <summary>
		/// Sort descending.
		/// </summary>
		Descend,
	}

	/// <summary>
	/// Trade type.
	/// </summary>
	public enum TradeType 
	{
		/// <summary>
		/// Trades occurred during past trading session (today's trade).
		/// </summary>
		Today,

		/// <summary>
		/// Historical trades.
		/// </summary>
		Historical,

		/// <summary>
		/// Real trades of the current day: the today trades, as TradeData names them.
		/// </summary>
		Real = Today,

		/// <summary>
		/// Trades since the last daily statement: the today trades, as the intraday-aware matcher names them.
		/// </summary>
		DailyStatement = Today
	}

	/// <summary>
	/// Criteria by which to sort transactions.
	/// </summary>
	public enum TransactionSortCriterion
	{
		/// <summary>
		/// The GUID which identifies the order in its own protocol.
		/// <para/> For orders that have been placed, this should match the GUID in the actual
		/// order.
		/// </summary>
		OrderGuid,

		/// <summary>
		/// The gateway transaction ID assigned to the transaction by the gateway.
		/// </summary>
		TransactionID,

		/// <summary>
		/// The time, in GMT, at which the transaction originated from the trading venue.
		/// </summary>
		TimeOfTransaction,

		/// <summary>
		/// The transaction type.
		/// </summary>
		Type,
		
		/// <summary>
		/// The <see cref="TransactionID"/> of the most relevant transaction related to this transaction.
		/// </summary>
		ReferenceTransactionID,

		/// <summary>
		/// For OrderStatus reports or Order type orders, this specifies the size of the
		/// fill.  The type of transaction InTransit (0), AckPlaced (2),
		/// Fill (10) and AckCancelled (9) only.
		/// For the latter two, the fill size refers to the amount filled, as
		/// cancelled orders may have had partial fills.
		/// </summary>
		FillSize,

		/// <summary>
		/// The price at which the fill occurs.
		/// </summary>
		FillPrice,

		/// <summary>
		/// The size of a past fill that was modified by a FillModified transaction.
		/// </summary>
		PreviousFillSize,

		/// <summary>
		/// The price of a past fill that was modified by a FillModified transaction.
		/// </summary>
		PreviousFillPrice,
	
		/// <summary>
		/// The previous order size of a modified order.
		/// </summary>
		PreviousOrderSize,

		/// <summary>
		/// The new order size of a modified order.
		/// </summary>
		NewOrderSize,

		/// <summary>
		/// The stop price associated with an order that is not a market order.
		/// </summary>
		PreviousStopPrice,

		/// <summary>
		/// The new stop price of a modified order that is not of type market.
		/// </summary>
		NewStopPrice,

		/// <summary>
		/// The previous limit price associated with orders of Limit and StopLimit
		/// type.
		/// </summary>
		PreviousLimitPrice, 

		/// <summary>
		/// The new limit price of a modified order with order type Limit or
		/// StopLimit.
		/// </summary>
		NewLimitPrice,

		/// <summary>
		/// The order type of the previously modified order.
		/// </summary>
		PreviousOrderType,

		/// <summary>
		/// The new order type of the modified order.
		/// </summary>
		NewOrderType,

		/// <summary>
		/// Any undocumented message that comes with the transaction.
		/// </summary>
		Message,

		/// <summary>
		/// The date of the statement associated with that day's transactions
		/// (GMT).
		/// </summary>
		StatementDate,

		/// <summary>
		/// For FCMs that offer futures and options, this specifies either futures
		/// or options.
		/// </summary>
		FutureOrOption,
		
		/// <summary>
		/// For orders with currencies only.  Identifies the instrument's denomenation currency.
		/// </summary>
		Currency,
		
		/// <summary>
		/// The trade id associated with a past fill.
		/// </summary>
		TradeID,

		/// <summary>
		/// The date of the trade associated with a past fill.
		/// </summary>
		TradeDate,

		/// <summary>
		/// The ID of the account associated with the trader ID in the transaction.
		/// </summary>
		AccountID,

		/// <summary>
		/// The symbol of the instrument being trades.
		/// </summary>
		Symbol
	}

	/// <summary>
	/// Criteria by which to sort transaction legs.
	/// </summary>
	public enum TransactionLegSortCriterion
	{
		/// <summary>
		/// The market symbol.
		/// </summary>
		Symbol,

		/// <summary>
		/// The time of last modification of a given transaction leg, not
		/// the entire spread.
		/// </summary>
		TimeOfTransaction,
		
		/// <summary>
		/// The leg number
		/// </summary>
		LegNumber

	}

	/// <summary>
	/// The type of the transaction.  This is the same as the OrderTransactionType except
	/// this provides categories of transactions rather than their individual results.
	/// </summary>
	public enum TransactionType
	{
		/// <summary>
		/// Order has (at least part of its) size filled. Includes partial fills and full fills.
		/// </summary>
		Fill,

		/// <summary>
		/// Order is no longer active in its entirety.  Membership in this 
		/// group does not necessarily imply that a record of execution no longer exists.
		/// </summary>
		Exception,
		
		/// <summary>
		/// Order has been sent to the instrument's market and acknowledged
		/// as of this transaction.
		/// </summary>
		Acknowledgement,

		/// <summary>
		/// Order has got a new fill.
		/// </summary>
		NewFill,
	}
}
