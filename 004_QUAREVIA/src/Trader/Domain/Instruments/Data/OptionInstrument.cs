using System;
using System.Diagnostics.CodeAnalysis;

using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;

using QUAREVIA.Trader.DataAccess.DataServer.Price;

using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;
using QUAREVIA.Trader.Domain.Instruments.Subscription;

namespace QUAREVIA.Trader.Domain.Instruments.Data
{
	/// <summary>
	/// Option instrument
	/// </summary>
	internal sealed class OptionInstrument : DerivedInstrument, IOptionInstrument
	{
		#region IOptionInstrument Members

		/// <summary>
		/// See <see cref="IOptionInstrument.ExpirationDate"/>
		/// </summary>
		public DateTime ExpirationDate
		{
			// Time of day is dropped; only the calendar date is exposed.
			get { return getMetadata().ExpirationDate.Date; }
		}

		/// <summary>
		/// See <see cref="IOptionInstrument.StrikePrice"/>
		/// </summary>
		public ScaledPrice StrikePrice
		{
			get { return getMetadata().StrikePrice; }
		}

		/// <summary>
		/// See <see cref="IOptionInstrument.IsPut"/>
		/// </summary>
		public bool IsPut
		{
			// Only Put counts as put; any other type reads as not put.
			get { return getMetadata().InstrumentType == InstrumentType.Put; }
		}

		/// <summary>
		/// See <see cref="IOptionInstrument.RelativeOrder"/>
		/// </summary>
		public int RelativeOrder
		{
			get { return getMetadata().RelativeOrder; }
		}

		#endregion IOptionInstrument Members

		#region Init

		public OptionInstrument(InstrumentMetadata metadata) : base(metadata)
		{
		}
		#endregion

		#region Public Methods		

		/// <summary>
		/// Converts instance to <see cref="String"/> using strict flag.
		/// <seealso cref="ToStringUtility.Append(string, object)"/>
		/// </summary>
		/// <returns><see cref="String"/></returns>
		public override string ToString()
		{
			return new ToStringUtility(typeof(OptionInstrument)).AppendBase(base.ToString())
				.Append("StrikePrice", StrikePrice)
				.Append("ExpirationDate", ExpirationDate)
				.Append("IsPut", IsPut).ToString();
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Gets the instrument metadata and verifies its type.
		/// </summary>
		/// <returns>Instrument metadata, an instance of <see cref="OptionInstrumentMetadata"/>.</returns>
		/// <exception cref="InvalidMetadataException">Thrown when the metadata is not an instance of <see cref="OptionInstrumentMetadata"/>.</exception>
		private OptionInstrumentMetadata getMetadata()
		{
			// Each option property goes through this check, so wrong metadata throws on first
			// access rather than in the constructor.
			var metadata = GetMetadata() as OptionInstrumentMetadata;
			if (metadata == null)
			{
				string message = string.Format("Metadata for InstrumentId={0} is not of type {1} but is {2}",
				                               InstrumentID, typeof (OptionInstrumentMetadata), GetMetadata().GetType());

				ComponentHome<ILogger>.GetComponent().Error(message);
				throw new InvalidMetadataException(message);
			}

			return metadata;
		}

		#endregion
	}
}
