/*
 * Models an instrument made of a master instrument plus exchange, expiry, right and strike, keeps
 * one process-wide cache of instruments keyed by a normalized string, and builds and parses the
 * text names users see. The string GetObject splits a name into its parts and picks a default
 * exchange. It then calls the parameter GetObject, which loads the whole cache once through
 * GetObjects; the ORMapper notification callbacks fill and prune that cache as rows are read,
 * inserted or deleted. GetStock and the Bovespa path of GetObject create and persist instruments
 * that are not found. RequestBars fills bars from the local repository or, when that history is
 * incomplete, queues a provider request instead of returning them.
 */
#region Using declarations
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Forms;
using VeltaLia.Data;
using Wilson.ORMapper;
#endregion
namespace VeltaLia.Cbi
{
    /// <summary>
    /// Represents an Instrument 
    /// </summary>
    public class Instrument : IObjectHelper, IObjectNotification, ICloneable
    {
        /// <summary>
        /// Shared cache of loaded instruments, keyed by the string from GetCacheKey; OnMaterialized
        /// and OnCreated add to it and OnDeleted removes from it, each while holding a lock on the
        /// table itself.
        /// </summary>
        internal static Hashtable	cache              = new Hashtable();
        /// <summary>
        /// Set once GetObjects has finished the full database read; it is tested without a lock and
        /// again inside the locks, so the read runs only once.
        /// </summary>
        internal static bool		cacheLoaded        = false;
				double	strikePrice		= 0;
				object	userLink		= null;

        private Exchange            exchange           = VeltaLia.Cbi.Exchange.Default;
        /// <summary>
        /// A fresh GUID in format N (32 hex digits) for every new object; the indexer's Id setter
        /// can replace it.
        /// </summary>
        internal string             id                 = Guid.NewGuid().ToString("N");
				/// <summary>
				/// Globals.MaxDate serves as "no expiry" for every instrument type other than
				/// futures and options.
				/// </summary>
				DateTime				expiry          = Globals.MaxDate;								
        private MasterInstrument    masterInstrument   = new MasterInstrument();
        private string              masterInstrumentId = string.Empty;
        private Right               right              = Right.Unknown;

		#region ICloneable Members
		/// <summary>
		/// Copies exchange, expiry, right and strike, and clones the master instrument; the copy
		/// gets its own new id from the field initializer and no user link, and it is not tracked
		/// or cached.
		/// </summary>
		public object Clone()
		{
			return new Instrument{ exchange				= Exchange,
									expiry				= Expiry, 
									masterInstrument	= (MasterInstrument) MasterInstrument.Clone(), 
									right				= Right, 
									strikePrice			= StrikePrice };
		}

		#endregion
		
		/// <summary>
		/// Gets a reference to Exchange for this instrument.
		/// </summary>
		public Exchange Exchange
		{
			get {return exchange;}
		}
		
		/// <summary>
		/// Gets a reference to Expiry for this instrument.
		/// </summary>
		public DateTime Expiry
		{
			get {return expiry;}
		}

		/// <summary>
		/// Gets the full name, including expiry, exchange and other information in a unique instrument name string
		/// </summary>
        public string FullName
        {
            get
            {
                // Currency names get a leading $ and index names a leading ^, the same markers
                // GetObject checks when it parses a name back.
                string pricePrefix = "";

                if (MasterInstrument.InstrumentType == InstrumentType.Currency)
                    pricePrefix = "$";
                else if (MasterInstrument.InstrumentType == InstrumentType.Index)
                    pricePrefix = "^";

                // Futures add " MM-yy", or "##-##" for the continuous contract; options add an
                // expiry token and " C strike" or " P strike"; other types add nothing after the
                // name.
                string instrumentInfo = string.Empty;
                string optionInfo = string.Empty;

                // future
                if (MasterInstrument.InstrumentType == InstrumentType.Future)
                    instrumentInfo = " " + (Expiry != Globals.ContinousContractExpiry ? Expiry.ToString("MM", CultureInfo.CurrentCulture) + "-" + Expiry.ToString("yy", CultureInfo.CurrentCulture) : "##-##");
                // option
                else if (MasterInstrument.InstrumentType == InstrumentType.Option)
                {
					// special format for Bovespa options
					if (Expiry.Year == 2098 || Expiry.Year == 2099)
			        {
			            // The name comes out as "NAME letter strike". The letter is 'A' plus month
			            // minus 1 for calls and 'M' plus month minus 1 for puts, so month 3 gives
			            // C for a call and O for a put, and year 2098 appends " E". This is the
			            // inverse of the letter table and year choice in GetObject.
			            return string.Format("{0} {1} {2}{3}", MasterInstrument.Name, (char)((Right == Right.Call ? 'A' : 'M') + Expiry.Month - 1), StrikePrice.ToString(CultureInfo.InvariantCulture), Expiry.Year == 2098 ? " E" : string.Empty);
			        }
			
                    // The precision of the expiry sets the token length: a bare date gives yyMMdd,
                    // a time with zero seconds gives yyMMddHHmm, and anything else gives
                    // yyMMddHHmmss; GetObject accepts exactly these 6, 10 and 12 character forms.
                    if (Expiry == Expiry.Date)
                        instrumentInfo = " " + Expiry.ToString("yyMMdd", CultureInfo.InvariantCulture);
                    else if (Expiry.Second == 0)
                        instrumentInfo = " " + Expiry.ToString("yyMMddHHmm", CultureInfo.InvariantCulture);
                    else
                        instrumentInfo = " " + Expiry.ToString("yyMMddHHmmss", CultureInfo.InvariantCulture);
                  
                    // Any right other than Call prints as P, and the strike uses invariant culture
                    // so its decimal separator is a dot.
                    optionInfo = " " + (Right == Right.Call ? "C" : "P") + " " + StrikePrice.ToString(CultureInfo.InvariantCulture);
                }
				
                return string.Format("{0}{1}{2}{3}", pricePrefix, MasterInstrument.Name, instrumentInfo, optionInfo);
            }
        }
		
	    /// <summary>
	    /// Builds the cache key after the same normalization the constructor applies. Expiry counts
	    /// only for futures and options and is moved to the first of its month, and right and
	    /// strike count only for options. Fields are joined with semicolons using the enums'
	    /// integer values, e.g. a future expiring mid-month gives
	    /// "NAME;type;exchange;yyyyMM01;0;right", so any two expiries in the same month share one
	    /// key.
	    /// </summary>
	    private static string GetCacheKey(string name, InstrumentType instrumentType, Exchange exchange, DateTime expiry, double strikePrice, Right right)
	    {
	        expiry = (instrumentType == InstrumentType.Future || instrumentType == InstrumentType.Option ? expiry : Globals.MaxDate);
	        expiry = new DateTime(expiry.Year, expiry.Month, 1);
	        right = (instrumentType == InstrumentType.Option ? right : Right.Unknown);
	        strikePrice = (instrumentType == InstrumentType.Option ? strikePrice : 0);

	        string expiryFormat2 = string.Empty;
			if (instrumentType == InstrumentType.Option)
				expiryFormat2 = (expiry == expiry.Date ? expiry.ToString("yyyyMMdd", CultureInfo.InvariantCulture) : expiry.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));
			else
				expiryFormat2 = expiry.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
	        // The strike is appended with the default double-to-string conversion, which follows
	        // the current culture.
	        return name + ";" + (int)instrumentType + ";" + (int)exchange + ";" + expiryFormat2 + ";" + strikePrice + ";" + (int)right;
	    }

        /// <summary>
        /// Matches the name against the Exchange enum names without regard to case; an unknown name
        /// falls back to Exchange.Default rather than failing, so a misspelt exchange token yields
        /// the default without notice.
        /// </summary>
        private static Exchange GetExchange(string exchangeName)
        {
            exchangeName = exchangeName.ToUpper();

            foreach (Exchange exchange in Enum.GetValues(typeof(Exchange)))
            {
                if (exchangeName == exchange.ToString().ToUpper())
                    return exchange;
            }
            return VeltaLia.Cbi.Exchange.Default;
        }

        /// <summary>
        /// Load an Instrument from an Instrument full name string
        /// </summary>
        /// <param name="instrumentName"></param>
        /// <returns></returns>
        public static Instrument GetObject(string instrumentName)
        {
            // Parses a full name into name, type, exchange, expiry, strike and right, then
            // resolves it through the parameter overload. Accepted forms are "$NAME [EXCH]",
            // "^NAME [EXCH]", "NAME letter strike [E]" (Bovespa option), "NAME expiry C|P strike
            // [EXCH]", "NAME [EXCH]" (stock) and "NAME MM-yy|##-## [EXCH]" (future). A bad strike,
            // right or option expiry returns null, while a bad future expiry or an unrecognised
            // shape throws ArgumentException.
            int  month    = -1;
            Exchange exchange = VeltaLia.Cbi.Exchange.Default;
            DateTime expiry = Globals.MaxDate;
            string[] splits = instrumentName.Split(' ');
            string name = splits[0];
            Right right = Right.Unknown;
            double strikePrice = 0;

            InstrumentType instrumentType = InstrumentType.Unknown;
            // A one-character second token is read as a Bovespa month letter before the form is
            // known: A to L are calls for months 1 to 12 and M to X are puts for months 1 to 12,
            // so 'O' gives month 3 and Put. Any other character leaves month at -1; month > 0
            // later selects the Bovespa branch and allows a new instrument to be created.
            if (splits.Length > 1 && splits[1].Length == 1)
            {
                switch (splits[1].ToUpper()[0])
                {
                    case 'A': month	= 1;  right = Right.Call; break;
                    case 'B': month	= 2;  right = Right.Call; break;
                    case 'C': month	= 3;  right = Right.Call; break;
                    case 'D': month	= 4;  right = Right.Call; break;
                    case 'E': month	= 5;  right = Right.Call; break;
                    case 'F': month	= 6;  right = Right.Call; break;
                    case 'G': month	= 7;  right = Right.Call; break;
                    case 'H': month	= 8;  right = Right.Call; break;
                    case 'I': month	= 9;  right = Right.Call; break;
                    case 'J': month	= 10; right = Right.Call; break;
                    case 'K': month	= 11; right = Right.Call; break;
                    case 'L': month	= 12; right = Right.Call; break;
                    case 'M': month	= 1;  right = Right.Put;  break;
                    case 'N': month	= 2;  right = Right.Put;  break;
                    case 'O': month	= 3;  right = Right.Put;  break;
                    case 'P': month	= 4;  right = Right.Put;  break;
                    case 'Q': month	= 5;  right = Right.Put;  break;
                    case 'R': month	= 6;  right = Right.Put;  break;
                    case 'S': month	= 7;  right = Right.Put;  break;
                    case 'T': month	= 8;  right = Right.Put;  break;
                    case 'U': month	= 9;  right = Right.Put;  break;
                    case 'V': month	= 10; right = Right.Put;  break;
                    case 'W': month	= 11; right = Right.Put;  break;
                    case 'X': month	= 12; right = Right.Put;  break;
                }
            }

            // This comes after the split because an empty string splits into one empty token, so
            // the letter check above never indexes past the array.
            if (instrumentName.Length == 0)
                return null;

            #region currency
            if (instrumentName[0] == '$')
            {
                // An optional second token names the exchange, and more than two tokens is
                // rejected; the $ is stripped from the stored name.
                if (splits.Length == 2)
                    exchange = GetExchange(splits[1]);
                else if (splits.Length != 1)
                    throw new ArgumentException("Instrument name '" + instrumentName + "' does not refer to a valid " + Globals.ProductName + " instrument");

                instrumentType = InstrumentType.Currency;
                name = splits[0].Substring(1);
            }
            #endregion
            #region index
            else if (instrumentName[0] == '^')
            {
                // Same rules as the currency form, with the ^ stripped.
                if (splits.Length == 2)
                    exchange = GetExchange(splits[1]);
                else if (splits.Length != 1)
                    throw new ArgumentException("Instrument name '" + instrumentName + "' does not refer to a valid " + Globals.ProductName + " instrument");

                instrumentType = InstrumentType.Index;
                name = splits[0].Substring(1);
            }
            #endregion
            #region bovespa option (length = 3 - 5)
			else if (month > 0 && (splits.Length >= 3 && splits.Length <= 5))
            {
                exchange = Exchange.Bovespa;
                name = splits[0];
                instrumentType = InstrumentType.Option;
                
				try
                { strikePrice = Convert.ToDouble(splits[2], CultureInfo.InvariantCulture); }
				catch { return null; }

			    expiry = new DateTime((splits.Length >= 4 && splits[3].ToUpper() == "E" ? 2098 : 2099), month, 1);
            }
            #endregion
            #region all other instruments
            else 
            {
                // Four or five tokens: "NAME expiry C|P strike [EXCH]"; the right must be exactly
                // uppercase C or P.
                if (splits.Length >= 4)
                {
                    if (splits.Length == 5)
                        exchange = GetExchange(splits[4]);

                    name = splits[0];

                    instrumentType = InstrumentType.Option;
                    if (splits[2] == "C")
                        right = Right.Call;
                    else if (splits[2] == "P")
                        right = Right.Put;
                    else
                        return null;

					try
                    { strikePrice = Convert.ToDouble(splits[3], CultureInfo.InvariantCulture); }
					catch { return null; }

                    try
                    {
                        // An expiry token of any length other than 6, 10 or 12 is not rejected;
                        // the expiry then stays Globals.MaxDate.
                        if (splits[1].Length == 6)
                            expiry = DateTime.ParseExact(splits[1], "yyMMdd", CultureInfo.InvariantCulture);
                        else if (splits[1].Length == 10)
                            expiry = DateTime.ParseExact(splits[1], "yyMMddHHmm", CultureInfo.InvariantCulture);
                        else if (splits[1].Length == 12)
                            expiry = DateTime.ParseExact(splits[1], "yyMMddHHmmss", CultureInfo.InvariantCulture);
                    }
                    catch (Exception) { return null; }
                }
                else if (splits.Length == 1 || (splits.Length == 2 && splits[1].IndexOf("-") < 0)) // stock
                {
                    // Stock: one token, or two tokens where the second contains no '-' and is
                    // taken as the exchange.
                    if (splits.Length == 2)
                        exchange = GetExchange(splits[1]);
                    instrumentType = InstrumentType.Stock;
                }
                else if (splits.Length == 3 || (splits.Length == 2 && splits[1].IndexOf("-") >= 0)) // future contracts
                {
                    // Future: the expiry token contains '-', optionally followed by an exchange
                    // token.
                    if (splits.Length == 3)
                        exchange = GetExchange(splits[2]);

                    instrumentType = InstrumentType.Future;

                    // "##-##" is the continuous-contract marker that FullName prints for
                    // Globals.ContinousContractExpiry.
                    if (splits[1] == "##-##")
                        expiry = Globals.ContinousContractExpiry;
                    else
                    {
                        string[] splitExp = splits[1].Split('-');

                        if (splitExp.Length != 2)
                            throw new ArgumentException("Instrument name '" + instrumentName + "' does not contain a valid expiry component");

                        // The month part must be two characters and the year part two or four; a
                        // two-digit year yy becomes 2000 + yy. Every failure, including a month
                        // out of range in the DateTime constructor, is rethrown as the same
                        // ArgumentException.
                        try
                        {
                            if (splitExp[0].Length != 2)
                                throw new ArgumentException("Instrument name '" + instrumentName + "' does not contain a valid expiry component");

                            int nMonth = Convert.ToInt32(splitExp[0]);
                            int nYear = 0;

                            if (splitExp[1].Length == 4)
                                nYear = Convert.ToInt32(splitExp[1]);
                            else if (splitExp[1].Length == 2) // 2-digit year
                                nYear = 2000 + Convert.ToInt32(splitExp[1]);
                            else
                                throw new ArgumentException("Instrument name '" + instrumentName + "' does not contain a valid expiry component");

                            expiry = new DateTime(nYear, nMonth, 1);
                        }
                        catch (Exception) { throw new ArgumentException("Instrument name '" + instrumentName + "' does not contain a valid expiry component"); }
                    }
                }
                else
                    throw new ArgumentException("Instrument name '" + instrumentName + "' does not refer to a valid " + Globals.ProductName + " instrument");
            }
            #endregion

            if (instrumentType == InstrumentType.Unknown)
                throw new ArgumentException("Instrument type for instrument '" + instrumentName + "' is not supported by the current provider");

            #region exchange lookup
            // When no exchange was named, currencies, futures and indexes take the first
            // non-default exchange listed on their master instrument, while stocks and options
            // keep Default. An absent master instrument throws here, and if every listed exchange
            // is Default the exchange stays Default.
            if (exchange == VeltaLia.Cbi.Exchange.Default)
            {
                if (instrumentType == InstrumentType.Currency || 
                    instrumentType == InstrumentType.Future ||
                    instrumentType == InstrumentType.Index)
                {
                    MasterInstrument masterInstrument = VeltaLia.Cbi.MasterInstrument.GetObject(name, instrumentType);
                    if (masterInstrument == null)
                        throw new ArgumentException("Instrument name '" + instrumentName + "' does not refer to a valid " + Globals.ProductName + " instrument");
                    foreach (Exchange e in masterInstrument.Exchanges)
                    {
                        if (e != VeltaLia.Cbi.Exchange.Default)
                        {
                            exchange = e;
                            break;
                        }
                    }
                }
            }
            #endregion

            // The lookup moves the expiry to the first of its month, so the day parsed from an
            // option expiry does not affect matching.
            Instrument instrument = VeltaLia.Cbi.Instrument.GetObject(name, instrumentType, exchange, expiry, strikePrice, right);
            // A new instrument is created only when month was set from a one-letter second token;
            // any other miss returns null. It is tracked as inserted and persisted under the
            // engine lock, after which the OnCreated callback adds it to the cache.
            if (instrument == null && month > 0) // create new option
            {
                MasterInstrument masterInstrument = VeltaLia.Cbi.MasterInstrument.GetObject(name, instrumentType);
                if (masterInstrument == null)
                    return null;
                instrument = new Instrument(masterInstrument, exchange, expiry, strikePrice, right);
                VeltaLia.Db.Globals.Engine.StartTracking(instrument, InitialState.Inserted);
                instrument.MasterInstrument = masterInstrument;
                lock (VeltaLia.Db.Globals.Engine)
							  VeltaLia.Db.Globals.Engine.PersistChanges(instrument);
            }

            return instrument;
        }

        /// <summary>
        /// Load an Instrument from database
        /// </summary>
        /// <param name="name"></param>
        /// <param name="instrumentType"></param>
        /// <param name="exchange"></param>
        /// <param name="expiry"></param>
        /// <param name="strikePrice"></param>
        /// <param name="right"></param>
        /// <returns></returns>
				public static Instrument GetObject(string name, InstrumentType instrumentType, Exchange exchange, DateTime expiry, double strikePrice, Right right)
				{
					// Repeats the normalization from GetCacheKey, then forces the one-time full
					// load before reading the cache; returns null when no instrument matches.
					expiry = (instrumentType == InstrumentType.Future || instrumentType == InstrumentType.Option ? expiry : Globals.MaxDate);
					expiry = new DateTime(expiry.Year, expiry.Month, 1);
					right = (instrumentType == InstrumentType.Option ? right : Right.Unknown);
					strikePrice = (instrumentType == InstrumentType.Option ? strikePrice : 0);
				
          GetObjects();
	        
	        lock (cache)
	            return (Instrument) cache[GetCacheKey(name, instrumentType, exchange, expiry, strikePrice, right)];
        }
		
        /// <summary>
        /// Loads all Instruments from the database
        /// </summary>
        /// <returns></returns>
        public static ICollection GetObjects()
        {
					// Double-checked load: the unlocked flag test keeps later calls cheap, and the
					// test is repeated after taking the engine lock and then the cache lock, so
					// concurrent first callers read the database once.
					if (cacheLoaded)
						return cache.Values;
        	
          lock (VeltaLia.Db.Globals.Engine)
					lock (cache)
					if (!cacheLoaded)
					{
						// With a CME or Eurex license, only rows with one fixed exchange code are
						// queried; otherwise the filter is empty and every row is read.
						// OnMaterialized applies a matching exchange filter in memory.
						string exchangeWhere = string.Empty;
						if (License.IsCme)
							exchangeWhere = "exchange = 23";
						else if (License.IsEurex)
							exchangeWhere = "exchange = 11";
						VeltaLia.Cbi.MasterInstrument.GetObjects();
						ObjectReader reader = VeltaLia.Db.Globals.Engine.GetObjectReader(new ObjectQuery(typeof(Instrument), exchangeWhere, ""));
						// The loop has no body: each Read materializes an Instrument, and its
						// OnMaterialized callback is what adds it to the cache.
						do {}
						while (reader.Read());
						reader.Close();
						// Set only after the reader is closed, so an exception during the read
						// leaves the flag false and the next call reads again.
						cacheLoaded = true;
					}
					
					return cache.Values;
        }
		
        /// <summary>
        /// Returns sum of all active rollover offsets. Offsets with NaN entries are not considered in the calculation.
        /// </summary>
        public double GetOffsetSum(DateTime atDate)
        {
            // Walks the roll-overs from the last entry backwards, skipping NaN offsets and entries
            // whose ContractMonth is after this instrument's expiry. Among the rest it adds
            // offsets while their Date is after atDate, and stops at the first entry dated on or
            // before atDate. Example: applicable offsets 1.5, 2 and 0.5 stored with dates d1 < d2
            // < d3, and atDate between d1 and d2, give 0.5 + 2 = 2.5.
            if(MasterInstrument.RollOverCollection.Count == 0)
                return 0;
				
            double offsetSum = 0;
            // The lock is on this instrument, not on the master instrument whose collection is
            // read.
            lock (this)
            for (int i = MasterInstrument.RollOverCollection.Count - 1; i >= 0; i--)
            {
                DateTime tempDate = MasterInstrument.RollOverCollection[i].Date;

                if (!double.IsNaN(MasterInstrument.RollOverCollection[i].Offset))                
                    if (Expiry >= MasterInstrument.RollOverCollection[i].ContractMonth)
                    {
                        if (tempDate <= atDate)
                            break;
						            else
						                offsetSum += MasterInstrument.RollOverCollection[i].Offset;
                    }
            }
            return offsetSum;
        }
				
		/// <summary>
		/// Returns Instrument object with master instrunment created if necessary.
		/// </summary>
		public static Instrument GetStock(string name, Exchange exchange)
		{
			// Returns the cached stock for this exchange when there is one. Otherwise it makes
			// sure a master instrument exists, and that instruments exist for Exchange.Default and
			// the requested exchange, then returns the requested one.
			Instrument instrument = GetObject(name, InstrumentType.Stock, exchange, Globals.MaxDate, 0, Right.Unknown);
			if (instrument != null)
				return instrument;

			// A Default request needs only the Default instrument, and any other exchange also
			// gets a Default instrument; the same array becomes a new master's exchange list.
			Exchange[] exchanges = (exchange == VeltaLia.Cbi.Exchange.Default ? new Exchange[] { exchange } : new Exchange[] { VeltaLia.Cbi.Exchange.Default, exchange});

			MasterInstrument masterInstrument = VeltaLia.Cbi.MasterInstrument.GetObject(name, InstrumentType.Stock);
			if (masterInstrument == null)
			{
				// New stock masters get point value 1, tick size 0.01 and the system default
				// session, and are persisted before any instrument refers to them.
				masterInstrument				= new MasterInstrument(name, InstrumentType.Stock);
				masterInstrument.Exchanges		= exchanges;
				masterInstrument.Description	= string.Empty;
				masterInstrument.PointValue		= 1;
				masterInstrument.SessionTemplate= VeltaLia.Data.Session.SystemDefault;
				masterInstrument.TickSize		= 0.01;
				
				lock (VeltaLia.Db.Globals.Engine)
				{
					VeltaLia.Db.Globals.Engine.StartTracking(masterInstrument, InitialState.Inserted);
					VeltaLia.Db.Globals.Engine.PersistChanges(masterInstrument);
				}
			}

			// Each instrument not yet cached is tracked as inserted and persisted; OnCreated puts
			// it in the cache, which is what lets the final lookup find it.
			foreach (Exchange e in exchanges)
			{
				instrument = GetObject(masterInstrument.Name, masterInstrument.InstrumentType, e, Globals.MaxDate, 0, Right.Unknown);
				if (instrument == null)
				{
					instrument = new Instrument(masterInstrument, e, Globals.MaxDate, 0, Right.Unknown);
					VeltaLia.Db.Globals.Engine.StartTracking(instrument, InitialState.Inserted);
                    instrument.MasterInstrument = masterInstrument;
					lock (VeltaLia.Db.Globals.Engine)
					    VeltaLia.Db.Globals.Engine.PersistChanges(instrument);
				}
			}

		    instrument = GetObject(masterInstrument.Name, masterInstrument.InstrumentType, exchange, Globals.MaxDate, 0, Right.Unknown);
			// Trace.Assert reports a failed check but does not throw, so the method can still
			// return null.
			Trace.Assert(instrument != null);

            return instrument;
		}

        public string Id
        {
            get { return id; }
        }

        /// <summary>
        /// Orders instruments by FullName with String.CompareTo, which is culture-sensitive; the
        /// exchange takes no part in the order.
        /// </summary>
        internal class Comparer : IComparer
        {
            public int Compare(object x, object y)
            {
                return ((Instrument)x).FullName.CompareTo(((Instrument)y).FullName);
            }
        }

        public MasterInstrument	MasterInstrument
        {
            get {return masterInstrument;}
            set {masterInstrument = value;}
        }

		/// <summary>
		/// Gets Bars
		/// </summary>
		/// <param name="connection"></param>
		/// <param name="period"></param>
		/// <param name="fromDate"></param>
		/// <param name="toDate"></param>
		/// <param name="splitAdjusted"></param>
		/// <param name="dividendAdjusted"></param>
		/// <param name="rollOverAdjusted"></param>
		/// <param name="lookupPolicy"></param>
		/// <param name="barUpdateDelegate"></param>
		/// <param name="customLink"></param>
		/// <returns></returns>
        public Bars RequestBars(Connection connection, Period period, DateTime fromDate, DateTime toDate, bool splitAdjusted, bool dividendAdjusted, bool rollOverAdjusted, LookupPolicy lookupPolicy, BarUpdateEventHandler barUpdateDelegate, object customLink, Session session, DateTime lastSessionEndTime, DateTime lastValidDateOfContract, string sessionInfo, DateTime earliestPoolTimeNonIntraday, Instrument requestedInstrument, bool isHistRequest, bool isMergingContracts)
		{
			// Builds a Bars object for the range. It then either fills it from the local
			// repository and raises the insert event, or, when the repository cannot cover the
			// range and a suitable connection exists, queues a provider request and returns null.
			// Exceptions are reported through a Panic event on a new empty Bars, and the method
			// also returns null then.
			if (Globals.TraceSwitch.Bars)
				Trace.WriteLine("Cbi.Instrument.RequestBars1: instrument='" + FullName + "' from=" + fromDate.Date + " to=" + toDate.Date + " period=" + period.ToString() + " lookup=" + lookupPolicy);
			
			// Only the date parts are compared, so the same day with a later from-time passes.
			if (fromDate.Date > toDate.Date)
				throw new ArgumentException("From-date (" + fromDate.Date + ") must to be smaller than to-date (" + toDate.Date + ")");

		    // Without a connection this upper bound is not checked.
		    if (connection != null)
		    	if (toDate.Date > connection.Now.Date)
		    		throw new ArgumentException("Historical data only can be retrieved up to the current day");

		    // The period type the requested period is built from; its Tick, Minute and Day values
		    // decide which connection feature is required below.
		    VeltaLia.Data.PeriodType buildPeriodType = VeltaLia.Data.BarsType.GetInstance(period).BuiltFrom;

		    // Takes the first connected or connection-lost connection that supports the instrument
		    // type and the feature the build type needs. Each clause "type != X || build != Y ||
		    // has feature" demands a feature only for that pair: Last needs BarsDaily, Bars1Minute
		    // or BarsTick, Bid needs the matching Quotes feature, and other market data types need
		    // none.
		    if (connection == null && (lookupPolicy & LookupPolicy.Provider) == LookupPolicy.Provider)
		    {
		        // this code will pick a feed connection for service 'single contract history' and the needed features to build e.g. a minute bar history
		        lock (Globals.Connections)
		        foreach (Connection c in Globals.Connections)
		            if ((c.Status == ConnectionStatus.Connected || c.Status == ConnectionStatus.ConnectionLost) &&
		                (period.MarketDataType != VeltaLia.Data.MarketDataType.Last || buildPeriodType != VeltaLia.Data.PeriodType.Day    || Array.IndexOf(c.Features, Feature.BarsDaily) >= 0)				&&
		                (period.MarketDataType != VeltaLia.Data.MarketDataType.Last || buildPeriodType != VeltaLia.Data.PeriodType.Minute || Array.IndexOf(c.Features, Feature.Bars1Minute) >= 0)				&&
		                (period.MarketDataType != VeltaLia.Data.MarketDataType.Last || buildPeriodType != VeltaLia.Data.PeriodType.Tick   || Array.IndexOf(c.Features, Feature.BarsTick) >= 0)					&&
		                (period.MarketDataType != VeltaLia.Data.MarketDataType.Bid  || buildPeriodType != VeltaLia.Data.PeriodType.Day    || Array.IndexOf(c.Features, Feature.QuotesDaily) >= 0)				&&
		                (period.MarketDataType != VeltaLia.Data.MarketDataType.Bid  || buildPeriodType != VeltaLia.Data.PeriodType.Minute || Array.IndexOf(c.Features, Feature.Quotes1Minute) >= 0)			&&
		                (period.MarketDataType != VeltaLia.Data.MarketDataType.Bid  || buildPeriodType != VeltaLia.Data.PeriodType.Tick   || Array.IndexOf(c.Features, Feature.QuotesTick) >= 0)					&& 
		                Array.IndexOf(c.InstrumentTypes, MasterInstrument.InstrumentType) >= 0) 
		            {
		                connection = c;
		                break;
		            }
		    }

						// Target bars, returned to the caller or carried by the queued request.
						Bars bars = new Bars(this, period, fromDate, toDate, splitAdjusted, dividendAdjusted);
		    bars.rollOverAdjusted = rollOverAdjusted;
		    bars.requestedInstrument = requestedInstrument;
		    
		    //if we're on a history tab, we need to clone the session so filtering the bars doesn't mess things up
		    if (isHistRequest && session != null)
		        bars.session = (Session)session.Clone();

		    try
		    {
		         // Stays MinDate when the repository is not consulted, and the code below treats
		         // that like having no history.
		         DateTime poolTimeIncomplete = Globals.MinDate;
				
						if  ((lookupPolicy & LookupPolicy.Repository) == LookupPolicy.Repository)
						{
		        	// A session template that has sessions makes Load pool the bars by session
		        	// time rather than by date.
		        	if (!isHistRequest && session != null && session.SessionsOfDay.Length > 0) //if using a session template, we want to load by time rather than date
		        		bars.poolBarsSession = session;
		        
		        	bars.lastSessionEndTimeOnRequest = lastSessionEndTime;
		        	
			        poolTimeIncomplete = bars.Load();
	                
			        bars.poolBarsSession = null; //we're done loading from the session, null it out so it's not used anymore
		        
		            // check to see if the pool contains complete bars up to the contract expiration 
		            // estimated trade days to finish complete bars: 3
		            if (lastValidDateOfContract != Globals.MaxDate && poolTimeIncomplete.Date >= lastValidDateOfContract)
		                if (System.DateTime.Now.Date.Subtract(poolTimeIncomplete.Date).TotalDays > 3)
		                    poolTimeIncomplete = Globals.MaxDate; // incomplete
			        // Setting poolTimeIncomplete to MaxDate blocks the provider request below.
			        // Above, that happens when the pool reaches the contract's last valid date and
			        // that pool date is more than three days before today. Here, it happens when
			        // merging contracts for non-intraday bars whose pool already runs past toDate.
			        if (isMergingContracts
			            && !bars.BarsType.IsIntraday
			            && poolTimeIncomplete.Date > toDate)
			        {
			            poolTimeIncomplete = Globals.MaxDate; // incomplete
			        }
						}

            // Subscribed before ProcessEventArgs below raises the insert event.
            if (barUpdateDelegate != null) 
							bars.Bar += barUpdateDelegate;

						bars.customLink = customLink;

						// query db only when pool is incomplete or requested to be complete for daily data
            bool preferDownload = !bars.BarsType.IsIntraday && (
                bars.Count > 0 
                && poolTimeIncomplete != Globals.MinDate
                && earliestPoolTimeNonIntraday > bars.GetTime(bars.Count - 1).Date.AddDays(1)); //session end at 00:00 -> belongs to previous day (24 hour session)

						// preferDownload is true for non-intraday bars that loaded some data from
						// a partial pool, when earliestPoolTimeNonIntraday lies more than a day
						// after the last bar's date; a true value skips the provider request. The
						// request is also skipped when the pool is marked complete with MaxDate,
						// when there is no connection or IBars, or when the connection lacks the
						// feature, using the same clauses as the connection search.
						if ((lookupPolicy & LookupPolicy.Provider) == LookupPolicy.Provider && poolTimeIncomplete != Globals.MaxDate && !preferDownload && 
                            connection != null && connection.IBars != null && 
                            (period.MarketDataType != VeltaLia.Data.MarketDataType.Last || buildPeriodType != VeltaLia.Data.PeriodType.Day    || Array.IndexOf(connection.Features, Feature.BarsDaily) >= 0)				&&
                            (period.MarketDataType != VeltaLia.Data.MarketDataType.Last || buildPeriodType != VeltaLia.Data.PeriodType.Minute || Array.IndexOf(connection.Features, Feature.Bars1Minute) >= 0)			&&
                            (period.MarketDataType != VeltaLia.Data.MarketDataType.Last || buildPeriodType != VeltaLia.Data.PeriodType.Tick   || Array.IndexOf(connection.Features, Feature.BarsTick) >= 0)					&&
                            (period.MarketDataType != VeltaLia.Data.MarketDataType.Bid  || buildPeriodType != VeltaLia.Data.PeriodType.Day    || Array.IndexOf(connection.Features, Feature.QuotesDaily) >= 0)				&&
                            (period.MarketDataType != VeltaLia.Data.MarketDataType.Bid  || buildPeriodType != VeltaLia.Data.PeriodType.Minute || Array.IndexOf(connection.Features, Feature.Quotes1Minute) >= 0)			&&
                            (period.MarketDataType != VeltaLia.Data.MarketDataType.Bid  || buildPeriodType != VeltaLia.Data.PeriodType.Tick   || Array.IndexOf(connection.Features, Feature.QuotesTick) >= 0))
						{
							// Holding the shared queue lock makes adding this request and checking
							// whether it is the only one a single step.
							lock (Bars.barsRequests)
							{
                                // Tick-built requests on connections with BarsTickIntraday keep
                                // the time of day in their range; all others are reduced to whole
                                // days.
                                bool bidAndTicksServiceUsed = buildPeriodType == VeltaLia.Data.PeriodType.Tick && Array.IndexOf(connection.Features, Feature.BarsTickIntraday) >= 0;
								
								// The download starts where the pool becomes incomplete, or at
								// fromDate when there is no history.
								DateTime dtFrom = poolTimeIncomplete == Globals.MinDate ? fromDate :                             // poolTimeIncomplete equals MinDate when no history is available
                                    (bidAndTicksServiceUsed ? poolTimeIncomplete : poolTimeIncomplete.Date); // we prefix week bid and tick requests with the available history time possibly including time of day

								// The tick service ends at toDate plus one day minus one second,
								// which is 23:59:59 of toDate when toDate is at midnight.
								// Non-intraday merged contracts extend up to four days past toDate
								// but not past today; everything else ends at toDate.
								DateTime dtTo = bidAndTicksServiceUsed
                                    ? toDate.AddDays(1).AddSeconds(-1)
                                    : ((!bars.BarsType.IsIntraday && isMergingContracts) ? new DateTime(Math.Min(DateTime.Now.Date.Ticks, toDate.AddDays(4).Ticks)) : toDate);

						        if (!bidAndTicksServiceUsed)
						        {
				                    // Times of day are traced as a warning and then dropped.
				                    if (dtFrom != dtFrom.Date || dtTo != dtTo.Date)
                                        Trace.WriteLine(string.Format("WARNING: Request build with intraday timestamps which are not supported: period='{0}' buildFromPeriodType='{1}' fromRequest='{2}' toRequest='{3}' fromDate='{4}' toDate='{5}'", period.ToString(), buildPeriodType.ToString(), dtFrom, dtTo, fromDate, toDate));

						            dtFrom = dtFrom.Date;
						            dtTo = dtTo.Date;
						        }
						        
								// The request bars use the build type with value 1 and no split or
								// dividend adjustment; the BarsRequest ties them to the connection
								// and to the target bars.
								Bars historyPoolDatesOnly = new Bars(this, new Period(buildPeriodType, 1, period.MarketDataType), dtFrom, dtTo, false, false);
								historyPoolDatesOnly.requestedInstrument = requestedInstrument;
								BarsRequest barsRequest = new BarsRequest(connection, historyPoolDatesOnly, bars);
								barsRequest.sessionInfo = (sessionInfo != null ? sessionInfo : (session != null ? session.TemplateName : string.Empty));
								Bars.barsRequests.Add(barsRequest);

								// Only the first queued request schedules Bars.GetBarsNow through
								// the synchronizing invoker; later ones just join the queue.
								if (Bars.barsRequests.Count == 1)
								{
									if (Globals.TraceSwitch.Bars)
										Trace.WriteLine("(" + connection.Name + ") Cbi.Instrument.RequestBars3: instrument='" + FullName + "' from='" + dtFrom.Date + "' hour='" + dtFrom.ToString("h:mm tt") + "' to=" + toDate.Date + " period=" + period.ToString() + " lookup=" + lookupPolicy);
									Globals.SynchronizeInvoke.AsyncInvoke(new MethodInvoker(Bars.GetBarsNow), null);
								}
								else
									if (Globals.TraceSwitch.Bars)
										Trace.WriteLine("(" + connection.Name + ") Cbi.Instrument.RequestBars4: instrument='" + FullName + "' from=" + dtFrom.Date + "' hour='" + dtFrom.ToString("h:mm tt") + "' to=" + toDate.Date + " period=" + period.ToString() + " lookup=" + lookupPolicy + " count=" + Bars.barsRequests.Count);
							}

							// The caller gets null here; the target bars, with the delegate
							// already subscribed, travel with the queued request.
							return null;
						}

						if (Globals.TraceSwitch.Bars)
							Trace.WriteLine("(" + (connection == null ? "connection <null>" : connection.Name) + ") Cbi.Instrument.RequestBars2: instrument='" + FullName + "' from=" + fromDate.Date + " to=" + toDate.Date + " period=" + period.ToString() + " lookup=" + lookupPolicy);
						
               // Reports all loaded bars as one insert over indexes 0 to Count - 1; with no bars
               // that range is 0 to -1.
               Bars.ProcessEventArgs(new BarUpdateEventArgs(ErrorCode.NoError, string.Empty, Operation.Insert, bars, 0, bars.Count - 1));
				}
		    catch (Exception ex)
		    {
                // Recovery disposes the partly filled bars and forces a collection, then a new
                // empty Bars with the same delegate and link carries a Panic event. An
                // OutOfMemoryException gets a message asking for a smaller timeframe.
                if (bars != null)
				    bars.Dispose();
				
				bars = null;
                GC.Collect();
                
				bars = new Bars(this, period, fromDate, toDate, splitAdjusted, dividendAdjusted);
				if (barUpdateDelegate != null) 
				    bars.Bar += barUpdateDelegate;
				
				bars.customLink = customLink;

				Bars.ProcessEventArgs(new BarUpdateEventArgs(ErrorCode.Panic, ex is OutOfMemoryException ? "Unable to load the selected amount of chart data for '" + bars.Instrument + "'. Please select a smaller timeframe." : "Error on loading chart data for '" + bars.Instrument + "': " + ex.Message, Operation.Insert, bars, 0, bars.Count - 1));
                return null;
		    }

		    return bars;
        }
		
        public Right Right
        {
            get { return right; }
        }
		
        public double StrikePrice
        {
            get { return strikePrice; }
        }
        
				/// <summary>
				/// Returns string associated with Instrument
				/// </summary>
				/// <returns></returns>
        public override string ToString()
        {
            // Appends the exchange enum name; an empty full name gives an empty string rather than
            // the exchange alone.
            string name = FullName;
            return name.Length > 0 ? (name + " " + Exchange) : string.Empty;
        }
				
        /// <summary>
        /// Gets or sets user defined link object returned when querying data
        /// </summary>
        public object UserLink
        {
            get {return userLink;}
            set {userLink = value;}
        }
		
			  #region IObjectHelper Members
        /// <summary>
        /// Named member access for the ORMapper: enum members are read as int, "masterInstrumentId"
        /// maps to the master instrument's id, and unknown names throw on both get and set.
        /// </summary>
        public object this[string memberName]
        {
            get
			{ 
					switch (memberName)
				{
                    case "Id":					    return id;
                    case "Exchange":				return (int) exchange;
                    case "Expiry":					return expiry;
                    case "Right":					return (int) right;
                    case "StrikePrice":				return strikePrice;
                    case "MasterInstrument":	    return masterInstrument;
                    case "masterInstrumentId":	    return masterInstrument.id;
                    default:				        throw new Exception("Cbi.Instrument: Invalid Member '" + memberName + "'");
				}
			}
			set
			{
				switch (memberName)
				{
                    case "Id":					    id = (string) value; break;
                    case "Exchange":				exchange = (Exchange) value; break;
                    case "Expiry":					expiry = (DateTime) value; break;
					case "Right":					right = (Right) value; break;
					case "StrikePrice":				strikePrice = (double) value; break;
					case "MasterInstrument":		masterInstrument = (MasterInstrument) value; break;
					// Writes into the current master instrument object; the field initializer
					// provides an empty one before any row sets it.
					case "masterInstrumentId":		masterInstrument.id = (string) value; break;
                    default:				        throw new Exception("Cbi.Instrument: Invalid Member '" + memberName + "'");
				}
			}
        }
        #endregion

			  #region IObjectNotification Members
        /// <summary>
        /// Runs after an insert is persisted; Hashtable.Add throws if an entry with the same key is
        /// already cached.
        /// </summary>
        public void OnCreated(Transaction transaction)
        {
			lock (cache)
                cache.Add(GetCacheKey(MasterInstrument.Name, MasterInstrument.InstrumentType, Exchange, Expiry, StrikePrice, Right), this);
        }
        
        public void OnCreating(Transaction transaction)
        {
        }
        
        /// <summary>
        /// Clears the whole InstrumentList cache and its loaded flag so lists are rebuilt, then
        /// removes this instrument's key; removing a key that is not present does nothing.
        /// </summary>
        public void OnDeleted(Transaction transaction)
        {
		    lock (InstrumentList.cache)
			    InstrumentList.cache.Clear();
		    InstrumentList.cacheLoaded = false;
            lock (cache)
                cache.Remove(GetCacheKey(MasterInstrument.Name, MasterInstrument.InstrumentType, Exchange, Expiry, StrikePrice, Right));    
        }
        
        public void OnDeleting(Transaction transaction)
        {
        }

        /// <summary>
        /// Called when a row is loaded. Under a CME license only Default, Cme and Globex rows are
        /// kept, and under a Eurex license only Default and Eurex rows; rows that are skipped never
        /// enter the cache. Rows with an empty master name are also skipped, and the first row for
        /// a key wins, so later duplicates are ignored.
        /// </summary>
        public void OnMaterialized(IDataRecord dataRecord)
        {
			if ((Exchange != VeltaLia.Cbi.Exchange.Default)
					&& ((Exchange != Exchange.Cme && Exchange != Exchange.Globex && License.IsCme) || (Exchange != Exchange.Eurex && License.IsEurex)))
				return;
				
			lock (cache)
            {
                string key = GetCacheKey(MasterInstrument.Name, MasterInstrument.InstrumentType, Exchange, Expiry, StrikePrice, Right);
				if (MasterInstrument.Name.Length > 0 && !cache.Contains(key))
                    cache.Add(key, this);
			}
        }
        
        public void OnPersistError(Transaction transaction, Exception exception)
        {
        }
        
        public void OnUpdated(Transaction transaction)
        {
        }
        
        public void OnUpdating(Transaction transaction)
        {
        }
        #endregion

        /// <summary>
        /// Parameterless form used by Clone; the fields keep their initializer values.
        /// </summary>
        public Instrument()
        {
        }
		
        /// <summary>
        /// Applies the cache-key normalization: types other than futures and options get
        /// Globals.MaxDate, every expiry moves to the first of its month, and right and strike are
        /// cleared except for options. A future or option given Globals.MaxDate gets the master
        /// instrument's next expiry from now instead, which is not moved to the first of the month.
        /// </summary>
        public Instrument(MasterInstrument masterInstrument, Exchange exchange, DateTime expiry, double strikePrice, Right right)
        {
            // don't store expiry for cash instruments
            this.expiry = (masterInstrument.InstrumentType == InstrumentType.Future || masterInstrument.InstrumentType == InstrumentType.Option ? expiry : Globals.MaxDate);
            this.expiry = new DateTime(this.expiry.Year, this.expiry.Month,1);
			this.exchange = exchange;
			this.masterInstrument = masterInstrument;

            this.right = masterInstrument.InstrumentType != InstrumentType.Option ? Right.Unknown : right;
            this.strikePrice = masterInstrument.InstrumentType != InstrumentType.Option ? 0 : strikePrice;
			
            if (masterInstrument.InstrumentType == InstrumentType.Future || masterInstrument.InstrumentType == InstrumentType.Option)
				if (expiry == Globals.MaxDate)
					this.expiry = MasterInstrument.NextExpiry(DateTime.Now);
		}
        
				/// <summary>
				/// After the base constructor runs, overwrites currency, description, exchanges,
				/// point value and tick size on the master instrument passed in, which changes that
				/// same object; null splits or dividends leave the existing ones in place.
				/// </summary>
				public Instrument(MasterInstrument masterInstrument, Exchange exchange, DateTime expiry, double strikePrice, Right right, Currency currency, double tickSize, double pointValue, string description, Exchange[] exchanges, SplitCollection splits, DividendCollection dividends)
				: this(masterInstrument, exchange, expiry, strikePrice, right)
        {
            MasterInstrument.Currency	= currency; 
            MasterInstrument.Description	= description; 
            MasterInstrument.Exchanges	= exchanges; 
            MasterInstrument.PointValue	= pointValue; 
            MasterInstrument.TickSize	= tickSize; 
            if (dividends != null) 
                MasterInstrument.Dividends	= dividends;
            if (splits != null) 
                MasterInstrument.Splits	= splits;
        }
		
        /// <summary>
        /// Equal when the master instruments match; futures must also share expiry year and month,
        /// and options must also share right and strike. Exchange and expiry day are not compared,
        /// so the same future on two exchanges counts as equal.
        /// </summary>
        public bool IsEqual(Instrument instrument)
        {
            if (instrument == null)
                return false;
			
            if (!MasterInstrument.IsEqual(instrument.MasterInstrument))
                return false;
			
            if (MasterInstrument.InstrumentType == InstrumentType.Future && (expiry.Year.CompareTo(instrument.expiry.Year) != 0 || expiry.Month.CompareTo(instrument.expiry.Month) != 0)) 
                return false;
			
            if (MasterInstrument.InstrumentType == InstrumentType.Option && (expiry.Year.CompareTo(instrument.expiry.Year) != 0 || expiry.Month.CompareTo(instrument.Expiry.Month) != 0 || Right.CompareTo(instrument.Right) != 0 || strikePrice.CompareTo(instrument.StrikePrice) != 0)) 
                return false;
			
            return true;
        }			
    }
}
