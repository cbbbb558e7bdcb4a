using System;

namespace QUAREVIA.Market.Service.QPAdapterContract.InstrumentConfiguration
{
    /// <summary>
    /// Tells that the parser data of an instrument changed.
    /// </summary>
    public class ParserInstrumentChangedEventArgs : EventArgs
    {
        public ParserInstrumentChangedEventArgs(IInstrumentParser instrumentParser)
        {
            InstrumentParser = instrumentParser;
        }

        public IInstrumentParser InstrumentParser { get; private set; }
    }
}
