using System;
using System.Globalization;
using VeltaLia.Cbi;

namespace VeltaLia.Gui
{
	/// <summary>
	/// Up/down control for a price: once an instrument is set, it steps by the instrument's tick
	/// size, shows as many decimals as the tick size has and rounds what is typed to a tick.
	/// </summary>
	public class PriceUpDown : NumericUpDownFix
	{
		private Instrument instrument;

		public PriceUpDown()
		{
		}

		/// <summary>
		/// The instrument whose tick size the control follows; null leaves the designer's settings.
		/// </summary>
		public Instrument Instrument
		{
			get { return instrument; }
			set
			{
				instrument = value;
				if (instrument == null || instrument.MasterInstrument.TickSize <= 0)
					return;

				string format	= Globals.GetTickFormatString(instrument.MasterInstrument.TickSize);
				DecimalPlaces	= format.IndexOf('.') < 0 ? 0 : format.Length - format.IndexOf('.') - 1;
				Increment		= (decimal) instrument.MasterInstrument.TickSize;
				Value			= Math.Min(Maximum, Math.Max(Minimum, Value));
			}
		}

		protected override void UpdateEditText()
		{
			if (UserEdit && instrument != null && instrument.MasterInstrument.TickSize > 0)
			{
				decimal typed;
				UserEdit = false;
				if (decimal.TryParse(Text, NumberStyles.Number, Cbi.Globals.CurrentCulture, out typed))
					Value = Math.Min(Maximum, Math.Max(Minimum, (decimal) instrument.MasterInstrument.Round2TickSize((double) typed)));
			}
			base.UpdateEditText();
		}
	}
}
