/*
 * Keeps one instrument's live market data stream on one connection and fans it out to subscribers,
 * recorders and an external server. Subscribers attach through the MarketDataItem event, which is
 * marshalled to the synchronizing thread; the first non-recorder subscriber triggers Start and
 * StartNow, and the last one leaving triggers Cancel and CancelNow. While running, the instance
 * follows its connection's status, so a lost link can switch readers and subscribers over to a
 * backup connection's stream for the same instrument. RecordData feeds day, minute and tick
 * recorders plus a replay buffer, and SaveRecordedData writes them to disk. Shared fields are
 * guarded by locking the instance itself.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using VeltaLia.Cbi;
using VeltaLia.Server;

namespace VeltaLia.Data
{
	/// <summary>
	/// Represents live bid, ask, last data for an instrument
	/// </summary>
	public class MarketData
	{
		/// <summary>
		/// Load recorded market data from disk
		/// </summary>
		public void Load(string path)
		{
			// Delegates entirely to the static MarketDataBuf loader, passing this stream's
			// connection and instrument.
			MarketDataBuf.Load(Connection, instrument, path);
		}

		/// <summary>
		/// Dump recorded market data to disk
		/// </summary>
		public void Dump(DateTime fromDate, DateTime toDate, string path)
		{
			// The date range is passed unchanged to MarketDataBuf, which decides what falls inside
			// it.
			MarketDataBuf.Dump(Connection, instrument, fromDate, toDate, path);
		}

		/// <summary>
		/// Static handler attached by Subscribe; it republishes prices of every connection's stream
		/// for the instrument to the external server.
		/// </summary>
		private static void OnMarketData(object sender, MarketDataEventArgs e)
		{
			// Only the three price kinds are forwarded; daily high, low, volume, opening and close
			// events are dropped here.
			if (e.MarketDataType != MarketDataType.Ask &&
				e.MarketDataType != MarketDataType.Bid &&
				e.MarketDataType != MarketDataType.Last)
				return;

			// One instrument may map to several external names, and each gets its own key. The
			// price is written with the invariant culture, so 1234.5 is sent as "1234.5" even
			// under a locale that uses a comma.
			foreach (string externalInstrument in ExternalAdapter.GetExternalInstrument(e.MarketData.Instrument))
				Globals.AtiServer.SetValue("MarketData|" + externalInstrument + "|" + (int)e.MarketDataType, e.Price.ToString(CultureInfo.InvariantCulture));
		}
	
		/// <summary>
		/// Opaque value held for callers through AdapterLink; nothing in this class reads it.
		/// </summary>
		private object	adapterLink;
		/// <summary>
		/// Stream of the fail-over connection for the same instrument; while it is set, every price
		/// property reads from it instead of from this instance.
		/// </summary>
		private MarketData backup;
		private Connection connection = null;
		private BarsType dailyBarsType;
		private Instrument instrument = null;
		/// <summary>
		/// Minus one means not yet loaded from the configuration; see TickFilterOffset.
		/// </summary>
		private static double tickFilterOffset = -1;
		/// <summary>
		/// One-day period on Last prices, used for the session test that decides whether a price
		/// enters the daily recorders.
		/// </summary>
		private Period periodDay = new Period(PeriodType.Day, 1, MarketDataType.Last);
		/// <summary>
		/// Nine recorders, one per pair of day, minute or tick period and Ask, Bid or Last. Each
		/// stays null until its LoadRecordedData run stores it.
		/// </summary>
		private BarsBytes recordedDayAsk = null;
		private BarsBytes recordedDayBid = null;
		private BarsBytes recordedDayLast = null;
		private BarsBytes recordedMinuteAsk = null;
		private BarsBytes recordedMinuteBid = null;
		private BarsBytes recordedMinuteLast = null;
		private BarsBytes recordedTickAsk = null;
		private BarsBytes recordedTickBid = null;
		private BarsBytes recordedTickLast = null;
		private bool recordingChartData = false;
		/// <summary>
		/// Raised each time chart recording is switched on, so loads queued by an earlier switch-on
		/// can tell they are out of date.
		/// </summary>
		private int chartDataGeneration = 0;
		/// <summary>
		/// Starts at the minimum date and becomes the connection's time on each SaveRecordedData
		/// call.
		/// </summary>
		private DateTime recordedBarsSaveTime = Globals.MinDate;
		/// <summary>
		/// Latest event of each kind for this connection, returned by the public properties only
		/// when no backup stream is active.
		/// </summary>
		internal MarketDataEventArgs lastAsk = null;
		internal MarketDataEventArgs lastBid = null;
		internal MarketDataEventArgs lastDailyHigh = null;
		internal MarketDataEventArgs lastDailyLow = null;
		internal MarketDataEventArgs lastDailyVolume = null;
		internal MarketDataEventArgs lastLast = null;
		internal MarketDataEventArgs lastLastClose = null;
		internal MarketDataEventArgs lastOpening = null;
		/// <summary>
		/// Replay recording buffer; non-null exactly while RecordingReplayData holds one for this
		/// connection.
		/// </summary>
		internal MarketDataBuf marketDataBuf = null;
		public event MarketDataItemEventHandler MarketDataItem
		{
			add
			{
				// Subscribing to a disconnected connection fails at once rather than queuing a
				// subscription that could not start.
				if (Connection.PriceStatus == VeltaLia.Cbi.ConnectionStatus.Disconnected)
					throw new Exception("Not connected: '" + Connection.Name + "'");
				// Add and remove both run synchronously on the synchronizing thread, so the
				// subscriber count checks in the Now methods see one change at a time.
				Globals.SynchronizeInvoke.Invoke(new Connection.WorkerArgs1(MarketDataItemAddNow), new object[] {value});
			}
			remove {Globals.SynchronizeInvoke.Invoke(new Connection.WorkerArgs1(MarketDataItemRemoveNow), new object[] {value});}
		}
		/// <summary>
		/// Multicast list of all subscribers, including BarsBytes recorders, which are counted
		/// apart when deciding whether to start or cancel.
		/// </summary>
		internal MarketDataItemEventHandler  marketDataItemEventHandler = null;
		/// <summary>
		/// Backing list for the ReplayReset event; this class only adds and removes handlers.
		/// </summary>
		internal MarketDataItemEventHandler  replayResetEventHandler = null;
		private bool running = false;

		/// <summary>
		/// Start marketdata subscription
		/// </summary>
		public void Start()
		{
			// Guards both the tick filter setup and StartNow, which dereference Connection.
			if (Connection == null)
				throw new ArgumentNullException("Connection");

			// The tick filter is found by type name among the loaded assemblies and created anew
			// on every Start, taking the current static offset.
			Type type = Globals.Assemblies.GetType("VeltaLia.Data.DefaultTickFilter");
			Trace.Assert(type != null, "'VeltaLia.Data.DefaultTickFilter' not found");
			tickFilter = (TickFilter) type.Assembly.CreateInstance("VeltaLia.Data.DefaultTickFilter");
			tickFilter.filterOffset	= MarketData.TickFilterOffset;
			// The subscription itself is made on the synchronizing thread; Start returns after
			// StartNow has run.
			Globals.SynchronizeInvoke.Invoke(new MethodInvoker(StartNow), null);
		}

		/// <summary>
		/// Stop marketdata subscription
		/// </summary>
		public void Cancel()
		{
			if (Connection == null)
				throw new ArgumentNullException("Connection");
			Globals.SynchronizeInvoke.Invoke(new MethodInvoker(CancelNow), null);
		}

		/// <summary>
		/// Gets or sets this market datas adapterLink
		/// </summary>
		public object AdapterLink
		{
			get {return adapterLink;}
			set {adapterLink = value;}
		}

		/// <summary>
		/// Market data ask
		/// </summary>
		public MarketDataEventArgs Ask
		{
			// While failed over, the backup connection's latest ask is returned, so callers don't
			// need to know which connection supplied it.
			get {return (backup != null) ? backup.lastAsk : lastAsk;}
		}

		/// <summary>
		/// Relay attached to the backup stream: each backup event is passed on unchanged to this
		/// instance's own subscribers.
		/// </summary>
		private void Backup(object sender, MarketDataEventArgs e)
		{
			if (marketDataItemEventHandler != null)
				marketDataItemEventHandler(sender, e);
		}

		/// <summary>
		/// Market data bid
		/// </summary>
		public MarketDataEventArgs Bid
		{
			get {return (backup != null) ? backup.lastBid : lastBid;}
		}

		/// <summary>
		/// Runs on the synchronizing thread. Exits quietly if not running, and logs without
		/// throwing if the provider has no market data support or the instrument type is not
		/// supported.
		/// </summary>
		private void CancelNow()
		{
			try
			{
				if (!Running)
					return;

				if (Connection.marketData == null)
				{
					LogEventArgs.ProcessEventArgs(new LogEventArgs("Unable to cancel market data for instrument '" + Instrument.FullName + "'. Provider does not support market data", LogLevel.Error));
					return;
				}

				if (Array.IndexOf(Connection.InstrumentTypes, Instrument.MasterInstrument.InstrumentType) < 0)
				{
					LogEventArgs.ProcessEventArgs(new LogEventArgs("Unable to unsubscribe from market data for instrument '" + Instrument.FullName + "': Instrument type not supported by this provider", LogLevel.Error));
					return;
				}

				// Running is checked again under the lock, so two overlapping cancels unsubscribe
				// only once.
				lock (this)
				{
					if (Connection.PriceStatus != VeltaLia.Cbi.ConnectionStatus.Disconnected && running)
					{
						if (Globals.TraceSwitch.MarketData)
							Trace.WriteLine("(" + Connection.Name + ") Data.MarketData.CancelNow: " + Instrument.FullName);

						Connection.marketData.Unsubscribe(this);
						// The relay to the backup stream is detached while stopped; StartNow attaches it again.
						if (backup != null)
							backup.MarketDataItem -= new MarketDataItemEventHandler(Backup);
						running = false;
						// Stopping the subscription also ends both replay and chart recording, and
						// stops following connection status, so no fail-over happens while
						// stopped.
						RecordingReplayData = false;
						RecordingChartData = false;
						Connection.ConnectionStatus -= new ConnectionStatusEventHandler(ConnectionStatus);
					}
				}
			}
			catch (Exception e) {LogEventArgs.ProcessEventArgs(new LogEventArgs("Data.MarketData.CancelNow: exception caught: " + e.Message, LogLevel.Error));}
		}

		/// <summary>
		/// Connection associated with this instrument
		/// </summary>
		public Connection Connection {get {return connection;}}

		/// <summary>
		/// Handles fail-over. A drop from Connected to ConnectionLost switches to the backup
		/// connection named in the options; a return from ConnectionLost to Connected switches
		/// back.
		/// </summary>
		private void ConnectionStatus(object sender, ConnectionStatusEventArgs e)
		{
			if (e.PriceStatus == VeltaLia.Cbi.ConnectionStatus.ConnectionLost && e.OldPriceStatus == VeltaLia.Cbi.ConnectionStatus.Connected &&
				e.Connection.Options.Backup.Length > 0)
			{
				// This local shadows the connection field and holds the backup connection looked
				// up by name.
				Connection connection = null;
				lock (Globals.Connections)
					connection = Globals.Connections.GetConnectionByName(e.Connection.Options.Backup);

				// A backup that does not exist or has no market data feature leaves this instance
				// without fail-over.
				if (connection != null && Array.IndexOf(connection.Features, Feature.MarketData) >= 0)
				{
					if (Array.IndexOf(connection.Exchanges, Instrument.Exchange) >= 0)
					{
						Exchange exchange = Instrument.Exchange;
					}
						
					// The backup must support this instrument's type; otherwise an error is logged
					// and no backup is set.
					InstrumentType instrumentType = Instrument.MasterInstrument.InstrumentType;
					if (Array.IndexOf(connection.InstrumentTypes, instrumentType) < 0)
					{
						LogEventArgs.ProcessEventArgs(new LogEventArgs("Instrument '" + Instrument.FullName + "': Unable to subscribe to market data on fail over connection", LogLevel.Error, LogCategory.Connection));
						return;
					}

					// Takes the backup connection's own stream for the instrument, which
					// subscribes on that connection when the relay handler is added.
					backup = connection.MarketDataStreams[Instrument];
					backup.MarketDataItem += new MarketDataItemEventHandler(Backup);
				}
			}
			else if (e.PriceStatus == VeltaLia.Cbi.ConnectionStatus.Connected && e.OldPriceStatus == VeltaLia.Cbi.ConnectionStatus.ConnectionLost && backup != null)
			{
				// Detaching before clearing makes the price properties read this connection's
				// values again.
				backup.MarketDataItem -= new MarketDataItemEventHandler(Backup);
				backup = null;
			}
		}

		/// <summary>
		/// Market data daily high
		/// </summary>
		public MarketDataEventArgs DailyHigh
		{
			get {return (backup != null) ? backup.lastDailyHigh : lastDailyHigh;}
		}

		/// <summary>
		/// Market data daily low
		/// </summary>
		public MarketDataEventArgs DailyLow
		{
			get {return (backup != null) ? backup.lastDailyLow : lastDailyLow;}
		}

		/// <summary>
		/// Market data daily volume
		/// </summary>
		public MarketDataEventArgs DailyVolume
		{
			get {return (backup != null) ? backup.lastDailyVolume : lastDailyVolume;}
		}

		/// <summary>
		/// Instrument associated with this market data
		/// </summary>
		public Instrument Instrument {get {return instrument;}}

		/// <summary>
		/// Market data last
		/// </summary>
		public MarketDataEventArgs Last
		{
			get {return (backup != null) ? backup.lastLast : lastLast;}
		}

		/// <summary>
		/// Market data last close
		/// </summary>
		public MarketDataEventArgs LastClose
		{
			get {return (backup != null) ? backup.lastLastClose : lastLastClose;}
		}

		/// <summary>
		/// Thread-pool worker queued by RecordingChartData. State holds period type, data type,
		/// instrument and the generation at queue time, in that order.
		/// </summary>
		private void LoadRecordedData(object state)
		{
			if (Connection.PriceStatus == VeltaLia.Cbi.ConnectionStatus.Disconnected)
				return;

			PeriodType periodType = (PeriodType) (((object[]) state)[0]);
			MarketDataType marketDataType = (MarketDataType) (((object[]) state)[1]);
			Instrument instrument = (Instrument) (((object[]) state)[2]);

			// Each recorder is created for a period length of one, for example one minute of Bid
			// prices.
			BarsBytes barsBytes = new BarsBytes(new Period(periodType,1,marketDataType), instrument, true);
			// Today's file, if there is one, is read back first so recording continues onto it. A
			// read failure is logged and the recorder still starts, without the file's contents.
			if (File.Exists(BarsBytes.GetFileName(DateTime.Now, periodType, marketDataType, instrument)))
			{
				try {barsBytes.FromBytes(new Bytes(Globals.ReadAllBytes(BarsBytes.GetFileName(DateTime.Now, periodType, marketDataType, instrument))), false, null, Globals.MinDate, false);}
				catch (Exception e) {LogEventArgs.ProcessEventArgs(new LogEventArgs("Failed to start market data recorder for '" + instrument + "'/" + periodType + "/" + marketDataType + ": " + e.Message, LogLevel.Error));}
			}
			// The recorder is started before the generation check, so a load that is out of date
			// still has to stop it below.
			barsBytes.Start(this);

			// A load queued by an earlier enabling of recording stops its own recorder instead of
			// storing it.
			bool current = false;
			lock (this)
			{
				// Example: recording enabled (generation 1), disabled, then enabled again
				// (generation 2). A generation-1 load finishing late finds 1 ≠ 2 and discards its
				// recorder, while the generation-2 loads are stored.
				current = recordingChartData && (int) (((object[]) state)[3]) == chartDataGeneration;
				if (current)
				{
					if (periodType == PeriodType.Day && marketDataType == MarketDataType.Ask)
						recordedDayAsk = barsBytes;
					else if (periodType == PeriodType.Day && marketDataType == MarketDataType.Bid)
						recordedDayBid = barsBytes;
					else if (periodType == PeriodType.Day && marketDataType == MarketDataType.Last)
						recordedDayLast = barsBytes;
					else if (periodType == PeriodType.Minute && marketDataType == MarketDataType.Ask)
						recordedMinuteAsk = barsBytes;
					else if (periodType == PeriodType.Minute && marketDataType == MarketDataType.Bid)
						recordedMinuteBid = barsBytes;
					else if (periodType == PeriodType.Minute && marketDataType == MarketDataType.Last)
						recordedMinuteLast = barsBytes;
					else if (periodType == PeriodType.Tick && marketDataType == MarketDataType.Ask)
						recordedTickAsk = barsBytes;
					else if (periodType == PeriodType.Tick && marketDataType == MarketDataType.Bid)
						recordedTickBid = barsBytes;
					else if (periodType == PeriodType.Tick && marketDataType == MarketDataType.Last)
						recordedTickLast = barsBytes;
				}
			}

			// Stopped outside the lock because the recorder was never stored in a field.
			if (!current)
				barsBytes.Stop();
		}
		
		/// <summary>
		/// Runs on the synchronizing thread for each subscriber added through MarketDataItem.
		/// </summary>
		private void MarketDataItemAddNow(object arg)
		{
			try
			{
				MarketDataItemEventHandler marketDataItemEventHandler = (MarketDataItemEventHandler) arg;

				// Recorders are counted before the new handler is added, so the new one is not in
				// the count.
				int noOfBarsBytes = 0;
				lock (this)
				{
					// Loop through all subscribers and calculate any BarsBytes recorders that may currently be enabled
					if (this.marketDataItemEventHandler != null)
						foreach (Delegate invocation in this.marketDataItemEventHandler.GetInvocationList())
							if (invocation.Target is BarsBytes)
								++noOfBarsBytes;

					this.marketDataItemEventHandler += marketDataItemEventHandler;
						
					// There should only be market data recorder in the count if we are the first connection attempting to subscribe to this market data
					// processing first chart.  subsequent charts beyond the first do not require an update since that one value will continue to update all
					// charts at the same time without a resubscription
					if (this.marketDataItemEventHandler.GetInvocationList().Length == (1 + noOfBarsBytes))
						Start();
				}
			}
			catch (Exception e) {LogEventArgs.ProcessEventArgs(new LogEventArgs("Cbi.MarketData.MarketDataItemAddNow: exception caught: " + e.Message, LogLevel.Error));}
		}

		/// <summary>
		/// Runs on the synchronizing thread for each subscriber removed through MarketDataItem.
		/// </summary>
		private void MarketDataItemRemoveNow(object arg)
		{
			try
			{
				MarketDataItemEventHandler marketDataItemEventHandler = (MarketDataItemEventHandler) arg;

				lock (this)
				{
					// Recorders are counted after the removal, so the count reflects what is left.
					this.marketDataItemEventHandler -= marketDataItemEventHandler;

					int noOfBarsBytes = 0;

					// Loop through all subscribers and calculate any BarsBytes recorders that may currently be enabled
					if (this.marketDataItemEventHandler != null)
						foreach (Delegate invocation in this.marketDataItemEventHandler.GetInvocationList())
							if (invocation.Target is BarsBytes)
								++noOfBarsBytes;

					// Cancels once nothing is left or only recorders remain. Example: one chart
					// and three recorders; removing the chart leaves three handlers, all
					// recorders, so the subscription ends.
					if (this.marketDataItemEventHandler == null || this.marketDataItemEventHandler.GetInvocationList().Length == noOfBarsBytes)
						Cancel();
				}
			}
			catch (Exception e) {LogEventArgs.ProcessEventArgs(new LogEventArgs("Cbi.MarketData.MarketDataItemRemoveNow: exception caught: " + e.Message, LogLevel.Error));}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		internal MarketData(Connection connection, Instrument instrument)
		{
			// Internal construction: instances come from inside this assembly, one per connection
			// and instrument.
			this.connection = connection;
			this.instrument = instrument;
		}

		/// <summary>
		/// Market data opening
		/// </summary>
		public MarketDataEventArgs Opening
		{
			get {return (backup != null) ? backup.lastOpening : lastOpening;}
		}

		/// <summary>
		/// Gets the number of ticks recorded on this chart instance
		/// </summary>
		internal int RecordedTicks
		{
			get
			{
				// Returns zero unless all three tick recorders exist, so a partly loaded set
				// reports nothing.
				if (recordedTickAsk != null && recordedTickBid != null && recordedTickLast != null)
					return recordedTickAsk.Count + recordedTickBid.Count + recordedTickLast.Count;

				return 0;
			}
		}
		
		/// <summary>
		/// Writes one price into every active recorder and the replay buffer. Null recorders are
		/// skipped, so this is harmless before the loads finish.
		/// </summary>
		public void RecordData(MarketDataType marketDataType, double price, long volume, DateTime time)
		{
			// The daily bars type is built on first use and kept for later session tests.
			if (dailyBarsType == null)
				dailyBarsType = BarsType.GetInstance(periodDay);

			if (marketDataType == MarketDataType.Ask)
			{
				// An ask equal in price and volume to the last recorded tick ask is dropped from
				// every recorder and from the replay buffer. Last prices get no such check.
				if (recordedTickAsk != null && recordedTickAsk.LastPrice == price && recordedTickAsk.LastVolume == volume)
					return;

				// Daily recorders take only prices inside the instrument's session for the day
				// period; minute and tick recorders take every price.
				if (recordedDayAsk != null && Instrument.MasterInstrument.Session.InSession(time, periodDay, true, dailyBarsType))
					recordedDayAsk.OnMarketDataNow(price, volume, time);

				if (recordedMinuteAsk != null)
					recordedMinuteAsk.OnMarketDataNow(price, volume, time);

				if (recordedTickAsk != null)
					recordedTickAsk.OnMarketDataNow(price, volume, time);
			}
			else if (marketDataType == MarketDataType.Bid)
			{
				if (recordedTickBid != null && recordedTickBid.LastPrice == price && recordedTickBid.LastVolume == volume)
					return;

				if (recordedDayBid != null && Instrument.MasterInstrument.Session.InSession(time, periodDay, true, dailyBarsType))	
					recordedDayBid.OnMarketDataNow(price, volume, time);

				if (recordedMinuteBid != null)
					recordedMinuteBid.OnMarketDataNow(price, volume, time);

				if (recordedTickBid != null)
					recordedTickBid.OnMarketDataNow(price, volume, time);
			}
			else if (marketDataType == MarketDataType.Last)
			{
				if (recordedDayLast != null && Instrument.MasterInstrument.Session.InSession(time, periodDay, true, dailyBarsType))	
					recordedDayLast.OnMarketDataNow(price, volume, time);

				if (recordedMinuteLast != null)
					recordedMinuteLast.OnMarketDataNow(price, volume, time);

				if (recordedTickLast != null)
					recordedTickLast.OnMarketDataNow(price, volume, time);
			}

			// The replay buffer records every kind of data that reaches here, not only ask, bid
			// and last.
			if (marketDataBuf != null && marketDataBuf.Recording)			
				marketDataBuf.MarketData(marketDataType, price, volume, time);
		}

		/// <summary>
		/// Switching on queues the loads that create the recorders; switching off stops and drops
		/// them. Replay and simulator connections are never recorded.
		/// </summary>
		public bool RecordingChartData
		{
			get {return recordingChartData;}
			set
			{
				if (value)
				{
					// Chart data is stored only when the global option is set.
					if (ConnectOptions.StoreChartData && Connection.Options.Provider != Provider.Replay && Connection.Options.Provider != Provider.Simulator)
					{
						// Lock to prevent multiple data recorders being setup at the same time
						int generation;
						lock (this)
						{
							if (recordingChartData)
								return;
							recordingChartData = true;
							// The generation is taken under the same lock that sets the flag, so
							// each switch-on gets a distinct number for its loads.
							generation = ++chartDataGeneration;
						}

						// Don't enable recording if another provider is already supplying it
						try
						{
							// If another connected or lost connection for the same instrument type
							// already records this instrument, no loads are queued, so only one
							// connection records the same data. Errors during the scan are ignored
							// and recording goes ahead.
							for (int i = 0; i < Globals.Connections.Count; ++i)
							{
								Connection connection = Globals.Connections[i];
								if (connection != Connection
									&& (connection.PriceStatus == VeltaLia.Cbi.ConnectionStatus.Connected || connection.PriceStatus == VeltaLia.Cbi.ConnectionStatus.ConnectionLost)
									&& Array.IndexOf(connection.InstrumentTypes, Instrument.MasterInstrument.InstrumentType) >= 0
									&& connection.MarketDataStreams[Instrument].RecordingChartData)
										return;
							}
						}
						catch {}

						// Load previous recorded data

						// Load previous days data
						if (License.IsServer)
						{
							// Daily recorders are created only on a server licence; minute and
							// tick recorders are always queued.
							ThreadPool.QueueUserWorkItem(new WaitCallback(LoadRecordedData), new object[] {PeriodType.Day, MarketDataType.Ask, instrument, generation});
							ThreadPool.QueueUserWorkItem(new WaitCallback(LoadRecordedData), new object[] {PeriodType.Day, MarketDataType.Bid, instrument, generation});
							ThreadPool.QueueUserWorkItem(new WaitCallback(LoadRecordedData), new object[] {PeriodType.Day, MarketDataType.Last, instrument, generation});
						}

						// Load previous minutes data
						ThreadPool.QueueUserWorkItem(new WaitCallback(LoadRecordedData), new object[] {PeriodType.Minute, MarketDataType.Ask, instrument, generation});
						ThreadPool.QueueUserWorkItem(new WaitCallback(LoadRecordedData), new object[] {PeriodType.Minute, MarketDataType.Bid, instrument, generation});
						ThreadPool.QueueUserWorkItem(new WaitCallback(LoadRecordedData), new object[] {PeriodType.Minute, MarketDataType.Last, instrument, generation});

						// Load previous ticks data
						ThreadPool.QueueUserWorkItem(new WaitCallback(LoadRecordedData), new object[] {PeriodType.Tick, MarketDataType.Ask, instrument, generation});
						ThreadPool.QueueUserWorkItem(new WaitCallback(LoadRecordedData), new object[] {PeriodType.Tick, MarketDataType.Bid, instrument, generation});
						ThreadPool.QueueUserWorkItem(new WaitCallback(LoadRecordedData), new object[] {PeriodType.Tick, MarketDataType.Last, instrument, generation});
					}
				}
				else
				{
					// Switching off is ignored for replay and simulator connections, matching the
					// switch-on test.
					if (Connection.Options.Provider != Provider.Replay && Connection.Options.Provider != Provider.Simulator)
					{
						// Lock to prevent multiple data recorders being destructed at the same time
						lock (this)
						{
							if (!recordingChartData)
								return;
							// The flag is cleared before the recorders are stopped, so a load
							// finishing now fails its check and stops its own recorder.
							recordingChartData = false;
						}

						BarsBytes barsBytes = null;

						// Each field is cleared before its recorder is stopped, so RecordData and
						// SaveRecordedData stop using it.
						barsBytes = recordedDayAsk;
						recordedDayAsk = null;
						if (barsBytes != null) { barsBytes.Stop(); }

						barsBytes = recordedDayBid;
						recordedDayBid = null;
						if (barsBytes != null) { barsBytes.Stop(); }

						barsBytes = recordedDayLast;
						recordedDayLast = null;
						if (barsBytes != null) { barsBytes.Stop(); }

						barsBytes = recordedMinuteAsk;
						recordedMinuteAsk = null;
						if (barsBytes != null) { barsBytes.Stop(); }

						barsBytes = recordedMinuteBid;
						recordedMinuteBid = null;
						if (barsBytes != null) { barsBytes.Stop(); }

						barsBytes = recordedMinuteLast;
						recordedMinuteLast = null;
						if (barsBytes != null) { barsBytes.Stop(); }

						barsBytes = recordedTickAsk;
						recordedTickAsk = null;
						if (barsBytes != null) { barsBytes.Stop(); }

						barsBytes = recordedTickBid;
						recordedTickBid = null;
						if (barsBytes != null) { barsBytes.Stop(); }

						barsBytes = recordedTickLast;
						recordedTickLast = null;
						if (barsBytes != null) { barsBytes.Stop(); }
					}
				}
			}
		}

		/// <summary>
		/// True only while a buffer exists and reports that it is recording.
		/// </summary>
		public bool RecordingReplayData
		{
			get {return marketDataBuf != null && marketDataBuf.Recording;}
			set
			{
				if (value)
				{
					MarketDataBuf created = null;
					lock (this)
					{
						// A buffer is created only if none exists and the provider is live; a
						// second switch-on does nothing.
						if (marketDataBuf == null && Connection.Options.Provider != Provider.Replay && Connection.Options.Provider != Provider.Simulator)
						{
							// Don't enable recording if another provider is already supplying it
							try
							{
								for (int i = 0; i < Globals.Connections.Count; ++i)
								{
									Connection connection = Globals.Connections[i];
									if (connection != Connection
										&& (connection.PriceStatus == VeltaLia.Cbi.ConnectionStatus.Connected || connection.PriceStatus == VeltaLia.Cbi.ConnectionStatus.ConnectionLost)
										&& Array.IndexOf(connection.InstrumentTypes, Instrument.MasterInstrument.InstrumentType) >= 0
										&& connection.MarketDataStreams[Instrument].RecordingReplayData)
											return;
								}
							}
							catch {}

							// The buffer gets this connection's stream for the instrument and the
							// connection's current time.
							marketDataBuf = new MarketDataBuf(Connection.MarketDataStreams[instrument], Connection.Now);
							created = marketDataBuf;
						}
					}

					// Started outside the lock, after the field is set.
					if (created != null)
						created.Start();
				}
				else
				{
					MarketDataBuf buf = null;
					lock (this)
					{
						// The field is cleared under the lock and the buffer is stopped
						// afterwards, outside it.
						if (marketDataBuf != null && Connection.Options.Provider != Provider.Replay && Connection.Options.Provider != Provider.Simulator)
						{
							buf = marketDataBuf;
							marketDataBuf = null;
						}
					}

					if (buf != null && buf.Recording)
						buf.Stop();
				}
			}
		}

		/// <summary>
		/// Last date and time recorded data was saved
		/// </summary>
		public DateTime RecordedBarsSaveTime {get {return recordedBarsSaveTime;}}
		/// <summary>
		/// Internal event backed directly by replayResetEventHandler, without the marshalling used
		/// by MarketDataItem.
		/// </summary>
		internal event MarketDataItemEventHandler ReplayReset
		{
			add {replayResetEventHandler += value;}
			remove {replayResetEventHandler -= value;}
		}

		/// <summary>
		/// True if we have an active marketdata subscription
		/// </summary>
		public bool Running {get {return running;}}

		/// <summary>
		/// Called to write all recorded data; only the replay buffer write is done under the lock.
		/// </summary>
		internal void SaveRecordedData()
		{
			lock (this)
				if (marketDataBuf != null && marketDataBuf.Recording)
					marketDataBuf.Write();

			// Chart recorders are written only while the store option is set, whatever their
			// state.
			if (ConnectOptions.StoreChartData)
			{
				if (recordedDayAsk != null)
					recordedDayAsk.Write();
				if (recordedDayBid != null)
					recordedDayBid.Write();
				if (recordedDayLast != null)
					recordedDayLast.Write();
				if (recordedMinuteAsk != null)
					recordedMinuteAsk.Write();
				if (recordedMinuteBid != null)
					recordedMinuteBid.Write();
				if (recordedMinuteLast != null)
					recordedMinuteLast.Write();
				if (recordedTickAsk != null)
					recordedTickAsk.Write();
				if (recordedTickBid != null)
					recordedTickBid.Write();
				if (recordedTickLast != null)
					recordedTickLast.Write();
			}

			// Set even when nothing was written.
			recordedBarsSaveTime = Connection.Now;
		}

		/// <summary>
		/// Runs on the synchronizing thread. Subscribes only when the provider supports market
		/// data, the instrument type is supported, the connection is not disconnected and the
		/// instance is not already running.
		/// </summary>
		private void StartNow()
		{
			try
			{
				if (Connection.marketData != null && Array.IndexOf(Connection.Features, Feature.MarketData) >= 0)
				{
					if (Array.IndexOf(Connection.InstrumentTypes, Instrument.MasterInstrument.InstrumentType) < 0)
					{
						LogEventArgs.ProcessEventArgs(new LogEventArgs("Unable to subscribe to market data for instrument '" + Instrument.FullName + "': Instrument type not supported by this provider", LogLevel.Error));
						return;
					}

					lock (this)
						if (Connection.PriceStatus != VeltaLia.Cbi.ConnectionStatus.Disconnected && !running)
						{
							// Status is followed only while running; CancelNow removes this
							// handler again.
							Connection.ConnectionStatus += new ConnectionStatusEventHandler(ConnectionStatus);
							if (Globals.TraceSwitch.MarketData)
								Trace.WriteLine("(" + Connection.Name + ") Data.MarketData.StartNow: " + Instrument.FullName);

							Connection.marketData.Subscribe(this);
							running = true;
							// A backup kept from before a cancel is attached again only while this
							// connection is still lost and the backup is not disconnected;
							// otherwise it is dropped so the properties read local values.
							if (backup != null && Connection.PriceStatus == VeltaLia.Cbi.ConnectionStatus.ConnectionLost && backup.Connection.PriceStatus != VeltaLia.Cbi.ConnectionStatus.Disconnected)
								backup.MarketDataItem += new MarketDataItemEventHandler(Backup);
							else
								backup = null;
						}

				}
				else
					LogEventArgs.ProcessEventArgs(new LogEventArgs("Unable to start market data for instrument '" + Instrument.FullName + "'. Provider does not support market data", LogLevel.Error));
			}
			catch (Exception e) {LogEventArgs.ProcessEventArgs(new LogEventArgs("Data.MarketData.StartNow: exception caught: " + e.Message, LogLevel.Error));}
		}

		/// <summary>
		/// Adds or removes the static OnMarketData relay on every connected or lost connection that
		/// supports the instrument's type. Unknown external names are ignored.
		/// </summary>
		internal static void Subscribe(string externalInstrument, bool subscribe)
		{
			Instrument instrument = ExternalAdapter.GetInstrument(externalInstrument);
			if (instrument == null)
				return;

			// The connection list is locked so it cannot change during the loop.
			lock (Globals.Connections)
			{
				foreach (Connection connection in Globals.Connections)
				{
					if (Array.IndexOf(connection.InstrumentTypes, instrument.MasterInstrument.InstrumentType) >= 0
						&& (connection.PriceStatus == VeltaLia.Cbi.ConnectionStatus.Connected || connection.PriceStatus == VeltaLia.Cbi.ConnectionStatus.ConnectionLost))
					{
						if (subscribe)
							connection.MarketDataStreams[instrument].MarketDataItem += new MarketDataItemEventHandler(OnMarketData);
						else
							connection.MarketDataStreams[instrument].MarketDataItem -= new MarketDataItemEventHandler(OnMarketData);
					}
				}
			}
		}
		
		/// <summary>
		/// Created anew by each Start with the current TickFilterOffset.
		/// </summary>
		private TickFilter tickFilter = null;
		internal TickFilter TickFilter {get {return tickFilter;}}

		/// <summary>
		/// Limit between start and end of market data push that is considered part of the initial bar in seconds
		/// </summary>
		public static double TickFilterOffset
		{
			get
			{
				// Fast path without locking once a value is known; the check is repeated inside
				// the lock.
				if (tickFilterOffset != -1)
					return tickFilterOffset;

				lock (typeof(MarketData))
				{
					if (tickFilterOffset == -1)
						try {tickFilterOffset = (double) new ConfigDeserializer(new string[] {"Options", "TickFilterOffset"}, typeof(double)).Deserialize();}
						catch
						{
							tickFilterOffset = 0;
							new ConfigSerializer(new string[] {"Options", "TickFilterOffset"}, tickFilterOffset).Serialize();
						}

					return tickFilterOffset;
				}
			}
			// The setter changes only the cached value and does not write the configuration;
			// filters already created keep their old offset.
			set {tickFilterOffset = value;}
		}

		internal DateTime TimeLastTickRecorded
		{
			// Reports the minimum date while no tick Last recorder exists.
			get {return (recordedTickLast == null) ? Globals.MinDate : recordedTickLast.TimeLastTick;}
		}
	}
}
