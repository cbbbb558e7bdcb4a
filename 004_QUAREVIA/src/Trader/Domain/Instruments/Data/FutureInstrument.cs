using System;
using System.Diagnostics;

using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;

namespace QUAREVIA.Trader.Domain.Instruments.Data
{
	/// <summary>
	/// Represents instrument for future contract.
	/// </summary>
	internal sealed class FutureInstrument : DerivedInstrument, IFutureInstrument
	{
		/// <summary>
		/// The metadata passed here must be a FutureInstrumentMetadata, or every contract property
		/// throws on access.
		/// </summary>
		public FutureInstrument(InstrumentMetadata metadata)
			: base(metadata)
		{ }

		#region IFutureInstrument implementation

		/// <summary>
		/// Gets contract month number.
		/// </summary>
		public int ContractMonth
		{
			[DebuggerStepThrough]
			get
			{
				return getMetadata().ContractMonth;
			}
		}

		/// <summary>
		/// Gets contract year number.
		/// </summary>
		public int ContractYear
		{
			[DebuggerStepThrough]
			get
			{
				return getMetadata().ContractYear;
			}
		}

		/// <summary>
		/// Gets expiration date.
		/// </summary>
		public DateTime ExpirationDate
		{
			[DebuggerStepThrough]
			get
			{
				return getMetadata().ExpirationDate;
			}
		}

		/// <summary>
		/// Gets relative order of specific instrument in future chain
		/// (starting with 1 for the front month).
		/// </summary>
		public int RelativeOrder
		{
			[DebuggerStepThrough]
			get
			{
				return getMetadata().RelativeOrder;
			}
		}

		#endregion

		#region private methods

		/// <summary>
		/// Casts the base metadata to the future type, logging and throwing
		/// InvalidMetadataException when it is another type; this is never returns null.
		/// </summary>
		private FutureInstrumentMetadata getMetadata()
		{
			FutureInstrumentMetadata metadata = GetMetadata() as FutureInstrumentMetadata;
			if (metadata == null)
			{
				// Built once and used for both the log entry and the exception so the two messages
				// match.
				var errorMessage = string.Format("Metadata for InstrumentId={0} is not of type {1} but is {2}",
					InstrumentID,
					typeof(FutureInstrumentMetadata),
					GetMetadata().GetType());
				ComponentHome<ILogger>.GetComponent().Error(errorMessage);
				throw new InvalidMetadataException(errorMessage);
			}
			return metadata;
		}

		#endregion

		/// <summary>
		/// Returns a String which represents this instance of object.
		/// </summary>
		public override string ToString()
		{
			// Reads the contract properties, so it throws as well when the metadata is of the
			// wrong type.
			return new ToStringUtility(typeof(FutureInstrument))
				.AppendBase(base.ToString())
				.Append("ContractMonth", ContractMonth)
				.Append("ContractYear", ContractYear)
				.Append("ExpirationDate", ExpirationDate)
				.ToString();
		}
	}
}
