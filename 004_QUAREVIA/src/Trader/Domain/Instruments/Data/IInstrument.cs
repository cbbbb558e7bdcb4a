/*
 * Declares what callers can read from and listen to on one instrument: identity and contract
 * properties, the latest quote-derived prices, commands that drive subscription and level
 * adjustment, and the events that deliver updates. Prices are mostly ScaledPrice values. Volumes
 * and times are nullable and may have no value, so callers must check before using them.
 */
using QUAREVIA.Market.Domain.Data.Basic;
using QUAREVIA.Market.Domain.Data.Quote;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Events;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess;
using QUAREVIA.Trader.DataAccess.DataServer.DoM;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.DataAccess.DataServer.Protocol.MasterTable;
using QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Data;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.Domain.Instruments.Data.Communication;
using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;
using QUAREVIA.Trader.Domain.Instruments.Subscription;
using QUAREVIA.Trader.Domain.Instruments.SymbolEnablement;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using QUAREVIA.Trader.DataAccess.SessionManager.FeatureEnablement;

namespace QUAREVIA.Trader.Domain.Instruments.Data
{
	/// <summary>
	/// A resolved instrument: its metadata, its current prices and the events its quotes raise.
	/// Subscribing to an event raises the instrument's subscription level as needed.
	/// </summary>
	public interface IInstrument
	{
		/// <summary>
		/// InstrumentID is an int, the same key IInstrumentManager takes in GetInstrument and
		/// GetOrCreateInstrument.
		/// </summary>
		int InstrumentID { get; }
		string FullNameInGatewayFormat { get; }
		string DisplayName { get; }
		string Currency { get; }
		string Description { get; }
		string NameForSorting { get; }
		InstrumentType InstrumentType { get; }
		ScaledPrice MinTickSize { get; }
		ScaledPrice TickValue { get; }
		decimal PriceMultiplier { get; }
		bool IsExpired { get; }
		bool IsIndicative { get; }
		bool ReresolveInProgress { get; }
		bool EnabledForRealtimeQuotes { get; }
		InstrumentSubscriptionLevel SubscriptionLevel { get; }
		ContractStatus ContractStatus { get; }
		InstrumentState InstrumentState { get; }
		SettlementInfo SettlementInfo { get; }
		IEnumerable<StrategyLegInfo> Legs { get; }
		/// <summary>
		/// IInstrumentInternal redeclares GetMetadata and ContractStatus with new, so through that
		/// interface an implementation may answer them separately from these.
		/// </summary>
		InstrumentMetadata GetMetadata();

		/// <summary>
		/// Bid and Ask pair a price with a volume, while the Best* members give price, volume and
		/// time one by one, with volume and time nullable.
		/// </summary>
		PriceVolumePair Bid { get; }
		PriceVolumePair Ask { get; }
		ScaledPrice BestBid { get; }
		int? BestBidVolume { get; }
		DateTime? BestBidTime { get; }
		ScaledPrice BestAsk { get; }
		int? BestAskVolume { get; }
		DateTime? BestAskTime { get; }
		ScaledPrice CurrentPrice { get; }
		ScaledPrice LastTrade { get; }
		ScaledPrice LastAvailableTrade { get; }
		ScaledPrice LastAvailableQuote { get; }
		ScaledPrice YesterdaySettlement { get; }
		ScaledPrice YesterdayBarSettlementOrLast { get; }
		int? LastTradeVolume { get; }
		DateTime? LastTradeTime { get; }
		bool IsSettled { get; }
		PriceDirection LastTradePriceChangeDirection { get; }
		ScaledPrice NetChangeByTrade { get; }
		ScaledPrice NetChangeByLastQuote { get; }
		bool IsLastQuoteContainsNewHigh { get; }
		bool IsLastQuoteContainsNewLow { get; }
		DoM DomSnapshot { get; }

		void RequestLegs();
		void Resubscribe();
		SnakeDataSource GetSnakeDataSource();
		void ForceTick();
		/// <summary>
		/// SuspendAdjusting and ResumeAdjusting are meant to be called as a pair; the flag passed
		/// to ResumeAdjusting decides whether levels are adjusted on resume.
		/// </summary>
		void SuspendAdjusting();
		void ResumeAdjusting(bool adjustLevels);

		event Action<MetadataChangedEventArgs> MetadataChanged;
		event Action<TickArrivedEventArgs> TickArrived;
		event Action<DoMArrivedEventArgs> DoMArrived;
		event Action<BestBidAskArrivedEventArgs> BestBidAskArrived;
		event Action<BestBidAskArrivedEventArgs> BestBidAskWithVolumeArrived;
		event Action<IInstrument> StateArrived;
		event Action<InstrumentPropertyChangedEventArgs> PropertyChanged;
		event Action<Special> SpecialArrived;
		/// <summary>
		/// Both subscription events carry SubscriptionResponseEventArgs; SubscriptionFailed is
		/// raised separately for failures, and the event name keeps its spelling as declared.
		/// </summary>
		event Action<SubscriptionResponseEventArgs> SubscriptionResponseRecieved;
		event Action<SubscriptionResponseEventArgs> SubscriptionFailed;

		/// <summary>
		/// Listener counts exist for six events only; MetadataChanged, PropertyChanged and the two
		/// subscription events have none.
		/// </summary>
		int TickArrivedListenersCount { get; }
		int DoMArrivedListenersCount { get; }
		int BestBidAskArrivedListenersCount { get; }
		int BestBidAskWithVolumeArrivedListenersCount { get; }
		int SpecialArrivedListenersCount { get; }
		int StateArrivedListenersCount { get; }
	}
}
