#region Using declarations
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using VeltaLia.Cbi;
using VeltaLia.Data;
#endregion

namespace VeltaLia.Strategy
{
	/// <summary>
	/// An ATM strategy: it manages an entry order and, as the entry fills, a stop loss ("Stop1",
	/// "Stop2"...) and a profit target ("Target1"...) per bracket, each pair one OCO group. The
	/// brackets give the quantity, the stop and target distances (in CalculationMode units) and
	/// the stop strategy (auto break-even, auto trail) that then works on the stop. The strategy
	/// ends once it is flat with no working orders.
	/// </summary>
	public class AtmStrategy : StrategyBase
	{
		#region Variables
		private BracketCollection	brackets			= new BracketCollection();
		private CalculationMode		calculationMode		= CalculationMode.Ticks;
		private int[]				filledPerBracket	= new int[0];
		private double				initialEntryPrice;
		private string				shadowTemplate		= string.Empty;
		private string				template			= string.Empty;
		private TimeInForce			timeInForce			= TimeInForce.Gtc;
		private bool				useStopMarket		= true;
		#endregion

		public AtmStrategy()
		{
			RequiresBars = false;
			Orders.InsertComplete += new CollectionEventHandler(OnOrderInserted);
		}

		/// <summary>
		/// An entry order added while the strategy runs is sent at once.
		/// </summary>
		private void OnOrderInserted(object sender, CollectionEventArgs e)
		{
			Order order = (Order) e.Value;
			// A strategy handed its entry before it runs (the SuperDOM's) trades on the entry's account.
			if (!Running && order.Account != null)
				Account = order.Account;
			if (Running && IsEntry(order) && order.OrderState == OrderState.Initialized && !order.SubmitIfTouched)
			{
				StartAutoChase(order);
				order.Submit();
			}
		}

		/// <summary>
		/// A limit entry or target gets its AutoChase, disabled until the order's menu enables it
		/// (targets chase only once touched).
		/// </summary>
		private void StartAutoChase(Order order)
		{
			if (order.OrderType != OrderType.Limit)
				return;
			AutoChase autoChase		= new AutoChase();
			autoChase.Account		= Account;
			autoChase.Instrument	= Instrument;
			autoChase.ChaseIfTouched = IsTarget(order);
			autoChase.Orders.Add(order);
			autoChase.topLevel		= false;
			Strategies.Add(autoChase);
			autoChase.Running		= true;
		}

		/// <summary>
		/// Sends the entry orders the strategy was started with (those held as submit-if-touched
		/// wait for their trigger).
		/// </summary>
		protected override void Initialize()
		{
			lock (Orders)
				foreach (Order order in (OrderCollection) Orders.Clone())
					if (IsEntry(order) && order.OrderState == OrderState.Initialized && !order.SubmitIfTouched)
					{
						StartAutoChase(order);
						order.Submit();
					}
		}

		#region Order names
		/// <summary>An order of a position close</summary>
		public static bool IsClose(Order order)			{ return order.Name == "Close"; }

		/// <summary>An entry order</summary>
		public static bool IsEntry(Order order)			{ return order.Name == "Entry"; }

		/// <summary>An order closing the position at the session end</summary>
		public static bool IsExitOnClose(Order order)	{ return order.Name == "Exit on close"; }

		/// <summary>A stop loss held on the client (submitted when touched)</summary>
		public static bool IsSimStop(Order order)		{ return order.Name.StartsWith("Stop") && order.SubmitIfTouched; }

		/// <summary>A stop loss at the broker</summary>
		public static bool IsStop(Order order)			{ return order.Name.StartsWith("Stop") && !order.SubmitIfTouched; }

		/// <summary>A profit target</summary>
		public static bool IsTarget(Order order)		{ return order.Name.StartsWith("Target"); }
		#endregion

		/// <summary>
		/// A copy with copies of the brackets (read-only, so the base copy leaves them out).
		/// </summary>
		public override object Clone()
		{
			AtmStrategy strategy = (AtmStrategy) base.Clone();
			foreach (Bracket bracket in brackets)
				strategy.brackets.Add((Bracket) bracket.Clone());
			return strategy;
		}

		#region Properties
		public BracketCollection Brackets
		{
			get { return brackets; }
		}

		/// <summary>
		/// Units of the brackets' stop and target distances.
		/// </summary>
		public CalculationMode CalculationMode
		{
			get { return calculationMode; }
			set { calculationMode = value; }
		}

		/// <summary>
		/// The entry orders still in the strategy.
		/// </summary>
		[Browsable(false)]
		[XmlIgnore]
		public OrderCollection EntryOrders
		{
			get
			{
				OrderCollection ret = new OrderCollection();
				lock (Orders)
					foreach (Order order in Orders)
						if (IsEntry(order))
							ret.Add(order);
				return ret;
			}
		}

		/// <summary>
		/// The stop and target orders still in the strategy.
		/// </summary>
		[Browsable(false)]
		[XmlIgnore]
		public OrderCollection ExitOrders
		{
			get
			{
				OrderCollection ret = new OrderCollection();
				lock (Orders)
					foreach (Order order in Orders)
						if (IsStop(order) || IsSimStop(order) || IsTarget(order))
							ret.Add(order);
				return ret;
			}
		}

		/// <summary>
		/// The price the brackets are measured from; 0 takes the first entry fill.
		/// </summary>
		public double InitialEntryPrice
		{
			get { return initialEntryPrice; }
			set { initialEntryPrice = value; }
		}

		/// <summary>
		/// The template a shadow strategy is run from on a simulation account alongside a live one.
		/// </summary>
		public string ShadowTemplate
		{
			get { return shadowTemplate; }
			set { shadowTemplate = value; }
		}

		/// <summary>
		/// Name of the template this strategy was made from.
		/// </summary>
		public string Template
		{
			get { return template; }
			set { template = value; }
		}

		public TimeInForce TimeInForce
		{
			get { return timeInForce; }
			set { timeInForce = value; }
		}

		/// <summary>
		/// Stops are stop market orders; otherwise stop limit orders at the stop price.
		/// </summary>
		public bool UseStopMarket
		{
			get { return useStopMarket; }
			set { useStopMarket = value; }
		}
		#endregion

		#region Methods
		/// <summary>
		/// Splits one contract off the last bracket holding more than one into a new bracket whose
		/// target is one step further; with a position, the orders follow.
		/// </summary>
		public void AddTarget()
		{
			for (int i = brackets.Count - 1; i >= 0; i--)
				if (brackets[i].Quantity > 1)
				{
					Bracket last = brackets[brackets.Count - 1];
					Bracket added = (Bracket) last.Clone();
					added.Quantity = 1;
					added.Target = last.Target + (brackets.Count > 1 ? last.Target - brackets[brackets.Count - 2].Target : last.Target);
					brackets[i].Quantity--;
					brackets.Add(added);
					Array.Resize(ref filledPerBracket, brackets.Count);

					if (filledPerBracket[i] > brackets[i].Quantity)
					{
						filledPerBracket[i]--;
						ChangeQuantity(GetStopOrders(i), -1);
						ChangeQuantity(GetTargetOrders(i), -1);
						PlaceBracket(brackets.Count - 1, 1);
					}
					return;
				}
		}

		/// <summary>
		/// Moves the working stops to the average entry price, where that protects more than they do.
		/// </summary>
		public void Breakeven()
		{
			if (Position.MarketPosition == MarketPosition.Flat)
				return;
			double breakeven = Instrument.MasterInstrument.Round2TickSize(Position.AvgPrice);
			int direction = Position.MarketPosition == MarketPosition.Long ? 1 : -1;
			foreach (Order order in ExitOrders)
				if ((IsStop(order) || IsSimStop(order)) && !order.TerminatedState && direction * (breakeven - order.StopPrice) > 0)
				{
					if (order.OrderType == OrderType.StopLimit)
						order.LimitPrice = breakeven;
					order.StopPrice = breakeven;
					order.Change();
				}
		}

		private void ChangeQuantity(OrderCollection orders, int delta)
		{
			foreach (Order order in orders)
				if (!order.TerminatedState)
				{
					order.Quantity += delta;
					order.Change();
				}
		}

		/// <summary>
		/// Closes the strategy: working orders are cancelled and the position closed at market.
		/// </summary>
		public void CloseStrategy()
		{
			lock (Orders)
				foreach (Order order in (OrderCollection) Orders.Clone())
					if (!order.TerminatedState && !IsClose(order))
						order.Cancel();
			if (Position.MarketPosition != MarketPosition.Flat)
				Position.Close("Close");
			else
				Running = false;
		}

		/// <summary>
		/// The stop orders of bracket index (0 based).
		/// </summary>
		public OrderCollection GetStopOrders(int index)
		{
			return GetOrders("Stop" + (index + 1));
		}

		/// <summary>
		/// The target orders of bracket index (0 based).
		/// </summary>
		public OrderCollection GetTargetOrders(int index)
		{
			return GetOrders("Target" + (index + 1));
		}

		private OrderCollection GetOrders(string name)
		{
			OrderCollection ret = new OrderCollection();
			lock (Orders)
				foreach (Order order in Orders)
					if (order.Name == name && !order.TerminatedState)
						ret.Add(order);
			return ret;
		}

		private double Offset(double distance, double basePrice)
		{
			switch (calculationMode)
			{
				case CalculationMode.Percent:	return basePrice * distance / 100;
				case CalculationMode.Price:		return distance;
				default:						return distance * Instrument.MasterInstrument.TickSize;
			}
		}

		protected override void OnExecution(ExecutionUpdateEventArgs e)
		{
			Execution execution = e.Execution;
			Order order = Orders.FindByOrderId(execution.OrderId);
			if (order == null)
				return;

			if (IsEntry(order))
			{
				if (initialEntryPrice == 0)
					initialEntryPrice = execution.Price;
				// The fill is spread over the brackets in their order.
				int remaining = execution.Quantity;
				if (filledPerBracket.Length != brackets.Count)
					Array.Resize(ref filledPerBracket, brackets.Count);
				for (int i = 0; i < brackets.Count && remaining > 0; i++)
				{
					int quantity = Math.Min(remaining, brackets[i].Quantity - filledPerBracket[i]);
					if (quantity <= 0)
						continue;
					filledPerBracket[i] += quantity;
					remaining -= quantity;
					PlaceBracket(i, quantity);
				}
			}
			else
				EndIfDone();
		}

		protected override void OnOrderStatus(OrderStatusEventArgs e)
		{
			if (e.Order.TerminatedState)
				EndIfDone();
		}

		/// <summary>
		/// The strategy is done once nothing works any more and either no entry filled, or exits
		/// filled and left it flat. An entry's fill may be reported before its execution, so a
		/// filled entry with no exit filled yet keeps the strategy running; an exit's fill may be
		/// reported before its execution too, so the check is made again at each exit execution.
		/// </summary>
		private void EndIfDone()
		{
			bool entryFilled	= false;
			bool exitFilled		= false;
			lock (Orders)
				foreach (Order order in Orders)
				{
					if (!order.TerminatedState)
						return;
					if (order.Filled > 0)
					{
						if (IsEntry(order))
							entryFilled = true;
						else
							exitFilled = true;
					}
				}
			if (entryFilled && (!exitFilled || Position.MarketPosition != MarketPosition.Flat))
				return;
			Running = false;
		}

		/// <summary>
		/// Places the stop and target of bracket index for the quantity given, as one OCO group, and
		/// starts the bracket's stop strategy on the stop.
		/// </summary>
		private void PlaceBracket(int index, int quantity)
		{
			Bracket		bracket		= brackets[index];
			bool		isLong		= Position.MarketPosition == MarketPosition.Long;
			OrderAction	exitAction	= isLong ? OrderAction.Sell : OrderAction.BuyToCover;
			string		oco			= Guid.NewGuid().ToString("N");
			int			direction	= isLong ? 1 : -1;
			Order		stop		= null;

			if (bracket.StopLoss > 0)
			{
				double stopPrice = Instrument.MasterInstrument.Round2TickSize(initialEntryPrice - direction * Offset(bracket.StopLoss, initialEntryPrice));
				stop = Account.CreateOrder(Instrument, exitAction, useStopMarket ? OrderType.Stop : OrderType.StopLimit, timeInForce, quantity, useStopMarket ? 0 : stopPrice, stopPrice, oco, "Stop" + (index + 1), OrderEntry.Automated);
				Orders.Add(stop);
				stop.Submit();
			}
			if (bracket.Target > 0)
			{
				double targetPrice = Instrument.MasterInstrument.Round2TickSize(initialEntryPrice + direction * Offset(bracket.Target, initialEntryPrice));
				Order target = Account.CreateOrder(Instrument, exitAction, OrderType.Limit, timeInForce, quantity, targetPrice, 0, oco, "Target" + (index + 1), OrderEntry.Automated);
				Orders.Add(target);
				StartAutoChase(target);
				target.Submit();
			}

			// The breakeven and the trail steps each run in their own AutoTrail on the stop.
			foreach (bool breakEven in new bool[] { true, false })
			{
				if (stop == null || (breakEven ? bracket.AutoBreakEvenProfitTrigger <= 0 : bracket.AutoTrailSteps.Count == 0))
					continue;
				AutoTrail autoTrail = new AutoTrail();
				autoTrail.Account			= Account;
				autoTrail.Instrument		= Instrument;
				autoTrail.CalculationMode	= calculationMode;
				autoTrail.AverageEntryPrice	= initialEntryPrice;
				autoTrail.AutoBreakEven		= breakEven;
				if (!breakEven)
					foreach (AutoTrailStep step in bracket.AutoTrailSteps)
						autoTrail.Steps.Add((AutoTrailStep) step.Clone());
				else
					autoTrail.Steps.Add(new AutoTrailStep(bracket.AutoBreakEvenProfitTrigger, bracket.AutoBreakEvenPlus, 1));
				autoTrail.Orders.Add(stop);
				autoTrail.topLevel = false;
				autoTrail.Enabled = true;
				Strategies.Add(autoTrail);
				autoTrail.Running = true;
			}
		}

		/// <summary>
		/// Merges the last bracket into the one before it; with a position, its orders are
		/// cancelled and the previous bracket's orders take its quantity.
		/// </summary>
		public void RemoveTarget()
		{
			if (brackets.Count < 2)
				return;
			int		last	= brackets.Count - 1;
			Bracket removed	= brackets[last];
			brackets[last - 1].Quantity += removed.Quantity;
			brackets.Remove(removed);

			if (filledPerBracket.Length > last && filledPerBracket[last] > 0)
			{
				int quantity = filledPerBracket[last];
				foreach (Order order in GetStopOrders(last))
					order.Cancel();
				foreach (Order order in GetTargetOrders(last))
					order.Cancel();
				filledPerBracket[last - 1] += quantity;
				ChangeQuantity(GetStopOrders(last - 1), quantity);
				ChangeQuantity(GetTargetOrders(last - 1), quantity);
			}
			Array.Resize(ref filledPerBracket, brackets.Count);
		}

		/// <summary>
		/// Sets the quantity of the working entry orders at the price given.
		/// </summary>
		public void SetOutstandingEntryQuantity(double price, int quantity)
		{
			foreach (Order order in EntryOrders)
				if (!order.TerminatedState && Instrument.MasterInstrument.Compare(order.OrderType == OrderType.Stop ? order.StopPrice : order.LimitPrice, price) == 0)
				{
					order.Quantity = order.Filled + quantity;
					order.Change();
				}
		}

		/// <summary>
		/// Sets the quantity of the working stop and target orders at the price given.
		/// </summary>
		public void SetOutstandingExitQuantity(double price, int quantity)
		{
			foreach (Order order in ExitOrders)
				if (!order.TerminatedState && Instrument.MasterInstrument.Compare(IsTarget(order) ? order.LimitPrice : order.StopPrice, price) == 0)
				{
					order.Quantity = order.Filled + quantity;
					order.Change();
				}
		}

		public override string ToString()
		{
			return base.ToString() + " CalculationMode=" + calculationMode + " InitialEntryPrice=" + initialEntryPrice + " Template='" + template + "' TimeInForce=" + timeInForce + " UseStopMarket=" + useStopMarket + " " + brackets;
		}
		#endregion
	}
}
