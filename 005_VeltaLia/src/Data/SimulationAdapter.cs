#region Using declarations
using System;
using System.Collections;
using System.Diagnostics;
using System.Timers;
using System.Windows.Forms;
using System.Xml;
using VeltaLia.Cbi;
using VeltaLia.Adapter;
#endregion

// This namespace holds all market data adapters.
namespace VeltaLia.Data
{
	/// <summary>
	/// This 'adapter' is a simulation adapter
	/// </summary>
	internal class SimulationAdapter : IAdapter, IMarketData, IMarketDepth, ISimulationAdapter
	{
		private Connection connection;
		/// <summary>
		/// This is the number of rows per side, so a full refresh inserts 10 ask and 10 bid rows.
		/// </summary>
		private int		depthRows		= 10; // 10x Ask, 10x Bid
		private bool	enabled			= true;
		private int		newsCounter		= 0;
		private Hashtable marketPrices	= new Hashtable();
		/// <summary>
		/// The seed is the current millisecond, 0..999, so runs are not reproducible.
		/// </summary>
		private Random random			= new Random(DateTime.Now.Millisecond);
		// set news timestamp to minimal value, this ensures a news item is provided during first timer call
		private DateTime timeLastNews	= VeltaLia.Cbi.Globals.MinDate;
		private System.Timers.Timer simulationTimer;
		
		#region MarketPrice
		private class MarketPrice
		{
			public MarketDataEventArgs ask;
			public MarketDataEventArgs bid;
			public double current;
			public Instrument instrument;
			public MarketData marketData;
			public MarketDepth marketDepth;
	
			public MarketPrice(Instrument instrument)
			{
				this.instrument = instrument;
			}
		}
		#endregion
		
		#region SimulationAdapter (constructor)
		internal SimulationAdapter(Connection connection)
			: base()
		{
			this.connection = connection;
		}
		#endregion
		
		#region Connect
		public void Connect()
		{
			if (Globals.TraceSwitch.Connect) Trace.WriteLine("(" + connection.Name + ") " + GetType().Name + ".Adapter.Connect: user='" + ((SimulatorOptions)connection.Options).User + "' mode=" + ((SimulatorOptions)connection.Options).Mode);

			// Currency.Unknown is used because no particular currency is set.
			connection.Currencies					= new Currency[]{ Currency.Unknown}; // no particular currency setting;
			connection.Exchanges					= (Exchange[])Enum.GetValues(typeof(Exchange));
			connection.Features						= new Feature[]{
				Feature.MarketData,
				Feature.MarketDepth,
				Feature.News,
				Feature.InstrumentLookup,
				Feature.SynchronousInstrumentLookup,
				Feature.Order,
				Feature.OrderChange
			};
			connection.MarketDataTypes				= new MarketDataType[]{ MarketDataType.Ask, MarketDataType.Bid, MarketDataType.Last};
			connection.NewsProviders				= new NewsProvider[]{ NewsProvider.Commercial, NewsProvider.Default, NewsProvider.DowJones};
			connection.InstrumentTypes				= new InstrumentType[]{ InstrumentType.Currency, InstrumentType.Future, InstrumentType.Index, InstrumentType.Option, InstrumentType.Stock};
			connection.AccountItems					= new AccountItem[]{ AccountItem.BuyingPower, AccountItem.CashValue};
			connection.Actions						= new OrderAction[]{ OrderAction.Buy, OrderAction.BuyToCover, OrderAction.Sell, OrderAction.SellShort};
			connection.MarketPositions				= new MarketPosition[]{ MarketPosition.Flat, MarketPosition.Long, MarketPosition.Short};
			connection.OrderStates					= new OrderState[]{ OrderState.Cancelled, OrderState.Filled, OrderState.Initialized, OrderState.PartFilled, OrderState.PendingChange, OrderState.PendingCancel, OrderState.PendingSubmit, OrderState.Accepted, OrderState.Rejected, OrderState.Working};
			connection.OrderTypes					= new OrderType[]{ OrderType.Market, OrderType.Limit, OrderType.Stop, OrderType.StopLimit};
			connection.TimeInForces					= new TimeInForce[]{ TimeInForce.Day, TimeInForce.Gtc, TimeInForce.Gtd};
		
			// One control center is shared by all connections. It is created on first connect, and
			// Disconnect only hides it.
			if (VeltaLia.Gui.Globals.SimulationControlCenter == null)
				VeltaLia.Gui.Globals.SimulationControlCenter = new SimulationControlCenter();
			VeltaLia.Gui.Globals.SimulationControlCenter.Show();
			
			simulationTimer = new System.Timers.Timer(SimOptions.TriggerMilliSeconds);
			// With AutoReset off the timer fires once per Start, and the handler restarts it only
			// at its end. Because of this, callbacks never overlap and each tick batch finishes
			// before the next one is scheduled.
			simulationTimer.AutoReset = false;
			simulationTimer.Start();
			simulationTimer.Elapsed += new ElapsedEventHandler(SimulationTimerElapsed);
			
			bool skipWarning = false;
			string guid = "47C765E4-5D02-4bf0-BC9B-7BDD5DC49228";
			
			try
			{
				// The warning is skipped when any child of the Message node holds this id. If the
				// node or the product section is absent, the exception is swallowed and the
				// warning shows.
				foreach (XmlNode node in Globals.ConfigFile[Globals.ProductName]["Message"])
					if (node.InnerText == guid) 
						skipWarning = true;
			}
			catch {}
	
			if (!skipWarning)
			{
				try // show warning once;
				{
					System.Windows.Forms.MessageBox.Show(
						"The Simulated Data Feed connection provides random internally generated market data and is not reflective of the actual market. This connection is ideal for training and becoming familiar with the VeltaLia application. To simulate against real-time market condition, you must connect to a supported VeltaLia broker or data feed provider.", 
						"Warning", 
						System.Windows.Forms.MessageBoxButtons.OK, 
						System.Windows.Forms.MessageBoxIcon.Warning);
					
					// The Message node is created on first use, and the id is appended so later
					// connects find it. The save is done under the config lock, and any failure
					// leaves the warning to appear again.
					if (Globals.ConfigFile[Globals.ProductName]["Message"] == null)
						Globals.ConfigFile[Globals.ProductName].AppendChild(Globals.ConfigFile.CreateElement("Message"));
					XmlElement guidItem = Globals.ConfigFile.CreateElement("Id"); 
					guidItem.InnerText = guid; 
					Globals.ConfigFile[Globals.ProductName]["Message"].AppendChild(guidItem);
					lock (Globals.ConfigFile)
						Globals.ConfigFile.Save(Core.UserDataDir + "Config.xml");
				}
				catch {}	
			}
		
			// NOTE: All this client API commands must return synchronously otherwise
			//       the Connection.Connect methods will throw a time out exception.
			//       This is just a 'anticipated' connection event, not an actual one;
			connection.ProcessEventArgs(new ConnectionStatusEventArgs(connection, ErrorCode.NoError, string.Empty, ConnectionStatus.Connected, ConnectionStatus.Connected));
		}
		#endregion

		#region Disconnect
		public void Disconnect()
		{
			if (Globals.TraceSwitch.Connect) Trace.WriteLine("(" + connection.Name + ") " + GetType().Name + ".Adapter.Disconnect");
			VeltaLia.Gui.Globals.SimulationControlCenter.Hide();
			// NOTE: All this client API commands must return synchronously otherwise
			//       the Connection.Disconnect methods will throw a time out exception.
			//       This is just a 'anticipated' connection event, not an actual one;
			connection.ProcessEventArgs(new ConnectionStatusEventArgs(connection, ErrorCode.NoError, string.Empty, ConnectionStatus.Disconnected, ConnectionStatus.Disconnected));
		}
		#endregion
		
		#region Enabled
		public bool Enabled
		{
			get { return enabled; }
			set { enabled = value; }
		}
		#endregion

		#region InstrumentLookup
		/// <summary>
		/// This method is used to request a trading engine instrument based on an instrument template. 
		/// You can use this method to return market data complementary instruments such as a spread or STD. 
		/// The result is written into the instrumentTemplate instance. 
		/// </summary>
		/// <param name="instrumentTemplate">instrument template used to retrieve an instrument from a trading engine</param>
		public void InstrumentLookup(Instrument instrumentTemplate)
		{}
		#endregion
		
		#region SimulationTimerEvent
		private void SimulationTimerElapsed(Object source, System.Timers.ElapsedEventArgs e)
		{
			if (Enabled) 
			{
				// Ticks per call are Ticks2Trigger scaled to the timer period, with at least one.
				// For example, 5 ticks at 200 ms gives 1.0, giving 1. At 100 ms the product is
				// 0.5, which Math.Max raises to 1.
				TriggerNTicks((int)Math.Max(1, (SimOptions.Ticks2Trigger)*((double)SimOptions.TriggerMilliSeconds/1000)));

				try
				{
					// timeLastNews starts at the minimum date, so the first enabled timer call
					// always posts news. After that, news is posted once more than 30 seconds have
					// passed.
					if (DateTime.Now.Subtract(timeLastNews).TotalMinutes > 0.5) // every 30 seconds
					{
						NewsEventArgs.ProcessEventArgs(new NewsEventArgs(System.Guid.NewGuid().ToString("N"), 
																	 connection.NewsProviders[newsCounter % connection.NewsProviders.Length], 
																	 DateTime.Now, 
																	 "This is a test news "+newsCounter, 
																	 "This is a test news story "+newsCounter));
						newsCounter++; 
						timeLastNews = DateTime.Now;
					}
				}catch{}
			}

			// canvas control might halt simulation timer, so we need to start it again
			if (connection.Status != ConnectionStatus.Disconnected)
				simulationTimer.Start();
		}
		#endregion

		#region Subscribe
		/// <summary>
		/// This method is used to subscribe to level I market data for a defined market data provider.
		/// </summary>
		/// <param name="marketData">an instance containing market data subscription fields</param>
		public void Subscribe(MarketData marketData)
		{
			if (Globals.TraceSwitch.MarketData) Trace.WriteLine("(" + connection.Name + ") " + GetType().Name + ".Adapter.Subscribe.MarketData: '" + marketData.Instrument.FullName + "'");

			lock (marketPrices)
			{
				MarketPrice marketPrice = (MarketPrice)marketPrices[marketData.Instrument.FullName];
	
				// An existing entry whose price is still 0 is looked up again, so setting a start
				// price and resubscribing revives it. An entry with a nonzero price keeps its
				// evolved price.
				if (marketPrice == null || marketPrice.current == 0)
				{
					if (!marketPrices.Contains(marketData.Instrument.FullName))
						marketPrices.Add(marketData.Instrument.FullName, marketPrice = new MarketPrice(marketData.Instrument));
	
					marketPrice.current = VeltaLia.Cbi.MasterInstrument.GetObject(marketData.Instrument.MasterInstrument.Name, marketData.Instrument.MasterInstrument.InstrumentType).PriceLevel;
					
					// With no start price, only an error is logged. LastClose and Opening are
					// skipped, and the entry stays at 0.
					if (marketPrice.current == 0)
						VeltaLia.Cbi.LogEventArgs.ProcessEventArgs(new LogEventArgs("There is no start price defined for the simulated data feed for instrument '" + marketData.Instrument.FullName + "'. Please go the instrument manager and set an appropriate start price.", LogLevel.Error));
				}
				
				// LastClose and Opening are both sent at the current price, which may already have
				// drifted from the configured start price.
				if (marketPrice.current != 0)
				{
					// NOTE: All this client API commands must return synchronously otherwise
					//       the Connection.Connect methods will throw a time out exception.
					marketData.Connection.ProcessEventArgs(new MarketDataEventArgs(marketData, ErrorCode.NoError, string.Empty, MarketDataType.LastClose, marketPrice.current, 0, marketData.Connection.Now));
					marketData.Connection.ProcessEventArgs(new MarketDataEventArgs(marketData, ErrorCode.NoError, string.Empty, MarketDataType.Opening, marketPrice.current, 0, marketData.Connection.Now));
				}
				
				// The subscription is attached even at price 0, so ticks flow once a price exists.
				marketPrice.marketData = marketData;
			}
		}

		/// <summary>
		/// This method is used to subscribe to level II market data for a defined market data provider.
		/// </summary>
		/// <param name="marketDepth">an instance containing market data subscription fields</param>
		public void Subscribe(MarketDepth marketDepth)
		{
			if (Globals.TraceSwitch.MarketDepth) Trace.WriteLine("(" + connection.Name + ") " + GetType().Name + ".Adapter.Subscribe.MarketDepth: '" + marketDepth.Instrument.FullName + "'");
			
			lock (marketPrices)
			{
				MarketPrice marketPrice = (MarketPrice)marketPrices[marketDepth.Instrument.FullName];
	
				if (marketPrice == null || marketPrice.current == 0)
				{
					if (!marketPrices.Contains(marketDepth.Instrument.FullName))
						marketPrices.Add(marketDepth.Instrument.FullName, marketPrice = new MarketPrice(marketDepth.Instrument));
	
					marketPrice.current = VeltaLia.Cbi.MasterInstrument.GetObject(marketDepth.Instrument.MasterInstrument.Name, marketDepth.Instrument.MasterInstrument.InstrumentType).PriceLevel;
					
					if (marketPrice.current == 0)
						VeltaLia.Cbi.LogEventArgs.ProcessEventArgs(new LogEventArgs("There is no start price defined for the simulated data feed for instrument '" + marketDepth.Instrument.FullName + "'. Please go the instrument manager and set an appropriate start price.", LogLevel.Error));
				}
				
				marketPrice.marketDepth = marketDepth;
			}
		}
		#endregion
				
		#region TriggerNTicks
		/// <summary>
		/// Any exception aborts the remaining ticks of this call silently.
		/// </summary>
		public void TriggerNTicks(int ticks)
		{
			SimulationAdapter.MarketPrice[] mps = null;
			
			try
			{ 
				lock (marketPrices)
				{
					// The prices are snapshotted under the lock so that the tick loop and event
					// dispatch run without holding it. An instrument subscribed after the copy
					// first moves on the next timer call.
					mps = new SimulationAdapter.MarketPrice[marketPrices.Count];
					
					if (marketPrices.Count > 0)
						marketPrices.Values.CopyTo(mps, 0);
				}
			}
			catch{}

			try
			{
				for (int i = 0; i < ticks; i++)
				{
					foreach (SimulationAdapter.MarketPrice mp in mps) 
					{
						double interval = 20;
						int no = random.Next(100);
		  			
						// An instrument with no start price stays at 0 and emits nothing until a
						// later subscribe finds a price.
						if (mp.current != 0)
						{
							// With interval 20 and control value v, a tick moves down when no <
							// 20*(100-v)/100 and up when no >= 100-20*v/100; otherwise the price
							// holds. For v=50 that is down for no 0..9 and up for no 90..99, so
							// 10% each way and 80% unchanged. For v=100 the down bound is 0, so
							// the price only rises, with a 20% chance per tick.
							if (no < interval * (100 - VeltaLia.Gui.Globals.SimulationControlCenter.Value) / 100.0)
								mp.current -= mp.instrument.MasterInstrument.TickSize;
							else if (no >= 100-interval*VeltaLia.Gui.Globals.SimulationControlCenter.Value/100.0)
								mp.current += mp.instrument.MasterInstrument.TickSize;

							DateTime now = connection.Now;
							
							// The ask and bid are always one tick apart, and the current price
							// sits on one side chosen by the parity of no. For an even no the ask
							// is current+tick and the bid is current; for an odd no the ask is
							// current and the bid is current-tick.
							mp.ask = new MarketDataEventArgs(mp.marketData, ErrorCode.NoError, "", MarketDataType.Ask, mp.instrument.MasterInstrument.Round2TickSize(no % 2 == 0 ? mp.current + mp.instrument.MasterInstrument.TickSize : mp.current), (random.Next(SimOptions.Options.EnforcePartialFills ? 10 : 100) + 1) * (mp.instrument.MasterInstrument.InstrumentType == InstrumentType.Stock ? 100 : mp.instrument.MasterInstrument.InstrumentType == InstrumentType.Currency ? 10000 : 1), now);
							mp.bid = new MarketDataEventArgs(mp.marketData, ErrorCode.NoError, "", MarketDataType.Bid, mp.instrument.MasterInstrument.Round2TickSize(no % 2 == 0 ? mp.current : mp.current - mp.instrument.MasterInstrument.TickSize), (random.Next(SimOptions.Options.EnforcePartialFills ? 10 : 100) + 1) * (mp.instrument.MasterInstrument.InstrumentType == InstrumentType.Stock ? 100 : mp.instrument.MasterInstrument.InstrumentType == InstrumentType.Currency ? 10000 : 1), now);
							
							if (mp.marketData != null)
							{
								// Size is (random 1..10 with partial fills enforced, else 1..100)
								// times 100 for stocks, 10000 for currencies and 1 otherwise. For
								// example, a stock without partial fills gets 100..10000.
								connection.ProcessEventArgs(new MarketDataEventArgs(mp.marketData, ErrorCode.NoError, string.Empty, MarketDataType.Last, mp.instrument.MasterInstrument.Round2TickSize(mp.current), (random.Next(SimOptions.Options.EnforcePartialFills ? 10 : 100) + 1) * (mp.instrument.MasterInstrument.InstrumentType == InstrumentType.Stock ? 100 : mp.instrument.MasterInstrument.InstrumentType == InstrumentType.Currency ? 10000 : 1), now));
								connection.ProcessEventArgs(mp.ask);
								connection.ProcessEventArgs(mp.bid);
							}

							if (mp.marketDepth != null)
							{
								// remove old rows (unlocked: each removal is applied on the UI thread,
								// which locks the rows, while this timer thread waits for it)
									while(mp.marketDepth.Ask.Count != 0)
										connection.ProcessEventArgs(new MarketDepthEventArgs(mp.marketDepth, ErrorCode.NoError, string.Empty, 0, string.Empty, Operation.Remove, MarketDataType.Ask, 0, 0, connection.Now));
			
									while(mp.marketDepth.Bid.Count != 0)
										connection.ProcessEventArgs(new MarketDepthEventArgs(mp.marketDepth, ErrorCode.NoError, string.Empty, 0, string.Empty, Operation.Remove, MarketDataType.Bid, 0, 0, connection.Now));
			
								// add new rows
								for (int j = 0; j < depthRows; j++)
								{
									connection.ProcessEventArgs(new MarketDepthEventArgs(mp.marketDepth, 
																				ErrorCode.NoError, 
																				string.Empty, 
																				j, 
																				string.Empty, 
																				Operation.Insert, 
																				MarketDataType.Ask, 
																				mp.instrument.MasterInstrument.Round2TickSize(mp.ask.Price + j * mp.marketDepth.Instrument.MasterInstrument.TickSize), 
																				(random.Next(SimOptions.Options.EnforcePartialFills ? 10 : 100) + 1) * (mp.instrument.MasterInstrument.InstrumentType == InstrumentType.Stock ? 100 : mp.instrument.MasterInstrument.InstrumentType == InstrumentType.Currency ? 10000 : 1), 
																				connection.Now));
									connection.ProcessEventArgs(new MarketDepthEventArgs(mp.marketDepth, 
																				ErrorCode.NoError, 
																				string.Empty, 
																				j, 
																				string.Empty, 
																				Operation.Insert, 
																				MarketDataType.Bid, 
																				mp.instrument.MasterInstrument.Round2TickSize(mp.bid.Price - j * mp.marketDepth.Instrument.MasterInstrument.TickSize), 
																				(random.Next(SimOptions.Options.EnforcePartialFills ? 10 : 100) + 1) * (mp.instrument.MasterInstrument.InstrumentType == InstrumentType.Stock ? 100 : mp.instrument.MasterInstrument.InstrumentType == InstrumentType.Currency ? 10000 : 1), 
																				connection.Now));
								}
							}
						}
					}
				}
			}
			catch{}
		}
		#endregion

		#region Unsubscribe
		/// <summary>
		/// This method is used to unsubscribe from level I market data for a defined market data provider.
		/// </summary>
		/// <param name="marketData">an instance containing market data subscription fields</param>
		public void Unsubscribe(MarketData marketData)
		{
			if (Globals.TraceSwitch.MarketData) Trace.WriteLine("(" + connection.Name + ") " + GetType().Name + ".Adapter.Unsubscribe.MarketData: '" + marketData.Instrument.FullName + "'");
			
			// The entry is kept and its price keeps moving, so a later subscribe resumes from that
			// price. The depth subscription, if any, is unaffected.
			if (marketPrices.Contains(marketData.Instrument.FullName))
            	((MarketPrice)marketPrices[marketData.Instrument.FullName]).marketData = null;
		}

		/// <summary>
		/// This method is used to unsubscribe from level II market data for a defined market data provider.
		/// </summary>
		/// <param name="marketDepth">an instance containing market data subscription fields</param>
		public void Unsubscribe(MarketDepth marketDepth)
		{
			if (Globals.TraceSwitch.MarketDepth) Trace.WriteLine("(" + connection.Name + ") " + GetType().Name + ".Adapter.Unsubscribe.MarketDepth: '" + marketDepth.Instrument.FullName + "'");

			if (marketPrices.Contains(marketDepth.Instrument.FullName))
				((MarketPrice)marketPrices[marketDepth.Instrument.FullName]).marketDepth = null;
		}
		#endregion
	}
}
