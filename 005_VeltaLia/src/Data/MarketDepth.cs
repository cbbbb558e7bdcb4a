/*
 * Holds the ask and bid rows of one instrument's book on one connection and turns handler
 * registrations into provider subscriptions. Adding and removing MarketDepthItem handlers, Start
 * and Cancel are all marshalled through Globals.SynchronizeInvoke, so Subscribe and Unsubscribe on
 * the connection's marketDepth object run through that invoker. The running field records whether
 * a subscription is active. Recording for replay uses a separate buffer that RecordingReplayData
 * creates or drops, and cancelling the subscription also turns recording off.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using VeltaLia.Cbi;

namespace VeltaLia.Data
{
	/// <summary>
	/// Represents the live level 2 book (ask and bid rows) of an instrument on a connection; the
	/// subscription starts with the first MarketDepthItem handler and is cancelled with the last.
	/// </summary>
	public class MarketDepth
	{
		/// <summary>
		/// Stored for whoever sets it; nothing in this class reads it.
		/// </summary>
		private object								adapterLink;
		private MarketDepthRowCollection			ask			= new MarketDepthRowCollection();
		private MarketDepthRowCollection			bid			= new MarketDepthRowCollection();
		private Connection							connection;
		private Instrument							instrument;
		/// <summary>
		/// Replay recording buffer; it is non-null only while recording is switched on.
		/// </summary>
		internal MarketDepthBuf						marketDepthBuf;
		internal MarketDepthItemEventHandler		marketDepthItemEventHandler;
		/// <summary>
		/// Changed only by StartNow and CancelNow, both under lock(this).
		/// </summary>
		private bool								running;

		internal MarketDepth(Connection connection, Instrument instrument)
		{
			this.connection = connection;
			this.instrument = instrument;
		}

		public object AdapterLink
		{
			get { return adapterLink; }
			set { adapterLink = value; }
		}

		public MarketDepthRowCollection Ask { get { return ask; } }

		public MarketDepthRowCollection Bid { get { return bid; } }

		/// <summary>
		/// Stop the market depth subscription
		/// </summary>
		public void Cancel()
		{
			if (Connection == null)
				throw new ArgumentNullException("Connection");
			Globals.SynchronizeInvoke.Invoke(new MethodInvoker(CancelNow), null);
		}

		private void CancelNow()
		{
			try
			{
				lock (this)
				{
					// Returns without unsubscribing when no subscription is active, when prices
					// are already disconnected or when the connection has no marketDepth object;
					// in those cases running is left as it is.
					if (!running || Connection.PriceStatus == VeltaLia.Cbi.ConnectionStatus.Disconnected || Connection.marketDepth == null)
						return;

					if (Globals.TraceSwitch.MarketDepth)
						Trace.WriteLine("(" + Connection.Name + ") Data.MarketDepth.CancelNow: " + Instrument.FullName);

					Connection.marketDepth.Unsubscribe(this);
					running = false;
					// Stopping the subscription also stops and drops any replay recording.
					RecordingReplayData = false;
				}
			}
			catch (Exception e) { LogEventArgs.ProcessEventArgs(new LogEventArgs("Data.MarketDepth.CancelNow: exception caught: " + e.Message, LogLevel.Error)); }
		}

		public Connection Connection { get { return connection; } }

		public Instrument Instrument { get { return instrument; } }

		public event MarketDepthItemEventHandler MarketDepthItem
		{
			add
			{
				// Adding a handler throws while prices are disconnected; removing one does no such
				// check.
				if (Connection.PriceStatus == VeltaLia.Cbi.ConnectionStatus.Disconnected)
					throw new Exception("Not connected: '" + Connection.Name + "'");
				Globals.SynchronizeInvoke.Invoke(new Connection.WorkerArgs1(MarketDepthItemAddNow), new object[] { value });
			}
			remove { Globals.SynchronizeInvoke.Invoke(new Connection.WorkerArgs1(MarketDepthItemRemoveNow), new object[] { value }); }
		}

		private void MarketDepthItemAddNow(object arg)
		{
			lock (this)
			{
				marketDepthItemEventHandler += (MarketDepthItemEventHandler) arg;
				// Only the first handler starts the subscription; later handlers share it.
				if (marketDepthItemEventHandler.GetInvocationList().Length == 1)
					Start();
			}
		}

		private void MarketDepthItemRemoveNow(object arg)
		{
			lock (this)
			{
				marketDepthItemEventHandler -= (MarketDepthItemEventHandler) arg;
				// Removing the last handler leaves the delegate null, which cancels the
				// subscription.
				if (marketDepthItemEventHandler == null)
					Cancel();
			}
		}

		/// <summary>
		/// Records the book for market replay (live providers only).
		/// </summary>
		public bool RecordingReplayData
		{
			get { return marketDepthBuf != null && marketDepthBuf.Recording; }
			set
			{
				// Replay and simulator connections are never recorded; the setter returns without
				// changing anything.
				if (Connection.Options.Provider == Provider.Replay || Connection.Options.Provider == Provider.Simulator)
					return;

				MarketDepthBuf buf = null;
				lock (this)
				{
					// Only the buffer swap happens under the lock; starting or stopping the buffer
					// happens afterwards, on the buffer taken out here.
					if (value && marketDepthBuf == null)
						buf = marketDepthBuf = new MarketDepthBuf(this, Connection.Now);
					else if (!value && marketDepthBuf != null)
					{
						buf = marketDepthBuf;
						marketDepthBuf = null;
					}
				}

				// Turning recording on while a buffer exists leaves buf null, so nothing restarts;
				// turning it off stops the buffer only if it is still recording.
				if (buf != null && value)
					buf.Start();
				else if (buf != null && buf.Recording)
					buf.Stop();
			}
		}

		/// <summary>
		/// True if we have an active market depth subscription
		/// </summary>
		public bool Running { get { return running; } }

		/// <summary>
		/// Start the market depth subscription
		/// </summary>
		public void Start()
		{
			if (Connection == null)
				throw new ArgumentNullException("Connection");
			Globals.SynchronizeInvoke.Invoke(new MethodInvoker(StartNow), null);
		}

		private void StartNow()
		{
			try
			{
				// Each failed check logs and returns without changing running, so the handlers
				// stay attached while the book receives no data.
				if (Connection.marketDepth == null || Array.IndexOf(Connection.Features, Feature.MarketDepth) < 0)
				{
					LogEventArgs.ProcessEventArgs(new LogEventArgs("Unable to start market depth for instrument '" + Instrument.FullName + "'. Provider does not support market depth", LogLevel.Error));
					return;
				}

				if (Array.IndexOf(Connection.InstrumentTypes, Instrument.MasterInstrument.InstrumentType) < 0)
				{
					LogEventArgs.ProcessEventArgs(new LogEventArgs("Unable to subscribe to market depth for instrument '" + Instrument.FullName + "': Instrument type not supported by this provider", LogLevel.Error));
					return;
				}

				lock (this)
					if (Connection.PriceStatus != VeltaLia.Cbi.ConnectionStatus.Disconnected && !running)
					{
						if (Globals.TraceSwitch.MarketDepth)
							Trace.WriteLine("(" + Connection.Name + ") Data.MarketDepth.StartNow: " + Instrument.FullName);

						Connection.marketDepth.Subscribe(this);
						running = true;
					}
			}
			catch (Exception e) { LogEventArgs.ProcessEventArgs(new LogEventArgs("Data.MarketDepth.StartNow: exception caught: " + e.Message, LogLevel.Error)); }
		}
	}
}
