/*
 * Abstract base for instrument event arguments, built either from an instrument or from an
 * exception. In the exception case, _instrument stays null.
 */
using System;
using QUAREVIA.Trader.Core.Events;

namespace QUAREVIA.Trader.Domain.Instruments.Data
{
  public abstract class InstrumentEventArgs : QUAREVIAEventArgs
  {
    private readonly IInstrument _instrument;

    public InstrumentEventArgs(IInstrument instrument)
    {
      _instrument = instrument;
    }

    public InstrumentEventArgs(Exception exception) : base(exception)
    {
    }

    public IInstrument Instrument
    {
      get
      {
        // CheckValid runs before every read of the instrument.
        CheckValid();
        return _instrument;
      }
    }
  }
}
