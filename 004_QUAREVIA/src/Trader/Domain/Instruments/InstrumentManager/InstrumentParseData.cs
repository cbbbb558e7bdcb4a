/*
 * Copies an instrument's identifiers, price scale, sign rule, volume flag and gateway name from
 * its metadata once, at construction, so response parsing can read them from this object. It also
 * keeps the instrument's contract status to report whether quotes are expected. A null instrument
 * or null metadata is rejected before anything is read.
 */
using QUAREVIA.Market.Domain.Data;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.DataServer;
using QUAREVIA.Trader.Domain.Instruments.Data;
using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;
using QUAREVIA.Trader.Domain.Instruments.Subscription;

namespace QUAREVIA.Trader.Domain.Instruments.InstrumentManager
{
	/// <summary>
	/// Collection of data required for instrument creation from DataServer response
	/// </summary>
	internal sealed class InstrumentParseData : IInstrumentParseData
	{
		private readonly ContractStatus _contractStatus;

		public InstrumentParseData(IInstrumentInternal instrument)
		{
			QUAREVIAUtils.VerifyArgumentNotNull(instrument, "instrument");

			InstrumentMetadata metadata = instrument.GetMetadata();
			QUAREVIAUtils.VerifyArgumentNotNull(metadata, "instrumentMetadata");

			// An instrument without a subscription events receiver leaves _contractStatus null,
			// which makes AreQuotesExpected false.
			if (instrument.SubscriptionEventsReceiver != null)
				_contractStatus = instrument.SubscriptionEventsReceiver.ContractStatus;

			InstrumentId = instrument.InstrumentID;
			ContractNumber = metadata.ContractNumber;
			InvariantId = metadata.InvariantID;
			DisplayScale = metadata.PriceScaleInMetadataFormat;
			PriceCanBeNegative = metadata.PriceCanBeNegative;
			ContractVolumeForToday = metadata.ContractVolumeForToday;
			FullName = metadata.FullNameInGatewayFormat;
		}

		public int InstrumentId { get; private set; }
		/// <summary>
		/// Unlike the other values, ContractNumber and InvariantId keep public setters, so callers
		/// can change them after construction.
		/// </summary>
		public uint ContractNumber { get; set; }
		public int InvariantId { get; set; }
		public DisplayScale DisplayScale { get; private set; }
		public bool PriceCanBeNegative { get; private set; }
		public bool ContractVolumeForToday { get; private set; }
		public string FullName { get; private set; }

		public bool AreQuotesExpected
		{
			// The status flags are read on each call, so the answer follows the contract status
			// after construction: true only while it is subscribed or subscribing.
			get { return _contractStatus != null && (_contractStatus.IsSubscribed || _contractStatus.IsSubscriptionInProgress); }
		}
	}
}
