/*
 * Tracks one instrument's fundamental-data subscription on a Connection and passes incoming values
 * on to subscribers of the FundamentalDataItem event. Adding a handler is marshalled through
 * Globals.SynchronizeInvoke to FundamentalDataItemAddNow. On the first handler it starts the
 * provider subscription, and it then replays the master instrument's cached values to the new
 * handler. Removing the last handler cancels the subscription. Provider values arrive as
 * FundamentalDataEventArgs, whose Process method invokes the shared handler field. The running
 * flag tells whether Connection.fundamentalData holds a subscription for this object, and Start
 * and Cancel check it before subscribing or unsubscribing.
 */
#region Using declarations
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;
using VeltaLia.Cbi;
#endregion

namespace VeltaLia.Data
{
    #region FundamentalData
    public class FundamentalData
    {
        #region Variables
        /// <summary>
        /// An opaque slot that provider code can attach to this subscription; nothing here reads
        /// it.
        /// </summary>
        private object adapterLink;
        private Connection connection;
        /// <summary>
        /// Internal so that FundamentalDataEventArgs.Process can invoke all current subscribers. A
        /// null value means nobody is subscribed.
        /// </summary>
        internal FundamentalDataItemEventHandler fundamentalDataItemEventHandler;
        private VeltaLia.Cbi.Instrument instrument;
        /// <summary>
        /// Set only after Subscribe returns and cleared only after Unsubscribe returns, so a call
        /// that throws leaves it unchanged.
        /// </summary>
        private bool running;
        #endregion

        #region Properties

        [Browsable(false)]
        [XmlIgnore()]
        public object AdapterLink
        {
            get { return adapterLink; }
            set { adapterLink = value; }
        }

        /// <summary>
        /// Ends the provider subscription; it is called by FundamentalDataItemRemoveNow once the
        /// last handler is gone. The null-connection check sits outside the try block, so that
        /// exception reaches the caller, while later failures are only logged.
        /// </summary>
        internal void Cancel()
        {
            if (Connection == null)
                throw new ArgumentNullException("Connection");

            try
            {
                // A connection without a fundamental-data handler cannot have accepted a
                // subscription, so this only logs an error.
                if (Connection.fundamentalData == null)
                {
                    LogEventArgs.ProcessEventArgs(new LogEventArgs("Unable to cancel fundamental data for master instrument '" + Instrument.FullName + "'. Provider does not support fundamental data", LogLevel.Error));
                    return;
                }

                // was it running ?
                if (Running == false)
                    return;

                // Uses the same instrument-type test as Start, so an instrument that could never
                // have been subscribed is reported and skipped.
                if (Array.IndexOf(Connection.InstrumentTypes, this.Instrument.MasterInstrument.InstrumentType) < 0)
                {
                    LogEventArgs.ProcessEventArgs(new LogEventArgs("Unable to unsubscribe from fundamental data for master instrument '" + Instrument.FullName + "': Instrument type not supported by this provider", LogLevel.Error));
                    return;
                }

                // With prices disconnected there is nothing to unsubscribe from, so the method
                // returns and leaves running as it is.
                if (Connection.PriceStatus == ConnectionStatus.Disconnected)
                    return;

                if (Globals.TraceSwitch.FundamentalData)
                    Trace.WriteLine("(" + Connection.Name + ") Cbi.FundamentalData.Cancel: " + Instrument.FullName);

                Connection.fundamentalData.Unsubscribe(this);

                // Cleared after Unsubscribe, so a later first subscriber will make Start subscribe
                // again.
                running = false;
            }

            catch (Exception e)
            {
                LogEventArgs.ProcessEventArgs(new LogEventArgs("Cbi.FundamentalData.CancelNow: exception caught: " + e.Message, LogLevel.Error));
            }
        }

        [Browsable(false)]
        [XmlIgnore()]
        public Connection Connection
        {
            get { return connection; }
        }
        #endregion

        #region Events
        #region FundamentalDataItemAdd control
        /// <summary>
        /// Both accessors run the real work through Globals.SynchronizeInvoke, so handler
        /// bookkeeping and the start or cancel it triggers happen through that invoker and not on
        /// the caller's thread.
        /// </summary>
        public event FundamentalDataItemEventHandler FundamentalDataItem
        {
            add
            {
                // Subscribing is refused at once while the price connection is down. This
                // exception reaches the caller, unlike the failures inside
                // FundamentalDataItemAddNow, which are only logged.
                if (Connection.PriceStatus == ConnectionStatus.Disconnected)
                    throw new Exception("Not connected: '" + Connection.Name + "'");

                Globals.SynchronizeInvoke.Invoke(new Connection.WorkerArgs1(FundamentalDataItemAddNow), new object[] { value });
            }
            remove
            {
                // Removal has no connection check, so a handler can still be detached after a
                // disconnect.
                Globals.SynchronizeInvoke.Invoke(new Connection.WorkerArgs1(FundamentalDataItemRemoveNow), new object[] { value });
            }
        }

        /// <summary>
        /// Receives the handler as an object because it is invoked through the
        /// Connection.WorkerArgs1 delegate. It adds the handler to the shared field, starts the
        /// subscription if this is the only handler, then sends the new handler each cached value.
        /// Any exception, including one thrown by the handler during the replay, is logged and not
        /// rethrown.
        /// </summary>
        private void FundamentalDataItemAddNow(object arg)
        {
            try
            {
                FundamentalDataItemEventHandler fundamentalDataItemEventHandler;
                // The lock keeps adding the handler, counting subscribers and starting the
                // subscription together as one step against concurrent removals on this object.
                lock (this)
                {
                    // The local copy holds only the new handler, so the replay below reaches just
                    // this subscriber, while existing subscribers are not sent the values again.
                    fundamentalDataItemEventHandler = (FundamentalDataItemEventHandler)arg;

                    this.fundamentalDataItemEventHandler += fundamentalDataItemEventHandler;

                    // is this the first ?
                    if (this.fundamentalDataItemEventHandler.GetInvocationList().Length == 1)
                    {
                        // An invocation list of length one means this handler is the only
                        // subscriber. For example, the first add gives length 1 and starts the
                        // subscription; a second add gives length 2 and only replays.
                        Start();
                    }

                    // check if there is data
                    if (Instrument.MasterInstrument.AverageDailyVolume != double.MinValue)
                        fundamentalDataItemEventHandler(this, new FundamentalDataEventArgs(this, ErrorCode.NoError, string.Empty, FundamentalDataType.AverageDailyVolume, Instrument.MasterInstrument.AverageDailyVolume));

					// check if there is data
                    if (Instrument.MasterInstrument.Beta != double.MinValue)
                        fundamentalDataItemEventHandler(this, new FundamentalDataEventArgs(this, ErrorCode.NoError, string.Empty, FundamentalDataType.Beta, Instrument.MasterInstrument.Beta));

					// check if there is data
                    if (Instrument.MasterInstrument.CalenderYearHigh != double.MinValue)
                        fundamentalDataItemEventHandler(this, new FundamentalDataEventArgs(this, ErrorCode.NoError, string.Empty, FundamentalDataType.CalendarYearHigh, Instrument.MasterInstrument.CalenderYearHigh));

					// check if there is data
                    if (Instrument.MasterInstrument.CalenderYearHighDate != Globals.MinDate)
                        fundamentalDataItemEventHandler(this, new FundamentalDataEventArgs(this, ErrorCode.NoError, string.Empty, FundamentalDataType.CalendarYearHighDate, Instrument.MasterInstrument.CalenderYearHighDate));

					// check if there is data
                    if (Instrument.MasterInstrument.CalenderYearLow != double.MinValue)
                        fundamentalDataItemEventHandler(this, new FundamentalDataEventArgs(this, ErrorCode.NoError, string.Empty, FundamentalDataType.CalendarYearLow, Instrument.MasterInstrument.CalenderYearLow));

					// check if there is data
                    if (Instrument.MasterInstrument.CalenderYearLowDate != Globals.MinDate)
                        fundamentalDataItemEventHandler(this, new FundamentalDataEventArgs(this, ErrorCode.NoError, string.Empty, FundamentalDataType.CalendarYearLowDate, Instrument.MasterInstrument.CalenderYearLowDate));

					// check if there is data
                    if (Instrument.MasterInstrument.CurrentYearsEarningsPerShare != double.MinValue)
                        fundamentalDataItemEventHandler(this, new FundamentalDataEventArgs(this, ErrorCode.NoError, string.Empty, FundamentalDataType.CurrentYearsEarningsPerShare, Instrument.MasterInstrument.CurrentYearsEarningsPerShare));

					// check if there is data
                    if (Instrument.MasterInstrument.FiveYearsGrowthPercentage != double.MinValue)
                        fundamentalDataItemEventHandler(this, new FundamentalDataEventArgs(this, ErrorCode.NoError, string.Empty, FundamentalDataType.FiveYearsGrowthPercentage, Instrument.MasterInstrument.FiveYearsGrowthPercentage));

					// check if there is data
                    if (Instrument.MasterInstrument.High52Weeks != double.MinValue)
                        fundamentalDataItemEventHandler(this, new FundamentalDataEventArgs(this, ErrorCode.NoError, string.Empty, FundamentalDataType.High52Weeks, Instrument.MasterInstrument.High52Weeks));

					// check if there is data
                    if (Instrument.MasterInstrument.High52WeeksDate != Globals.MinDate)
                        fundamentalDataItemEventHandler(this, new FundamentalDataEventArgs(this, ErrorCode.NoError, string.Empty, FundamentalDataType.High52WeeksDate, Instrument.MasterInstrument.High52WeeksDate));

                    // check if there is data
                    if (Instrument.MasterInstrument.HistoricalVolatility != double.MinValue)
                        fundamentalDataItemEventHandler(this, new FundamentalDataEventArgs(this, ErrorCode.NoError, string.Empty, FundamentalDataType.HistoricalVolatility, Instrument.MasterInstrument.HistoricalVolatility));

					// check if there is data
                    if (Instrument.MasterInstrument.Low52Weeks != double.MinValue)
                        fundamentalDataItemEventHandler(this, new FundamentalDataEventArgs(this, ErrorCode.NoError, string.Empty, FundamentalDataType.Low52Weeks, Instrument.MasterInstrument.Low52Weeks));

					// check if there is data
                    if (Instrument.MasterInstrument.Low52WeeksDate != Globals.MinDate)
                        fundamentalDataItemEventHandler(this, new FundamentalDataEventArgs(this, ErrorCode.NoError, string.Empty, FundamentalDataType.Low52WeeksDate, Instrument.MasterInstrument.Low52WeeksDate));

					// check if there is data
                    if (Instrument.MasterInstrument.NextYearsEarningsPerShare != double.MinValue)
                        fundamentalDataItemEventHandler(this, new FundamentalDataEventArgs(this, ErrorCode.NoError, string.Empty, FundamentalDataType.NextYearsEarningsPerShare, Instrument.MasterInstrument.NextYearsEarningsPerShare));

					// check if there is data
                    if (Instrument.MasterInstrument.PercentHeldByInstitutions != double.MinValue)
                        fundamentalDataItemEventHandler(this, new FundamentalDataEventArgs(this, ErrorCode.NoError, string.Empty, FundamentalDataType.PercentHeldByInstitutions, Instrument.MasterInstrument.PercentHeldByInstitutions));

					// check if there is data
                    if (Instrument.MasterInstrument.PriceEarningsRatio != double.MinValue)
                        fundamentalDataItemEventHandler(this, new FundamentalDataEventArgs(this, ErrorCode.NoError, string.Empty, FundamentalDataType.PriceEarningsRatio, Instrument.MasterInstrument.PriceEarningsRatio));

					// check if there is data
                    if (Instrument.MasterInstrument.SharesOutstanding != long.MinValue)
                        fundamentalDataItemEventHandler(this, new FundamentalDataEventArgs(this, ErrorCode.NoError, string.Empty, FundamentalDataType.SharesOutstanding, Instrument.MasterInstrument.SharesOutstanding));
                }
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so the event's add accessor returns normally
                // even if Start or a replay failed.
                LogEventArgs.ProcessEventArgs(new LogEventArgs("Cbi.FundamentalData.FundamentalDataItemAddNow: exception caught: " + e.Message, LogLevel.Error));
            }
        }

        /// <summary>
        /// Detaches the handler under the same lock used for adding. When the combined delegate
        /// becomes null, no subscriber is left and the provider subscription is cancelled.
        /// </summary>
        private void FundamentalDataItemRemoveNow(object arg)
        {
            try
            {
                lock (this)
                {
                    fundamentalDataItemEventHandler -= (FundamentalDataItemEventHandler)arg;

                    // was it last subscriber
                    if (fundamentalDataItemEventHandler == null)
                    {
                        // An ArgumentNullException from Cancel for a missing connection is caught
                        // below and logged.
                        Cancel();
                    }
                }
            }
            catch (Exception e)
            {
                LogEventArgs.ProcessEventArgs(new LogEventArgs("Cbi.FundamentalData.FundamentalDataItemRemoveNow: exception caught: " + e.Message, LogLevel.Error));
            }
        }
        #endregion
        #endregion

        #region Constructors
        /// <summary>
        /// The connection and instrument are fixed for the object's lifetime;
        /// FundamentalDataDictionary creates one instance per instrument key.
        /// </summary>
        internal FundamentalData(Connection connection, VeltaLia.Cbi.Instrument instrument)
        {
            this.connection = connection;
            this.instrument = instrument;
        }
        #endregion

        #region Methods
        [Browsable(false)]
        [XmlIgnore()]
        public VeltaLia.Cbi.Instrument Instrument
        {
            get { return instrument; }
        }

        [Browsable(false)]
        [XmlIgnore()]
        public bool Running
        {
            get { return running; }
        }

        /// <summary>
        /// Asks the connection's fundamental-data handler to subscribe this object. The provider
        /// must list Feature.FundamentalData and support the master instrument's type; otherwise
        /// the method logs an error and returns without subscribing.
        /// </summary>
        private void Start()
        {
            if (Connection == null)
                throw new ArgumentNullException("Connection");

            try
            {
                // Start needs both a fundamental-data handler and the FundamentalData feature,
                // while Cancel tests only for the handler.
                if (Connection.fundamentalData == null || Array.IndexOf(Connection.Features, Feature.FundamentalData) < 0)
                {
                    LogEventArgs.ProcessEventArgs(new LogEventArgs("Unable to start fundamental data for master instrument '" + Instrument.FullName + "'. Provider does not support fundamental data", LogLevel.Error));
                    return;
                }

                if (Array.IndexOf(Connection.InstrumentTypes, this.Instrument.MasterInstrument.InstrumentType) < 0)
                {
                    LogEventArgs.ProcessEventArgs(new LogEventArgs("Unable to subscribe to fundamental data for master instrument '" + Instrument.FullName + "': Instrument type not supported by this provider", LogLevel.Error));
                    return;
                }

                lock (this)
                {
                    // Subscribes only while prices are connected and no subscription is active. A
                    // disconnected start therefore does nothing and sets no flag, and a repeated
                    // start is ignored.
                    if (Connection.PriceStatus != ConnectionStatus.Disconnected && Running == false)
                    {
                        if (Globals.TraceSwitch.FundamentalData)
                            Trace.WriteLine("(" + Connection.Name + ") Cbi.FundamentalData.Start: " + Instrument.FullName);

                        Connection.fundamentalData.Subscribe(this);
						// Set after Subscribe, so if Subscribe throws, running stays false and the
						// catch below logs the error.
						running = true;
                    }
                }
            }
            catch (Exception e)
            {
                LogEventArgs.ProcessEventArgs(new LogEventArgs("Cbi.FundamentalData.Start: exception caught: " + e.Message, LogLevel.Error));
            }
        }
        #endregion
    }
    #endregion

    #region FundamentalDataEventArgs
    /// <summary>
    /// Carries one fundamental value of a given type for a FundamentalData object. Which
    /// constructor is used decides which of the three value fields is filled. The other two keep
    /// their sentinel defaults, the same sentinels FundamentalDataItemAddNow uses to mean no data.
    /// </summary>
    public class FundamentalDataEventArgs : NTEventArgs
    {
        #region Variables
        /// <summary>
        /// These defaults act as no-value markers. For example, after the long constructor with
        /// 1000, LongValue is 1000, DoubleValue stays double.MinValue and DateTimeValue stays
        /// Globals.MinDate.
        /// </summary>
        private DateTime dateTimeValue = Globals.MinDate;
        private double doubleValue = double.MinValue;
        private FundamentalData fundamentalData;
        private FundamentalDataType fundamentalDataType;
        private long longValue = long.MinValue;
        #endregion

        #region Properties

        public override ClassId ClassId
        {
            get { return ClassId.FundamentalDataEventArgs; }
        }

        public DateTime DateTimeValue
        {
            get { return dateTimeValue; }
        }

        public double DoubleValue
        {
            get { return doubleValue; }
        }

        public FundamentalData FundamentalData
        {
            get { return fundamentalData; }
        }

        public FundamentalDataType FundamentalDataType
        {
            get { return fundamentalDataType; }
        }

        /// <summary>
        /// The only value with a setter, so LongValue can be changed after construction while the
        /// other two cannot.
        /// </summary>
        public long LongValue
        {
            get { return longValue; }
            set { longValue = value; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// The FundamentalData is passed to the base class as well as stored here; Process relies
        /// on the base Sender being this FundamentalData.
        /// </summary>
        public FundamentalDataEventArgs(FundamentalData fundamentalData, ErrorCode errorCode, string nativeError, FundamentalDataType fundamentalDataType, DateTime dateTimeValue)
            : base(fundamentalData, errorCode, nativeError)
        {
            this.dateTimeValue = dateTimeValue;
            this.fundamentalData = fundamentalData;
            this.fundamentalDataType = fundamentalDataType;
        }

        public FundamentalDataEventArgs(FundamentalData fundamentalData, ErrorCode errorCode, string nativeError, FundamentalDataType fundamentalDataType, double doubleValue)
            : base(fundamentalData, errorCode, nativeError)
        {
            this.doubleValue = doubleValue;
            this.fundamentalData = fundamentalData;
            this.fundamentalDataType = fundamentalDataType;
        }

        public FundamentalDataEventArgs(FundamentalData fundamentalData, ErrorCode errorCode, string nativeError, FundamentalDataType fundamentalDataType, long longValue)
            : base(fundamentalData, errorCode, nativeError)
        {
            this.fundamentalData = fundamentalData;
            this.fundamentalDataType = fundamentalDataType;
            this.longValue = longValue;
        }
		#endregion

		#region Methods
		/// <summary>
		/// Invokes every handler subscribed to the sending FundamentalData's FundamentalDataItem
		/// event with this event, after an optional trace line. With no subscribers it only traces.
		/// </summary>
		protected internal override void Process()
		{
			if (Globals.TraceSwitch.FundamentalData)
				Trace.WriteLine("(" + ((FundamentalData)Sender).Connection.Name + ") Cbi.FundamentalDataEventArgs: " + this.ToString());

			if (((FundamentalData)Sender).fundamentalDataItemEventHandler != null)
				((FundamentalData)Sender).fundamentalDataItemEventHandler(Sender, this);
		}

		public override string ToString()
		{
            // Uses the stored FundamentalData, so it needs a non-null FundamentalData with an
            // Instrument.
            return "MasterInstrument='" + fundamentalData.Instrument.FullName + "' Type=" + this.FundamentalDataType;
		}
		#endregion
	}
	#endregion
}
