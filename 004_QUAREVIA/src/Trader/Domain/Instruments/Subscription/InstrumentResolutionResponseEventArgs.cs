/*
 * Carries the result of resolving a requested symbol: either an instrument or an exception, plus
 * the requested symbol and an optional list of further results. Display name and description are
 * set only by the exception constructors.
 */
using QUAREVIA.Trader.Core.Events;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.Domain.Instruments.Data;
using System;
using System.Collections.Generic;

namespace QUAREVIA.Trader.Domain.Instruments.Subscription
{
    /// <summary>
    /// Event arguments for type <code>InstrumentResolutionServiceProvider.InstrumentResolutionResponseEvent</code>.
    /// </summary>
    public sealed class InstrumentResolutionResponseEventArgs : QUAREVIAEventArgs
    {
        private readonly IInstrument _instrument;
        private readonly IList<InstrumentResolutionResponseEventArgs> _instrumentsList;
        private readonly string _proposedSymbol;
        private readonly string _displayName;
        private readonly string _instrumentDescription;

        public InstrumentResolutionResponseEventArgs(IInstrument instrument, string proposedSymbol)
            : this(instrument, null, proposedSymbol)
        {

        }

        /// <param name="instrument">Must not be null - construct with <code>Exception</code> if it didn't resolve.</param>
        /// <param name="proposedSymbol">Requested symbol, in gateway or legacy format</param>
        public InstrumentResolutionResponseEventArgs(IInstrument instrument, List<InstrumentResolutionResponseEventArgs> instrumentsList, string proposedSymbol)
        {
            // This check throws ArgumentException before the proposed symbol is checked.
            if (instrument == null)
            {
                throw new ArgumentException("instrument cannot be null, construct with an exception if it didn't resolve");
            }
            _instrument = instrument;
            QUAREVIAUtils.VerifyArgumentNotNull(proposedSymbol, "proposedSymbol");
            _proposedSymbol = proposedSymbol;
            _instrumentsList = instrumentsList;
        }

        /// <summary>
        /// Failure form: the exception goes to the base class, and the instrument stays null.
        /// </summary>
        public InstrumentResolutionResponseEventArgs(Exception exception, string proposedSymbol, string displayName, 
            string instrumentDescription)
            : this(exception, null, proposedSymbol, displayName, instrumentDescription)
        {
        }

        public InstrumentResolutionResponseEventArgs(Exception exception, List<InstrumentResolutionResponseEventArgs> instrumentsList,
            string proposedSymbol, string displayName, string instrumentDescription)
            : base(exception)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(proposedSymbol, "proposedSymbol");
            _proposedSymbol = proposedSymbol;
            _instrumentsList = instrumentsList;
            _displayName = displayName;
            _instrumentDescription = instrumentDescription;
        }

        /// <summary>
        /// Instrument, ProposedSymbol and InstrumentId all call CheckValid before returning.
        /// </summary>
        public IInstrument Instrument
        {
            get
            {
                CheckValid();
                return _instrument;
            }
        }

        public string ProposedSymbol
        {
            get
            {
                CheckValid();
                return _proposedSymbol;
            }
        }

        /// <summary>
        /// Returns the same field as ProposedSymbol without calling CheckValid.
        /// </summary>
        public string SafeProposedSymbol { get { return _proposedSymbol; } }

        /// <exception cref="Exception">If Exception != null</exception>
        public int InstrumentId
        {
            get
            {
                CheckValid();
                return _instrument.InstrumentID;
            }
        }

        public string DisplayName
        {
            get { return _displayName; }
        }

        public string InstrumentDescription
        {
            get { return _instrumentDescription; }
        }

        /// <summary>
        /// Null unless a list was passed to a constructor.
        /// </summary>
        public IList<InstrumentResolutionResponseEventArgs> InstrumentsList
        {
            get { return _instrumentsList; }
        }
    }
}
