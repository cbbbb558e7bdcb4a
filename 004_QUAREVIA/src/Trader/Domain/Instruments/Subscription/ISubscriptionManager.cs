/*
 * Declares the subscription manager's contract: subscribing instruments at a level, resolving
 * symbol text to instruments, and keeping a master table and per-contract statuses. Resolution
 * results come back through callbacks rather than return values. Contract statuses are keyed by
 * uint contract number.
 */
using QUAREVIA.Framework.Domain.Data.Communication;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Metadata.Instrument.Enums;
using QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces;
using QUAREVIA.Market.Domain.Metadata.Protocol.Enums;
using QUAREVIA.Market.Domain.Metadata.Protocol;
using QUAREVIA.Market.Domain.Metadata.Sessions.Interfaces;
using QUAREVIA.Trader.Brand;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.DataAccess.IMS;
using QUAREVIA.Trader.DataAccess.SessionManager;
using QUAREVIA.Trader.Domain.Instruments.Data.Communication;
using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;
using QUAREVIA.Trader.Domain.Instruments.Data;
using QUAREVIA.Trader.Domain.Instruments.InstrumentManager;
using QUAREVIA.Trader.Domain.Instruments.SymbolEnablement;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System;

namespace QUAREVIA.Trader.Domain.Instruments.Subscription
{
	/// <summary>
	/// The contract of ClientSubscriptionManagerImpl, as its callers use it.
	/// </summary>
	[QUAREVIA.Trader.Core.ComponentFramework.ComponentName("SubscriptionManager")]
	public interface ISubscriptionManager
	{
		void ProcessSubscriptionRequest(IInstrument instrument, QUAREVIA.Trader.Domain.Instruments.Data.Communication.InstrumentSubscriptionLevel subscriptionLevel);
		void ResolveOptionInstrumentByCustomNameAndCurrentPrice( string proposedSymbol, ScaledPrice currentPrice, Action<InstrumentResolutionResponseEventArgs> callback);
		/// <summary>
		/// The format argument tells how the proposed symbol text is written; the result arrives
		/// through the callback.
		/// </summary>
		void ProcessInstrumentResolutionRequest( string proposedSymbol, Action<InstrumentResolutionResponseEventArgs> callback, SymbolNameFormat format);
		/// <summary>
		/// Runs the kept resolution requests again; no arguments are taken, so the pending work
		/// lives in the implementation.
		/// </summary>
		void ReprocessResolutionRequests();
		void ResetResolutionExceptionsList();
		void ProcessUnexpectedQuote(uint contractNumber);
		MasterTable MasterTable { get; }
		/// <summary>
		/// Creates a status on first request for a contract number and returns it afterwards.
		/// </summary>
		ContractStatus GetOrCreateContractStatus(uint contractNumber);
		/// <summary>
		/// Takes the old and the new contract number, so statuses keyed by the old number can be
		/// brought under the new one.
		/// </summary>
		void UpdateContractNumber(uint oldContractNumber, uint newContractNumber);
		void ExpireContractStatus(uint contractNumber);
	}
}
