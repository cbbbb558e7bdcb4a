/*
 * Moves the limit price of a single limit order to follow the market. For a long order only bid
 * ticks count, and for a short order only ask ticks. The first such tick after the order is added
 * or the strategy is enabled is stored as StartPrice. When the market later moves away from the
 * order by more than the starting gap between StartPrice and StartLimitPrice, the limit is reset
 * to keep that gap, capped at the chase limit from StartLimitPrice; reaching the cap stops the
 * strategy. With ChaseIfTouched, chasing waits until the market touches the limit.
 */
#region Using declarations
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;
using VeltaLia.Indicator;
using VeltaLia.Data;
using VeltaLia.Cbi;
#endregion

namespace VeltaLia.Strategy
{
	/// <summary>
	/// The AutoChase strategy can be used to automatically modify the price of a limit order.
	/// </summary>
	public class AutoChase : StrategyBase
	{
		private CalculationMode			calculationMode = CalculationMode.Ticks;
		private bool					chaseIfTouched;
		/// <summary>
		/// True means chasing is allowed now; with ChaseIfTouched it stays false until the market
		/// touches the limit.
		/// </summary>
		private bool					chaseTriggered = true;
		private double					chaseLimit;
		private double					startLimitPrice;
		private double					startPrice;

		public AutoChase()
		{
			RequiresBars = false;
			#region InsertComplete event
			Orders.InsertComplete += new CollectionEventHandler(Orders_InsertComplete);
			#endregion
		}

		public CalculationMode CalculationMode
		{
			get { return calculationMode; }
			set { calculationMode = value; }
		}

		public bool ChaseIfTouched
		{
			get { return chaseIfTouched; }
			set
			{
				chaseIfTouched = value;
				if (!ChaseIfTouched)
					ChaseTriggered = false;
			}
		}

		public double ChaseLimit
		{
			get { return chaseLimit; }
			set
			{
				if (value < 0)
					throw new ArgumentException("Chase limit needs to be greater/equal 0");
				chaseLimit = value;
			}
		}

		public bool ChaseTriggered
		{
			get { return chaseTriggered; }
			set { chaseTriggered = value; }
		}

		[Browsable(false)]
		public override bool Enabled
		{
			get { return base.Enabled; }
			set
			{
				// Start values are reset only when switching from disabled to enabled; setting
				// true again while enabled keeps them.
				if (!base.Enabled)
					if (value)
					{
						StartPrice = 0;
						ChaseTriggered = ChaseIfTouched ? false : true;
						if (Orders.Count > 0)
							StartLimitPrice = Orders[0].LimitPrice;

						if (Globals.TraceSwitch.Strategy)
							Trace.WriteLine(GetType().Name + " enabled:" + ToString());
					}
				base.Enabled = value;
			}
		}

		protected override void Initialize()
		{
			if (Orders.Count > 0)
				StartLimitPrice = Orders[0].LimitPrice;
		}

		protected override void OnMarketData(MarketDataEventArgs e)
		{
			if (Enabled && Running && Orders.Count > 0)
			{
				if (Account.Connection.Status != ConnectionStatus.Connected)
					return;
				// Turns ChaseLimit into a price distance: for example, 8 ticks at a tick size of
				// 0.25 gives 2, and 1 percent of a 200 start limit also gives 2.
				double chaseMaxPrice = CalculationMode == CalculationMode.Percent ? startLimitPrice * chaseLimit / 100 : (CalculationMode == CalculationMode.Price ? chaseLimit : chaseLimit * Instrument.MasterInstrument.TickSize);
				int direction = Orders[0].Long ? 1 : -1;

				if (Orders[0].Long && e.MarketDataType != MarketDataType.Bid)
					return;
				if (Orders[0].Short && e.MarketDataType != MarketDataType.Ask)
					return;

				// For a long order this means the bid is at or below the limit, and for a short
				// order the ask is at or above it. Both start values then become that price, so
				// the gap is zero and later chases move the limit to the market price.
				if (chaseIfTouched && !ChaseTriggered && direction * (e.Price - Orders[0].LimitPrice) <= double.Epsilon)
				{
					StartLimitPrice = StartPrice = e.Price;
					ChaseTriggered = true;
					return;
				}
				if (chaseIfTouched && !ChaseTriggered)
					return;

				if (StartPrice == 0)
				{
					StartPrice = e.Price;
					return;
				}
				// Example: a long order with limit 100, first bid 101 and a cap of 2. A bid of 103
				// exceeds the gap of 1, so the limit moves to 102; on the next bid the limit is 2
				// above the start, so Running turns false.
				if (chaseMaxPrice != 0 && direction * (Orders[0].LimitPrice - startLimitPrice) >= chaseMaxPrice - double.Epsilon)
					Running = false;
				else if (direction * (e.Price - Orders[0].LimitPrice) > direction * (StartPrice - StartLimitPrice) + double.Epsilon)
				{
					double chasePrice = e.Price - direction * Math.Abs(startLimitPrice - StartPrice);
					if (chaseMaxPrice > 0 && Orders[0].Long && chasePrice > startLimitPrice + chaseMaxPrice + double.Epsilon)
						chasePrice = startLimitPrice + chaseMaxPrice;
					else if (chaseMaxPrice > 0 && Orders[0].Short && chasePrice < startLimitPrice - chaseMaxPrice - double.Epsilon)
						chasePrice = startLimitPrice - chaseMaxPrice;

					// The order is changed only if the new price differs by at least one tick and
					// the order is live and not pending submit or cancel.
					if (Math.Abs(Instrument.MasterInstrument.GetTicks(Orders[0].LimitPrice) - Instrument.MasterInstrument.GetTicks(chasePrice)) > 0)
					{
						if (!Orders[0].TerminatedState && Orders[0].OrderState != OrderState.PendingSubmit && Orders[0].OrderState != OrderState.PendingCancel && Math.Abs(Orders[0].LimitPrice - chasePrice) > double.Epsilon)
						{
							Orders[0].LimitPrice = chasePrice;
							Orders[0].Change();
							Cbi.LogEventArgs.ProcessEventArgs(new VeltaLia.Cbi.LogEventArgs("Auto chase price modification to '" + Instrument.MasterInstrument.FormatPrice(chasePrice) + "'", LogLevel.Information, LogCategory.Strategy));
							new Gui.Sound(Gui.SoundType.AutoChase).Play();
						}
					}
				}
			}
		}

		protected override void OnOrderStatus(OrderStatusEventArgs e)
		{
			if (Running && Orders.Contains(e.Order))
			{
				// A terminated order stops the strategy; while waiting for a touch, a changed
				// limit becomes the new start limit.
				if (e.Order.TerminatedState)
					Running = false;
				else if (ChaseIfTouched && !ChaseTriggered)
					StartLimitPrice = e.Order.LimitPrice;
			}
		}

		private void Orders_InsertComplete(object sender, CollectionEventArgs e)
		{
			Order order = (Order)e.Value;
			// Only one limit order is accepted, and the start values are reset on each insert.
			if (Orders.Count > 1)
				throw new ArgumentException("Strategy only can manage one order");
			if (order.OrderType != OrderType.Limit)
				throw new ArgumentException("Invalid order type");
			ChaseTriggered = ChaseIfTouched ? false : true;
			StartPrice = 0;
			StartLimitPrice = order.LimitPrice;
		}

		public double StartLimitPrice
		{
			get { return startLimitPrice; }
			set { startLimitPrice = value; }
		}

		public double StartPrice
		{
			get { return startPrice; }
			set { startPrice = value; }
		}

		public override string ToString()
		{
			return base.ToString() + " CalculationMode=" + CalculationMode + " ChaseIfTouched=" + ChaseIfTouched + " ChaseLimit=" + ChaseLimit + " ChaseTriggered=" + chaseTriggered + " StartLimitPrice=" + startLimitPrice + " StartPrice=" + startPrice;
		}
	}
}
