/*
 * Resolves an option named by a proposed string using its underlying instrument's current price,
 * answering through the request's callback. The underlying either arrives already resolved or is
 * built from metadata, in which case it is taken from, or created into, a static cache keyed by
 * contract number. Execute sends the resolve request at once when a price is known; otherwise it
 * arms a timeout and waits for StateArrived, and whichever fires first detaches the handler and
 * either sends the request or reports an error.
 */
using System;
using System.Collections.Generic;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.DataAccess.SessionManager;
using QUAREVIA.Trader.Domain.Instruments.Data;
using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;
using QUAREVIA.Trader.Core.Utility;

namespace QUAREVIA.Trader.Domain.Instruments.Subscription
{
	/// <summary>
	/// Synchronously resolves specified option by custom name and price
	/// using underlying asset metadata and status
	/// </summary>
	internal sealed class OptionResolveCommand
	{
		#region Private Constants

		/// <summary>
		/// Passed as the timeout's argument list, since the timeout handler takes no arguments.
		/// </summary>
		private static readonly object[] _empty = new object[0];

		private const int STATE_ARRIVED_TIMEOUT = 60;

		#endregion

		#region Private Properties

		private readonly IInstrument _underlyingInstrument;
		/// <summary>
		/// Unique to this command, so removing it cancels only this command's timeout.
		/// </summary>
		private readonly Guid _stateArrivedPendingCallKey = Guid.NewGuid();
		private readonly InstrumentResolutionRequestItem _originalRequest;


		/// <summary>
		/// Shared by all commands; entries are overwritten but never removed here.
		/// </summary>
		private static readonly IDictionary<uint, Instrument> _notEnabledInstrumentByContractNumber = new SortedList<uint, Instrument>();

		#endregion

		#region Private Methods

		public OptionResolveCommand(IInstrument resolvedUnderlyingInstrument, InstrumentResolutionRequestItem originalRequest)
		{
			_originalRequest = originalRequest;
			_underlyingInstrument = resolvedUnderlyingInstrument;
		}

		public OptionResolveCommand(InstrumentMetadata metadata, InstrumentResolutionRequestItem originalRequest)
		{
			_originalRequest = originalRequest;
			Instrument underlyingInstrument;
			_notEnabledInstrumentByContractNumber.TryGetValue(metadata.ContractNumber, out underlyingInstrument);
			// A cached instrument is reused only when its metadata Equals the new metadata;
			// otherwise a new one replaces the cache entry for that contract number.
			if (underlyingInstrument == null || !metadata.Equals(underlyingInstrument.GetMetadata()))
			{
				underlyingInstrument = createUnderlyingInstrument(metadata);
				_notEnabledInstrumentByContractNumber[metadata.ContractNumber] = underlyingInstrument;
			}
			_underlyingInstrument = underlyingInstrument;
		}

		/// <summary>
		/// Returns null when no underlying has been cached for the contract number.
		/// </summary>
		public static Instrument GetInstrumentByContractNumber(uint contractNumber)
		{
			Instrument result;
			_notEnabledInstrumentByContractNumber.TryGetValue(contractNumber, out result);
			
			return result;
		}

		public void Execute()
		{	
			if (_underlyingInstrument.CurrentPrice != null)
			{
				sendResolveOptionRequest();
			}
			else
			{
				// processStateArrived removes this pending call by key; if it expires first,
				// processInstrumentStateArrivedTimeout reports a timeout.
				PendingCalls.Add(_stateArrivedPendingCallKey, processInstrumentStateArrivedTimeout, Synchronizer.Context,
								_empty, STATE_ARRIVED_TIMEOUT);
				_underlyingInstrument.StateArrived += processStateArrived;
			}
		}

		/// <summary>
		/// Cash and Future get their own types; any other type becomes UnknownInstrument with a
		/// logged warning, so the result is never null.
		/// </summary>
		private static Instrument createUnderlyingInstrument(InstrumentMetadata metadata)
		{
			Instrument underlyingInstrument;

			switch (metadata.InstrumentType)
			{
				case InstrumentType.Cash:
					underlyingInstrument = new CashSpotInstrument(metadata);
					break;

				case InstrumentType.Future:
					underlyingInstrument = new FutureInstrument(metadata);
					break;

				default:
					underlyingInstrument = new UnknownInstrument(metadata);
					string warnMessage = string.Format("Unexpected underlying instrument {0} of type {1}",
						metadata.FullNameInGatewayFormat, metadata.InstrumentType);
					ComponentHome<Core.Logger.ILogger>.GetComponent().Warn(warnMessage);
					break;
			}

			return underlyingInstrument;
		}


		private void sendResolveOptionRequest()
		{
			ComponentHome<ISubscriptionManager>.GetComponent().ResolveOptionInstrumentByCustomNameAndCurrentPrice(
					 _originalRequest.ProposedString, _underlyingInstrument.CurrentPrice, _originalRequest.Callback);
		}

		private void processStateArrived(IInstrument instrument)
		{
			PendingCalls.Remove(_stateArrivedPendingCallKey);

			if (_underlyingInstrument.CurrentPrice != null)
			{
				// The handler is detached before the request is sent.
				_underlyingInstrument.StateArrived -= processStateArrived;
				sendResolveOptionRequest();
			}
			else
			{
				// A state arrived but still without a price, so the callback gets
				// UnderlyingPriceIsNotValidException with empty result strings.
				_underlyingInstrument.StateArrived -= processStateArrived;
				_originalRequest.Callback(
					new InstrumentResolutionResponseEventArgs(
						new UnderlyingPriceIsNotValidException(_originalRequest.ProposedString), _originalRequest.ProposedString, string.Empty, string.Empty));
			}
		}

		private void processInstrumentStateArrivedTimeout()
		{
			// The StateArrived handler is detached here.
			_underlyingInstrument.StateArrived -= processStateArrived;
			_originalRequest.Callback(new InstrumentResolutionResponseEventArgs(QUAREVIATimeoutException.CreateSymbolResolutionTimeoutException(
				_originalRequest.ProposedString), _originalRequest.ProposedString, string.Empty, string.Empty));
		}

		#endregion
	}
}
