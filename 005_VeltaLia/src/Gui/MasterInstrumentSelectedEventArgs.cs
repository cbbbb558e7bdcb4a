using System;
using VeltaLia.Cbi;

namespace VeltaLia.Gui
{
	/// <summary>
	/// Arguments of a master instrument selection: the master instrument selected.
	/// </summary>
	public class MasterInstrumentSelectedEventArgs : EventArgs
	{
		private MasterInstrument masterInstrument;

		public MasterInstrumentSelectedEventArgs(MasterInstrument masterInstrument)
		{
			this.masterInstrument = masterInstrument;
		}

		public MasterInstrument MasterInstrument
		{
			get { return masterInstrument; }
		}
	}
}
