#region Using declarations
using System;
using System.Collections;
using System.Diagnostics;
using VeltaLia.Cbi;
using VeltaLia.Data;
#endregion

namespace VeltaLia.Strategy
{
	/// <summary>
	/// Orders, executions, the historical run (RunBackTest) and the real-time run (Running) of a strategy.
	/// </summary>
	public partial class StrategyBase
	{
		#region Variables
		private int						executionCounter;
		private int						fillBar			= -1;
		private ArrayList				openEntries		= new ArrayList();
		private Hashtable				openEntrySignals = new Hashtable();
		private ArrayList				workingOrders	= new ArrayList();
		#endregion

		#region Pools
		/// <summary>
		/// Appends an order to the strategy's list of every order it placed, historical or live.
		/// </summary>
		internal void AddAllOrders(Order order)
		{
			order._nextOrder = null;
			if (allOrders == null)
				allOrders = order;
			else
				allOrdersLast._nextOrder = order;
			allOrdersLast = order;
		}

		/// <summary>
		/// Books an execution of the strategy: appended to the list of all its executions and added
		/// to the position of its instrument, which records the trades it closes in Performance.
		/// </summary>
		/// <param name="order">The order filled, or null when replayed from storage</param>
		/// <param name="execution">The execution</param>
		/// <param name="signalName">The entry signal it opens, or null</param>
		/// <param name="setEntryExit">Mark the execution as entry and/or exit</param>
		/// <param name="addToExecutions">Add it to Executions as well</param>
		/// <param name="notify">Call OnExecution</param>
		internal void AddAllExecutions(Order order, Execution execution, string signalName, bool setEntryExit, bool addToExecutions, bool notify)
		{
			execution._nextExecution = null;
			if (allExecutions == null)
				allExecutions = execution;
			else
				allExecutionsLast._nextExecution = execution;
			allExecutionsLast = execution;
			execution.nsStrategy = this;

			if (signalName != null && signalName.Length > 0)
				openEntrySignals[signalName] = execution;

			if (addToExecutions)
				lock (Executions)
					Executions.Add(execution);

			for (int i = 0; i < Positions.Length; i++)
				if (Positions[i] != null && Positions[i].Instrument != null && Positions[i].Instrument.IsEqual(execution.Instrument) && primarySeries[Math.Min(i, primarySeries.Length - 1)] == i)
				{
					Positions[i].AddExecution(execution, performance, setEntryExit);
					break;
				}

			if (notify)
				try
				{
					ExecutionUpdateEventArgs e = new ExecutionUpdateEventArgs(execution.Account == null ? null : execution.Account.Connection, ErrorCode.NoError, string.Empty, Operation.Insert, execution.ExecutionId, execution.Account, execution.Instrument, execution.Exchange, execution.Time, execution.MarketPosition, execution.OrderId, execution.Quantity, execution.Price, false);
					e.execution = execution;
					OnExecution(e);
				}
				catch (Exception ex)
				{
					hadException = true;
					LogAndPrint("Failed to call 'OnExecution' method for strategy '" + Name + "': " + ex.Message, LogLevel.Error, LogCategory.Strategy);
				}
		}

		/// <summary>
		/// A new execution for the account and instrument given, to be filled in by the caller.
		/// </summary>
		internal Execution PoolGetExecution(Account account, Instrument instrument)
		{
			Execution execution = new Execution(Guid.NewGuid().ToString("N"), account, instrument, instrument.Exchange, Cbi.Globals.MinDate, MarketPosition.Long, string.Empty, 0, 0);
			execution.counterId = ++executionCounter;
			return execution;
		}

		/// <summary>
		/// A new order, not known to any broker, for the account and instrument given.
		/// </summary>
		internal Order PoolGetOrder(Account account, Instrument instrument)
		{
			Order order = new Order(account, instrument);
			order.OrderId		= Guid.NewGuid().ToString("N");
			order.nsStrategy	= this;
			return order;
		}
		#endregion

		#region Orders
		/// <summary>
		/// Cancels the order now: historically it leaves the working orders at once.
		/// </summary>
		internal void CancelOrderNow(Order order)
		{
			if (order.TerminatedState)
				return;
			if (historical)
			{
				lock (workingOrders)
					workingOrders.Remove(order);
				order.OrderState = OrderState.Cancelled;
				NotifyOrderStatus(order);
			}
			else
				order.Cancel();
		}

		/// <summary>
		/// Applies a changed quantity or price: historically at once, live through the broker.
		/// </summary>
		internal void ChangeOrderNow(Order order)
		{
			if (order.TerminatedState)
				return;
			if (historical)
			{
				if (order.Quantity <= order.Filled)
					CancelOrderNow(order);
				else
					NotifyOrderStatus(order);
			}
			else
				order.Change();
		}

		/// <summary>
		/// The entry the execution opened is closed: its signal may be entered again.
		/// </summary>
		internal void ClearEntrySignal(Execution entryExecution)
		{
			if (entryExecution != null && entryExecution.fromEntrySignal.Length > 0 && openEntrySignals[entryExecution.fromEntrySignal] == entryExecution)
				openEntrySignals.Remove(entryExecution.fromEntrySignal);
		}

		/// <summary>
		/// Places an order for the series given: historically it works from the next bar on and is
		/// filled by the FillType, in real time it goes to the strategy's account.
		/// </summary>
		internal OrderProxy PlaceOrder(int barsInProgress, bool liveUntilCancelled, OrderAction action, OrderType orderType, int quantity, double limitPrice, double stopPrice, string signalName, string fromEntrySignal, string oco, bool submitIfTouched)
		{
			// A walk-forward test run starts with its window, trading only from the end of the
			// window's optimization span (firstWalkForwardDate) on.
			if (historical && backTestMode == BackTestMode.WalkForward && GetTraceTime(barsInProgress) < firstWalkForwardDate)
				return null;

			Instrument	instrument	= Instruments[barsInProgress];
			Order		order;
			if (historical || Account == null || Account.Connection == null)
			{
				order = PoolGetOrder(Account, instrument);
				order.OrderAction	= action;
				order.OrderType		= orderType;
				order.Quantity		= quantity;
				order.SetLimitPrice(limitPrice);
				order.SetStopPrice(stopPrice);
				order.Oco			= oco == null ? string.Empty : oco;
				order.OrderState	= OrderState.Working;
			}
			else
				order = Account.CreateOrder(instrument, action, orderType, TimeInForce.Gtc, quantity, limitPrice, stopPrice, oco, signalName);

			order.nsStrategy			= this;
			order.Name					= signalName == null ? string.Empty : signalName;
			order.FromEntrySignal		= fromEntrySignal == null ? string.Empty : fromEntrySignal;
			order.LiveUntilCancelled	= liveUntilCancelled;
			order.SubmitIfTouched		= submitIfTouched;
			order.targetBarsInProgress	= barsInProgress;
			order.sourceBarsInProgress	= this.barsInProgress;
			order.barIndex				= CurrentBarArray[Math.Min(barsInProgress, CurrentBarArray.Length - 1)];
			order.Time					= GetTraceTime(barsInProgress);

			if (!historical || !Running)	// a running strategy's historical orders are its own, not the account's
				lock (Orders)
					Orders.Add(order);
			AddAllOrders(order);

			if (traceOrders)
				OnOrderTrace(order.Time, "Entered internal PlaceOrder() method: " + order);

			if (historical || Account == null || Account.Connection == null)
				lock (workingOrders)
					workingOrders.Add(order);
			else
				order.Submit();

			return new OrderProxy(order);
		}

		private void NotifyOrderStatus(Order order)
		{
			try
			{
				OnOrderStatus(new OrderStatusEventArgs(order, ErrorCode.NoError, string.Empty, order.OrderId, order.LimitPrice, order.StopPrice, order.Quantity, order.AvgFillPrice, order.Filled, order.OrderState, order.Time));
			}
			catch (Exception ex)
			{
				hadException = true;
				LogAndPrint("Failed to call 'OnOrderStatus' method for strategy '" + Name + "': " + ex.Message, LogLevel.Error, LogCategory.Strategy);
			}
		}
		#endregion

		#region Managed order methods
		/// <summary>
		/// Buys quantity at market to open or add to a long position.
		/// </summary>
		[Gui.Design.WizardAction("Order Management")]
		public IOrder EnterLong(int quantity, string signalName)
		{
			return PlaceOrder(barsInProgress, false, OrderAction.Buy, OrderType.Market, quantity, 0, 0, signalName, string.Empty, string.Empty, false);
		}

		/// <summary>
		/// Sells short quantity at market to open or add to a short position.
		/// </summary>
		[Gui.Design.WizardAction("Order Management")]
		public IOrder EnterShort(int quantity, string signalName)
		{
			return PlaceOrder(barsInProgress, false, OrderAction.SellShort, OrderType.Market, quantity, 0, 0, signalName, string.Empty, string.Empty, false);
		}

		/// <summary>
		/// Sells the whole long position at market; null when flat or short.
		/// </summary>
		[Gui.Design.WizardAction("Order Management")]
		public IOrder ExitLong(string signalName)
		{
			if (Position.MarketPosition != MarketPosition.Long)
				return null;
			return PlaceOrder(barsInProgress, false, OrderAction.Sell, OrderType.Market, Position.Quantity, 0, 0, signalName, string.Empty, string.Empty, false);
		}

		/// <summary>
		/// Buys back the whole short position at market; null when flat or long.
		/// </summary>
		[Gui.Design.WizardAction("Order Management")]
		public IOrder ExitShort(string signalName)
		{
			if (Position.MarketPosition != MarketPosition.Short)
				return null;
			return PlaceOrder(barsInProgress, false, OrderAction.BuyToCover, OrderType.Market, Position.Quantity, 0, 0, signalName, string.Empty, string.Empty, false);
		}
		#endregion

		#region Historical run
		/// <summary>Open of the bar an order is being filled on</summary>
		internal double NextOpen { get { return FillBars.GetOpen(fillBar); } }

		/// <summary>High of the bar an order is being filled on</summary>
		internal double NextHigh { get { return FillBars.GetHigh(fillBar); } }

		/// <summary>Low of the bar an order is being filled on</summary>
		internal double NextLow { get { return FillBars.GetLow(fillBar); } }

		/// <summary>Close of the bar an order is being filled on</summary>
		internal double NextClose { get { return FillBars.GetClose(fillBar); } }

		private Bars FillBars { get { return _BarsArray[Math.Min(barsInProgress, _BarsArray.Length - 1)]; } }

		/// <summary>
		/// The fill when no FillType is set: market at the open; a limit at the open if it gaps
		/// through, else at the limit when touched; a stop at the open if it gaps through, else at
		/// the stop when touched (a stop limit then needs its limit in the bar). Slippage worsens
		/// market and stop fills.
		/// </summary>
		private void DefaultFill(Order order)
		{
			bool	buy			= order.OrderAction == OrderAction.Buy || order.OrderAction == OrderAction.BuyToCover;
			double	slippage	= Slippage * TickSize * (buy ? 1 : -1);
			switch (order.OrderType)
			{
				case OrderType.Market:
					fillPrice = NextOpen + slippage;
					break;
				case OrderType.Limit:
					if (buy ? NextLow <= order.LimitPrice : NextHigh >= order.LimitPrice)
						fillPrice = buy ? Math.Min(NextOpen, order.LimitPrice) : Math.Max(NextOpen, order.LimitPrice);
					break;
				case OrderType.Stop:
					if (buy ? NextHigh >= order.StopPrice : NextLow <= order.StopPrice)
						fillPrice = (buy ? Math.Max(NextOpen, order.StopPrice) : Math.Min(NextOpen, order.StopPrice)) + slippage;
					break;
				case OrderType.StopLimit:
					if ((buy ? NextHigh >= order.StopPrice : NextLow <= order.StopPrice) && (buy ? NextLow <= order.LimitPrice : NextHigh >= order.LimitPrice))
						fillPrice = buy ? Math.Min(Math.Max(NextOpen, order.StopPrice), order.LimitPrice) : Math.Max(Math.Min(NextOpen, order.StopPrice), order.LimitPrice);
					break;
			}
		}

		/// <summary>
		/// Fills the working orders of the series that can be filled on its bar, then drops the
		/// orders that live only one bar.
		/// </summary>
		private void FillWorkingOrders(int series, int bar)
		{
			ArrayList orders;
			lock (workingOrders)
				orders = (ArrayList) workingOrders.Clone();

			int barsInProgressSaved = barsInProgress;
			foreach (Order order in orders)
			{
				if (order.targetBarsInProgress != series || order.barIndex >= bar || order.TerminatedState)
					continue;

				barsInProgress	= series;
				fillBar			= bar;
				fillPrice		= 0;
				if (fillType != null)
					fillType.Fill(this, order);
				else
					DefaultFill(order);
				barsInProgress	= barsInProgressSaved;

				if (fillPrice > 0)
				{
					double price = order.Instrument.MasterInstrument.Round2TickSize(fillPrice);
					lock (workingOrders)
						workingOrders.Remove(order);
					int quantity = order.Quantity - order.Filled;
					order.AvgFillPrice	= price;
					order.Filled		= order.Quantity;
					order.OrderState	= OrderState.Filled;

					MarketPosition marketPosition = order.OrderAction == OrderAction.Buy || order.OrderAction == OrderAction.BuyToCover ? MarketPosition.Long : MarketPosition.Short;
					Execution execution = PoolGetExecution(order.Account, order.Instrument);
					execution.Time				= _BarsArray[series].GetTime(bar);
					execution.MarketPosition	= marketPosition;
					execution.OrderId			= order.OrderId;
					execution.Quantity			= quantity;
					execution.Price				= price;
					execution.Name				= order.Name;
					execution.BarIndex			= bar;
					execution.BarsInProgress	= series;
					execution.MaxPrice			= price;
					execution.MinPrice			= price;
					execution.fromEntrySignal	= order.FromEntrySignal.Length > 0 ? order.FromEntrySignal : order.Name;
					execution.Multiplier		= Execution.CurrencyMultiplier(order.Instrument);	// a currency's tenth pip
					execution.RealTime			= false;
					if (order.Account != null && order.Account.Connection != null)
						order.Account.Executions.CalculateCommission(execution);

					bool entry = order.OrderAction == OrderAction.Buy || order.OrderAction == OrderAction.SellShort;
					if (traceOrders)
						OnOrderTrace(execution.Time, "Filled: " + order);
					AddAllExecutions(order, execution, entry ? order.Name : null, true, !Running, false);
					TrackOpenEntries(execution, Positions[Math.Min(series, Positions.Length - 1)]);
					NotifyOrderStatus(order);
				}
				else if (!order.LiveUntilCancelled && order.OrderType != OrderType.Market)
				{
					// An order not live until cancelled works for the bar after it was placed only.
					lock (workingOrders)
						workingOrders.Remove(order);
					order.OrderState = OrderState.Cancelled;
					NotifyOrderStatus(order);
				}
			}
		}

		/// <summary>
		/// Runs the strategy over its bars: for each bar of each series, in time order, the working
		/// orders are filled on it and OnBarUpdate is called. PerformanceValue is then set from the
		/// optimization type (the net profit without one).
		/// </summary>
		public void RunBackTest()
		{
			SetUp();
			if (hadException)
				return;
			try
			{
				LoadBars();
			}
			catch (Exception ex)
			{
				hadException = true;
				LogAndPrint("Unable to load the bars of strategy '" + Name + "': " + ex.Message, LogLevel.Error, LogCategory.Strategy);
				return;
			}

			historical = true;
			lifeTime = LifeTimeStatus.Initialized;
			lock (workingOrders)
				workingOrders.Clear();
			openEntrySignals.Clear();
			openEntries.Clear();
			performance = new SystemPerformance(includeCommission);
			allExecutions = allExecutionsLast = null;
			for (int i = 0; i < Instruments.Length; i++)
				if (primarySeries[Math.Min(i, primarySeries.Length - 1)] == i)
					strategyData.Positions[i] = NewPosition(Instruments[i]);
				else
					strategyData.Positions[i] = strategyData.Positions[primarySeries[i]];

			if (CurrentBarArray.Length != _BarsArray.Length)
				CurrentBarArray = new int[_BarsArray.Length];
			for (int i = 0; i < CurrentBarArray.Length; i++)
				CurrentBarArray[i] = -1;

			int[] currentBarSaved = new int[_BarsArray.Length];
			for (int i = 0; i < _BarsArray.Length; i++)
				if (_BarsArray[i] != null)
					currentBarSaved[i] = _BarsArray[i].CurrentBar;

			try
			{
				while (!hadException)
				{
					// The series whose next bar is earliest goes first; the primary series wins ties.
					int series = -1;
					DateTime time = Cbi.Globals.MaxDate;
					for (int i = 0; i < _BarsArray.Length; i++)
					{
						Bars bars = _BarsArray[i];
						// a running strategy leaves the bar still forming (closing after the connection's time) to real time
						if (bars == null || CurrentBarArray[i] + 1 >= bars.Count - (Running && calculateOnBarClose && bars.Count > 0 && bars.GetTimeEnd(bars.Count - 1) > Account.Connection.Now ? 1 : 0))
							continue;
						DateTime next = bars.GetTime(CurrentBarArray[i] + 1);
						if (next < time)
						{
							time	= next;
							series	= i;
						}
					}
					if (series < 0)
						break;

					int bar = ++CurrentBarArray[series];
					_BarsArray[series].CurrentBar = bar;
					FillWorkingOrders(series, bar);
					TrackOpenPositionRange(series, bar);

					barsInProgress = series;
					try
					{
						OnBarUpdate();
					}
					catch (Exception ex)
					{
						hadException = true;
						LogAndPrint("Failed to call 'OnBarUpdate' method for strategy '" + Name + "' on bar " + bar + ": " + ex.Message, LogLevel.Error, LogCategory.Strategy);
					}
					barsInProgress = 0;
				}
			}
			finally
			{
				for (int i = 0; i < _BarsArray.Length; i++)
					if (_BarsArray[i] != null)
						_BarsArray[i].CurrentBar = currentBarSaved[i];
				historical = false;
			}

			try
			{
				performanceValue = optimizationType != null ? optimizationType.GetPerformanceValue(performance) : performance.AllTrades.TradesPerformance.Currency.CumProfit;
			}
			catch (Exception ex)
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Failed to call 'GetPerformanceValue' method for optimization type class '" + optimizationType.GetType().Name + "': " + ex.Message, LogLevel.Error, LogCategory.Strategy));
			}
		}

		/// <summary>
		/// Keeps the entries of the open positions: a flat position drops its instrument's entries,
		/// a fill in the position's direction joins them (after a reversal, alone).
		/// </summary>
		private void TrackOpenEntries(Execution execution, Position position)
		{
			foreach (Execution entry in (ArrayList) openEntries.Clone())
				if (entry.Instrument.IsEqual(execution.Instrument)
						&& (position.MarketPosition == MarketPosition.Flat || entry.MarketPosition != position.MarketPosition))
					openEntries.Remove(entry);
			if (position.MarketPosition != MarketPosition.Flat && execution.MarketPosition == position.MarketPosition)
				openEntries.Add(execution);
		}

		/// <summary>
		/// Widens the price range of the open entries by the bar, for MAE and MFE.
		/// </summary>
		private void TrackOpenPositionRange(int series, int bar)
		{
			Bars	bars	= _BarsArray[series];
			double	high	= bars.GetHigh(bar);
			double	low		= bars.GetLow(bar);
			foreach (Execution execution in openEntries)
				if (execution.BarsInProgress == series)
				{
					execution.MaxPrice = Math.Max(execution.MaxPrice, high);
					execution.MinPrice = Math.Min(execution.MinPrice, low);
				}
		}
		#endregion

		#region Real-time run
		/// <summary>
		/// Stops following the account's executions and order states.
		/// </summary>
		internal void DetachExecutionHandler()
		{
			if (Account == null)
				return;
			Account.Execution	-= new ExecutionUpdateEventHandler(OnAccountExecution);
			Account.OrderStatus	-= new OrderStatusEventHandler(OnAccountOrderStatus);
		}

		private void OnAccountExecution(object sender, ExecutionUpdateEventArgs e)
		{
			if (e.Execution == null || e.Operation != Operation.Insert)
				return;
			Order order = Orders.FindByOrderId(e.Execution.OrderId);
			if (order == null || Executions.Contains(e.Execution))
				return;
			bool entry = order.OrderAction == OrderAction.Buy || order.OrderAction == OrderAction.SellShort;
			e.Execution.fromEntrySignal = order.FromEntrySignal.Length > 0 ? order.FromEntrySignal : order.Name;
			// the account's fill keeps the account's position and entry/exit
			AddAllExecutions(order, e.Execution, entry ? order.Name : null, false, true, true);
			Db.Globals.NewJob(new Db.StrategyUpdateJob(this));
		}

		private void OnAccountOrderStatus(object sender, OrderStatusEventArgs e)
		{
			if (!Orders.Contains(e.Order))
				return;
			try
			{
				OnOrderStatus(e);
			}
			catch (Exception ex)
			{
				hadException = true;
				LogAndPrint("Failed to call 'OnOrderStatus' method for strategy '" + Name + "': " + ex.Message, LogLevel.Error, LogCategory.Strategy);
			}
		}

		/// <summary>
		/// Real-time bars: OnBarUpdate for each closed bar, or for each update of the forming bar
		/// when CalculateOnBarClose is off.
		/// </summary>
		private void OnBarsUpdate(object sender, BarUpdateEventArgs e)
		{
			if (hadException || !Running || e.Bars == null)
				return;
			int series = Array.IndexOf(_BarsArray, e.Bars);
			if (series < 0)
				return;
			int last = e.Bars.Count - (calculateOnBarClose ? 2 : 1);
			lock (this)
				for (int bar = CurrentBarArray[series] + (calculateOnBarClose || e.First != CurrentBarArray[series] || e.First != last ? 1 : 0); bar <= last && !hadException; bar++)
				{
					int currentBar = e.Bars.CurrentBar;
					CurrentBarArray[series] = bar;
					e.Bars.CurrentBar = bar;
					barsInProgress = series;
					try
					{
						OnBarUpdate();
					}
					catch (Exception ex)
					{
						hadException = true;
						LogAndPrint("Failed to call 'OnBarUpdate' method for strategy '" + Name + "' on bar " + bar + ": " + ex.Message, LogLevel.Error, LogCategory.Strategy);
					}
					finally
					{
						e.Bars.CurrentBar = currentBar;
						barsInProgress = 0;
					}
				}
		}

		private void OnMarketDataItem(object sender, MarketDataEventArgs e)
		{
			if (hadException || !Running)
				return;
			try
			{
				OnMarketData(e);
			}
			catch (Exception ex)
			{
				hadException = true;
				LogAndPrint("Failed to call 'OnMarketData' method for strategy '" + Name + "': " + ex.Message, LogLevel.Error, LogCategory.Strategy);
			}
		}

		/// <summary>
		/// Starts the run on the account: Initialize once, the historical run over its bars, then order
		/// states, executions and the first instrument's prices reach the strategy; it joins the account's strategies.
		/// </summary>
		private void Start()
		{
			if (Account == null)
				throw new InvalidOperationException("Strategy '" + Name + "' has no account");

			// Order helpers get their instrument from the orders they are given.
			if (Instruments[0] == null && Orders.Count > 0)
				Instrument = Orders[0].Instrument;

			SetUp();
			// started from the Strategies tab (not on a chart, not by the optimizer) it has no bars yet:
			// its Days2Load days up to today
			if (requiresBars && _BarsArray[0] == null)
			{
				backTestFrom	= DateTime.Now.Date.AddDays(-days2Load);
				backTestTo		= DateTime.Now.Date;
				LoadBars();
			}
			strategyData.Running	= true;
			// its historical run over the closed bars it has; real time goes on from the bar after
			if (requiresBars)
				RunBackTest();
			strategyData.StartedAt	= DateTime.Now;
			lifeTime				= LifeTimeStatus.RealTime;

			Account.Execution	+= new ExecutionUpdateEventHandler(OnAccountExecution);
			Account.OrderStatus	+= new OrderStatusEventHandler(OnAccountOrderStatus);

			Instrument instrument = Instruments[0];
			if (instrument != null && Account.Connection != null && Account.Connection.PriceStatus == ConnectionStatus.Connected
					&& Array.IndexOf(Account.Connection.Features, Feature.MarketData) >= 0)
			{
				marketData = Account.Connection.MarketDataStreams[instrument];
				marketData.MarketDataItem += new MarketDataItemEventHandler(OnMarketDataItem);
			}

			for (int i = 0; i < _BarsArray.Length; i++)
				if (_BarsArray[i] != null)
					_BarsArray[i].Bar += new BarUpdateEventHandler(OnBarsUpdate);

			lock (Account.Strategies)
				if (topLevel && !Account.Strategies.Contains(this))
					Account.Strategies.Add(this);

			foreach (StrategyBase strategy in Strategies)
				if (strategy.InheritRunning && strategy.Account != null)
					strategy.Running = true;

			if (!afterSimAccountReset)
				Db.Globals.NewJob(new Db.StrategyUpdateJob(this));
			OnStatusChanged(this, this, StatusChange.Started);
		}

		/// <summary>
		/// Ends the real-time run: events are detached, children stop with it and it leaves the
		/// account's strategies.
		/// </summary>
		private void Stop()
		{
			strategyData.Running	= false;
			strategyData.StoppedAt	= DateTime.Now;

			if (marketData != null)
			{
				marketData.MarketDataItem -= new MarketDataItemEventHandler(OnMarketDataItem);
				marketData = null;
			}
			DetachExecutionHandler();
			foreach (Bars bars in _BarsArray)
				if (bars != null)
					bars.Bar -= new BarUpdateEventHandler(OnBarsUpdate);

			foreach (StrategyBase strategy in Strategies)
				if (strategy.InheritRunning)
					strategy.Running = false;

			if (Account != null)
				lock (Account.Strategies)
					if (Account.Strategies.Contains(this))
						Account.Strategies.Remove(this);

			try
			{
				OnTermination();
			}
			catch (Exception ex)
			{
				LogAndPrint("Failed to call 'OnTermination' method for strategy '" + Name + "': " + ex.Message, LogLevel.Error, LogCategory.Strategy);
			}

			if (Account != null && !afterSimAccountReset)
				Db.Globals.NewJob(new Db.StrategyUpdateJob(this));
			OnStatusChanged(this, this, StatusChange.Stopped);
		}
		#endregion
	}
}
