#region Using declarations
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Drawing.Design;
using System.Xml.Serialization;
using VeltaLia.Cbi;
#endregion

// This namespace holds Data constructs in this plug-in
namespace VeltaLia.Data
{
	///<summary>
	/// This class holds the custom adapter implementation for an external system.
	///</summary>
	public class ExternalAdapter : VeltaLia.Adapter.IAdapter, VeltaLia.Adapter.IMarketData
	{
		#region Variables
		/// <summary>
		/// Static fields are shared by every adapter instance; the constructor overwrites
		/// connection and resets the error list and subscription table, so the last constructed
		/// adapter owns them.
		/// </summary>
		private static Connection connection				= null;
		private static ArrayList errorInstruments			= null;
		private static SortedList extern2Instrument			= null;
		/// <summary>
		/// Created lazily under the type lock so concurrent first callers share one cache; later
		/// Add calls in GetInstrument are not locked, which is why every Add is guarded by
		/// Contains.
		/// </summary>
		internal static SortedList Extern2Instrument
		{
			get
			{
				lock (typeof(ExternalAdapter))
					if (extern2Instrument == null)
						extern2Instrument = new SortedList();
				return extern2Instrument;
			}
		}
		private static Hashtable instrument2MarketData		= null;
		private static int runningAdapters					= 0;
		private bool countsAsRunning						= false;
		#endregion

		#region Adapter methods
		///<summary>
		/// This is where we connect the adapter to your trading platform API calls.
		///</summary>
		public void Connect() 
		{
			ExternalOptions options = (ExternalOptions) connection.Options;
			if (Globals.TraceSwitch.Connect)
				Trace.WriteLine("(" + connection.Name + ") ExternalAdapter.Adapter.Connect: user='" + options.User + "' mode=" + options.Mode);
			
			// The check and the increment must sit in one lock, otherwise two Connect calls could
			// both see zero and both run.
			lock (typeof(ExternalAdapter))
			{
				// We only allow one instance of the adapter, prevent further instances from being created.
				if (runningAdapters != 0)
				{
					// The rejected instance reports Disconnected and returns without touching
					// runningAdapters, so its later Disconnect leaves the counter alone.
					connection.ProcessEventArgs(new ConnectionStatusEventArgs(connection, ErrorCode.Panic, "There can only run one external adapter instance at a time", ConnectionStatus.Disconnected, ConnectionStatus.Disconnected));
					return;	
				}
				
				// We have one instance running now
				runningAdapters++;
				countsAsRunning = true;
			}

			// Report available currencies and exchanges
			connection.Currencies				= new Currency[] { Currency.Unknown };
			connection.Exchanges				= new Exchange[] { Exchange.Default };

			// Report supported features
			connection.Features					= new Feature[] { Feature.MarketData, Feature.InstrumentLookup, Feature.SynchronousInstrumentLookup };
			connection.MarketDataTypes			= new MarketDataType[] { MarketDataType.Ask, MarketDataType.Bid, MarketDataType.Last };

			// Indicate that news is not a supported feature
			connection.NewsProviders			= new NewsProvider[] { };

			// Client side will only load the appropriate contract mapping for the following allowed instrument types: Stock, Future, Option, Index, Currency, CFD
			connection.InstrumentTypes			= new InstrumentType[] { InstrumentType.Currency, InstrumentType.Future, InstrumentType.Index, InstrumentType.Stock };

			// Report supported functionality
			connection.AccountItems				= new AccountItem[] { AccountItem.BuyingPower, AccountItem.CashValue };
			connection.Actions					= new OrderAction[] { OrderAction.Buy, OrderAction.BuyToCover, OrderAction.Sell, OrderAction.SellShort };
			connection.MarketPositions			= new MarketPosition[] { MarketPosition.Flat, MarketPosition.Long, MarketPosition.Short };
			connection.OrderStates				= new OrderState[] { OrderState.Cancelled, OrderState.Filled, OrderState.Initialized, OrderState.PartFilled, OrderState.PendingChange, OrderState.PendingCancel, OrderState.PendingSubmit, OrderState.Accepted, OrderState.Rejected, OrderState.Working };
			connection.OrderTypes				= new OrderType[] { OrderType.Market, OrderType.Limit, OrderType.Stop, OrderType.StopLimit };
			connection.TimeInForces				= new TimeInForce[] { TimeInForce.Day, TimeInForce.Gtc, TimeInForce.Gtd }; 

			// Successfully connected
			connection.ProcessEventArgs(new ConnectionStatusEventArgs(connection, ErrorCode.NoError, "", ConnectionStatus.Connected, ConnectionStatus.Connected));
		}
	
		///<summary>
		/// This is where we disconnect the adapter from your trading platform API.
		///</summary>
		public void Disconnect() 
		{
			if (Globals.TraceSwitch.Connect)
				Trace.WriteLine("(" + connection.Name + ") ExternalAdapter.Adapter.Disconnect");
			
			// Decremented under the lock used in Connect, only by the instance that incremented.
			lock (typeof(ExternalAdapter))
			{
				if (countsAsRunning)
				{
					runningAdapters--;
					countsAsRunning = false;
				}
			}

			connection.ProcessEventArgs(new ConnectionStatusEventArgs(connection, ErrorCode.NoError, "", ConnectionStatus.Disconnected, ConnectionStatus.Disconnected));
		}
		#endregion

		#region Constructors / Destructors
		internal ExternalAdapter(Connection connection)
		{
			ExternalAdapter.connection			= connection;
			errorInstruments					= new ArrayList();
			instrument2MarketData				= new Hashtable();
		}
		#endregion
		
		#region Helper functions
		private static string Exchange2Extern(Exchange exchange)
		{
			switch (exchange)
			{
				// The external source names Eurex "DTB"; every other exchange passes through under
				// its enum name.
				case Exchange.Eurex: return "DTB";
			}
			return exchange.ToString();
		}
		#endregion

		#region Instrument helper methods
		/// <summary>
		/// This method returns all valid external instruments for a VeltaLia instrument.
		/// </summary>
		internal static StringCollection GetExternalInstrument(Instrument intern)
		{
			StringCollection instruments = new StringCollection();
			// The platform full name is always the first candidate, so a count above one means a
			// cached external alias was found.
			instruments.Add(intern.FullName);
			
			foreach (DictionaryEntry entry in Extern2Instrument)
			{
				if (((Instrument) entry.Value).FullName == intern.FullName)
					instruments.Add((string) entry.Key);
			}
			
			// check if we already added external instrument into our instrument table
			if (instruments.Count > 1)
				return instruments;
				
			// add the external instrument name, if available
			foreach(string inst in new string[] { intern.MasterInstrument.Name, intern.MasterInstrument.GetProviderName(Provider.External) })
			{
				// All three variants start as the bare name, so for non-futures the Contains
				// checks below add it only once.
				string full  = inst;
				string full2 = inst;
				string full3 = inst;

				if (inst.Length > 0)				
				{
					if (intern.MasterInstrument.InstrumentType == InstrumentType.Future)
					{
						// Futures get a leading "@" form, the same prefix GetInstrument treats as
						// a continuous-contract name.
						full = "@" + inst;
						
						switch (intern.Expiry.Month)
						{
							case 1:
								// Two-digit year form: March 2009 on master "ES" gives "ESH09";
								// assumes expiries between 2000 and 2099.
								full2 = inst + "F" + (intern.Expiry.Year - 2000).ToString("00");
								// Single-digit year form with a space: March 2009 gives "ES H9";
								// years ten apart produce the same string.
								full3 = inst + " F" + (intern.Expiry.Year % 10).ToString("0");
								break;
							case 2:
								full2 = inst + "G" + (intern.Expiry.Year - 2000).ToString("00");
								full3 = inst + " G" + (intern.Expiry.Year % 10).ToString("0");
								break;
							case 3:
								full2 = inst + "H" + (intern.Expiry.Year - 2000).ToString("00");
								full3 = inst + " H" + (intern.Expiry.Year % 10).ToString("0");
								break;
							case 4:
								full2 = inst + "J" + (intern.Expiry.Year - 2000).ToString("00");
								full3 = inst + " J" + (intern.Expiry.Year % 10).ToString("0");
								break;
							case 5:
								full2 = inst + "K" + (intern.Expiry.Year - 2000).ToString("00");
								full3 = inst + " K" + (intern.Expiry.Year % 10).ToString("0");
								break;
							case 6:
								full2 = inst + "M" + (intern.Expiry.Year - 2000).ToString("00");
								full3 = inst + " M" + (intern.Expiry.Year % 10).ToString("0");
								break;
							case 7:
								full2 = inst + "N" + (intern.Expiry.Year - 2000).ToString("00");
								full3 = inst + " N" + (intern.Expiry.Year % 10).ToString("0");
								break;
							case 8:
								full2 = inst + "Q" + (intern.Expiry.Year - 2000).ToString("00");
								full3 = inst + " Q" + (intern.Expiry.Year % 10).ToString("0");
								break;
							case 9:
								full2 = inst + "U" + (intern.Expiry.Year - 2000).ToString("00");
								full3 = inst + " U" + (intern.Expiry.Year % 10).ToString("0");
								break;
							case 10:
								full2 = inst + "V" + (intern.Expiry.Year - 2000).ToString("00");
								full3 = inst + " V" + (intern.Expiry.Year % 10).ToString("0");
								break;
							case 11:
								full2 = inst + "X" + (intern.Expiry.Year - 2000).ToString("00");
								full3 = inst + " X" + (intern.Expiry.Year % 10).ToString("0");
								break;
							case 12:
								full2 = inst + "Z" + (intern.Expiry.Year - 2000).ToString("00");
								full3 = inst + " Z" + (intern.Expiry.Year % 10).ToString("0");
								break;
						}
					}
	
					if (!instruments.Contains(full))
						instruments.Add(full);
					if (!instruments.Contains(full2))
						instruments.Add(full2);
					if (!instruments.Contains(full3))
						instruments.Add(full3);
				}
			}

			return instruments;
		}

		///<summary>
		/// This method takes in the name of an instrument coming from QuoteTracker chart instrument dropdown and
		/// returns the appropriate VeltaLia instrument object.
		///</summary>
		public static Instrument GetInstrument(string name)
		{
			// Empty names return at once; name[0] below would throw on an empty string.
			if (name.Length == 0)
				return null;
			
			// Suffix and prefix stripping runs before every lookup so all variants of one symbol
			// share one cache key; "X:ESH09:A" becomes "ESH09". A null name throws here.
			name = System.Text.RegularExpressions.Regex.Replace(name, @"\:A$", String.Empty);
			name = System.Text.RegularExpressions.Regex.Replace(name, @"\:B$", String.Empty);
			name = System.Text.RegularExpressions.Regex.Replace(name, @"^[^\:]*\:", String.Empty);
			name = System.Text.RegularExpressions.Regex.Replace(name, @"\.P$", String.Empty);
			name = System.Text.RegularExpressions.Regex.Replace(name, @"\.C$", String.Empty);
			name = System.Text.RegularExpressions.Regex.Replace(name, @"\.D$", String.Empty);
			// Runs of whitespace collapse to one space so the later Split(' ') yields no empty
			// parts.
			name = System.Text.RegularExpressions.Regex.Replace(name, @"\s+", " ");
			
			// Cache hit path; every successful branch below stores the normalised name so the
			// costly scans run only once per symbol.
			Instrument instrument = (Instrument) Extern2Instrument[name];
			if (instrument != null)
				return instrument;

			// let the management lib provide us with a match, if we have some instrument in our database which
			// have set the "external" provider name equal than the requested name
			try 
			{
				// Lookups may throw for unknown names; each attempt is wrapped so a failure simply
				// falls through to the next strategy.
				if ((instrument = Instrument.GetObject(name)) != null)			
				{
					if (!Extern2Instrument.Contains(name))
						Extern2Instrument.Add(name, instrument);

					return instrument;
				}
			}
			catch {}

			// perhaps the instrument is an equity
			try 
			{
				if ((instrument = Instrument.GetObject(name + " Default")) != null)			
				{
					if (!Extern2Instrument.Contains(name))
						Extern2Instrument.Add(name, instrument);

					return instrument;
				}
			}
			catch {}

			// check for all exchanges: maybe the instrument is assigned to an exchange name
			try
			{
				// Tries "name Exchange" for every exchange in enum order; the first match wins.
				foreach (Exchange ex in Enum.GetValues(typeof(Exchange)))
				{
					if ((instrument = Instrument.GetObject(name + " " + ex.ToString())) != null)
					{
						if (!Extern2Instrument.Contains(name))
							Extern2Instrument.Add(name, instrument);
						return instrument;
					}
				}
			}
			catch {}
			
			// maybe it's the external provider name of an instrument (e.g. German Bund)
			try
			{
				foreach(Instrument inst in Instrument.GetObjects())
				{
					string full  = inst.ToString().Replace("^", "");
					// The master name is swapped for its InteractiveBrokers provider name, and
					// full3 also maps the exchange, so a symbol can match on either provider
					// convention.
					full = System.Text.RegularExpressions.Regex.Replace(full, "^" + inst.MasterInstrument.Name + " ", inst.MasterInstrument.GetProviderName(Provider.InteractiveBrokers) + " ");

					string full2 = System.Text.RegularExpressions.Regex.Replace(inst.ToString().Replace("^", ""), " " + inst.Exchange + "$", " " + Exchange2Extern(inst.Exchange));
					string full3 = System.Text.RegularExpressions.Regex.Replace(full, " " + inst.Exchange + "$", " " + Exchange2Extern(inst.Exchange));
				
					if (inst.FullName.ToUpper() == name.ToUpper() || inst.ToString().ToUpper() == name.ToUpper() ||
						full.ToUpper() == name.ToUpper() || full2.ToUpper() == name.ToUpper() ||
						full3.ToUpper() == name.ToUpper())
					{
						if (!Extern2Instrument.Contains(name))
							Extern2Instrument.Add(name, inst);
						return inst;
					}
				}
			}
			catch {}

			string[] split = null;

			// QuoteTracker-style external futures name: "@ODX1"
			if (name[0] == '@')
			{
				// check for all known master instruments whether the requested instrument matches with next expiration cycle
				try
				{
					foreach(Instrument inst in Instrument.GetObjects())
					{
						string external = inst.MasterInstrument.GetProviderName(Provider.External);
						// A provider name of the form "ROOT|MM-YY" pins a fixed contract month;
						// e.g. "ODX|03-09" with "@ODX" resolves to March 2009.
						if (external.IndexOf('|') > 0)
						{
							split = external.Split('|');
							if (split.Length == 2)
							{
								string[] split2 = split[1].Trim().Split('-');
								if (split2.Length == 2 && split[0] == name.Substring(1))
								{
									// TrimStart('0') turns "00" into an empty string, which
									// Convert.ToInt32 rejects; the surrounding catch swallows that
									// and the search continues at the exchange check.
									instrument = Instrument.GetObject(inst.MasterInstrument.Name, inst.MasterInstrument.InstrumentType, inst.Exchange, new DateTime(2000 + Convert.ToInt32(split2[1].Trim().TrimStart('0')), Convert.ToInt32(split2[0].Trim().TrimStart('0')), 1), inst.StrikePrice, inst.Right);
									if (instrument != null)
									{
										if (!Extern2Instrument.Contains(name))
											Extern2Instrument.Add(name, instrument);
										return instrument;
									}
								}
							}
						}
						else if (external == name.Substring(1))
						{
							// A plain provider name maps the "@" form to the contract with the
							// next expiry after now.
							instrument = Instrument.GetObject(inst.MasterInstrument.Name, inst.MasterInstrument.InstrumentType, inst.Exchange, inst.MasterInstrument.NextExpiry(DateTime.Now), inst.StrikePrice, inst.Right);
							if (instrument != null)
							{
								if (!Extern2Instrument.Contains(name))
									Extern2Instrument.Add(name, instrument);
								return instrument;
							}
						}
					}
				}
				catch {}
			}

			// Check whether an exchange has been appended				
			Exchange eExchange	= Exchange.Default;
			string trimmed		= name;
			split				= name.Split(' ');

			if (split.Length > 1)
			{
				foreach (Exchange ex in Enum.GetValues(typeof(Exchange)))
				{
					// A trailing word equal to an exchange name is split off, so "ES H9 Globex"
					// searches "ES H9" on that exchange.
					if (ex.ToString().ToUpper() == split[split.Length - 1].ToUpper())
					{
						eExchange = ex;
						trimmed = string.Empty;
						for (int i = 0; i < split.Length - 1; i++)
							trimmed += (trimmed.Length > 0 ? " " : "") + split[i];
					}
				}
			}

			// Spaces are removed so "ES H9" and "ESH9" parse alike.
			string trimmed2 = trimmed.Replace(" ", "");

			// Check whether instrument is a CME futures.
			if (trimmed2.Length > 2 && char.IsDigit(trimmed2[trimmed2.Length - 1]))
			{
				try
				{
					// L points at the first year digit: one or two trailing digits are the year,
					// the letter before them the month.
					int L = trimmed2.Length - 1;
					if (trimmed2.Length >= 2 && char.IsDigit(trimmed2[L - 1]))
						L --;
								
					// possible master name
					string _master			= trimmed2.Substring(0, L - 1);
					// possible month code
					int _month				= 0;
					// The month letter is mapped through this table; any other letter ends the
					// whole lookup with null instead of trying the later strategies.
					switch (trimmed2[L - 1])
					{
						case 'B': _month = 9; break;
						case 'C': _month = 10; break;
						case 'D': _month = 1; break;
						case 'E': _month = 2; break;
						case 'F': _month = 1; break;
						case 'G': _month = 2; break;
						case 'H': _month = 3; break;
						case 'I': _month = 3; break;
						case 'J': _month = 4; break;
						case 'K': _month = 5; break;
						case 'L': _month = 4; break;
						case 'M': _month = 6; break;
						case 'N': _month = 7; break;
						case 'O': _month = 5; break;
						case 'P': _month = 6; break;
						case 'Q': _month = 8; break;
						case 'R': _month = 8; break;
						case 'T': _month = 7; break;
						case 'U': _month = 9; break;
						case 'V': _month = 10; break;
						case 'W': _month = 11; break;
						case 'X': _month = 11; break;
						case 'Y': _month = 12; break;
						case 'Z': _month = 12; break;
						default : return null;
					}
						
					// verify that the master instrument is a CME instrument by searching for the external provider name
					MasterInstrument masterInstrument = MasterInstrument.GetByProviderName(_master, InstrumentType.Future, Provider.External);
					// Returning null here also skips the index, currency and stock fallbacks for
					// any name ending in a digit.
					if (masterInstrument == null)
						return null;
 
					// The year is read as 2000 plus the trailing digits, so "ESH9" means 2009, and
					// the first listed exchange of the master is used.
					if ((instrument = Instrument.GetObject(masterInstrument.Name, masterInstrument.InstrumentType, masterInstrument.Exchanges[0], new DateTime(2000 + Convert.ToInt32(trimmed2.Substring(L)), _month, 1), 0, Right.Unknown)) != null)
					{
						if (!Extern2Instrument.Contains(name))
							Extern2Instrument.Add(name, instrument);
						return instrument;
					}
	
					return null;
				}
				catch {}
			}
			
			// Try using the QuoteTracker naming convention for commodity cash indices: "XXXXXX" has to become "$XXXXXX Default"
			if (trimmed2.Length == 6) // such indices all have 6 letters
			{
				try 
				{
					if ((instrument = Instrument.GetObject("$" + trimmed2 + " Default")) != null)			
					{
						if (!Extern2Instrument.Contains(name))
							Extern2Instrument.Add(name, instrument);
						return instrument;
					}
				}
				catch {}
			} 
			
			// Try using the QuoteTracker naming convention for cash indices: "$OEX" has to become "^OEX"
			if (trimmed2.Length > 1 && trimmed2[0] == '$')
			{
				try 
				{
					if ((instrument = Instrument.GetObject("^" + trimmed2.Substring(1))) != null)			
					{
						if (!Extern2Instrument.Contains(name))
							Extern2Instrument.Add(name, instrument);
						return instrument;
					}
				}
				catch {}
			}
		
			// check whether the public currency name is equal any of our currency external provider names
			// e.g. public name "UKP/USD" has to become "Currencies USD-UKP Futures Default"
			MasterInstrument master = MasterInstrument.GetByProviderName(name, InstrumentType.Currency, Provider.External);
			// Currencies are looked up by external provider name on the full normalised name,
			// using MaxDate as the expiry.
			if ((master != null) && ((instrument = Instrument.GetObject(master.Name, master.InstrumentType, master.Exchanges[0], Globals.MaxDate, 0, Right.Unknown)) != null))
			{
				if (!Extern2Instrument.Contains(name))
					Extern2Instrument.Add(name, instrument);
				return instrument;
			}
			
			// check for equity names consisting of letters only
			bool only_letters = true;
			// Underscores count as letters so such symbols still qualify as stock names.
			foreach (char c in trimmed2.ToCharArray())
				only_letters &= char.IsLetter(c) || c == '_';
			if (only_letters)
			{
				// The result is cached only when GetStock resolves the name.
				instrument = Instrument.GetStock(trimmed2, eExchange);
				
				if (instrument != null && !Extern2Instrument.Contains(name))
					Extern2Instrument.Add(name, instrument);
				return instrument;
			}
			
			return null;
		}

		public void InstrumentLookup(Instrument instrumentTemplate)
		{
		}
		#endregion

		#region Real-time helper methods
		internal static void OnMarketData(string inst, MarketDataType dataType, double price, int size, DateTime timestamp)
		{
			if (connection == null)
				return;
			
			Instrument instrument = GetInstrument(inst);
			if (instrument == null)
				return;

			// Missing sizes are replaced: stocks get 100, indices 100 only for negative sizes
			// (zero falls to 1), all others 1.
			if (size <= 0 && instrument.MasterInstrument.InstrumentType == InstrumentType.Stock)
				size = 100;
			else if (size < 0 && instrument.MasterInstrument.InstrumentType == InstrumentType.Index)
				size = 100;
			else if (size <= 0)
				size = 1;
			
			// Prices arrive for every resolved symbol but are forwarded only for instruments with
			// a live subscription.
			MarketData marketData = (MarketData) instrument2MarketData[instrument.FullName];
			if (marketData == null)
				return;
			
			// Rounded before the duplicate check, so quotes that differ only below a tick are
			// treated as unchanged.
			price = marketData.Instrument.MasterInstrument.Round2TickSize(price);
			
			// A bid or ask that repeats both price and size is dropped; last prices are always
			// forwarded.
			if ((dataType == MarketDataType.Ask && marketData.Ask != null && Math.Abs(marketData.Ask.Price - price) <= double.Epsilon && marketData.Ask.Volume == size)
				|| (dataType == MarketDataType.Bid && marketData.Bid != null && Math.Abs(marketData.Bid.Price - price) <= double.Epsilon && marketData.Bid.Volume == size))
				return;
		
			// A real source timestamp advances the connection clock first, so the event below is
			// stamped with connection.Now.
			if (timestamp != Globals.MinDate)
				connection.ProcessEventArgs(new TimerEventArgs(connection, ErrorCode.NoError, string.Empty, timestamp, true));
	
			connection.ProcessEventArgs(new MarketDataEventArgs(marketData, ErrorCode.NoError, "", dataType, price, size, connection.Now));
		}
		
		#endregion
		
		#region Real-time data methods
		///<summary>
		/// This is where we should call an appropriate API to subscribe the connection to real-time data
		///</summary>
		public void Subscribe(MarketData marketData) 
		{
			if (Globals.TraceSwitch.MarketData)
				Trace.WriteLine("(" + connection.Name + ") ExternalAdapter.Adapter.Subscribe.MarketData: '" + marketData.Instrument.FullName + "'");

			// Add throws if the same instrument is subscribed twice, since entries are keyed by
			// full name.
			lock (instrument2MarketData)
				instrument2MarketData.Add(marketData.Instrument.FullName, marketData);
		}

		///<summary>
		/// This is where we should unsubscribe from a market data item.
		///</summary>
		public void Unsubscribe(MarketData marketData) 
		{
			if (Globals.TraceSwitch.MarketData)
				Trace.WriteLine("(" + connection.Name + ") ExternalAdapter.Adapter.Unsubscribe.MarketData: '" + marketData.Instrument.FullName + "'");

			lock (instrument2MarketData)
				instrument2MarketData.Remove(marketData.Instrument.FullName);
		}
		#endregion
	}
}
