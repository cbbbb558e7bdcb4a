/*
 * Holds the persisted settings of one tradable symbol: tick size, point value, currency, margin,
 * commissions, trading session, contract rollovers, exchanges, per-provider symbol names and
 * optional company profile figures. It also rounds and formats prices for that symbol. Instances
 * live in a static cache keyed by "name:instrumentType". GetObjects fills that cache lazily by
 * reading every row through the Wilson ORMapper engine, and OnMaterialized registers each row it
 * loads. Members with no column of their own go into the UserData XML document: SaveXml writes
 * them into the userDataImpl bytes before each insert or update, and RestoreXml parses the bytes
 * back after a load or a Clone. The string indexer maps member names to fields for the mapper,
 * turning MinValue markers into DBNull.
 */
#region Using declarations

using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Diagnostics;
using System.Collections;
using System.Threading;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Windows.Forms.Design;
using System.Globalization;
using VeltaLia.Gui;
using VeltaLia.Gui.Design;
using VeltaLia.Data;
using VeltaLia.Db;
using Wilson.ORMapper;
#endregion

// This namespace holds all high-level methods in the core class library
namespace VeltaLia.Cbi
{
    /// <summary>
    /// Enumeration for sub-pip trading support.
    /// </summary>
    /// <remarks>
    /// Enumeration for sub-pip trading support.
    /// </remarks>
    public enum SubPipSupport
    {
        /// <summary>
        /// Pips are traded in full integer units.
        /// </summary>
        None,
        /// <summary>
        /// Trading is performed in small amounts of pips.
        /// </summary>
        HalfPip,
        /// <summary>
        /// Trading is performed in tenths of pips.
        /// </summary>
        TenthPip
    }
    
    /// <summary>
    /// Entity for one symbol and instrument type, persisted through the mapper's IObjectHelper
    /// indexer and notified of its lifecycle through IObjectNotification. Name plus InstrumentType
    /// act as the identity in the cache, in IsEqual and in Comparer.
    /// </summary>
    [TypeConverter(typeof(MasterInstrumentConverter))]
    public class MasterInstrument : IObjectHelper, IObjectNotification, ICloneable
    {
        #region Members

        /// <summary>
        /// Shared registry of loaded instruments, keyed by name + ":" + instrumentType, where the
        /// enum part is its ToString name. Every access below locks on the Hashtable itself.
        /// OnMaterialized and OnCreated add entries, and OnDeleted removes them.
        /// </summary>
        internal static Hashtable  cache       = new Hashtable();
        /// <summary>
        /// Set to true once GetObjects has read all rows. After that, GetObjects returns the cache
        /// without taking any lock.
        /// </summary>
        internal static bool       cacheLoaded = false;

        private InstrumentTypeCommission commission = new InstrumentTypeCommission();
        private Currency           currency         = Currency.UsDollar;
        private string             description     = "";
        private DividendCollection dividends       = new DividendCollection();
        private Exchange[]         exchanges       = new Exchange[]{Exchange.Default};
        /// <summary>
        /// A fresh 32-hex-digit GUID for new objects. The indexer overwrites it when a row is
        /// loaded, so only unsaved instances keep the generated value.
        /// </summary>
        internal string            id              = Guid.NewGuid().ToString("N");
        private InstrumentType     instrumentType  = InstrumentType.Unknown;
        /// <summary>
        /// Tri-state cache for IsCfd: -1 means not computed yet, 0 means false and 1 means true.
        /// Once computed, it is not recomputed, including after SetProviderName.
        /// </summary>
        private int                isCfd           = -1;
        /// <summary>
        /// The value 3 means "no own setting". The MergePolicy getter then falls back to
        /// Bars.MergePolicy, and the indexer stores the raw int, so 3 is what goes to the database.
        /// </summary>
        internal int               mergePolicy     = 3;
        /// <summary>
        /// Re-entrancy guard for UpdateRolloverOffsets. It is set for the length of one run so that
        /// nested calls return at once.
        /// </summary>
        private bool               inUpdateRolloverOffsets;
        private double             margin;
        private string             name        = "";
        private double             pointValue  = 1;
        private double             priceLevel;
        /// <summary>
        /// Maps Provider to that provider's symbol string. A missing entry makes GetProviderName
        /// fall back to name.
        /// </summary>
        private Hashtable          providerNames = new Hashtable();
        private RollOverCollection rollOverCollection = new RollOverCollection();
        private Session            session;
        /// <summary>
        /// Text form of the session. The Session getter rebuilds the Session object from it on
        /// demand, and the setter drops the cached object.
        /// </summary>
        private string             sessionTemplate = Session.SystemDefault;
        private SplitCollection    splits          = new SplitCollection();
        /// <summary>
        /// Static, so it is shared by every instance. (SubPipSupport)(-1) is a marker meaning "not
        /// yet read from the configuration"; the SubPipSupport getter replaces it on first use.
        /// </summary>
        private static             SubPipSupport	subPipSupport = (SubPipSupport)(-1);
        /// <summary>
        /// The raw stored tick. For non-CFD currency instruments, the TickSize property scales it
        /// by the sub-pip setting. The indexer, Clone and parts of FormatPrice use this raw value,
        /// not TickSize.
        /// </summary>
        private double             tickSize        = 0.01;
        /// <summary>
        /// Ascending list of selectable tick sizes, exposed unchanged through TickSizes.
        /// </summary>
        private static double[]    tickSizes		= new double[] {0.0000001, 0.0000005, 0.000001, 0.00001, 0.000025, 0.00005, 0.0001, 0.00025, 0.0005, 0.001, 0.00125, 0.002, 0.0025, 0.005, 0.0078125, 0.01, 0.0125, 0.015625, 0.02, 0.025, 0.03125, 0.05, 0.1, 0.125, 0.2, 0.25, 0.5, 1.0, 2.5, 5.0, 10.0, 25.0, 100.0, 1000.0, 10000.0, 100000.0, 1000000.0 };
        private string             url     = "";
        /// <summary>
        /// Persisted column that holds UserData as bytes. SaveXml produces it with ASCII encoding,
        /// and RestoreXml parses it back.
        /// </summary>
        private byte[]             userDataImpl = new byte[0];
        /// <summary>
        /// Working XML tree whose root element is named Globals.ProductName, with an "_Impl" child
        /// holding the serialized commission, dividends, rollovers, splits, exchanges and provider
        /// names.
        /// </summary>
        private XmlDocument        userData     = new XmlDocument();

        // members from profiles
        private double averageDailyVolume               = double.MinValue;
        /// <summary>
        /// Like averageDailyVolume above, each profile field starts at its type's MinValue, or at
        /// Globals.MinDate for dates, as a "no value" marker. The indexer getter turns that marker
        /// into DBNull, and the setter turns a null back into the marker.
        /// </summary>
        private double beta                             = double.MinValue;
        private double calenderYearHigh                 = double.MinValue;
        private DateTime calenderYearHighDate           = Globals.MinDate;
        private double calenderYearLow                  = double.MinValue;
        private DateTime calenderYearLowDate            = Globals.MinDate;
        private double currentYearsEarningsPerShare     = double.MinValue;
        private double    fiveYearsGrowthPercentage     = double.MinValue;
        private double    high52Weeks                   = double.MinValue;
        private DateTime  high52WeeksDate               = Globals.MinDate;
        private double historicalVolatility             = double.MinValue;
        private double    low52Weeks                    = double.MinValue;
        private DateTime  low52WeeksDate                = Globals.MinDate;
        private double    nextYearsEarningsPerShare     = double.MinValue;
        private double    percentHeldByInstitutions     = double.MinValue;
        private double    priceEarningsRatio            = double.MinValue;
        private long      sharesOutstanding             = long.MinValue;

        #endregion

        #region Constructors

        /// <summary>
        /// Gives UserData its root element at once, so SaveXml finds the ProductName node on a
        /// brand-new object. RestoreXml later replaces the whole document when bytes exist.
        /// </summary>
        public MasterInstrument()
        {
            UserData.AppendChild(UserData.CreateElement(Globals.ProductName));
        }

        /// <summary>
        /// Writes the fields directly. The other members keep their initializer defaults, for
        /// example a tick size of 0.01 and a point value of 1.
        /// </summary>
        public MasterInstrument(string name, InstrumentType instrumentType) : this() 
        {
            this.instrumentType = instrumentType;
            this.name = name;
        }

        #endregion.

        #region Properties

        public double AverageDailyVolume
        {
            get { return averageDailyVolume; }
            set { averageDailyVolume = value; }
        }

        public double Beta
        {
            get { return beta; }
            set { beta = value; }
        }

        public double CalenderYearHigh
        {
            get { return calenderYearHigh; }
            set { calenderYearHigh = value; }
        }

        public DateTime CalenderYearHighDate
        {
            get { return calenderYearHighDate; }
            set {  calenderYearHighDate= value; }
        }

        public double CalenderYearLow
        {
            get { return calenderYearLow; }
            set { calenderYearLow = value; }
        }

        public DateTime CalenderYearLowDate
        {
            get {  return calenderYearLowDate; }
            set { calenderYearLowDate = value; }
        }

        public InstrumentTypeCommission Commission
        {
            get { return commission; }
            set { commission = value; }
        }

        /// <summary>
        /// Builds a copy through the public setters and clones the commission, dividends, rollover
        /// and split collections. The clone shares the same userDataImpl array and then runs
        /// RestoreXml on it. Any node present in the last saved XML therefore overrides the
        /// collections copied just above. Provider names come only from that XML. The clone gets a
        /// new Id, and it does not copy the profile figures or PriceLevel.
        /// </summary>
        public object Clone()
        {
            MasterInstrument masterInstrument     = new MasterInstrument();
            masterInstrument.Commission           = (InstrumentTypeCommission) Commission.Clone();
            masterInstrument.Currency             = Currency;
            masterInstrument.Description          = Description;
            masterInstrument.Dividends            = (DividendCollection) Dividends.Clone();
            masterInstrument.instrumentType       = InstrumentType;
            masterInstrument.name                 = Name;
            masterInstrument.Margin               = Margin;
            masterInstrument.SessionTemplate      = SessionTemplate;
            masterInstrument.mergePolicy          = mergePolicy;
            masterInstrument.PointValue           = PointValue;
            masterInstrument.RollOverCollection   = (RollOverCollection) RollOverCollection.Clone();
            masterInstrument.Splits               = (SplitCollection) Splits.Clone();
            // Copies the raw field rather than TickSize, so the sub-pip scaling is not applied
            // twice. Going through the setter would multiply the already-scaled value again.
            masterInstrument.tickSize             = tickSize;
            masterInstrument.userDataImpl         = userDataImpl;
            masterInstrument.Url                  = Url;
            
            // Parses the shared bytes into the clone's own UserData. This must come after
            // userDataImpl is assigned, because RestoreXml reads only that array.
            masterInstrument.RestoreXml();

            // Exchanges is copied after RestoreXml, so the source object's current exchanges win
            // over any list restored from the XML. The clone gets its own array rather than a
            // reference to the source's.
            masterInstrument.Exchanges = new Exchange[Exchanges.Length];
            Exchanges.CopyTo(masterInstrument.Exchanges, 0);

            return masterInstrument;
        }

        /// <summary>
        /// Returns 1, -1 or 0 and treats prices as equal when they differ by no more than a
        /// millionth of a tick. With TickSize 0.25, the tolerance is 0.00000025, so 100.0 and
        /// 100.0000001 compare as 0.
        /// </summary>
        public int Compare(double price1, double price2)
        {
            //price bigger
            if (price1 > price2 && Math.Abs(price1 - price2) > TickSize / 1000000)
                return 1;
            //price smaller
            else if (price1 < price2 && Math.Abs(price1 - price2) > TickSize / 1000000)
                return -1;
            //equal prices
            else
                return 0;
        }

        public Currency Currency
        {
            get { return currency; }
            set { currency = value; }
        }

        public double CurrentYearsEarningsPerShare
        {
            get { return currentYearsEarningsPerShare; }
            set { currentYearsEarningsPerShare = value; }
        }

        /// <summary>
        /// Splits a currency price into a big-figure handle, a whole-pip count and a sub-pip digit.
        /// Only two tick families are recognised: a pip of 0.0001 (or 0.00005 or 0.00001 under
        /// sub-pips) and a pip of 0.01 (or 0.005 or 0.001). For any other TickSize, the ref outputs
        /// are left as the caller passed them.
        /// </summary>
        internal void DeConstructCurrencyPrice(double price, ref double handlePrice, ref double pipPrice, ref double subPipPrice, ref bool standardTickSize)
        {
            if ((SubPipSupport == SubPipSupport.None && Math.Abs(TickSize - 0.0001) < 0.00001) 
                || (SubPipSupport == SubPipSupport.HalfPip && Math.Abs(TickSize - 0.00005) < 0.000005) 
                || (SubPipSupport == SubPipSupport.TenthPip && Math.Abs(TickSize - 0.00001) < 0.000001))
            {
                // Four-decimal quotes. With TenthPip and price 1.23456: handle is
                // floor(round(123.456, 3))/100 = 1.23, pip is floor(round(12345.6 - 12300, 1)) =
                // 45, and subPip is round(123456 - 123000 - 450) = 6.
                standardTickSize = true;
                handlePrice	 = Math.Floor(Math.Round(price * 100, (SubPipSupport != SubPipSupport.None ? 3 : 2))) / 100;
                pipPrice		 = Math.Floor(Math.Round(((price * 10000) - (handlePrice * 10000)), (SubPipSupport == SubPipSupport.None ? 0 : 1)));
                subPipPrice	 = Math.Round((price * 100000) - (handlePrice * 100000) - (pipPrice * 10));
            }
            else if ((SubPipSupport == SubPipSupport.None && Math.Abs(TickSize - 0.01) < 0.001) 
                || (SubPipSupport == SubPipSupport.HalfPip && Math.Abs(TickSize - 0.005) < 0.0005) 
                || (SubPipSupport == SubPipSupport.TenthPip && Math.Abs(TickSize - 0.001) < 0.0001))
            {
                // Two-decimal quotes, where the handle is the integer part. With TenthPip and
                // price 110.456: handle is 110, pip is floor(round(11045.6 - 11000, 1)) = 45, and
                // subPip is round(110456 - 110000 - 450) = 6.
                standardTickSize = false;
                handlePrice	 = Math.Floor(Math.Round(price, (SubPipSupport != SubPipSupport.None ? 3 : 2)));
                pipPrice		 = Math.Floor(Math.Round(((price * 100) - (handlePrice * 100)), (SubPipSupport == SubPipSupport.None ? 0 : 1)));
                subPipPrice	 = Math.Round((price * 1000) - (handlePrice * 1000) - (pipPrice * 10));
            }
        }

        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        [TypeConverter(typeof(DividendCollectionConverter))]
        [Editor(typeof (CollectionsEditor), typeof (System.Drawing.Design.UITypeEditor))]
        [RefreshProperties(RefreshProperties.All)]
        [Description("The collection of stock dividends.")]
		[Category("Splits & Dividends")]
        public DividendCollection Dividends
        {
            get { return dividends; }
            set { dividends = value; }
        }

        public Exchange[] Exchanges
        {
            get { return exchanges; }
            set { exchanges = value; }
        }

        public double FiveYearsGrowthPercentage
        {
            get { return fiveYearsGrowthPercentage; }
            set { fiveYearsGrowthPercentage = value; }
        }

        /// <summary>
        /// Formats with the application-wide culture from Globals.CurrentCulture.
        /// </summary>
        public string FormatPrice(double price)
        {
			return FormatPrice(price, Globals.CurrentCulture);
		}

		/// <summary>
		/// Formats an unsigned magnitude and puts a "-" in front of it for negative input. prc is
		/// the magnitude rounded to the raw tickSize field. For sub-pip currencies, that raw field
		/// is the full pip, so prc is the whole-pip value the sub-pip checks below compare against.
		/// </summary>
		public string FormatPrice(double price, IFormatProvider formatProvider)
		{
            string  sign    = price < 0 ? "-" : "";
            double	prc     = Math.Abs(RoundPrice(Math.Abs(price), tickSize));
            // Zero is returned in the culture's number format with no sign and no fraction markup.
            if (prc == 0) return prc.ToString(formatProvider);

            // Currency path. CFD symbols use the generic tick format string. Otherwise the raw
            // tickSize of exactly 0.01 selects two-decimal quotes, and anything else selects
            // four-decimal quotes.
            if (InstrumentType == InstrumentType.Currency)
            {
				//CFD Provider                  
				if(IsCfd)
					return sign + prc.ToString(Gui.Globals.GetTickFormatString(this.TickSize), formatProvider);
				else if (tickSize == 0.01)
                {
                    // Two-decimal currency. When the price already sits on a whole pip (rounding
                    // to 0.001 gives the same value as rounding to the pip), it prints as "0.00".
                    // Otherwise it prints as the handle plus pips, then an apostrophe and the
                    // sub-pip digit, for example 110.456 becomes "110.45'6".
                    if (SubPipSupport != SubPipSupport.None)
                    {
                        if (RoundPrice(Math.Abs(price), 0.001) == prc)
                            return sign + prc.ToString("0.00", formatProvider);
                        else
                        {
                            double	handle		= 0;
                            double	pip			= 0;
                            double	subPip		= 0;
                            bool	standardTickSize = false;

                            // Deconstructs at sub-pip resolution, using the scaled TickSize,
                            // because prc was rounded only to the full pip.
                            DeConstructCurrencyPrice(Math.Abs(RoundPrice(Math.Abs(price), TickSize)), ref handle, ref pip, ref subPip, ref standardTickSize);
                            // The handle and pip are recombined into a two-decimal number. The
                            // sub-pip digit is appended only when it is non-zero.
                            return sign + (handle + ((pip) / 100)).ToString("0.00", formatProvider) + (subPip == 0 ? string.Empty : "'" + subPip);
                        }
                    }
                    else
                        return sign + prc.ToString("0.00", formatProvider);
                }
                else
                {
                    // Four-decimal currency, with the same logic at 0.00001 resolution. With
                    // TenthPip, 1.2345 prints as "1.2345" and 1.23456 prints as "1.2345'6". With
                    // HalfPip, 1.23455 prints as "1.2345'5".
                    if (SubPipSupport != SubPipSupport.None)
                    {
                        if (RoundPrice(Math.Abs(price), 0.00001) == prc)
                            return sign + prc.ToString("0.0000", formatProvider);
                        else
                        {
                            double	handle		= 0;
                            double	pip			= 0;
                            double	subPip		= 0;
                            bool	standardTickSize = false;

                            DeConstructCurrencyPrice(Math.Abs(RoundPrice(Math.Abs(price), TickSize)), ref handle, ref pip, ref subPip, ref standardTickSize);
                            return sign + (handle + ((pip) / 10000)).ToString("0.0000", formatProvider) + (subPip == 0 ? string.Empty : "'" + subPip);
                        }
                    }
                    else
                        return sign + prc.ToString("0.0000", formatProvider);
                }
            }
            else
            {
                // Non-currency path. Eighth, thirty-second, half-32nd and quarter-32nd ticks get
                // fractional notation. Every other tick uses the decimal format string. The
                // comparisons are exact equality against the scaled TickSize.
                if (TickSize == 0.125)
                {
                    // Eighths, for example 3.375 gives "3 3/8". A price below 1, such as 0.375,
                    // gives "3/8", and a whole number such as 3.0 gives "3".
                    double major = Math.Floor(prc);
                    double minor = (prc - major) / 0.125;


                    if (major == 0)
                        return sign + minor.ToString(formatProvider) + "/8";
                    else
                        return sign + major.ToString(formatProvider) + (minor == 0 ? "" : " " + minor.ToString(formatProvider) +"/8");
                }
                else if (TickSize == 0.03125)
                {
                    // 32nds, shown as whole part, apostrophe and two digits. For example,
                    // 110.15625 is 5/32 above 110 and prints as "110'05".
                    double major = Math.Floor(prc);
                    double minor = Math.Round((prc - major) / 0.03125);

                    return sign + major.ToString(formatProvider) + "'" + minor.ToString("00");
                }
                else if (TickSize == 0.015625)
                {
                    // Half-32nds. minor counts 64ths. The two digits are whole 32nds, and the last
                    // digit is 0 or 5 for the half. For example, 110.171875 gives minor 11 and
                    // prints as "110'055".
                    double major = Math.Floor(prc);
                    double minor = Math.Round((prc - major) / 0.015625);

                    return sign + major.ToString(formatProvider) + "'" 
                        + Math.Floor(minor / 2).ToString("00") 
                        + Math.Round((5 * (minor - Math.Floor(minor / 2.0) * 2))).ToString("0");
                }
                else if (TickSize == 0.0078125)
                {
                    // Quarter-32nds. minor counts 128ths, and sub is the remainder modulo 4. For
                    // example, 110.2109375 gives minor 27, so 6 whole 32nds plus remainder 3.
                    double major = Math.Floor(prc);
                    double minor = Math.Round((prc - major) / 0.0078125);
                    double sub   = Math.Round(minor - Math.Floor(minor / 4.0) *4);
                    // Maps the quarter remainder 0 to 3 onto the display digit 0, 2, 5 or 7,
                    // standing for .00, .25, .50 and .75 of a 32nd. With that, the example above
                    // prints as "110'067".
                    switch ((int) sub)
                    {
                        case 0: sub = 0; break;
                        case 1: sub = 2; break;
                        case 2: sub = 5; break;
                        case 3: sub = 7; break;
                    }

                    return sign + major.ToString(formatProvider) + "'" 
                        + Math.Floor(minor / 4).ToString("00") 
                        + sub.ToString("0");
                }

                // Every other tick size is printed with the decimal format string that
                // Gui.Globals.GetTickFormatString derives from TickSize.
                return sign + prc.ToString(Gui.Globals.GetTickFormatString(this.TickSize), formatProvider);
            }
        }

        /// <summary>
        /// Scans every cached instrument, loading the cache first through GetObjects. For each one
        /// it compares the part of its provider symbol before any '|' and the instrument type. It
        /// returns the first match in Hashtable enumeration order, or null when nothing matches.
        /// </summary>
        public static MasterInstrument GetByProviderName(string providerName, InstrumentType instrumentType, Provider provider)
        {
            foreach (MasterInstrument masterInstrument in GetObjects()) 
            {
                string name = masterInstrument.GetProviderName(provider);
                if (name.IndexOf('|') >= 0)
                    name = name.Substring(0, name.IndexOf('|'));
                if (name == providerName && masterInstrument.InstrumentType == instrumentType)
                    return masterInstrument;
            }

            return null;
        }

        /// <summary>
        /// Chooses the instrument's own commission items for the provider, or the global items for
        /// this instrument type when UseGlobals is set. The minimum is taken from the same source.
        /// For example, if the items give 1.5 for the units and the minimum is 2, the result is 2.
        /// </summary>
        public double GetCommission(int units, Provider provider)
        {
            // if using global info for this commission get the global items
            CommissionItemCollection items = Commission[provider].UseGlobals ? Globals.Commission[InstrumentType][provider].CommissionItems : Commission[provider].CommissionItems;
            
            double commission = items.GetCommission(units);
            return Math.Max(Commission[provider].UseGlobals ? Globals.Commission[instrumentType][provider].Min : Commission[provider].Min, commission);
        }

        /// <summary>
        /// Lazy double-checked load. The engine lock is taken before the cache lock; other code
        /// that takes both should follow the same order. Reading every row is enough to fill the
        /// cache, because the mapper calls OnMaterialized for each object, so the read loop has an
        /// empty body. The Hashtable's live Values collection is returned.
        /// </summary>
        public static ICollection GetObjects()
        {
            if (cacheLoaded) return cache.Values;

            Monitor.Enter(Db.Globals.Engine);
            try
            {
                Monitor.Enter(cache);
                try
                {
                    if (!cacheLoaded)
                    {
                        ObjectReader reader = Db.Globals.Engine.GetObjectReader(new ObjectQuery(typeof(MasterInstrument), "", ""));
                        while (reader.Read()) {}
                        reader.Close();
                        // Set only after the reader is closed, so that no other thread takes the
                        // lock-free fast path while rows are still being added.
                        cacheLoaded = true;
                    }
                    return cache.Values;
                }
                finally { Monitor.Exit(cache); }
            }
            finally { Monitor.Exit(Db.Globals.Engine); }
        }

        /// <summary>
        /// Makes sure the cache is loaded, then looks up the "name:type" key. Returns null for
        /// unknown symbols and for instruments that OnMaterialized left out because of the license.
        /// </summary>
        public static MasterInstrument GetObject(string name, InstrumentType instrumentType)
        {
            GetObjects();

            MasterInstrument masterInstrument;
            Monitor.Enter(cache);
            try { masterInstrument = (MasterInstrument) cache[name + ":" + instrumentType]; }
            finally { Monitor.Exit(cache); }

            return masterInstrument;
        }

        /// <summary>
        /// Only a missing entry falls back to name. A stored empty string is returned as it is.
        /// </summary>
        public string GetProviderName(Provider provider)
        {
            string result = (string) providerNames[provider];
            return result == null ? name : result;
        }

        /// <summary>
        /// Converts a price distance into a whole number of ticks. It adds a quarter tick before
        /// truncating, so binary error just below a tick boundary still counts that tick. With
        /// TickSize 0.25: 0.7499999 gives 3, 0.9 gives 3, and -1.0 gives -4.
        /// </summary>
        public int GetTicks(double value)
        {
            Trace.Assert(TickSize > 0, ToString());
            return ((value < 0.0) ? -1 : 1) * (int) ((Math.Abs(value) + TickSize / 4) / TickSize);
        }

        public double High52Weeks
        {
            get { return high52Weeks; }
            set { high52Weeks = value; }
        }

        public DateTime High52WeeksDate
        {
            get { return high52WeeksDate; }
            set { high52WeeksDate = value; }
        }

        public double HistoricalVolatility
        {
            get { return historicalVolatility; }
            set { historicalVolatility= value; }
        }

        /// <summary>
        /// Read-only here; only the indexer can replace it.
        /// </summary>
        public string Id
        {
            get { return id; }
        }
        
        public InstrumentType InstrumentType
        {
            get { return instrumentType; }
            set { instrumentType = value; } 
        }

        /// <summary>
        /// An instrument is treated as a CFD when its Provider10 symbol starts with '@'. Because
        /// GetProviderName falls back to name, the instrument name itself counts when no Provider10
        /// symbol is set.
        /// </summary>
        internal bool IsCfd
		{
			get
			{
				if (isCfd == -1)
					isCfd = GetProviderName(Provider.Provider10).Length > 0 && GetProviderName(Provider.Provider10)[0] == '@' ? 1 : 0;
				return isCfd == 1;
			}
		}

        /// <summary>
        /// Identity check by name and instrument type only. The name comparison uses
        /// string.CompareTo, which is culture-sensitive. A null argument gives false.
        /// </summary>
        internal bool IsEqual(MasterInstrument masterInstrument)
        {
            if (masterInstrument == null)
                return false;
            if (name.CompareTo(masterInstrument.Name) != 0)
                return false;
            if (this.instrumentType.CompareTo(masterInstrument.InstrumentType) != 0)
                return false;
            return true;
        }

        /// <summary>
        /// A valid name has 1 to 49 characters, each a letter, a digit, '_' or '.'. For example,
        /// "ES.M" passes and "ES 06-08" fails. A null argument throws NullReferenceException on the
        /// Length access.
        /// </summary>
        public static bool IsValidName(string name)
        {
            if (name.Length == 0 || name.Length > 49)
                return false;
            for (int i = 0; i < name.Length; i++)
                if (!char.IsLetterOrDigit(name[i]) && name[i] != '_' && name[i] != '.')
                    return false;
            return true;
        }

        public double Low52Weeks
        {
            get { return low52Weeks; }
            set { low52Weeks = value; }
        }

        public DateTime Low52WeeksDate
        {
            get { return low52WeeksDate; }
            set { low52WeeksDate = value; }
        }

		/// <summary>
		/// Negative input is stored as 0. The indexer setter writes the field without this clamp.
		/// </summary>
		public double Margin
		{
			get { return margin; }
			set { margin = Math.Max(0, value); }
		}

		/// <summary>
		/// Effective margin. An explicit non-zero margin wins. Otherwise futures use the
		/// simulator's per-unit margin, and every other type gets 0.
		/// </summary>
		public double Margin2
		{
			get
			{
				if (margin != 0)
					return margin;
				switch (instrumentType)
				{
					case InstrumentType.Future:
						return SimOptions.Options.MarginPerUnit;
					default:
						return 0;
				}
			}
		}

        /// <summary>
        /// A stored 3 means the instrument follows the global Bars.MergePolicy. Any other stored
        /// int is cast straight back to the enum.
        /// </summary>
        public MergePolicy MergePolicy
		{
			get { return mergePolicy == 3 ? Bars.MergePolicy : (MergePolicy)mergePolicy; }
			set { mergePolicy = (int)value; }
		}

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Walks the rollover entries from index 1 and returns the contract month of the entry
        /// before the first one whose rollover date is after afterDate. With entries (Mar, rolls
        /// Dec 10), (Jun, rolls Mar 10), (Sep, rolls Jun 10) and afterDate Apr 1, it returns Jun.
        /// Entry 0's own date is never tested, and the scan expects the entries in date order.
        /// </summary>
        public DateTime NextExpiry(DateTime afterDate)
        {
            for (int i = 1; i < RollOverCollection.Count; i++)
            {
                if (RollOverCollection[i].Date > afterDate)
                    return RollOverCollection[i - 1].ContractMonth;
            }

            // not found
            if (RollOverCollection.Count > 0)
                return RollOverCollection[RollOverCollection.Count - 1].ContractMonth;
            else
                return new DateTime(afterDate.Year, afterDate.Month, 1);
        }

        public double NextYearsEarningsPerShare
        {
            get { return nextYearsEarningsPerShare; }
            set { nextYearsEarningsPerShare = value; }
        }

        public double PercentHeldByInstitutions
        {
            get { return percentHeldByInstitutions; }
            set { percentHeldByInstitutions = value; }
        }

        public double PriceEarningsRatio
        {
            get { return priceEarningsRatio; }
            set { priceEarningsRatio = value; }
        }

        public double PointValue
        {
            get { return pointValue; }
            set { pointValue = value; }
        }

        public double PriceLevel
        {
            get { return priceLevel; }
            set { priceLevel = value; }
        }

        /// <summary>
        /// Rebuilds UserData from userDataImpl, then lets each "_Impl" node that exists replace the
        /// matching member. It first decodes the bytes as ASCII, which is the form SaveXml writes,
        /// and retries as UTF-16 if parsing fails. Errors during the member restore are logged, not
        /// thrown, so members restored before the failing node keep their new values. An empty byte
        /// array only logs "no user data" and keeps the constructor's root element.
        /// </summary>
        private void RestoreXml()
        {
            if (userDataImpl.Length > 0)
            {
                try
                {
                    // XmlDocument.Load replaces the whole tree, including the root created in the
                    // constructor.
                    UserData.Load(new XmlTextReader(new StringReader(new ASCIIEncoding().GetString(userDataImpl))));
                }
                catch
                {
                    UserData.Load(new XmlTextReader(new StringReader(new UnicodeEncoding().GetString(userDataImpl))));
                }
                try
                {
                    // If the ProductName or "_Impl" node is absent, this indexing dereferences
                    // null, and the catch below logs the failure.
                    if (UserData[Globals.ProductName]["_Impl"]["Commission"] != null) 
                        Commission = (InstrumentTypeCommission) new Deserializer(UserData, new string[] { "_Impl", "Commission" }, typeof(InstrumentTypeCommission)).Deserialize();
                    if (UserData[Globals.ProductName]["_Impl"]["Dividends"] != null) 
                        Dividends = (DividendCollection) new Deserializer(UserData, new string[] { "_Impl", "Dividends" }, typeof(DividendCollection)).Deserialize();

                    if (UserData[Globals.ProductName]["_Impl"]["RollOverDates"] != null)
                    {
                        // The collection is cleared first, so the stored list replaces the
                        // in-memory entries instead of adding to them.
                        RollOverCollection.Clear();
                        // Same format SaveXml writes: entries separated by ';', each made of
                        // contract month, rollover date and offset separated by '|', with dates as
                        // invariant "yyyyMMdd".
                        foreach (string str in UserData[Globals.ProductName]["_Impl"]["RollOverDates"].InnerText.Split(';'))
                        {
                            string[] chunks = str.Split('|');

                            // An empty offset field becomes NaN. UpdateRolloverOffsets treats NaN
                            // as "not yet computed" and fills it in later.
                            RollOverCollection.Append(new RollOver(
                                DateTime.ParseExact(chunks[0], "yyyyMMdd", CultureInfo.InvariantCulture),
                                DateTime.ParseExact(chunks[1], "yyyyMMdd", CultureInfo.InvariantCulture),
                                chunks[2] == string.Empty ? double.NaN : Convert.ToDouble(chunks[2], CultureInfo.InvariantCulture)));
                        }
                    }

                    if (UserData[Globals.ProductName]["_Impl"]["Splits"] != null) 
                        Splits = (SplitCollection) new Deserializer(UserData, new string[] { "_Impl", "Splits" }, typeof(SplitCollection)).Deserialize();
                    // Current format: enum names separated by '|'. The older "Exchanges" node is
                    // read only when this node is absent.
                    if (UserData[Globals.ProductName]["_Impl"]["Exchanges65"] != null)
                    {
                        ArrayList exchangeList = new ArrayList();

                        foreach (string item in UserData[Globals.ProductName]["_Impl"]["Exchanges65"].InnerText.Split('|'))
                            exchangeList.Add((Exchange) Enum.Parse(typeof(Exchange), item));

                        Exchanges = new Exchange[exchangeList.Count];
                        exchangeList.CopyTo(Exchanges);
                    }
                    else if (UserData[Globals.ProductName]["_Impl"]["Exchanges"] != null) // deprecated
                        Exchanges = (Exchange[]) new Deserializer(UserData, new string[] { "_Impl", "Exchanges" }, typeof(Exchange[])).Deserialize();

                    // Comma-separated symbols whose position is the numeric Provider value.
                    // SaveXml writes them in Enum.GetValues order, which is ascending by value, so
                    // index i maps back to (Provider)i.
                    if (UserData[Globals.ProductName]["_Impl"]["Names65"] != null)
                    {
                        string[] pnames = UserData[Globals.ProductName]["_Impl"]["Names65"].InnerText.Split(',');
                        // Stored names become explicit entries. SaveXml writes GetProviderName's
                        // fallback value too, so after a save and restore every provider holds the
                        // instrument name as it was at save time, not a live fallback.
                        for (Provider pr = (Provider)0; pr < (Provider)pnames.Length; pr++)
                            SetProviderName(pr, pnames[(int)pr]);
                    }
                    else // deprecated
                    {
                        // Older per-provider "Name_" nodes. SaveXml removes them on its next run.
                        foreach (Provider provider in Enum.GetValues(typeof(Provider)))
                            if (UserData[Globals.ProductName]["_Impl"]["Name_" + provider] != null)
                                SetProviderName(provider, UserData[Globals.ProductName]["_Impl"]["Name_" + provider].InnerText);
                    }
                }
                catch (Exception exception)
                {
                    LogEventArgs.ProcessEventArgs(new LogEventArgs("Master instrument " + Id + ": unable to deserialize user data: " + exception.Message, LogLevel.Error));
                }
            }
            else
                LogEventArgs.ProcessEventArgs(new LogEventArgs("Master instrument " + Id + ": no user data", LogLevel.Error));
        }

        [Editor(typeof (CollectionsEditor), typeof (System.Drawing.Design.UITypeEditor))]
        [TypeConverter(typeof(RollOverCollectionConverter))]
        [Category("Contract months (expirations and rollover dates)")]
        [Description("The collection of expirations and rollover dates.")]
        [Gui.Design.DisplayName("Contract months")]
        [RefreshProperties(RefreshProperties.All)]
        public RollOverCollection RollOverCollection
        {
            get { return rollOverCollection; }
            set { rollOverCollection = value; }
        }

        /// <summary>
        /// Rounds a price to the nearest multiple of increment, with halves going away from zero.
        /// An increment of 0 returns the price unchanged.
        /// </summary>
        public static double RoundPrice(double price, double increment)
        {
            if (increment == 0)
                return price;
            else if (increment > 1)
            {
                // chances rows exceed the decimal comparison to follow
                if (price > Globals.maxNumeric)
                    return Globals.maxNumeric;
                else if (increment > Globals.maxNumeric)
                    return Globals.maxNumeric;
                else if (price < -Globals.maxNumeric)
                    return -Globals.maxNumeric;
                else if (increment < -Globals.maxNumeric)
                    return -Globals.maxNumeric;

                int sign = price < 0 ? -1 : 1;
                decimal dinc = (decimal)increment;
                decimal dprice = (decimal)Math.Abs(price);
                // For example, increment 25: 112 % 25 = 12 < 12.5 gives 100, while 112.5 and 113
                // give 125. The sign is put back afterwards, so -113 gives -125.
                return (double) (sign * (dprice - (dprice % dinc) + (dprice % dinc < dinc / 2 ? 0 : dinc)));
            }
            else
            {
                int sign = price < 0 ? -1 : 1;
                double	tmpPrice	= Math.Abs(price);
                // tmp is the half-up count of increments, used only to decide whether extra is
                // needed.
                double	tmp			= Math.Floor((tmpPrice + increment/2.0) / increment);
                // extra is non-zero only when tmp rounded up and the price sits in the lower part
                // of that step (a fractional tick count from 0.5 up to 0.75). There it nudges the
                // second floor, which computes the quotient differently, so binary error cannot
                // drop it back by a tick. For example, 10.15 with increment 0.25 is 40.6 ticks,
                // extra is 0.025, and the result is 10.25.
                double	extra		= (tmp * increment - tmpPrice) > (increment/4.0) ? increment/10.0 : 0.0;

                // The final round to 10 decimals removes float residue from the multiplication,
                // for example turning 1.2345000000000002 into 1.2345.
                return sign * Math.Round(Math.Floor(0.5 + extra + (tmpPrice /increment))*increment, 10);
            }
        }

        /// <summary>
        /// Rounds to the number of decimals implied by the length of the tick format string. A
        /// length of 1 gives increment 1. Length L otherwise gives 0.1^(L-2), so a four-character
        /// string such as "0.00" gives 0.01.
        /// </summary>
        internal double Round2TickDecimals(double price)
        {
            int numDecimals				= 0;
            int decimalsTickFormatString	= Gui.Globals.GetTickFormatString(TickSize).Length;
            double initValue = 1;
            double multiplicator = 0.1;

            if (decimalsTickFormatString == 1)
                numDecimals = 1;
            else
                numDecimals = decimalsTickFormatString - 1;

            for (int i = 0; i < numDecimals - 1; i++)
                initValue *= multiplicator;

            return RoundPrice(price, initValue);
        }

        /// <summary>
        /// Rounds to the scaled TickSize, so a tenth-pip currency rounds to 0.00001 rather than
        /// 0.0001.
        /// </summary>
        public double Round2TickSize(double price) 
        {
            return RoundPrice(price, TickSize);
        }

        /// <summary>
        /// Writes the members that have no column of their own into UserData, then encodes it to
        /// the userDataImpl bytes. Empty collections remove their node instead of writing it. It
        /// runs from OnCreating and OnUpdating, so it mutates the object right before each persist.
        /// </summary>
        private void SaveXml()
        {
            // wipeout empty commission items. Saving these is a waste of time
            ArrayList pcs = new ArrayList();
            // Provider commissions with a zero minimum and no items are dropped from Commission
            // itself, not just from the saved copy.
            foreach (ProviderCommission pc in Commission.ProviderCommissions) 
                if (pc.Min != 0 || pc.CommissionItems.Count > 0)
                    pcs.Add(pc);
            Commission.ProviderCommissions = new ProviderCommission[pcs.Count];
            pcs.CopyTo(Commission.ProviderCommissions);

            // Creates the root and "_Impl" nodes when they are missing, so every node lookup below
            // can index into them.
            if (UserData[Globals.ProductName] == null)
                UserData.AppendChild(UserData.CreateElement(Globals.ProductName));
            if (UserData[Globals.ProductName]["_Impl"] == null)
                UserData[Globals.ProductName].AppendChild(UserData.CreateElement("_Impl"));
            if (Commission.ProviderCommissions.Length > 0)
                new Serializer(UserData, new string[] { "_Impl", "Commission" }, Commission).Serialize();
            else if (UserData[Globals.ProductName]["_Impl"] != null)
                if (UserData[Globals.ProductName]["_Impl"]["Commission"] != null)
                    UserData[Globals.ProductName]["_Impl"].RemoveChild(UserData[Globals.ProductName]["_Impl"]["Commission"]);
            if (Dividends.Count > 0)
                new Serializer(UserData, new string[] { "_Impl", "Dividends" }, Dividends).Serialize();
            else if (UserData[Globals.ProductName]["_Impl"] != null)
                if (UserData[Globals.ProductName]["_Impl"]["Dividends"] != null)
                    UserData[Globals.ProductName]["_Impl"].RemoveChild(UserData[Globals.ProductName]["_Impl"]["Dividends"]);

            // Written by hand in the ';' and '|' format that RestoreXml parses. A NaN offset is
            // stored as an empty field, and offsets use the invariant culture.
            if (RollOverCollection.Count > 0)
            {
                StringBuilder builder = new StringBuilder();
                foreach (RollOver o in RollOverCollection)
                {
                    if (builder.Length > 0)
                        builder.Append(';');
                    builder.Append(o.ContractMonth.ToString("yyyyMMdd"));
                    builder.Append('|');
                    builder.Append(o.Date.ToString("yyyyMMdd"));
                    builder.Append('|');
                    builder.Append(double.IsNaN(o.Offset) ? string.Empty : o.Offset.ToString(CultureInfo.InvariantCulture));
                }

                if (UserData[Globals.ProductName]["_Impl"]["RollOverDates"] == null)
                    UserData[Globals.ProductName]["_Impl"].AppendChild(UserData.CreateElement("RollOverDates"));
                UserData[Globals.ProductName]["_Impl"]["RollOverDates"].InnerText = builder.ToString();
            }
            else if (UserData[Globals.ProductName]["_Impl"] != null)
                if (UserData[Globals.ProductName]["_Impl"]["RollOverDates"] != null)
                    UserData[Globals.ProductName]["_Impl"].RemoveChild(UserData[Globals.ProductName]["_Impl"]["RollOverDates"]);
            
            if (Splits.Count > 0) 
                new Serializer(UserData, new string[] { "_Impl", "Splits" }, Splits).Serialize();
            else if (UserData[Globals.ProductName]["_Impl"] != null)
                if (UserData[Globals.ProductName]["_Impl"]["Splits"] != null)
                    UserData[Globals.ProductName]["_Impl"].RemoveChild(UserData[Globals.ProductName]["_Impl"]["Splits"]);

            // The older "Exchanges" node is always removed, and the current one is always
            // rewritten, joining enum names with '|'.
            if (UserData[Globals.ProductName]["_Impl"] != null)
                if (UserData[Globals.ProductName]["_Impl"]["Exchanges"] != null)
                    UserData[Globals.ProductName]["_Impl"].RemoveChild(UserData[Globals.ProductName]["_Impl"]["Exchanges"]);
            string s = string.Empty;
            foreach (Exchange exchange in Exchanges)
                s += (s.Length > 0 ? "|" : string.Empty) + exchange;
            if (UserData[Globals.ProductName]["_Impl"]["Exchanges65"] == null)
                UserData[Globals.ProductName]["_Impl"].AppendChild(UserData.CreateElement("Exchanges65"));
            UserData[Globals.ProductName]["_Impl"]["Exchanges65"].InnerText = s;

            string pnames = null;
            // Collects every provider's symbol in ascending enum order, including fallback names.
            // It also strips the older "Name_" nodes as it goes.
            foreach (Provider provider in Enum.GetValues(typeof(Provider)))
            {
                string pname = GetProviderName(provider);
                if (pnames == null)
                    pnames = pname;
                else
                    pnames = pnames + ',' + pname;
                if (UserData[Globals.ProductName]["_Impl"] != null)
                    if (UserData[Globals.ProductName]["_Impl"]["Name_" + provider] != null)
                        UserData[Globals.ProductName]["_Impl"].RemoveChild(UserData[Globals.ProductName]["_Impl"]["Name_" + provider]);
            }

            if (UserData[Globals.ProductName]["_Impl"]["Names65"] == null)
                UserData[Globals.ProductName]["_Impl"].AppendChild(UserData.CreateElement("Names65"));
            UserData[Globals.ProductName]["_Impl"]["Names65"].InnerText = pnames;

            // ASCII encoding turns any character outside ASCII in names or descriptions into '?'
            // in the stored bytes.
            userDataImpl = new ASCIIEncoding().GetBytes(UserData.OuterXml);
        }

        /// <summary>
        /// Lazily builds and caches the session under a lock on this instance. It first parses
        /// SessionTemplate; if that gives null or the template is empty, it loads the template
        /// named Session.SystemDefault through a parameterised query and clones the first result.
        /// Setting SessionTemplate drops the cached object; the indexer setter does not.
        /// </summary>
        public Session Session
        {
            get
            {
                Monitor.Enter(this);
                try
                {
                    if (session == null)
                    {
                        // attempt to reconstruct
                        if (SessionTemplate.Length > 0)
                            session = Session.String2Session(SessionTemplate);

                        if (session == null)
                        {
                            SelectProcedure select = new SelectProcedure(typeof(Session), "select * from nt_sessiontemplate where templatename = @templatename");
                            select.AddParameter("@templatename", Session.SystemDefault);
                            foreach (Session templateSession in Db.Globals.Engine.GetObjectSet(select))
                            {
                                this.session = (Session) templateSession.Clone();
                                break;
                            }
                        }
                        
                        // Debug assertion only. In builds without TRACE, a null session is
                        // returned to the caller.
                        Trace.Assert(session != null, "Cbi.Instrument.get_Session");
                    }
                    return session;
                }
                finally { Monitor.Exit(this); }
            }
        }

		public string SessionTemplate
		{
			get { return sessionTemplate; }
			// Clearing session makes the next Session read rebuild it from the new template text.
			set { sessionTemplate = value; session = null; }
		}

        /// <summary>
        /// Overwrites or adds the symbol for one provider. It does not reset the cached IsCfd
        /// result.
        /// </summary>
        public void SetProviderName(Provider provider, string providerName)
        {
            providerNames[provider] = providerName;
        }

        public long SharesOutstanding
        {
            get { return sharesOutstanding; }
            set {  sharesOutstanding = value; }
        }

		[Editor(typeof (CollectionsEditor), typeof (System.Drawing.Design.UITypeEditor))]
        [TypeConverter(typeof(SplitCollectionConverter))]
		[Category("Splits & Dividends")]
		[Description("The collection of stock splits.")]
		[RefreshProperties(RefreshProperties.All)]
        public SplitCollection Splits
		{
			get { return splits; }
			set { splits = value; }
		}

		/// <summary>
		/// Process-wide sub-pip mode, read once from the "Options/SubPipSupport" configuration
		/// entry under a double-checked lock.
		/// </summary>
		public static SubPipSupport    SubPipSupport
		{
			get 
            {
                if (subPipSupport == (SubPipSupport)(-1))
                {
                    Monitor.Enter(typeof(SubPipSupport));
                    try
                    {
                        if (subPipSupport == (SubPipSupport)(-1))
                        {
                            try
                            {
                                subPipSupport = (SubPipSupport) new ConfigDeserializer(new string[] { "Options", "SubPipSupport" }, typeof(SubPipSupport)).Deserialize();
                            }
                            catch // backward compatibility
                            {
                                bool b = false;
                                try { b = (bool) new ConfigDeserializer(new string[] { "Options", "SupportSubPips" }, typeof(bool)).Deserialize(); }
                                catch {}
                                subPipSupport = b ? SubPipSupport.TenthPip : SubPipSupport.None;
                                new ConfigSerializer(new string[] { "Options", "SubPipSupport" }, subPipSupport).Serialize();
                            }
                        }
                        return subPipSupport;
                    }
                    finally { Monitor.Exit(typeof(SubPipSupport)); }
                }
                else
                    return subPipSupport; 
            }
            // Changes only the in-memory value, which immediately changes TickSize for every
            // non-CFD currency instrument. Nothing is written to the configuration.
            set { subPipSupport = value; }
		}

        /// <summary>
        /// For non-CFD currencies, the stored tickSize is the full pip, and the property exposes
        /// the sub-pip step. With a stored 0.0001, TenthPip gives 0.00001 and HalfPip gives
        /// 0.00005. The setter applies the inverse, so a set and get round-trip only while
        /// SubPipSupport stays the same.
        /// </summary>
        public double TickSize
		{
            get
            {
                if (InstrumentType == InstrumentType.Currency && !IsCfd && SubPipSupport == SubPipSupport.TenthPip)
                {
                    return tickSize / 10;
                }
                else if (InstrumentType == InstrumentType.Currency && !IsCfd && SubPipSupport == SubPipSupport.HalfPip)
                {
                    return tickSize / 2;
                }
                else return tickSize;
            }
            set
            {
                if (InstrumentType == InstrumentType.Currency && !IsCfd && SubPipSupport == SubPipSupport.TenthPip)
                {
                    tickSize = value * 10;
                }
                else if (InstrumentType == InstrumentType.Currency && !IsCfd && SubPipSupport == SubPipSupport.HalfPip)
                {
                    tickSize = value * 2;
                }
                else tickSize = value;
            }
        }
        /// <summary>
        /// Returns the shared static array itself, so any change a caller makes to it is seen by
        /// all callers.
        /// </summary>
        public static double[] TickSizes 
        {
            get { return tickSizes; }
        }

        public string Url
        {
            get { return url; }
            set { url = value; }
        }

        /// <summary>
        /// Fills in the price gap between the expiring and the next contract for each past rollover
        /// whose offset is still NaN, then persists the instrument. It runs only for futures with
        /// at least one rollover. The guard flag is reset in the finally block, even when a return
        /// exits early.
        /// </summary>
        internal void UpdateRolloverOffsets()
        {
            if (InstrumentType != InstrumentType.Future || inUpdateRolloverOffsets)
                return;

            if (RollOverCollection.Count == 0)
                return;

            inUpdateRolloverOffsets = true;
            try
            {
                Connection historicalConnection	= null;
                PeriodType periodType			= PeriodType.Minute;

                Session session	= Session;

                // Outside server licensing, it needs a connected or connection-lost connection
                // that supports this instrument type. Daily bars are preferred, from a connection
                // without a separate historical data connection; 1-minute bars from any such
                // connection come next. With no match, nothing is updated. A server license skips
                // the search and stays on minute bars.
                if (!License.IsServer)
                {
                    Monitor.Enter(Globals.Connections);
                    try
                    {
                        foreach (Connection connection in Globals.Connections)
                        {
                            if (connection.HistoricalDataConnection != null)
                                continue;

                            if (connection.Status != ConnectionStatus.Connected && connection.Status != ConnectionStatus.ConnectionLost)
                                continue;

                            if (Array.IndexOf(connection.Features, Feature.BarsDaily) < 0)
                                continue;

                            if (Array.IndexOf(connection.InstrumentTypes, InstrumentType) < 0)
                                continue;

                            historicalConnection = connection;
                            periodType = PeriodType.Day;

                            break;
                        }
                        if (historicalConnection == null)
                        {
                            foreach (Connection connection in Globals.Connections)
                            {
                                if (connection.Status != ConnectionStatus.Connected && connection.Status != ConnectionStatus.ConnectionLost)
                                    continue;

                                if (Array.IndexOf(connection.Features, Feature.Bars1Minute) < 0)
                                    continue;

                                if (Array.IndexOf(connection.InstrumentTypes, InstrumentType) < 0)
                                    continue;

                                historicalConnection = connection;
                                periodType = PeriodType.Minute;

                                break;
                            }
                        }
                    }
                    finally { Monitor.Exit(Globals.Connections); }

                    if (historicalConnection == null)
                        return;
                }

                Trace.Assert(Exchanges.Length > 0, 
                    "masterInstrument='" + this + "'");

                // Uses the front contract on the first exchange. Instrument.GetObject returning
                // null ends the update.
                Instrument instrument = Instrument.GetObject(Name, InstrumentType.Future, Exchanges[0], NextExpiry(DateTime.Now), 0, Right.Unknown);
                if (instrument == null)
                    return;

                RollOver[] rollovers = null;
                // Works on a snapshot taken under the collection's lock, so the slow bar requests
                // below do not hold that lock.
                Monitor.Enter(this.RollOverCollection);
                try
                {
                    rollovers = new RollOver[RollOverCollection.Count];
                    RollOverCollection.CopyTo(rollovers, 0);
                }
                finally { Monitor.Exit(this.RollOverCollection); }

                foreach (RollOver rollover in rollovers)
                {
                    Instrument expiredInstrument = Bars.GetInstrumentByDate(instrument, rollover.Date.AddDays(-1), true);
                    Instrument actualInstrument = Bars.GetInstrumentByDate(instrument, rollover.Date, true);
	
                    // Stops at the first rollover dated after today, so the loop expects rollovers
                    // in date order.
                    if (rollover.Date > DateTime.Now.Date)
                        break;

                    if (double.IsNaN(rollover.Offset))
                    {
                        DateTime offsetDT = Globals.MinDate;

                        Bars expiredBars = null;
                        Bars actualBars = null;

                        if (periodType == PeriodType.Day)
                        {
                            Period _period = new Period(PeriodType.Day, 1, MarketDataType.Last);

                            // roll everything back in the previous week, pick the last rollover session
                            DateTime dt;
                            // Daily data: steps back one day at a time from the day before the
                            // rollover until a day in session is found. It stops once the date
                            // passes eight days back, and in that case uses that date.
                            for (dt = rollover.Date.AddDays(-1); !session.InSession(dt, _period, false, null); dt = dt.AddDays(-1))
                                if (dt < rollover.Date.AddDays(-8))
                                    break; // that's a long weekend
                            offsetDT = dt;

                            Trace.Assert(offsetDT != Globals.MinDate);

                            // Requests eight days of daily bars ending at the chosen day, for both
                            // the expiring and the incoming contract.
                            expiredBars = Bars.GetBars(expiredInstrument, new Period(periodType, 1, MarketDataType.Last),
                                offsetDT.AddDays(-8), offsetDT, session, false, false, false, true);
                            actualBars = Bars.GetBars(actualInstrument, new Period(periodType, 1, MarketDataType.Last),
                                offsetDT.AddDays(-8), offsetDT, session, false, false, false, true);
                        }
                        else
                        {
                            // roll everything back in the previous week, pick the last rollover session
                            DateTime dt;
                            // Minute data: walks the session windows in the week before the
                            // rollover and keeps the start of the last session that ends before
                            // the rollover date. Only one day of minute bars is requested from
                            // that start.
                            for (dt = rollover.Date .AddDays(-7); dt < rollover.Date; )
                            {
                                DateTime beginDate;
                                DateTime endDate;
                                session.GetNextBeginEnd(dt, false, out beginDate, out endDate);
                                if (endDate < rollover.Date)
                                    offsetDT = beginDate;
                                dt = endDate.AddSeconds(1);
                            }
                            Trace.Assert(offsetDT != Globals.MinDate);

                            expiredBars = Bars.GetBars(expiredInstrument, new Period(periodType, 1, MarketDataType.Last),
                                offsetDT.AddDays(-1), offsetDT, session, false, false, false, true);
                            actualBars = Bars.GetBars(actualInstrument, new Period(periodType, 1, MarketDataType.Last),
                                offsetDT.AddDays(-1), offsetDT, session, false, false, false, true);
                        }

                        // The offset is the incoming contract's last close minus the expiring
                        // contract's last close. For example, 1502.5 - 1500 gives 2.5. If either
                        // series is empty, the offset becomes 0, which is not NaN, so the rollover
                        // is not retried later.
                        rollover.Offset = expiredBars.Count == 0 || actualBars.Count == 0 ? 0 : actualBars.GetClose(actualBars.Count - 1) - expiredBars.GetClose(expiredBars.Count - 1);
                        Trace.WriteLine("Cbi.MasterInstrument.UpdateRolloverOffsets: instrument='" + Name + "' periodType=" + periodType + " date=" + rollover.Date.ToString("yyyy-MM-dd") + " offset=" + rollover.Offset);
                    }
                }
            
                // by forcing a save of the "dirty" master instrument, we can force an update of the offsets on file
                Monitor.Enter(Db.Globals.Engine);
                // Persisting makes the mapper call OnUpdating, and so SaveXml, which writes the
                // new offsets into the RollOverDates node.
                try { Db.Globals.Engine.PersistChanges(this, PersistDepth.ObjectGraph); }
                finally { Monitor.Exit(Db.Globals.Engine); }
            }
            finally { inUpdateRolloverOffsets = false; }
        }

        /// <summary>
        /// There is no setter. RestoreXml loads new content into this same document instance.
        /// </summary>
        public XmlDocument UserData
        {
            get { return userData; }
        }

        #endregion.

        #region IIndexerPlus Implementation

        /// <summary>
        /// Column access for the mapper. Getters return enums as int, and profile fields hold their
        /// MinValue marker as DBNull. Setters cast the boxed value directly, so a value of the
        /// wrong type throws InvalidCastException, and an unknown member name throws in both
        /// directions.
        /// </summary>
        public object this[string memberName]
        {
            get 
            {
                switch (memberName)
                {
                    case "AverageDailyVolume"                : return averageDailyVolume                == double.MinValue ? DBNull.Value : (object) averageDailyVolume;
                    case "Beta"                              : return beta                              == double.MinValue ? DBNull.Value : (object) beta;
                    case "CalenderYearHigh"                  : return calenderYearHigh                  == double.MinValue ? DBNull.Value : (object) calenderYearHigh;
                    case "CalenderYearHighDate"              : return calenderYearHighDate              == Globals.MinDate ? DBNull.Value : (object) calenderYearHighDate;
                    case "CalenderYearLow"                   : return calenderYearLow                   == double.MinValue ? DBNull.Value : (object) calenderYearLow;
                    case "CalenderYearLowDate"               : return calenderYearLowDate               == Globals.MinDate ? DBNull.Value : (object) calenderYearLowDate;
                    case "Currency"                          : return (int) currency;
                    case "CurrentYearsEarningsPerShare"      : return currentYearsEarningsPerShare      == double.MinValue ? DBNull.Value : (object) currentYearsEarningsPerShare;
                    case "Description"                       : return description;
                    case "FiveYearsGrowthPercentage"         : return fiveYearsGrowthPercentage         == double.MinValue ? DBNull.Value : (object) fiveYearsGrowthPercentage;
                    case "High52Weeks"                       : return high52Weeks                       == double.MinValue ? DBNull.Value : (object) high52Weeks;
                    case "High52WeeksDate"                   : return high52WeeksDate                   == Globals.MinDate ? DBNull.Value : (object) high52WeeksDate;
                    case "HistoricalVolatility"              : return historicalVolatility              == double.MinValue ? DBNull.Value : (object) historicalVolatility;
                    case "Id"                                : return id;
                    case "InstrumentType"                    : return (int) instrumentType;
                    case "Low52Weeks"                        : return low52Weeks                        == double.MinValue ? DBNull.Value : (object) low52Weeks;
                    case "Low52WeeksDate"                    : return low52WeeksDate                    == Globals.MinDate ? DBNull.Value : (object) low52WeeksDate;
                    // Margin, MergePolicy and TickSize are exchanged raw: no clamp, no fallback to
                    // Bars.MergePolicy and no sub-pip scaling.
                    case "Margin"                            : return margin;
                    case "MergePolicy"                       : return mergePolicy;
                    case "Name"                              : return name;
                    case "NextYearsEarningsPerShare"         : return nextYearsEarningsPerShare         == double.MinValue ? DBNull.Value : (object) nextYearsEarningsPerShare;
                    case "PercentHeldByInstitutions"         : return percentHeldByInstitutions         == double.MinValue ? DBNull.Value : (object) percentHeldByInstitutions;
                    case "PointValue"                        : return pointValue;
                    case "PriceEarningsRatio"                : return priceEarningsRatio                == double.MinValue ? DBNull.Value : (object) priceEarningsRatio;
                    case "PriceLevel"                        : return priceLevel;
                    case "SessionTemplate"                   : return sessionTemplate;
                    case "SharesOutstanding"                 : return sharesOutstanding                 == long.MinValue   ? DBNull.Value : (object) sharesOutstanding;
                    case "TickSize"                          : return tickSize;
                    case "Url"                               : return url;
                    // The raw XML bytes. They are parsed only when OnMaterialized later calls
                    // RestoreXml.
                    case "userDataImpl"                      : return userDataImpl;
                    default: throw new Exception("Cbi.MasterInstrument: Invalid Member '" + memberName + "'");  
                }
            }
            set 
            {
                switch (memberName)
                {
                    // For each profile field, a null from the mapper becomes the MinValue marker,
                    // keeping the no-value round trip symmetric with the getter.
                    case "AverageDailyVolume"                : averageDailyVolume                     = value == null ? double.MinValue : (double) value; break;
                    case "Beta"                              : beta                                   = value == null ? double.MinValue : (double) value; break;
                    case "CalenderYearHigh"                  : calenderYearHigh                       = value == null ? double.MinValue : (double) value; break;
                    case "CalenderYearHighDate"              : calenderYearHighDate                   = value == null ? Globals.MinDate : (DateTime) value; break;
                    case "CalenderYearLow"                   : calenderYearLow                        = value == null ? double.MinValue : (double) value; break;
                    case "CalenderYearLowDate"               : calenderYearLowDate                    = value == null ? Globals.MinDate : (DateTime) value; break;
                    case "Currency"                          : currency                               = (Currency) value; break;
                    case "CurrentYearsEarningsPerShare"      : currentYearsEarningsPerShare           = value == null ? double.MinValue : (double) value; break;
                    case "Description"                       : description                            = (string) value; break;
                    case "FiveYearsGrowthPercentage"         : fiveYearsGrowthPercentage              = value == null ? double.MinValue : (double) value; break;
                    case "High52Weeks"                       : high52Weeks                            = value == null ? double.MinValue : (double) value; break;
                    case "High52WeeksDate"                   : high52WeeksDate                        = value == null ? Globals.MinDate : (DateTime) value; break;
                    case "HistoricalVolatility"              : historicalVolatility                   = value == null ? double.MinValue : (double) value; break;
                    // The only way to replace the generated Id, used when the stored row is
                    // loaded.
                    case "Id"                                : id                                     = (string) value; break;
                    case "InstrumentType"                    : instrumentType                         = (InstrumentType) value; break;
                    case "Low52Weeks"                        : low52Weeks                             = value == null ? double.MinValue : (double) value; break;
                    case "Low52WeeksDate"                    : low52WeeksDate                         = value == null ? Globals.MinDate : (DateTime) value; break;
                    case "Margin"                            : margin                                 = (double) value; break;
                    case "MergePolicy"                       : mergePolicy                            = (int) value; break;
                    case "Name"                              : name                                   = (string) value; break;
                    case "NextYearsEarningsPerShare"         : nextYearsEarningsPerShare              = value == null ? double.MinValue : (double) value; break;
                    case "PercentHeldByInstitutions"         : percentHeldByInstitutions              = value == null ? double.MinValue : (double) value; break;
                    case "PointValue"                        : pointValue                             = (double) value; break;
                    case "PriceEarningsRatio"                : priceEarningsRatio                     = value == null ? double.MinValue : (double) value; break;
                    case "PriceLevel"                        : priceLevel                             = (double) value; break;
                    // Assigns the field without clearing session, so a Session object already
                    // built stays in use.
                    case "SessionTemplate"                   : sessionTemplate                        = (string) value; break;
                    case "SharesOutstanding"                 : sharesOutstanding                      = value == null ? long.MinValue : (long) value; break;
                    case "TickSize"                          : tickSize                               = (double) value; break;
                    case "Url"                               : url                                    = (string) value; break;
                    case "userDataImpl"                      : userDataImpl                           = (byte[]) value; break;
                    default: throw new Exception("Cbi.MasterInstrument: Invalid Member '" + memberName + "'");  
                }
            }
        }
        #endregion
        #region IObjectHelper implementation

        /// <summary>
        /// Orders by Name, using culture-sensitive string comparison, then by InstrumentType. These
        /// are the same two parts that form the cache key.
        /// </summary>
        internal class Comparer : IComparer
        {
            public int Compare(object x, object y)
            {
                int result = ((MasterInstrument)x).Name.CompareTo(((MasterInstrument)y).Name);
                if (result != 0)
                    return result;
                return ((MasterInstrument)x).InstrumentType.CompareTo(((MasterInstrument)y).InstrumentType);
            }
        }

        #endregion

        #region IObjectNotification Implementation

        /// <summary>
        /// Registers a newly inserted instrument. Hashtable.Add throws ArgumentException if the
        /// same "name:type" key is already cached.
        /// </summary>
        public void OnCreated(Wilson.ORMapper.Transaction transaction)
        {
		    Monitor.Enter(cache);
            try { cache.Add(name + ":" + instrumentType, this); }
            finally { Monitor.Exit(cache); }
        }

        /// <summary>
        /// Serialises the XML-backed members into userDataImpl before the insert writes that
        /// column.
        /// </summary>
        public void OnCreating(Wilson.ORMapper.Transaction transaction) { SaveXml(); }

        /// <summary>
        /// Removes the instrument from the cache, and also every cached Instrument whose master has
        /// the same name and type. It clears the InstrumentList cache and marks it for reload. The
        /// keys are collected first and removed in a second locked pass. The cache lock stays held
        /// throughout, with Instrument.cache and InstrumentList.cache locked inside it.
        /// </summary>
        public void OnDeleted(Wilson.ORMapper.Transaction transaction)
        {
            Monitor.Enter(cache);
            try
            {
                cache.Remove(name + ":" + instrumentType);
                
                ArrayList tobeRemoved = new ArrayList();
			    Monitor.Enter(Instrument.cache);
				try
				{
                    foreach (DictionaryEntry entry in Instrument.cache)
                        if (((Instrument)entry.Value).MasterInstrument.Name == this.name && ((Instrument)entry.Value).MasterInstrument.InstrumentType == this.instrumentType)
                            tobeRemoved.Add(entry.Key);
				}
				finally { Monitor.Exit(Instrument.cache); }

                Monitor.Enter(InstrumentList.cache);
                try { InstrumentList.cache.Clear(); }
                finally { Monitor.Exit(InstrumentList.cache); }
                InstrumentList.cacheLoaded = false;
                    
                Monitor.Enter(Instrument.cache);
                try
                {
                    foreach (string id in tobeRemoved)
                        Instrument.cache.Remove(id);
                }
                finally { Monitor.Exit(Instrument.cache); }
            }
            finally { Monitor.Exit(cache); }
        }

        public void OnDeleting(Wilson.ORMapper.Transaction transaction) {}

        /// <summary>
        /// Runs for every loaded row. RestoreXml goes first so that Exchanges is known. Under a CME
        /// or Eurex license, currencies are skipped, as is any instrument listing a non-default
        /// exchange outside that license's set. Skipped instruments never enter the cache, so
        /// GetObjects and GetObject do not return them.
        /// </summary>
        public void OnMaterialized(System.Data.IDataRecord dataRecord)
        {
            RestoreXml();
			bool skip = false;
			if (License.IsCme || License.IsEurex)
			{
				if (InstrumentType == InstrumentType.Currency)
					skip = true;
				else
					foreach (Exchange exchange in Exchanges)
					{
						if (exchange == Exchange.Default)
							continue;
						if ((License.IsCme && exchange != Exchange.Cme && exchange != Exchange.Globex) || (License.IsEurex && exchange != Exchange.Eurex))
							skip = true;
					}
			}
			if (skip) return;

            Monitor.Enter(cache);
            try
            {
                // The Contains check keeps the first instance when the same key is materialised
                // again, so references already held stay current.
                if (!cache.Contains(name + ":" + instrumentType))
                    cache.Add(name + ":" + instrumentType, this);
            }
            finally { Monitor.Exit(cache); }
        }

        public void OnPersistError(Wilson.ORMapper.Transaction transaction, Exception exception) {} 
        public void OnUpdated(Wilson.ORMapper.Transaction transaction) {}
        /// <summary>
        /// Re-serialises the XML-backed members before every update, so the userDataImpl column
        /// matches the in-memory collections.
        /// </summary>
        public void OnUpdating(Wilson.ORMapper.Transaction transaction) { SaveXml(); }
        #endregion
    }
}
