/*
 * Keeps instruments in two dictionaries, one by instrument id and one by full gateway-format name.
 * Its methods take no lock; SyncRoot is exposed so that callers can guard access to the collection
 * themselves.
 */
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.Domain.Instruments.Data;
using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;
using System.Collections.Generic;
using System.Diagnostics;

namespace QUAREVIA.Trader.Domain.Instruments.InstrumentManager
{
    internal sealed class InstrumentsCollection
    {
        private readonly IDictionary<int, IInstrumentInternal> _instrumentsByInstrumentID = new Dictionary<int, IInstrumentInternal>();
        private readonly IDictionary<string, IInstrumentInternal> _instrumentsByFullNameInGatewayFormat = new Dictionary<string, IInstrumentInternal>();
        private readonly object _syncRoot = new object();

        internal object SyncRoot
        {
            [DebuggerStepThrough]
            get { return _syncRoot; }
        }

        /// <summary>
        /// Values come from the name index and GetAllInstruments from the id index, so the two can
        /// differ.
        /// </summary>
        internal ICollection<IInstrumentInternal> Values
        {
            [DebuggerStepThrough]
            get { return _instrumentsByFullNameInGatewayFormat.Values; }
        }

        internal IEnumerable<string> FullNamesInGatewayFormat
        {
            [DebuggerStepThrough]
            get { return _instrumentsByFullNameInGatewayFormat.Keys; }
        }

        #region Internal methods

        /// <summary>
        /// An instrument with id 0 is left out of the id index, and one with an empty name is left
        /// out of the name index. A repeated id or name replaces the earlier instrument.
        /// </summary>
        internal void AddInstrument(IInstrumentInternal instrument)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(instrument, "instrument");

            InstrumentMetadata metadata = instrument.GetMetadata();

            if (metadata.InstrumentID != 0)
            {
                _instrumentsByInstrumentID[metadata.InstrumentID] = instrument;
            }

            if (!string.IsNullOrEmpty(metadata.FullNameInGatewayFormat))
            {
                _instrumentsByFullNameInGatewayFormat[metadata.FullNameInGatewayFormat] = instrument;
            }
        }

        [DebuggerStepThrough]
        internal ICollection<IInstrumentInternal> GetAllInstruments()
        {
            return _instrumentsByInstrumentID.Values;
        }

        /// <summary>
        /// Clears both the id index and the name index.
        /// </summary>
        internal void Clear()
        {
            _instrumentsByInstrumentID.Clear();
            _instrumentsByFullNameInGatewayFormat.Clear();
        }

        internal IInstrumentInternal GetInstrumentByInstrumentID(int instrumentID)
        {
            IInstrumentInternal result;
            if (!_instrumentsByInstrumentID.TryGetValue(instrumentID, out result))
            {
                return null;
            }
            return result;
        }

        /// <summary>
        /// Returns null for an unknown name; a null name makes the dictionary lookup throw
        /// ArgumentNullException.
        /// </summary>
        internal IInstrumentInternal GetInstrumentByFullName(string fullName)
        {
            IInstrumentInternal result;
            if (!_instrumentsByFullNameInGatewayFormat.TryGetValue(fullName, out result))
            {
                return null;
            }
            return result;
        }

        #endregion
    }
}
