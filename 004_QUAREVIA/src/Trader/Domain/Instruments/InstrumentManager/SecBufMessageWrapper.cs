/*
 * Turns a market-data message object into a wrapper that records the message's instrument id and
 * later forwards the message to the matching Apply method of an IQuoteReceiver. GetWrapperFor
 * tests the message type in a fixed order and returns null for an unrecognized type or a null
 * message. Each message type has one static wrapper instance that is reused: Assign overwrites its
 * data and InstrumentId, so a wrapper must be applied before the next message of the same type is
 * wrapped, and callers on different threads would share the same instance. ApplyToInstrument
 * forwards the message and then drops its reference.
 */
using QUAREVIA.Market.Domain.Data.Quote;
using QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Data;
using QUAREVIA.Trader.Domain.Instruments.Data;

namespace QUAREVIA.Trader.Domain.Instruments.InstrumentManager
{
	/// <summary>
	/// Wrapper around SecBufMessage received as an event data
	/// </summary>
	internal abstract class SecBufMessageWrapper
	{
		#region Public Properties

		/// <summary>
		/// Set by Assign and kept after ApplyToInstrument, which clears only the message reference.
		/// </summary>
		public int InstrumentId { get; protected set; }

		#endregion
		
		/// <summary>
		/// Created once per message type and shared by every call to GetWrapperFor.
		/// </summary>
		private static readonly CorrectionWrapper _correctionWrapper = new CorrectionWrapper();
		private static readonly TradeWrapper _tradeWrapper = new TradeWrapper();
		private static readonly SpecialWrapper _specialWrapper = new SpecialWrapper();
		private static readonly BbaWrapper _bbaWrapper = new BbaWrapper();
		private static readonly DomQuoteWrapper _domWrapper = new DomQuoteWrapper();
		private static readonly MasterTableUpdateWrapper _mtUpdateWrapper = new MasterTableUpdateWrapper();
		private static readonly IndicativeOpenWrapper _indicativeOpenWrapper = new IndicativeOpenWrapper();

		/// <summary>
		/// The checks run in order, so a message matching more than one of these types goes to the
		/// first listed wrapper.
		/// </summary>
		public static SecBufMessageWrapper GetWrapperFor(object mesage)
		{
			if (mesage is DomQuote)
			{
				return _domWrapper.Assign(mesage);
			}
			if (mesage is BestBidAsk)
			{
				return _bbaWrapper.Assign(mesage);
			}
			if (mesage is Trade)
			{
				return _tradeWrapper.Assign(mesage);
			}
            if (mesage is MTUpdateBase)
			{
				return _mtUpdateWrapper.Assign(mesage);
			}
			if (mesage is IndicativeOpen)
			{
				return _indicativeOpenWrapper.Assign(mesage);
			}
			if (mesage is Special)
			{
				return _specialWrapper.Assign(mesage);
			}
			if (mesage is QPCorrection)
			{
				return _correctionWrapper.Assign(mesage);
			}
			return null;
		}

		#region Abstract Interface

		public abstract void ApplyToInstrument(IQuoteReceiver instrument);

		#endregion

		#region Concrete wrappers

		private class CorrectionWrapper : SecBufMessageWrapper
		{
			#region Private Properties

			private QPCorrection _data;

			#endregion

			#region Public Methods

			/// <summary>
			/// The cast throws for any other type; GetWrapperFor calls it only after its own type
			/// check.
			/// </summary>
			public SecBufMessageWrapper Assign(object message)
			{
				_data = (QPCorrection)message;
				// Unlike the other wrappers, the id comes from the nested CorrectionData rather
				// than the message itself.
				InstrumentId = _data.CorrectionData.InstrumentId;

				return this;
			}

			public override void ApplyToInstrument(IQuoteReceiver instrument)
			{
				instrument.ApplyCorrection(_data);
				// After this, applying again without a new Assign passes null to the receiver.
				_data = null;
			}

			#endregion
		}


		/// <summary>
		/// Same pattern as CorrectionWrapper, but the id is read straight from the trade message.
		/// </summary>
		private class TradeWrapper : SecBufMessageWrapper
		{
			#region Private Properties

			private Trade _data;

			#endregion

			#region Public Methods

			public SecBufMessageWrapper Assign(object message)
			{
				_data = (Trade)message;
				InstrumentId = _data.InstrumentId;

				return this;
			}

			public override void ApplyToInstrument(IQuoteReceiver instrument)
			{
				instrument.ApplyTrade(_data);
				_data = null;
			}

			#endregion
		}


		private class SpecialWrapper : SecBufMessageWrapper
		{
			#region Private Properties

			private Special _data;

			#endregion

			#region Public Methods

			public SecBufMessageWrapper Assign(object message)
			{
				_data = (Special)message;
				InstrumentId = _data.InstrumentId;

				return this;
			}

            public override void ApplyToInstrument(IQuoteReceiver instrument)
			{
				instrument.ApplySpecial(_data);
				_data = null;
			}

			#endregion
		}


		private class DomQuoteWrapper : SecBufMessageWrapper
		{		
			#region Private Properties

			private DomQuote _data;

			#endregion

			#region Public Methods

			public SecBufMessageWrapper Assign(object message)
			{
				_data = (DomQuote)message;
				InstrumentId = _data.InstrumentId;

				return this;
			}

            public override void ApplyToInstrument(IQuoteReceiver instrument)
			{
				instrument.ApplyDomQuote(_data);
				_data = null;
			}

			#endregion
		}


		private class BbaWrapper : SecBufMessageWrapper
		{
			#region Private Properties

			private BestBidAsk _data;

			#endregion

			#region Public Methods

			public SecBufMessageWrapper Assign(object message)
			{
				_data = (BestBidAsk)message;
				InstrumentId = _data.InstrumentId;

				return this;
			}

			public override void ApplyToInstrument(IQuoteReceiver instrument)
			{
				instrument.ApplyBestBidAsk(_data);
				_data = null;
			}

			#endregion
		}


		/// <summary>
		/// Accepts any MTUpdateBase, so every derived master-table update message shares this
		/// single wrapper.
		/// </summary>
		private class MasterTableUpdateWrapper : SecBufMessageWrapper
		{
			#region Private Properties

			private MTUpdateBase _data;

			#endregion

			#region Public Methods

			public SecBufMessageWrapper Assign(object message)
			{
				_data = (MTUpdateBase)message;
				InstrumentId = _data.InstrumentId;
				return this;
			}

            public override void ApplyToInstrument(IQuoteReceiver instrument)
			{
				instrument.ApplyMasterTableUpdate(_data);
				_data = null;
			}

			#endregion
		}


		private class IndicativeOpenWrapper : SecBufMessageWrapper
		{
			#region Private Properties

			private IndicativeOpen _data;

			#endregion

			#region Public Methods

			public SecBufMessageWrapper Assign(object message)
			{
				_data = (IndicativeOpen)message;
				InstrumentId = _data.InstrumentId;

				return this;
			}

            public override void ApplyToInstrument(IQuoteReceiver instrument)
			{
				instrument.ApplyIndicativeOpen(_data);
				_data = null;
			}

			#endregion
		}

		#endregion
	}
}
