/*
 * Replays recorded market data and market depth through a connection as if they were live. Connect
 * refuses to start when the data directory has no subfolders or when another replay adapter is
 * already running. Otherwise it fills the connection's capability lists, shows the replay control
 * center and hooks the connection timer. Each timer tick moves connection.Now forward and calls
 * Replay, which lets every subscribed buffer play up to that clock. Subscribe and Unsubscribe add
 * and remove those buffers under the same locks Replay takes. Replay events are posted
 * asynchronously and raised to the static ReplayData subscribers shared by all instances.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;

using VeltaLia.Adapter;
using VeltaLia.Cbi;
using VeltaLia.Gui;

namespace VeltaLia.Data
{
	internal class ReplayAdapter : IAdapter, IMarketData, IMarketDepth
	{
		private Connection		connection;
		private bool			connected;

		private ArrayList		marketDataBufs								= new ArrayList();
		private ArrayList		marketDepthBufs								= new ArrayList();
		/// <summary>
		/// Shared by every instance: Connect increments it only while it is zero and Disconnect
		/// decrements it, so at most one connected replay adapter is allowed.
		/// </summary>
		private static int		runningAdapters								= 0;

		public void Connect()
		{
			ReplayOptions options = (ReplayOptions) connection.Options;
			if (Cbi.Globals.TraceSwitch.Connect)
			{
				Trace.WriteLine("(" + connection.Name + ") ReplayAdapter.Adapter.Connect: user='" + options.User + "' mode=" + options.Mode);
			}

			// Returns before the counter is touched, so a failed check leaves the running count
			// unchanged.
			if (Directory.GetDirectories(Cbi.Core.DbDir + "data").Length == 0)
			{
				connection.ProcessEventArgs(
					new ConnectionStatusEventArgs(
						connection, 
						ErrorCode.Panic, 
						"There is no recorded data to replay.",
						ConnectionStatus.Disconnected, ConnectionStatus.Disconnected));
				return;
			}
			
			// Locking on the type makes the zero check and the increment one step across all
			// instances, so two concurrent Connect calls cannot both pass.
			lock (typeof(ReplayAdapter))
			{
				if (runningAdapters != 0)
				{
					connection.ProcessEventArgs(
						new ConnectionStatusEventArgs(
							connection, 
							ErrorCode.Panic, 
							"There can only run one replay adapter instance at a time",
							ConnectionStatus.Disconnected, ConnectionStatus.Disconnected));
					return;
				}
				runningAdapters++;
			}

			// Fixed capability lists for the replay connection; they do not depend on the recorded
			// data.
			connection.AccountItems = new AccountItem[]	{ AccountItem.ExcessEquity, AccountItem.CashValue };
			connection.Actions = new OrderAction[]		{ OrderAction.Buy, OrderAction.BuyToCover, OrderAction.Sell, OrderAction.SellShort };
			connection.Currencies = new Currency[]		{ Currency.Unknown };
			connection.Exchanges = new Exchange[]		{ Exchange.Default };
			connection.Features = new Feature[]			{ Feature.MarketData, Feature.MarketDepth, Feature.InstrumentLookup, Feature.SynchronousInstrumentLookup };
			connection.MarketDataTypes = new MarketDataType[] { MarketDataType.Ask, MarketDataType.Bid, MarketDataType.DailyHigh, MarketDataType.DailyLow, MarketDataType.DailyVolume, MarketDataType.Last, MarketDataType.LastClose, MarketDataType.Opening };
			connection.NewsProviders = new NewsProvider[] {};
			connection.InstrumentTypes = new InstrumentType[]{ InstrumentType.Currency, InstrumentType.Future, InstrumentType.Index, InstrumentType.Option, InstrumentType.Stock };
			connection.MarketPositions = new MarketPosition[]{ MarketPosition.Flat, MarketPosition.Long, MarketPosition.Short };
			connection.OrderStates = new OrderState[]	{ OrderState.Cancelled, OrderState.Filled, OrderState.Initialized, OrderState.PartFilled, OrderState.PendingChange, OrderState.PendingCancel, OrderState.PendingSubmit,
														OrderState.Accepted, OrderState.Rejected, OrderState.Working };
			connection.OrderTypes = new OrderType[]		{ OrderType.Market, OrderType.Limit, OrderType.Stop, OrderType.StopLimit };
			connection.TimeInForces = new TimeInForce[]	{ TimeInForce.Day, TimeInForce.Gtc, TimeInForce.Gtd };

			// Subscribe reads the From option through this global, so it must be set before
			// connected becomes true.
			Cbi.Globals.ReplayConnection = connection;
			// An existing control center is reused and only refreshed with UpdateAvailableData; a
			// new one is created on the first connect.
			if (Gui.Globals.ReplayControlCenter == null)
			{
				Gui.Globals.ReplayControlCenter = new ReplayControlCenter();
			}
			else
			{
				Gui.Globals.ReplayControlCenter.UpdateAvailableData();
			}
			Gui.Globals.ReplayControlCenter.Connection = connection;
			Gui.Globals.ReplayControlCenter.Show();
			connection.ProcessEventArgs(
				new ConnectionStatusEventArgs(
					connection, 
					ErrorCode.NoError, 
					"",
					ConnectionStatus.Connected, ConnectionStatus.Connected));
			// Set only after the Connected event, so Subscribe and Unsubscribe calls made before
			// this point are ignored.
			connected = true;
			connection.timerEventHandler += new TimerEventHandler(OnTimer);

			// Reloads bars, jumps to the earliest available time and copies the control center's
			// local time into connection.Now, so the first timer tick advances from the start of
			// the recorded data.
			Gui.Globals.ReplayControlCenter.DoReloadBars();
			Gui.Globals.ReplayControlCenter.GoTo(Gui.Globals.ReplayControlCenter.minTimeAvailable);
			connection.Now = Gui.Globals.ReplayControlCenter.TimeLocal;
		}


		public void Disconnect()
		{
			if (Cbi.Globals.TraceSwitch.Connect)
			{
				Trace.WriteLine("(" + connection.Name + ") ReplayAdapter.Adapter.Disconnect");
			}
			
			// Decrementing lets a later Connect pass the running check again.
			runningAdapters--;
			Gui.Globals.ReplayControlCenter.Hide();
			connection.ProcessEventArgs(
				new ConnectionStatusEventArgs(
					connection, 
					ErrorCode.NoError, 
					"",
					ConnectionStatus.Disconnected, ConnectionStatus.Disconnected));
			Cbi.Globals.ReplayConnection = null;
			connected = false;
			// Removal with a fresh delegate works because delegates compare equal by target and
			// method.
			connection.timerEventHandler -= new TimerEventHandler(OnTimer);
		}


		public void InstrumentLookup(Instrument instrumentTemplate)
		{ }


		/// <summary>
		/// Posts the event asynchronously to the global synchronize-invoke context, so ReplayData
		/// handlers run there and not on the caller's thread.
		/// </summary>
		public static void ProcessEventArgs(ReplayDataEventArgs e)
		{
			Cbi.Globals.SynchronizeInvoke.AsyncInvoke(eventArgsHandler, new object[] { e });
		}
	
		private static void ProcessEventArgsInThreadContext(ReplayDataEventArgs eventArgs)
		{
			// Exceptions from handlers are only traced and not rethrown, so one failing handler
			// does not escape the invoke context.
			try
			{
				eventArgs.Process();
			}
			catch (Exception e)
			{
				Trace.WriteLine("Data.ReplayAdapter.ProcessEventArgsInThreadContext, exception caught: " + e.Message);
			}
		}
	

		/// <summary>
		/// The connection's timer (every 250 ms on market replay) moves its clock on at the replay
		/// speed and plays the recorded data up to it.
		/// </summary>
		private void OnTimer(object sender, TimerEventArgs e)
		{
			if (!connected || connection.timer == null)
				return;
			// The clock moves by the timer interval scaled by the replay speed: with a 250 ms
			// interval and speed 4, Now advances 1000 ms per tick; at speed 0 it does not move.
			connection.Now = connection.Now.AddMilliseconds(connection.timer.Interval * Gui.Globals.ReplayControlCenter.ReplaySpeed);
			Replay();
		}

		internal void Replay()
		{
			// At speed 0 buffers play only when ThrowPendingEvents is set; clearing it makes that
			// a single pass per request.
			if (Gui.Globals.ReplayControlCenter.ReplaySpeed == 0)
			{
				if (!Gui.Globals.ReplayControlCenter.ThrowPendingEvents)
				{
					return;
				}
				Gui.Globals.ReplayControlCenter.ThrowPendingEvents = false;
			}

			lock (this.marketDataBufs)
			{
				for (int i = 0; i < marketDataBufs.Count; i++)
				{
					// A buffer whose Replay returns false is restarted at the current clock only
					// if the clock has passed its TimeLocalMax; for example, with Now at 10:05 and
					// TimeLocalMax at 10:00 it is reset to 10:05, otherwise it is left as is.
					if (!(marketDataBufs[i] as MarketDataBuf).Replay())
					{
						if (connection.Now > (marketDataBufs[i] as MarketDataBuf).TimeLocalMax)
						{
							(marketDataBufs[i] as MarketDataBuf).Reset(connection.Now);
						}
					}
				}
			}
			lock (this.marketDepthBufs)
			{
				for (int i = 0; i < marketDepthBufs.Count; i++)
				{
					if (!(marketDepthBufs[i] as MarketDepthBuf).Replay())
					{
						if (connection.Now > (marketDepthBufs[i] as MarketDepthBuf).TimeLocalMax)
						{
							(marketDepthBufs[i] as MarketDepthBuf).Reset(connection.Now);
						}
					}
				}
			}
		}


		internal ReplayAdapter(Connection connection)
		{
			this.connection = connection;
		}


		/// <summary>
		/// Static, so handlers receive events from any replay adapter; ReplayDataEventArgs.Process
		/// invokes them.
		/// </summary>
		public static event ReplayDataEventHandler ReplayData
		{
			add	   	 	{ replayDataEventHandler += value; }
			remove		{ replayDataEventHandler -= value; }
		}


		public void Subscribe(MarketData marketData)
		{
			if (!connected) return;
			
			if (Cbi.Globals.TraceSwitch.MarketData)
			{
				Trace.WriteLine("(" + connection.Name + ") ReplayAdapter.Adapter.Subscribe.MarketData: '" + marketData.Instrument.FullName + "'");
			}

			// The buffer starts at the options' From time and is stored on the subscription so
			// Unsubscribe can find it later.
			marketData.marketDataBuf = new MarketDataBuf(marketData, (Cbi.Globals.ReplayConnection.Options as ReplayOptions).From);
			marketData.marketDataBuf.StartReplay();

			// Locked because Replay walks this list from the timer.
			lock (marketDataBufs)
			{
				marketDataBufs.Add(marketData.marketDataBuf);
			}
		}


		public void Subscribe(MarketDepth marketDepth)
		{
			if (!connected) return;
			
			if (Cbi.Globals.TraceSwitch.MarketDepth)
			{
				Trace.WriteLine("(" + connection.Name + ") ReplayAdapter.Adapter.Subscribe.MarketDepth: '" + marketDepth.Instrument.FullName + "'");
			}
			
			marketDepth.marketDepthBuf = new MarketDepthBuf(marketDepth, (Cbi.Globals.ReplayConnection.Options as ReplayOptions).From);
			marketDepth.marketDepthBuf.StartReplay();

			lock (marketDepthBufs)
			{
				marketDepthBufs.Add(marketDepth.marketDepthBuf);
			}
		}


		public void Unsubscribe(MarketData marketData)
		{
			if (!connected) return;
			
			if (Cbi.Globals.TraceSwitch.MarketData)
			{
				Trace.WriteLine("(" + connection.Name + ") ReplayAdapter.Adapter.Unsubscribe.MarketData: '" + marketData.Instrument.FullName + "'");
			}
			
			lock (marketDataBufs)
			{
				// ArrayList.Remove does nothing when the buffer is not in the list, so a duplicate
				// unsubscribe is harmless here.
				marketDataBufs.Remove(marketData.marketDataBuf);
			}
			
			marketData.marketDataBuf = null;
		}


		public void Unsubscribe(MarketDepth marketDepth)
		{
			if (!connected) return;
			
			if (Cbi.Globals.TraceSwitch.MarketDepth)
			{
				Trace.WriteLine("(" + connection.Name + ") ReplayAdapter.Adapter.Unsubscribe.MarketDepth: '" + marketDepth.Instrument.FullName + "'");
			}
			
			lock (marketDepthBufs)
			{
				marketDepthBufs.Remove(marketDepth.marketDepthBuf);
			}
			
			marketDepth.marketDepthBuf = null;
		}


		private delegate void ProcessEventArgsHandler(ReplayDataEventArgs eventArgs);
		/// <summary>
		/// Static delegate handed to AsyncInvoke, so every posted event ends in
		/// ProcessEventArgsInThreadContext.
		/// </summary>
		private static ProcessEventArgsHandler eventArgsHandler		= new ProcessEventArgsHandler(ProcessEventArgsInThreadContext);
  		internal static ReplayDataEventHandler replayDataEventHandler = null;
	}


	/// <summary>
	/// Read-only carrier for one replay notification; all values are fixed in the constructor.
	/// </summary>
	public class ReplayDataEventArgs : EventArgs
	{
		private byte[][] data;
		private DateTime date;
		private ErrorCode errorCode;
		private Instrument instrument;
		private bool l1Replay;
		private bool l2Replay;
		private string nativeError;
		private object state;


		public byte[][] Data
		{
			get { return data; }
		}


		public DateTime Date
		{
			get { return date; }
		}
		
		
		public ErrorCode Error
		{
			get { return errorCode; }
		}


		public Instrument Instrument
		{
			get { return instrument; }
		}


		public bool L1Replay
		{
			get { return l1Replay; }
		}


		public bool L2Replay
		{
			get { return l2Replay; }
		}


		public string NativeError
		{
			get { return nativeError; }
		}


		public object State
		{
			get { return state; }
		}


		protected internal void Process()
		{
			// With no subscribers the event is dropped; otherwise the args object is passed as
			// both sender and event data.
			if (ReplayAdapter.replayDataEventHandler != null)
			{
				ReplayAdapter.replayDataEventHandler(this, this);
			}
		}
		
		
		public ReplayDataEventArgs(ErrorCode errorCode, string nativeError, Instrument instrument, DateTime date, byte[][] data, bool l1Replay, bool l2Replay, object state) : base()
		{
			this.data = data;
			this.date = date;
			this.errorCode = errorCode;
			this.instrument = instrument;
			this.l1Replay = l1Replay;
			this.l2Replay = l2Replay;
			this.nativeError = nativeError;
			this.state = state;
		}
	}


	/// <summary>
	/// Holds the local-time ranges covered by recorded level 1 and level 2 data.
	/// </summary>
	internal class ReplayFile
	{
		public DateTime L1FromLocal;
		public DateTime L1ToLocal;
		public DateTime L2FromLocal;
		public DateTime L2ToLocal;

		public ReplayFile(DateTime l1FromLocal, DateTime l1ToLocal, DateTime l2FromLocal, DateTime l2ToLocal)
		{
			L1FromLocal = l1FromLocal;
			L1ToLocal = l1ToLocal;
			L2FromLocal = l2FromLocal;
			L2ToLocal = l2ToLocal;
		}
	}
}
