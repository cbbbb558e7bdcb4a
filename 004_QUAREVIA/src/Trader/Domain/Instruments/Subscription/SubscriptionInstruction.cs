namespace QUAREVIA.Trader.Domain.Instruments.Subscription
{
	/// <summary>
	/// One step of a subscription task. InstrumentSubscription builds the steps under their
	/// subscription names, SubscriptionTask carries them out under the request names; each pair
	/// is the same step.
	/// </summary>
	public enum SubscriptionInstruction
	{
		/// <summary>Filter list request that subscribes the contract.</summary>
		FilterListSubscribe,
		/// <summary>Filter list request that unsubscribes the contract.</summary>
		FilterListUnsubscribe,
		/// <summary>DOM request that subscribes the book.</summary>
		SubscribeDOMData,
		/// <summary>DOM request that unsubscribes the book.</summary>
		UnsubscribeDOMData,
		/// <summary>Real-time data filtering request that turns flat quotes on.</summary>
		TurnOnFlatQuotes,
		/// <summary>Real-time data filtering request that turns flat quotes off.</summary>
		TurnOffFlatQuotes,

		SubscribeForContractByMasterTables = FilterListSubscribe,
		UnsubscribeFromMasterTables = FilterListUnsubscribe,
		SubscribeForDOMUpdates = SubscribeDOMData,
		UnsubscribeFromRealTimeDOM = UnsubscribeDOMData,
		SubscribeForRealTimeQuotesWithFlat = TurnOnFlatQuotes,
		SubscribeForRealTimeQuotesWithTicksAndVolume = TurnOffFlatQuotes
	}
}
