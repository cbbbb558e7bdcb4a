using System.Diagnostics;

namespace VeltaLia.Cbi
{
	/// <summary>
	/// Configurable levels for trace switch
	/// </summary>
	public class NTTraceSwitch : Switch
	{
		/// <summary>
		/// Alert method call trace level on/off 
		/// </summary>
		public bool Alerts
		{
			// Each flag property tests only its own bit of Level; any other bits set alongside it
			// do not change the result.
			get { return (Level & TraceLevel.Alerts) != 0; }
		}

		/// <summary>
		/// All trace level on/off 
		/// </summary>
		public bool All
		{
			// True when any bit of TraceLevel.All is set, not only when every category is on.
			get { return (Level & TraceLevel.All) != 0; }
		}

		/// <summary>
		/// Bars class trace level on/off 
		/// </summary>
		public bool Bars
		{
			get { return (Level & TraceLevel.Bars) != 0; }
		}

		/// <summary>
		/// Connection class trace level on/off 
		/// </summary>
		public bool Connect
		{
			get { return (Level & TraceLevel.Connect) != 0; }
		}

		/// <summary>
		/// Database trace level on/off 
		/// </summary>
		public bool DataBase
		{
			get { return (Level & TraceLevel.DataBase) != 0; }
		}

		/// <summary>
		/// Fundamental data trace level on/off
		/// </summary>
		public bool FundamentalData
		{
			get { return (Level & TraceLevel.FundamentalData) != 0; }
		}

		/// <summary>
		/// Low level GUI trace on/off
		/// </summary>
		public bool Gui
		{
			get { return (Level & TraceLevel.Gui) != 0; }
		}

		/// <summary>
		/// Indicator method trace level on/off 
		/// </summary>
		public bool Indicator
		{
			get { return (Level & TraceLevel.Indicator) != 0; }
		}

		/// <summary>
		/// Instrument lookup trace level on/off 
		/// </summary>
		public bool InstrumentLookup
		{
			get { return (Level & TraceLevel.InstrumentLookup) != 0; }
		}

		/// <summary>
		/// The combined trace level flags of this switch.
		/// </summary>
		public TraceLevel Level
		{
			// Level is stored in the base Switch's integer SwitchSetting, so every category flag
			// is one bit of that integer and several can be on at once.
			get { return (TraceLevel) SwitchSetting; }
			// Assigning replaces all flags at once; to add a category, combine with the current
			// value using |= as the listener does.
			set { SwitchSetting = (int) value; }
		}

		/// <summary>
		/// Marketdata class trace level on/off 
		/// </summary>
		public bool MarketData
		{
			get { return (Level & TraceLevel.MarketData) != 0; }
		}

		/// <summary>
		/// Marketdepth trace level on/off 
		/// </summary>
		public bool MarketDepth
		{
			get { return (Level & TraceLevel.MarketDepth) != 0; }
		}

		/// <summary>
		/// Native code trace level on/off 
		/// </summary>
		public bool Native
		{
			get { return (Level & TraceLevel.Native) != 0; }
		}

		/// <summary>
		/// News class trace level on/off 
		/// </summary>
		public bool News
		{
			get { return (Level & TraceLevel.News) != 0; }
		}

		/// <summary>
		/// Order class trace level on/off 
		/// </summary>
		public bool Order
		{
			get { return (Level & TraceLevel.Order) != 0; }
		}

		/// <summary>
		/// Data feed server trace level on/off 
		/// </summary>
		public bool Server
		{
			get { return (Level & TraceLevel.Server) != 0; }
		}

		/// <summary>
		/// Strategy method trace level on/off 
		/// </summary>
		public bool Strategy
		{
			get { return (Level & TraceLevel.Strategy) != 0; }
		}

		/// <summary>
		/// Strict trace level for unit testing on/off 
		/// </summary>
		public bool Strict
		{
			// Strict is a separate bit, so it is only on when the configured value includes it.
			get { return (Level & TraceLevel.Strict) != 0; }
		}

		/// <summary>
		/// Test trace level on/off 
		/// </summary>
		public bool Test
		{
			get { return (Level & TraceLevel.Test) != 0; }
		}

		/// <summary>
		/// Timer class trace level on/off 
		/// </summary>
		public bool Timer
		{
			get { return (Level & TraceLevel.Timer) != 0; }
		}

		/// <summary>
		/// Initializes an instance of the <see cref="NTTraceSwitch"/> class, specifying the display name and the description for the switch.
		/// </summary>
		public NTTraceSwitch(string displayName, string description) : base(displayName, description)
		{
		}
	}
}
