using System;
using System.Diagnostics;
using QUAREVIA.Trader.Core.Events;
using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;

namespace QUAREVIA.Trader.Domain.Instruments.Data
{
    /// <summary>
    /// Represents the metadata changed event args
    /// </summary>
    public sealed class MetadataChangedEventArgs :
        QUAREVIAEventArgs<InstrumentMetadata>
    {
        /// <summary>
        /// The id is kept separately, because the failure constructor carries an exception and no
        /// metadata to read the id from.
        /// </summary>
        private readonly int _instrumentId;

        /// <summary>
        /// Creates an instance of MetadataChangedEventArgs.
        /// </summary>
        /// <param name="instrumentMetadata">The instrument metadata.</param>
        public MetadataChangedEventArgs(InstrumentMetadata instrumentMetadata)
            : base(instrumentMetadata)
        {
            // Throws if instrumentMetadata is null, since its id is read straight away.
            _instrumentId = instrumentMetadata.InstrumentID;
        }

        /// <summary>
        /// Creates an instance of MetadataChangedEventArgs.
        /// </summary>
        /// <param name="instrumentId">The metadata id.</param>
        /// <param name="exception">The metadata exception.</param>
        public MetadataChangedEventArgs(int instrumentId, Exception exception)
            : base(exception)
        {
            // On failure the id comes from the caller, which ties the exception to an instrument.
            _instrumentId = instrumentId;
        }

        /// <summary>
        /// Gets the id of metadata whether update has failed with some exception.
        /// </summary>
        public int SafeInstrumentId
        {
            // Always available, whether the event carries metadata or an exception.
            [DebuggerStepThrough]
            get { return _instrumentId; }
        }
    }
}
