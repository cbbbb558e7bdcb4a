#region Using declarations
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Timers;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Db;
using VeltaLia.Gui;
using VeltaLia.Gui.Chart;
using VeltaLia.Strategy;
using Wilson.ORMapper;
#endregion

namespace VeltaLia.Cbi
{
	/// <summary>
	/// Represents an open position in a specific instrument and account.
	/// </summary>
	/// <remarks>
	/// <para><b>Do not create instances of this object yourself.  They are automatically created by VeltaLia
	/// based on user preference configurations and only one object should ever exist per instrument/account
	/// combination.</b></para>
	/// <para>This class is implemented in a thread-safe dispose pattern.</para>
	/// </remarks>
	[CLSCompliant(false)]
	public class Position : IDisposable, IPosition
	{		
		
		private Account		account						= null;
		private int			actual 						= 0;
		private double 		avgPrice					= 0;
		internal Order		closeOrder					= null;
		private Currency 	currency;
		private static int	flattenAll					= -1; // -1 == not initialized, 0 == false, 1 == true
		private Instrument	instrument					= null;
	
		internal Queue 		entryExecutions				= new Queue();
		
		private bool 	firstExecution					= true;
		private MarketPosition marketPosition 			= MarketPosition.Flat;
		private int			quantity					= 0;
		internal int		remaining					= 0;
		internal StrategyBase strategy					= null;
		private double		sumPrice					= 0;
		
		private static int	useFifo4AvgPrice 			= -1; // use FIFO to calculate average entry price
		private static int  useLastPrice4PL				= -1; // use last known price of instrument, rather than price of market price update
		private System.Timers.Timer timer				= null;
		private DateTime	timeToClose;
		private int			total						= 0;
		private static DateTime defaultTimeToClose		= Globals.MinDate;

		public Position(Account account, Instrument instrument, MarketPosition marketPosition, int quantity, Currency currency, double avgPrice)
		{
			this.account = account;
			this.avgPrice = avgPrice;
			this.currency = currency;
			this.quantity = quantity;
			this.marketPosition = marketPosition;
			this.instrument = instrument;
		}
		
		#region Properties
		/// <summary>
		/// Gets the Account of this position
		/// </summary>
		[Browsable(false)]
		[ReadOnly(true)]
		public Account Account
		{
			get { return account; }
			set { account = value; }
		}
		
		/// <summary>
		/// Gets or sets the AvgPrice of this position
		/// </summary>
		[Browsable(false)]
		[ReadOnly(true)]
		public double AvgPrice
		{
			get { return avgPrice; }
			set { avgPrice = value; }
		}
		
		/// <summary>
		/// Gets the Currency of this position
		/// </summary>
		[Browsable(false)]
		[ReadOnly(true)]
		public Currency Currency
		{
			get { return currency; }
			set { currency = value; }
		}
		
		/// <summary>
		/// Gets or sets the default time to close setting for new instances
		/// </summary>
		[Category("TimeToClose")]
		[Description("The default time of day to close positions")]
		public static DateTime DefaultTimeToClose
		{
			get
			{
				lock (typeof(Globals))
				{
					if (defaultTimeToClose == Globals.MinDate)
					{
						// Unset is marked by MinDate. When config cannot be read, today's midnight
						// is used and saved, which TimeToClose treats as no close time.
						try { defaultTimeToClose = (DateTime) new ConfigDeserializer(new string[] {"Options", "DefaultTimeToClose"}, typeof(DateTime)).Deserialize(); }
						catch 
						{
							defaultTimeToClose = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
							new ConfigSerializer(new string[] {"Options", "DefaultTimeToClose"}, defaultTimeToClose).Serialize(); 
						}
					}
					return defaultTimeToClose;
				}
			}
			set { defaultTimeToClose = value; }
		}
		
		/// <summary>
		/// Gets the first execution in currently open position
		/// </summary>
		internal Execution FirstEntry
		{
			get
			{
				// first is the first execution that established the position that has not been closed yet
				if (entryExecutions.Count != 0)
					return (Execution) entryExecutions.Peek();
				return null;
			}
		}

		/// <summary>This property determines whether or not all open orders and open positions will be included in report calculations and if
		/// flattened when TimeToClose passes or if called manually.  If false, only VeltaLia owned open orders and open positions will be included</summary>
		[Category("TimeToClose")]
		[Description("If true, include non VeltaLia owned positions and orders in flatten commands")]
		public static bool FlattenAll
		{
			get
			{
				// -1 means not yet read. The check is repeated inside the lock so config is read
				// only once. A missing or unreadable setting defaults to false and is written
				// back.
				if (flattenAll != -1)
					return flattenAll == 1;
				
				lock (typeof(Position))
				{
					if (flattenAll != -1)
						return flattenAll == 1;
				
					try { flattenAll = (bool) new ConfigDeserializer(new string[] {"Options", "FlattenAll"}, typeof(bool)).Deserialize() ? 1 : 0; }
					catch
					{
						flattenAll = 0;
						new ConfigSerializer(new string[] {"Options", "FlattenAll"}, flattenAll == 1).Serialize();
					}
					return flattenAll == 1;
				}
			}
			set { flattenAll = value ? 1 : 0; }
		}

		/// <summary>
		/// Gets the instrument of this position
		/// </summary>
		[Browsable(false)]
		[ReadOnly(true)]
		public Instrument Instrument
		{
			get { return instrument; }
			set { instrument = value; }
		}

		/// <summary>
		/// Gets the quantity of this position
		/// </summary>
		[Browsable(false)]
		[ReadOnly(true)]
		public int Quantity
		{
			get { return quantity; }
			set { quantity = value; }
		}

		/// <summary>
		/// Gets the market position of this position
		/// </summary>
		[Browsable(false)]
		[ReadOnly(true)]
		public MarketPosition MarketPosition
		{
			get { return marketPosition; }
			set { marketPosition = value; }
		}

		/// <summary>This property determines how the initial average entry price and Unrealized P&L is calculated when using a VeltaLia Strategy. 
		/// If true, position average entry price will be calculated using FIFO (first in first out) and use low commission rates. If false, position average entry price
		/// will be calculated using straight average yielding the industry standard average entry price and include industry standard commissions and fees in P&L calculations</summary>
		[Category("General")]
		[Description("If true, FIFO is used to calculate initial average price of a position. Otherwise a straight average is used.")]
		public static bool UseFifo4AvgPrice
		{
			get
			{
				if (useFifo4AvgPrice != -1)
					return useFifo4AvgPrice == 1;

				lock (typeof(Globals))
				{
					if (useFifo4AvgPrice != -1)
						return useFifo4AvgPrice == 1;
				
					try { useFifo4AvgPrice = (bool) new ConfigDeserializer(new string[] {"Options", "UseFifo4AvgPrice"}, typeof(bool)).Deserialize() ? 1 : 0; }
					catch 
					{
						useFifo4AvgPrice = 0;
						new ConfigSerializer(new string[] {"Options", "UseFifo4AvgPrice"}, useFifo4AvgPrice == 1).Serialize(); 
					}
					return useFifo4AvgPrice == 1;
				}
			}
			set { useFifo4AvgPrice = value ? 1 : 0; }
		}

		/// <summary>This property determines how the open profit is calculated: if true, Unrealized P&L profit will be based on the last price of the instrument,
		/// else it will take the price from the market update that triggered the Unrealized P&L event</summary>
		[Category("General")]
		[Description("If true, use last price of instrument for Unrealized P&L calculation")]
		public static bool UseLastPrice4PL
		{
			get
			{
				if (useLastPrice4PL != -1)
					return useLastPrice4PL == 1;

				lock (typeof(Globals))
				{
					if (useLastPrice4PL != -1)
						return useLastPrice4PL == 1;

					try { useLastPrice4PL = (bool) new ConfigDeserializer(new string[] {"Options", "UseLastPrice4PL"}, typeof(bool)).Deserialize() ? 1 : 0; }
					catch 
					{
						// Unlike the other options, a missing setting defaults to true.
						useLastPrice4PL = 1;
						new ConfigSerializer(new string[] {"Options", "UseLastPrice4PL"}, useLastPrice4PL == 1).Serialize(); 
					}
					return useLastPrice4PL == 1;
				}
			}
			set { useLastPrice4PL = value ? 1 : 0; }
		}

		/// <summary>
		/// Gets or sets the TimeToClose value of this position
		/// </summary>
		[Category("TimeToClose")]
		[Description("The time of day to close this position")]
		public DateTime TimeToClose
		{
			get { return timeToClose; }
			set
			{
				// Only the time of day is kept. A time already passed today moves to tomorrow, so
				// the timer never gets a negative interval.
				value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, value.Hour, value.Minute, value.Second);
				
				if (value < DateTime.Now) value = value.AddDays(1);
				
				timeToClose = value;
				
				lock (this)
				{
					if (timer != null)
					{
						timer.Stop();
						timer = null;
					}
					
					// Midnight means no time to close: any old timer is stopped and no new one is
					// started.
					if (timeToClose.Hour == 0 && timeToClose.Minute == 0 && timeToClose.Second == 0) return;
					
					timer = new System.Timers.Timer(timeToClose.Subtract(DateTime.Now).TotalMilliseconds);
					// Fires once; the next close needs TimeToClose to be set again.
					timer.AutoReset = false;
					timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
					timer.Start();
				}
			}
		}

		#endregion
		
		#region Methods
		/// <summary>
		/// Adds execution to position
		/// </summary>
		/// <param name="execution">Execution to add</param>
		/// <remarks>This method is not part of the public API</remarks>
		internal void AddExecution(Execution execution)
		{
			AddExecution(execution, null, false);
		}
		
		/// <summary>
		/// Adds execution to position
		/// </summary>
		/// <param name="execution">Execution to add</param>
		/// <param name="setExitEntry">Set execution's Exit and Entry flags</param>
		/// <remarks>This method is not part of the public API</remarks>
		internal void AddExecution(Execution execution, SystemPerformance performance, bool setExitEntry)
		{
			// Only on the first fill: if the quantity loaded at construction does not match the
			// queued entries, the position is reset and one generated entry is added so later
			// exits have something to match.
			if ( firstExecution )
			{
				firstExecution = false;
				// This is a new position BUT it isn't flat.  Synchronize system.
				if ( Quantity > 0 )
				{
					int size = 0;
					foreach ( Execution e in entryExecutions )
						size += e.Quantity;
					if ( size != Quantity )
					{
						// Create a fake execution for this position that will match the current size/direction in our NT system.
						Execution exec = new Execution(Guid.NewGuid().ToString("N"), Account, Instrument, execution.Exchange, execution.Time.AddTicks(-1), MarketPosition, "Generated", Quantity, AvgPrice);
						// Clear this position
						AvgPrice = 0;
						Quantity = 0;
						this.MarketPosition = MarketPosition.Flat;
						actual = 0;
						sumPrice = 0;
						total = 0;
						entryExecutions.Clear();
						AddExecution(exec);
					}
				}
			}
			
			// Only executions that open or add to the position are queued as entries; exits are
			// matched against this queue in HandleExitExecution.
			if ( marketPosition == MarketPosition.Flat || marketPosition == execution.MarketPosition )
			{
				// remaining always tracks the unmatched quantity of the entry at the head of the
				// queue, so it is reset when this execution becomes the head.
				if ( entryExecutions.Count == 0 ) remaining = execution.Quantity;
				entryExecutions.Enqueue(execution);
			}
			
			if ( actual == 0 )
			{
				// flat -> long/short

				// algo position is flat 
				//   first execution
				//     if we are selling we are now short        -> take this execution
				//     if we are buying we are now long          -> take this execution
				//   not first execution
				//     data window (market data) is lagging a bit, ignore this execution       

				if ( execution.MarketPosition == MarketPosition.Long )
				{
					total			+= execution.Quantity;
					sumPrice		+= execution.Quantity * execution.Price;
					actual			+= execution.Quantity;
				}
				else
				{
					total			+= execution.Quantity;
					sumPrice		+= execution.Quantity * execution.Price;
					actual			-= execution.Quantity;
				}

				if ( setExitEntry )
				{
					execution.Entry	= true;
					execution.Exit	= false;
				}
			}
			else if ( actual > 0 )
			{ 
				// long -> flat/long/short

				//   algo position is long
				//     we sell the quantity we are long  -> close this position
				//     we sell more than we are long     -> close this position, we are now short
				//     we sell less than we are long     -> partial close of our position
				//     we buy more                       -> increase position
				//     we buy less                       -> partial close of our position
				//       data window (market data) is lagging a bit, ignore this execution
	
				if ( execution.MarketPosition == MarketPosition.Long )
				{
					total			+= execution.Quantity;
					sumPrice		+= execution.Quantity * execution.Price;
					actual			+= execution.Quantity;
	
					if ( setExitEntry )
					{
						execution.Entry	= true;
						execution.Exit	= false;
					}
				}	
				else if ( actual == execution.Quantity )
				{
					// the exit quantity is closing our entire position
					HandleExitExecution(execution, performance);
					closeOrder					= null;
					actual						= 0;
					sumPrice					= 0;
					total						= 0;

					if ( setExitEntry )
					{
						execution.Entry	= false;
						execution.Exit	= true;
					}
				}
				else if ( actual > execution.Quantity )
				{
					// the exit quantity is closing our position partially
					HandleExitExecution(execution, performance);
					actual						-= execution.Quantity;

					if ( setExitEntry )
					{
						execution.Entry	= false;
						execution.Exit	= true;
					}
				}
				else
				{
					// the exit quantity is closing our position and reversing it
					HandleExitExecution(execution, performance);
					closeOrder					= null;
					// Reversal: the part of the sell beyond the long size opens a short at the
					// execution price. Example: long 3, sell 5 gives total 2, sumPrice 2 * price,
					// actual -2.
					total						= execution.Quantity - actual;
					sumPrice					= total * execution.Price;
					actual						= -total;

					if ( setExitEntry )
					{
						execution.Entry	= true;
						execution.Exit	= true;
					}
				}
			}
			else
			{
				// short -> flat/short/long

				//   algo position is short
				//     we buy the quantity we are short  -> close this position
				//     we buy more than we are short     -> close this position, we are now long
				//     we buy less than we are short     -> partial close of our position
				//     we sell more                      -> increase position
				//     we sell less                      -> partial close of our position
				//       data window (market data) is lagging a bit, ignore this execution

				if ( execution.MarketPosition == MarketPosition.Short )
				{
					total		+= execution.Quantity;
					sumPrice	+= execution.Quantity * execution.Price;
					actual		-= execution.Quantity;

					if ( setExitEntry )
					{
						execution.Entry	= true;
						execution.Exit	= false;
					}
				}	
				else if ( -actual == execution.Quantity )
				{
					// the exit quantity is closing our entire position
					HandleExitExecution(execution, performance);
					closeOrder					= null;
					actual						= 0;
					sumPrice					= 0;
					total						= 0;

					if ( setExitEntry )
					{
						execution.Entry	= false;
						execution.Exit	= true;
					}
				}
				else if ( -actual > execution.Quantity )
				{
					// the exit quantity is closing our position partially
					HandleExitExecution(execution, performance);
					actual						+= execution.Quantity;

					if ( setExitEntry )
					{
						execution.Entry	= false;
						execution.Exit	= true;
					}
				}
				else
				{
					// the exit quantity is closing our position and reversing it
					HandleExitExecution(execution, performance);
					closeOrder					= null;
					// Reversal from short: with actual -3 and a buy of 5, total is 5 - 3 = 2 and
					// the new long starts at the execution price.
					total						= execution.Quantity - -actual;
					sumPrice					= total * execution.Price;
					actual						= total;

					if ( setExitEntry )
					{
						execution.Entry	= true;
						execution.Exit	= true;
					}
				}
			}
			
			// Average price is derived from the running sums, not from the last fill. Example:
			// buys 2 at 100 and 1 at 103 give 303 / 3 = 101. A flat position gives 0 rather than
			// dividing by zero.
			avgPrice		= total == 0 ? 0 : sumPrice / total;
			marketPosition	= actual > 0 ? MarketPosition.Long : (actual < 0 ? MarketPosition.Short : MarketPosition.Flat);
			quantity		= Math.Abs(actual);

			if ( setExitEntry )
				execution.Position = actual;
		}

		/// <summary>
		/// Sets all open stop orders to the average fill price.  Stop orders will only be moved in the profitable direction if and only if the original stop price is in a position where it could be in a losing trade.
		/// </summary>
		public void Breakeven()
		{
			OrderCollection stopOrders = new OrderCollection();

            lock (Account.Orders)
				foreach (Order order in Account.Orders)
					if (!order.TerminatedState && order.Instrument.IsEqual(Instrument))
						if (order.OrderType == OrderType.Stop || order.OrderType == OrderType.StopLimit || AtmStrategy.IsSimStop(order))
							if ((MarketPosition == MarketPosition.Long && (order.OrderAction == OrderAction.Sell || order.OrderAction == OrderAction.SellShort))
							|| (MarketPosition == MarketPosition.Short && (order.OrderAction == OrderAction.Buy || order.OrderAction == OrderAction.BuyToCover)))
							{
								stopOrders.Add(order);
							}
			
			if (stopOrders.Count > 0)
			{
				double offset;
				foreach (Order stopOrder in stopOrders)
					if (MarketPosition == MarketPosition.Long ? stopOrder.StopPrice < AvgPrice : stopOrder.StopPrice > AvgPrice)
					{
						// Keep the stop-limit spread. Example: stop 99, limit 98.5, average 100
						// gives a new stop of 100 and a new limit of 99.5. Plain stops have no
						// limit and keep none.
						offset			= stopOrder.limitPrice - stopOrder.stopPrice;
						stopOrder.StopPrice = AvgPrice;
						if (stopOrder.limitPrice > 0)
							stopOrder.limitPrice = stopOrder.stopPrice + offset;
						stopOrder.Change();
					}
			}
		}

		/// <summary>
		/// Closes a position using a market order.  All working close orders will be cancelled.
		/// </summary>
		public void Close()
		{
			Close("Close");			
		}

		/// <summary>
		/// Creates and executes an exit order based on the position MarketPosition and Filled quantity
		/// </summary>
		internal void Close(string signalName)
		{
			if (Quantity == 0)
				return;

			if (strategy != null)
			{
				// If a live exit-on-close order is already working for this instrument, the
				// position is left to it and no second exit is placed.
				if (!strategy.Historical)
					lock (strategy.Orders)
						foreach (Order order in strategy.Orders)
							if (	AtmStrategy.IsExitOnClose(order)
								&&	Instrument.Equals(order.Instrument)
								&&	!order.TerminatedState)
								return;

				for (int i = 0; i < strategy.Positions.Length; ++i)
					if (strategy.Positions[i] == this && strategy.Positions[i].MarketPosition != MarketPosition.Flat)
					{
						Order order				= strategy.PlaceOrder(i, false, MarketPosition == MarketPosition.Long ? OrderAction.Sell : OrderAction.BuyToCover, OrderType.Market, Quantity, 0, 0, signalName, String.Empty, String.Empty, false).Order;
						order.LegacyName	= order.Name;
					}
								
				return;
			}

			Trace.Assert(Array.IndexOf(Account.Connection.OrderTypes, OrderType.Market) >= 0, "Cbi.Position.Close1");
			Trace.Assert(Array.IndexOf(Account.Connection.Actions, OrderAction.Buy) >= 0, "Cbi.Position.Close2");
			Trace.Assert(Array.IndexOf(Account.Connection.Actions, OrderAction.Sell) >= 0, "Cbi.Position.Close3");
			Trace.Assert(MarketPosition == MarketPosition.Long || MarketPosition == MarketPosition.Short, "Cbi.Position.Close4");

			foreach(StrategyBase sb in (StrategyCollection) Account.Strategies.Clone())
				if (sb.Instrument.IsEqual(Instrument) && sb.TopLevel)
				{
					if (sb.IsNinjaScript)
						LogEventArgs.ProcessEventArgs(new LogEventArgs("Disabled strategy='" + sb.Name + "/" + sb.Id + "'", LogLevel.Information, LogCategory.Strategy));
					sb.Disable();
				}
			
			VeltaLia.Data.MarketDataEventArgs bidAsk = null;
			
			// The first two tests together cover every type except Currency, so bid/ask is looked
			// up for all non-currency instruments and for currency on other providers.
			if (Instrument.MasterInstrument.InstrumentType == InstrumentType.Stock || Instrument.MasterInstrument.InstrumentType != InstrumentType.Currency
				|| (Account.Connection.Options.Provider != Provider.Gain && Account.Connection.Options.Provider != Provider.Provider6 && Account.Connection.Options.Provider != Provider.Provider10 && Account.Connection.Options.Provider != Provider.Provider21))
			{
				lock(Globals.Connections)
					foreach (Connection connection in Globals.Connections)
						if (Array.IndexOf(connection.Features, Feature.MarketData) >= 0 && Array.IndexOf(connection.InstrumentTypes, Instrument.MasterInstrument.InstrumentType) >= 0 && connection.Status == ConnectionStatus.Connected)
						{
							bidAsk = MarketPosition == MarketPosition.Long ? connection.MarketDataStreams[Instrument].Bid : connection.MarketDataStreams[Instrument].Ask;
							break;
						}
			}
			
			int		totalSize		= 0;
			// Without a bid or ask from a connected market data feed, the close is made with a
			// market order; otherwise target orders are repriced to close it.
			bool	closeWithMarket	= bidAsk == null;
			ArrayList cancelOcos	= new ArrayList();

			if (Globals.TraceSwitch.Order)
				Trace.WriteLine("(" + Account.Connection.Name + ") Cbi.Position.Close0: closeWithMarket=" + closeWithMarket + " quantity=" + Quantity + " " + (bidAsk == null ? "(null)" : bidAsk.ToString()));

			// count working close orders and cancel the orders that would get in the way of closing this position
			lock (Account.Orders)
				foreach (Order order in Account.Orders)
					if (order.Instrument.IsEqual(Instrument) && !order.TerminatedState)
					{
						if (closeWithMarket)
						{
							if (AtmStrategy.IsClose(order))
							{
								totalSize += order.Quantity - order.Filled;
								if (Globals.TraceSwitch.Order)
									Trace.WriteLine("(" + Account.Connection.Name + ") Cbi.Position.Close1: totalSize=" + totalSize + " " + order.ToString());
							}
							else
							{
								order.Oco = string.Empty;
								if (Globals.TraceSwitch.Order)
									Trace.WriteLine("(" + Account.Connection.Name + ") Cbi.Position.Close2: cancel order: " + order.ToString());
								order.Cancel();
							}
						}
						else if (!AtmStrategy.IsStop(order) && !AtmStrategy.IsSimStop(order))
						{
							if (!AtmStrategy.IsTarget(order) && !AtmStrategy.IsClose(order))
							{
								if (Globals.TraceSwitch.Order)
									Trace.WriteLine("(" + Account.Connection.Name + ") Cbi.Position.Close5: cancel order: " + order.ToString());

								if (order.Oco.Length > 0 && Array.IndexOf(Account.Connection.Features, Feature.NativeOcoOrders) >= 0)
								{
									if (!cancelOcos.Contains(order.Oco))
									{
										cancelOcos.Add(order.Oco);
										order.Cancel();
									}
								}
								else
									order.Cancel();
							}
						}
						else
						{
							// stop orders that are in an OCO group which can't be handled natively
							if (order.Oco.Length > 0 && (Array.IndexOf(Account.Connection.Features, Feature.NativeOcoOrders) < 0 || order.SubmitIfTouched))
							{
								order.Oco = string.Empty;
								if (Globals.TraceSwitch.Order)
									Trace.WriteLine("(" + Account.Connection.Name + ") Cbi.Position.Close3: cancel order: " + order.ToString());
								order.Cancel();
								continue;
							}

							if (order.Oco.Length == 0)
							{
								if (Globals.TraceSwitch.Order)
									Trace.WriteLine("(" + Account.Connection.Name + ") Cbi.Position.Close4: cancel order: " + order.ToString());
								order.Cancel();
							}
						}
					}

			if (!closeWithMarket)
			{
				if (Globals.TraceSwitch.Order)
					Trace.WriteLine("(" + Account.Connection.Name + ") Cbi.Position.Close6: closeWithMarket");

				double pipFactor = 1;
				if (Instrument.MasterInstrument.InstrumentType == InstrumentType.Currency && MasterInstrument.SubPipSupport == SubPipSupport.TenthPip)
					pipFactor = 10;
				else if (Instrument.MasterInstrument.InstrumentType == InstrumentType.Currency && MasterInstrument.SubPipSupport == SubPipSupport.HalfPip)
					pipFactor = 2;

				// aggressive limit price 15 ticks through the market
				double limitPrice = bidAsk.Price + Instrument.MasterInstrument.TickSize * pipFactor * (MarketPosition == MarketPosition.Long ? -15 : 15);

				lock (Account.Orders)
					foreach (Order order in Account.Orders)
						if (order.Instrument.IsEqual(Instrument) && !order.TerminatedState)
						{
							if (AtmStrategy.IsTarget(order)
								&& (order.OrderAction == (MarketPosition == MarketPosition.Long ? OrderAction.Sell : OrderAction.Buy)
									|| order.OrderAction == (MarketPosition == MarketPosition.Long ? OrderAction.SellShort : OrderAction.BuyToCover)))
							{
								// A target is repriced only if it has been submitted and its
								// unfilled part still fits within the position; otherwise it is
								// cancelled so the close does not overshoot.
								if (order.OrderState != OrderState.Initialized && order.Quantity - order.Filled + totalSize <= Quantity)
								{
									totalSize += order.Quantity - order.Filled;
									if (Globals.TraceSwitch.Order)
										Trace.WriteLine("(" + Account.Connection.Name + ") Cbi.Position.Close7: totalSize=" + totalSize + " " + order.ToString());
									order.LimitPrice = limitPrice;
									order.Change();
									continue;
								}

								if (Globals.TraceSwitch.Order)
									Trace.WriteLine("(" + Account.Connection.Name + ") Cbi.Position.Close8: cancel order: " + order.ToString());
								order.Cancel();
								continue;
							}

							if (AtmStrategy.IsTarget(order) && order.OrderAction == (MarketPosition == MarketPosition.Long ? OrderAction.Buy : OrderAction.Sell))
							{
								if (Globals.TraceSwitch.Order)
									Trace.WriteLine("(" + Account.Connection.Name + ") Cbi.Position.Close9: cancel order: " + order.ToString());
								order.Cancel();
								continue;
							}

							if (AtmStrategy.IsClose(order)
								&& (order.OrderAction == (MarketPosition == MarketPosition.Long ? OrderAction.Sell : OrderAction.Buy)
									|| order.OrderAction == (MarketPosition == MarketPosition.Long ? OrderAction.SellShort : OrderAction.BuyToCover)))
							{
								totalSize += order.Quantity - order.Filled;
								if (Globals.TraceSwitch.Order)
									Trace.WriteLine("(" + Account.Connection.Name + ") Cbi.Position.Close10: totalSize=" + totalSize + " " + order.ToString());
							}
						}
			}

			if (Globals.TraceSwitch.Order)
				Trace.WriteLine("(" + Account.Connection.Name + ") Cbi.Position.Close11: totalSize=" + totalSize + " quantity=" + Quantity);

			// only if we are still missing contracts to close the position
			if (totalSize < Quantity)
			{
				// No extra order while a live close order exists, so repeated calls do not send
				// duplicate exits.
				lock (Account.Orders)
					foreach (Order order in Account.Orders)
						if (AtmStrategy.IsClose(order) && Instrument.Equals(order.Instrument) && !order.TerminatedState)
						{
							if (Globals.TraceSwitch.Order)
								Trace.WriteLine("(" + Account.Connection.Name + ") Cbi.Position.Close12: " + order.ToString());
							return;
						}

				TimeInForce tif = Array.IndexOf(Account.Connection.TimeInForces, TimeInForce.Day) >= 0 ? TimeInForce.Day : TimeInForce.Gtc;
				if (Account.Connection.Options.Provider == Provider.MBTrading && Instrument.MasterInstrument.InstrumentType == InstrumentType.Currency)
					tif = TimeInForce.Gtc;

				Order exitOrder = Account.CreateOrder(Instrument, MarketPosition == MarketPosition.Long ? OrderAction.Sell : OrderAction.Buy, OrderType.Market, tif, Quantity - totalSize, 0, 0, string.Empty, signalName, OrderEntry.Manual);
				exitOrder.LegacyName = exitOrder.Name;
				exitOrder.Submit();
			}
		}
		
		/// <summary>
		/// Writes a position to the database if it does not already exist
		/// </summary>
		/// <returns>The Execution class that was written to the database, or null if no object was added</returns>
		public Execution DBSync()
		{
			SelectProcedure qry = new SelectProcedure(typeof(Execution), "select nt_execution.executionid from nt_execution, nt_instrument, nt_masterinstrument, nt_account where nt_execution.instrument = nt_instrument.id and nt_execution.account = nt_account.id and nt_account.name = @account and nt_instrument.masterinstrument = nt_masterinstrument.id and nt_masterinstrument.name = @name and nt_masterinstrument.type = " + (int) Instrument.MasterInstrument.InstrumentType + " and nt_instrument.optionright = " + (int) Instrument.Right + " and nt_instrument.strikeprice = @strikeprice and nt_instrument.expiry = @expiry");
			qry.AddParameter("@account", Account.Name);
			qry.AddParameter("@name", Instrument.MasterInstrument.Name);
			qry.AddParameter("@expiry", Instrument.Expiry);
			qry.AddParameter("@strikeprice", Instrument.StrikePrice);
		
			// Any existing execution for this account and instrument means the position is already
			// stored, so nothing is written.
			if (VeltaLia.Db.Globals.Engine.GetDataSet(qry).Tables[0].Rows.Count > 0)
					return null;
			
			// otherwise we need to add the position to database
			Execution execution			= new Execution(Guid.NewGuid().ToString("N"), Account, Instrument, Instrument.Exchange, Account.Connection.Now, MarketPosition, "NT injected", Quantity, AvgPrice);
			execution.Entry				= true;
			execution.Position			= Quantity * (MarketPosition == MarketPosition.Long ? 1 : -1);
			
			lock (VeltaLia.Db.Globals.Engine)
			{
				VeltaLia.Db.Globals.Engine.StartTracking(execution, InitialState.Inserted);
				VeltaLia.Db.Globals.Engine.PersistChanges(execution);
			}
			return execution;
		}

		/// <summary>
		/// Matches an exit execution against the open entry executions (FIFO), records trades and updates the remaining quantities
		/// </summary>
		/// <param name="execution">The exit execution</param>
		/// <param name="performance">The performance to record trades to, or null</param>
		private void HandleExitExecution(Execution execution, SystemPerformance performance)
		{
			int exitQuantity = execution.Quantity;
			while (exitQuantity > 0)
			{
				// Entries are matched oldest first. Each branch records a trade for the matched
				// part and, with FIFO averaging, takes the entry's price out of the running sums
				// so the average follows the entries still open.
				if (remaining == exitQuantity)
				{
					// the exit closes the first entry exactly
					if (performance != null)
						performance.Add(performance.PoolGetTrade(FirstEntry, execution, exitQuantity, performance.IncludeCommission));

					if (UseFifo4AvgPrice)
					{
						sumPrice	-= FirstEntry.Price * exitQuantity;
						total		-= exitQuantity;
					}

					RemoveFirstExecution(execution);

					// Quantity is the size before this fill, so an exit larger than it reverses
					// the position. The exit execution then becomes the first entry of the new
					// side, holding only the excess.
					if (exitQuantity > Quantity)
					{
						entryExecutions.Enqueue(execution);
						remaining = exitQuantity - Quantity;
						return;
					}

					// Move on to the next queued entry, or 0 when the queue is now empty.
					remaining = FirstEntry != null ? FirstEntry.Quantity : 0;
					return;
				}

				if (remaining > exitQuantity)
				{
					// the exit closes the first entry partially
					if (performance != null)
						performance.Add(performance.PoolGetTrade(FirstEntry, execution, exitQuantity, performance.IncludeCommission));

					if (UseFifo4AvgPrice)
					{
						sumPrice	-= FirstEntry.Price * exitQuantity;
						total		-= exitQuantity;
					}

					remaining -= exitQuantity;
					return;
				}

				// the exit closes the first entry and continues with the next one
				if (performance != null)
					performance.Add(performance.PoolGetTrade(FirstEntry, execution, remaining, performance.IncludeCommission));

				if (UseFifo4AvgPrice)
				{
					sumPrice	-= FirstEntry.Price * remaining;
					total		-= remaining;
				}

				exitQuantity -= remaining;
				RemoveFirstExecution(execution);

				// With no entries left, the leftover quantity opens the opposite side and the exit
				// execution is queued as its entry.
				if (entryExecutions.Count == 0)
				{
					// the rest of the exit opens a position in the opposite direction
					entryExecutions.Enqueue(execution);
					remaining = exitQuantity;
					return;
				}

				remaining = FirstEntry.Quantity;
			}
		}

		/// <summary>
		/// Remove exit order(s) for first matched entry.
		/// </summary>
		/// <param name="exitExecution">The exit order execution to remove</param>
		private void RemoveFirstExecution(Execution exitExecution)
		{
			if ( entryExecutions.Count == 0 )
				return;
			
			Execution entryExecution	= (Execution) entryExecutions.Dequeue();
			Order exitOrder				= null;
			
			// The entry is dequeued before this check, so without a strategy the queue still
			// advances and only the exit order handling is skipped.
			if (strategy == null)
				return;	
	
			// Exit orders for an entry form a singly linked list through _exitOrder; find the one
			// that produced this exit fill.
			for (Order order = entryExecution._exitOrder; order != null; order = order._exitOrder)
				if (order.OrderId == exitExecution.OrderId)
				{
					exitOrder = order;
					break;
				}
			
			ArrayList maintainOrders = null;
			
			// Cancel/Change pending exit orders
			for (Order order = entryExecution._exitOrder; order != null; order = order._exitOrder)
			{
				if (order.TerminatedState || order.OrderState == OrderState.PendingCancel)
					continue;
				
				// Exit orders other than the filled one and the close order are cancelled or
				// resized; the filled one and the close order are kept as they are.
				if (order.OrderId != exitExecution.OrderId && order != closeOrder)
				{
					// with native OCO handling the broker takes care of the other orders of an OCO group that already has a terminated order
					if (!strategy.Historical && Array.IndexOf(strategy.Account.Connection.Features, Feature.NativeOcoOrders) >= 0 && strategy.Account.Mode != Mode.Simulation && order.Oco.Length > 0)
					{
						bool alreadyProcessed = false;
						for (Order ocoOrder = entryExecution._exitOrder; ocoOrder != null; ocoOrder = ocoOrder._exitOrder)
							if (ocoOrder.Oco == order.Oco && !ocoOrder.Equals(order) && ocoOrder.TerminatedState)
							{
								alreadyProcessed = true;
								break;
							}
						if (alreadyProcessed)
							continue;
					}
					
					#region Cancel
					if (strategy.Historical)
					{
						if (strategy.TraceOrders)
							strategy.OnOrderTrace(strategy.GetTraceTime(strategy.BarsInProgress), "Cancelled pending exit order, since associated position is closed: " + order);
						
						strategy.CancelOrderNow(order);
					}
					#endregion
					#region Update
					else
					{
						// maxQuantitySeen below zero means not yet computed; it is filled in once
						// from the largest quantity seen in an error-free Accepted or Working
						// status and then kept.
						if (exitOrder != null && exitOrder.maxQuantitySeen < 0)
							lock (exitOrder.History)
								foreach (OrderStatusEventArgs status in exitOrder.History)
									if (status.Error == ErrorCode.NoError && (status.OrderState == OrderState.Accepted || status.OrderState == OrderState.Working))
										exitOrder.maxQuantitySeen = Math.Max(exitOrder.maxQuantitySeen, status.Quantity);

						if (order.maxQuantitySeen < 0)
							lock (order.History)
								foreach (OrderStatusEventArgs status in order.History)
									if (status.Error == ErrorCode.NoError && (status.OrderState == OrderState.Accepted || status.OrderState == OrderState.Working))
										order.maxQuantitySeen = Math.Max(order.maxQuantitySeen, status.Quantity);

						// scale the exit order to the part of the exit order that is still unfilled
						int newQuantity = exitOrder == null ? 0 : (int) Math.Max(0, (double) order.maxQuantitySeen * (exitOrder.maxQuantitySeen - exitOrder.Filled) / exitOrder.maxQuantitySeen);

						if (newQuantity == 0)
						{
							if (!order.TerminatedState && order.OrderState != OrderState.PendingCancel)
							{
								// An order in the same OCO group as the filled exit order is left
								// alone, since the group is handled as a whole.
								if (exitOrder != null && exitOrder.Oco.Length > 0 && exitOrder.Oco == order.Oco)
								{
									if (Globals.TraceSwitch.Order)
										Trace.WriteLine("Cbi.Position.RemoveFirstExecution: don't cancel, since OCO: " + order.ToString());
								}
								else
								{
									if (Globals.TraceSwitch.Order)
										Trace.WriteLine("Cbi.Position.RemoveFirstExecution: cancel order: " + order.ToString());

									if (strategy.TraceOrders)
										strategy.OnOrderTrace(strategy.GetTraceTime(strategy.BarsInProgress), "Cancelled pending exit order, since associated position is closed: " + order);

									strategy.CancelOrderNow(order);
								}
							}
						}
						else
						{
							if (newQuantity != order.quantityNew)
							{
								if (exitOrder != null && exitOrder.Oco.Length > 0 && exitOrder.Oco == order.Oco)
								{
									if (Globals.TraceSwitch.Order)
										Trace.WriteLine("Cbi.Position.RemoveFirstExecution: don't change, since OCO: " + order.ToString());
								}
								else
								{
									if (Globals.TraceSwitch.Order)
										Trace.WriteLine("Cbi.Position.RemoveFirstExecution: change order: oldQty=" + order.quantityNew + " " + order.ToString());

									if (strategy.TraceOrders)
										strategy.OnOrderTrace(strategy.GetTraceTime(strategy.BarsInProgress), "Amended pending exit order, since associated position is closed: " + order);

									order.Quantity = newQuantity;
									strategy.ChangeOrderNow(order);
								}
							}

							if (maintainOrders == null)
								maintainOrders = new ArrayList();

							maintainOrders.Add(order);
						}
					}
					#endregion
				}
				#region Maintain orders
				else
				{
					if (maintainOrders == null)
						maintainOrders = new ArrayList();
					
					maintainOrders.Add(order);
				}
				#endregion
			}

			// Keep orders that were not cancelled or filled
			if (maintainOrders != null)
			{
				foreach (Order order in maintainOrders)
				{
					if (!strategy.Historical && Globals.TraceSwitch.Order)
						Trace.WriteLine("Cbi.Position.RemoveFirstExecution: maintain exit order: " + order.ToString());

					// Surviving exit orders are moved to the first remaining entry whose name
					// matches their FromEntrySignal, or to the first entry at all when
					// FromEntrySignal is empty. They are pushed on the front of that entry's list.
					foreach (Execution remainingEntryExecution in entryExecutions)
						if (order.FromEntrySignal.Length == 0 || order.FromEntrySignal == remainingEntryExecution.Name)
						{
							order._exitOrder			= remainingEntryExecution._exitOrder;
							remainingEntryExecution._exitOrder	= order;
							break;
						}
				}
			}
			
			// notify strategies that closing entry signal was filled off (they can generate new exit signals) 	
			strategy.ClearEntrySignal(entryExecution);
		}

		private void timer_Elapsed(object sender, ElapsedEventArgs e)
		{
			LogEventArgs.ProcessEventArgs(new LogEventArgs("Position '" + Instrument.ToString() + "': Close triggered at " + DateTime.Now.ToString(Globals.CurrentCulture.DateTimeFormat.ShortDatePattern + " " + Globals.CurrentCulture.DateTimeFormat.LongTimePattern)));
			// Close is run through SynchronizeInvoke because the timer fires on a worker thread.
			Globals.SynchronizeInvoke.Invoke(new MethodInvoker(Close), null);
			
			if (timer != null) timer.Stop();
		}
		
		/// <summary>
		/// Calculates the unrealized P&L for this position
		/// </summary>
		/// <param name="marketPrice">The price of the instrument to calculate against</param>
		/// <param name="unit">The unit the position is reported in</param>
		/// <returns>double, representing the unrealized amount in the specified units</returns>
		public double GetProfitLoss(double marketPrice, PerformanceUnit unit)
		{
			if (Quantity == 0)
				return 0;
			
			double multiplier = 1;
			
			if (Instrument.MasterInstrument.InstrumentType == InstrumentType.Currency && !Instrument.MasterInstrument.IsCfd)
			{
				if (Account.Connection != null && Account.Connection.Options.Provider == Provider.Gain)
					multiplier = ((GainOptions) account.Connection.Options).LotSize / Instrument.MasterInstrument.PointValue;
				else
					multiplier			= MasterInstrument.SubPipSupport == SubPipSupport.TenthPip ? Instrument.MasterInstrument.TickSize : (MasterInstrument.SubPipSupport == SubPipSupport.HalfPip ? Instrument.MasterInstrument.TickSize / 5 : Instrument.MasterInstrument.TickSize / 10);
			}

			double commission	= Instrument.MasterInstrument.GetCommission(Quantity , (Account.Connection != null) ? Account.Connection.Options.Provider : Provider.Unknown);
			double cRate		= Connection.GetConversionRate(Instrument, MarketPosition == MarketPosition.Long ? MarketDataType.Bid : MarketDataType.Ask);

			// Profit per unit of price: sign flips for shorts, and commission is turned into
			// points by dividing by quantity, point value, conversion rate and multiplier.
			// Example: long 2 at 100.0, market 101.5, point value 50, rate 1, multiplier 1,
			// commission 10 gives 1.5 - 10/100 = 1.4 points, and Currency returns 1.4 * 2 * 50 =
			// 140.
			double pl = ((MarketPosition == MarketPosition.Long ? 1 : -1) * (marketPrice - AvgPrice) - (Commission.ApplyCommissionToProfitLoss ? commission / (Quantity * Instrument.MasterInstrument.PointValue * cRate * multiplier) : 0));
			
			switch (unit)
			{
				case PerformanceUnit.Currency:	return cRate * multiplier * pl * Quantity * Instrument.MasterInstrument.PointValue;
				// Percent is points relative to the average entry price.
				case PerformanceUnit.Percent:	return pl / AvgPrice;
				case PerformanceUnit.Points:	return pl;
				default:						return 0;
			}
		}

		#region OnAccountItemUpdate
		/// <summary>
		/// Updates the position based on new feed item
		/// </summary>
		/// <param name="eventArgs">PositionUpdateEventArgs to update the position with</param>
		/// <remarks>This method is not part of the public API</remarks>
		internal void Update(PositionUpdateEventArgs eventArgs)
		{
			// A feed update replaces the state outright and does not touch the entry queue or the
			// running sums.
			avgPrice			= eventArgs.AvgPrice;
			currency			= eventArgs.Currency;
			marketPosition		= eventArgs.MarketPosition;
			quantity			= eventArgs.Quantity;
		}
		#endregion

		/// <summary>
		/// Writes a string representation of this position
		/// </summary>
		/// <returns>String value</returns>
		public override string ToString()
		{
			return "Instrument='" + (Instrument == null ? "(null)" : Instrument.FullName) 
				+ "' Account='" + (account == null ? "(null)" : account.Name) 
				+ "' Avg price=" + avgPrice 
				+ " Quantity=" + VeltaLia.Gui.Globals.FormatQuantity(quantity, false)  
				+ " Market position=" + marketPosition;
		}
		
		#region IDisposable Members

		/// <summary>
		/// Stops timers
		/// </summary>
		public void Dispose()
		{
			if (timer != null) timer.Stop();
			timer = null;
		}
		#endregion
		#endregion
	}
}
