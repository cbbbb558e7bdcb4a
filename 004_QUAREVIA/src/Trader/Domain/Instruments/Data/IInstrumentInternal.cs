/*
 * Extends the public instrument view with the receiving side. It inherits IInstrument,
 * ISubscriptionEventsReceiver and IQuoteReceiver, and also exposes the two receivers as properties
 * so each can be handed out on its own. ProcessMetadataChanged takes updated metadata pushed into
 * the instrument.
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
	/// The service side of an instrument, used by the subscription and instrument managers.
	/// </summary>
	public interface IInstrumentInternal : IInstrument, ISubscriptionEventsReceiver, IQuoteReceiver
	{
		/// <summary>
		/// These hide the inherited members with new. An implementation can give them separately
		/// through explicit implementation, and which one runs then depends on the static type the
		/// caller holds.
		/// </summary>
		new ContractStatus ContractStatus { get; }
		new InstrumentMetadata GetMetadata();
		ISubscriptionEventsReceiver SubscriptionEventsReceiver { get; }
		IQuoteReceiver QuoteReceiver { get; }
		void ProcessMetadataChanged(InstrumentMetadata updatedMetadata);
	}
}
