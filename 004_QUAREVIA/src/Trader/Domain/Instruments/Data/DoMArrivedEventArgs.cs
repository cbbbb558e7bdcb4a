using QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Data;

namespace QUAREVIA.Trader.Domain.Instruments.Data
{
	/// <summary>
	/// Represents data associated with <see cref = "IInstrument.DoMArrived"/> event.
	/// </summary>
	public sealed class DoMArrivedEventArgs : InstrumentEventArgs
	{
		/// <summary>
		/// Left unassigned when the args carry an exception instead.
		/// </summary>
		public readonly DomQuote DoM;

		public DoMArrivedEventArgs(IInstrument instrument, DomQuote dom) : base(instrument)
     	{
			DoM = dom;
     	}

		public DoMArrivedEventArgs(System.Exception exception) : base(exception)
		{
		}
	}
}
