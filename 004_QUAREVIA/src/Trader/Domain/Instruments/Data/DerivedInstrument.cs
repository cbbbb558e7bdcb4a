using Microsoft.Practices.ObjectBuilder2;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;

namespace QUAREVIA.Trader.Domain.Instruments.Data
{
	/// <summary>
	/// Represents an instrument which is a derivative of another instrument, such as a bond future
	/// or an option.
	/// </summary>
    internal abstract class DerivedInstrument : Instrument
	{
        protected DerivedInstrument(InstrumentMetadata metadata)
            : base(metadata)
		{
		}

		/// <summary>
		/// Instrument Id of the instrument from which this instrument is derived.
		/// </summary>
		public int UnderlyingInstrumentId
		{
			get { return getMetadata().UnderlyingInstrumentId; }
		}

		/// <summary>
		/// Throws InvalidMetadataException, after logging it, when the stored metadata is not
		/// derived metadata, so UnderlyingInstrumentId and ToString fail loudly on a mismatched
		/// instrument.
		/// </summary>
		private DerivedInstrumentMetadata getMetadata()
		{
			DerivedInstrumentMetadata metadata = GetMetadata() as DerivedInstrumentMetadata;
			if (metadata == null)
			{
				// Calls GetMetadata() again only to report the actual runtime type in the message.
				string message = string.Format("Metadata for InstrumentId={0} is not of type {1} but is {2}",
					InstrumentID, typeof (DerivedInstrumentMetadata), GetMetadata().GetType());

				LoggerHome.GetComponent().Error(message);
				throw new InvalidMetadataException(message);
			}

			return metadata;
		}

		public override string ToString()
		{
			return new ToStringUtility(typeof (DerivedInstrument))
			    .AppendBase(base.ToString())
			    .Append("UnderlyingInstrumentId", UnderlyingInstrumentId)
			    .ToString();
		}
	}
}
