#region Using declarations
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui;
#endregion

namespace VeltaLia.Strategy
{
	#region AutoTrail strategy
	/// <summary>
	/// Represents a strategy which will automatically adjust stop strategies in conjunction with favorable price movements determined by the assigned parameters.
	/// </summary>
	public class AutoTrail : StrategyBase
	{
		#region Constructor
		/// <summary>
		/// Initializes an instance of the <see cref="AutoTrail" /> class.
		/// </summary>
		public AutoTrail() : base()
		{
			this.RequiresBars = false;
			this.UseLastPrice = AutoTrail.UseLastPriceDefault;
			this.Orders.InsertComplete += new CollectionEventHandler(this.Orders_InsertComplete);
			this.Strategies.InsertComplete += new CollectionEventHandler(this.Strategies_InsertComplete);
		}
		#endregion

		/// <summary>
		/// Gets or sets a value indicating whether the automated strategy sets a stop to the average entry price after the first trail step is triggered.
		/// </summary>
		/// <remarks>true if the automated strategy sets a stop to the average entry price after the first trail step is triggered; otherwise false.</remarks>
		public bool AutoBreakEven
		{
			get { return autoBreakEven; }
			set { autoBreakEven = value; }
		}

		private bool	autoBreakEven		= false;
		private double	averageEntryPrice;
		private CalculationMode calculationMode = CalculationMode.Ticks;
		private double	price;
		private bool	queued;
		private AutoTrailStepCollection steps = new AutoTrailStepCollection();
		private int		triggerTicks;
		private bool	useLastPrice		= true;

		/// <summary>
		/// Gets or sets the average entry price for calculations.
		/// </summary>
		/// <remarks>Property used to prevent accumulation of AverageEntryPrice property.</remarks>
		public double AverageEntryPrice
		{
			get { return averageEntryPrice; }
			set { averageEntryPrice = value; }
		}

		/// <summary>
		/// Gets or sets the calculation mode used for parameter calculations.
		/// </summary>
		/// <value>CalculationMode.Ticks or CalculationMode.Percent.</value>
		public CalculationMode CalculationMode
		{
			get { return calculationMode; }
			set
			{
				// Only ticks and percent are supported, because the step values are read as either
				// a tick count or a percentage.
				if (value == CalculationMode.Price)
					throw new ArgumentException("Invalid calculation mode.");
				calculationMode = value;
			}
		}

		/// <summary>
		/// Calculates the new stop price and modifies the managed stop orders.
		/// </summary>
		private void Calculate()
		{
			// The sign is the direction the stop moves to lock in profit. The entry's exit action
			// is Buy or BuyToCover for a short position, so the stop moves down (-1); otherwise it
			// moves up (+1). The first order of the managed submit-if-touched strategy is used
			// when one is attached.
			int	entryDirection = (Strategies.Count == 0 ? Orders[0].OrderAction : Strategies[0].Orders[0].OrderAction) == OrderAction.Buy || (Strategies.Count == 0 ? Orders[0].OrderAction : Strategies[0].Orders[0].OrderAction) == OrderAction.BuyToCover ? -1 : 1;

			// This is the unsigned distance from entry in ticks. A loss therefore reads the same
			// as a gain, so OnMarketData only calls this once price has crossed the trigger in the
			// favourable direction.
			int	buySellEntryTicks = Instrument.MasterInstrument.GetTicks(Math.Abs(price - AverageEntryPrice));

			// start by assuming that no steps will be triggered
			int	breakevenPriceTicks = 0;

			// the average entry price in ticks
			int averageEntryPriceTicks = Instrument.MasterInstrument.GetTicks(AverageEntryPrice);
			double multiple = 0;
			bool stepTriggered = false;

			// evaluate steps in reverse
			for (int i = Steps.Count - 1; i >= 0; i--)
			{
				// if current price has hit a step profit trigger, we are done
				if (buySellEntryTicks >= (CalculationMode == CalculationMode.Ticks ? Steps[i].ProfitTrigger : averageEntryPriceTicks * Steps[i].ProfitTrigger / 100))
				{
						stepTriggered = true;

						if (AutoBreakEven)
						{
							if (CalculationMode == CalculationMode.Ticks)
								breakevenPriceTicks = Convert.ToInt32(averageEntryPriceTicks + entryDirection * Steps[i].StopLoss);
							else
								breakevenPriceTicks = Convert.ToInt32(averageEntryPriceTicks + entryDirection * (Steps[i].StopLoss / 100) * averageEntryPriceTicks);
						} 
						else 	// if not AutoBreakEven calcuate prices
						{

							if (CalculationMode == CalculationMode.Ticks)
							{
								// This counts how many whole Frequency steps price has gone beyond
								// the trigger. For example, 27 ticks in with a trigger of 10 and a
								// frequency of 4 gives floor(17 / 4) = 4. A Frequency of 0 counts
								// no steps.
								multiple = Steps[i].Frequency > 0 ? Math.Floor(Math.Abs(buySellEntryTicks - Steps[i].ProfitTrigger) / Steps[i].Frequency) : 0;
								// The stop trails the last reached step by StopLoss. With the
								// numbers above and a StopLoss of 6, a long stop goes to entry +
								// (10 + 16 - 6) = entry + 20 ticks.
								breakevenPriceTicks = Convert.ToInt32(averageEntryPriceTicks + entryDirection * (Steps[i].ProfitTrigger + multiple * Steps[i].Frequency - Steps[i].StopLoss));

								// The next trigger is one more frequency step past the last
								// reached one. In the example that is entry + 30 ticks, so
								// OnMarketData ignores prices until that level.
								triggerTicks = Convert.ToInt32(averageEntryPriceTicks + entryDirection * (Steps[i].ProfitTrigger + (multiple + 1) * Steps[i].Frequency));
							}
							else
							{
								double xProfitTrigger = Steps[i].ProfitTrigger/100;
								double xFrequency = Steps[i].Frequency/100;
								double xStopLoss = Steps[i].StopLoss/100;
								
								// This mirrors the tick formula, with each percent scaled by the
								// entry price in ticks.
								multiple = xFrequency > 0 ? Math.Floor(Math.Abs(buySellEntryTicks - xProfitTrigger * averageEntryPriceTicks) / (xFrequency * averageEntryPriceTicks)) : 0;
								breakevenPriceTicks = Convert.ToInt32(averageEntryPriceTicks + entryDirection * (xProfitTrigger * averageEntryPriceTicks + multiple * xFrequency * averageEntryPriceTicks - xStopLoss * averageEntryPriceTicks));

								triggerTicks = Convert.ToInt32(averageEntryPriceTicks + entryDirection * (xProfitTrigger * averageEntryPriceTicks + (multiple + 1) * xFrequency * averageEntryPriceTicks));										

							}
							

							// The next trigger is capped at the next step's ProfitTrigger, so that
							// a later step's own trigger is never skipped past.
							if (i + 1 < Steps.Count)
							{
								if (CalculationMode == CalculationMode.Ticks)
									triggerTicks = entryDirection > 0 ? Math.Min(triggerTicks, Convert.ToInt32(averageEntryPriceTicks + entryDirection * Steps[i + 1].ProfitTrigger)) : Math.Max(triggerTicks, Convert.ToInt32(averageEntryPriceTicks + entryDirection * Steps[i + 1].ProfitTrigger));
								else
									triggerTicks = entryDirection > 0 ? Math.Min(triggerTicks, Convert.ToInt32(averageEntryPriceTicks + entryDirection * (Steps[i + 1].ProfitTrigger/100) * averageEntryPriceTicks)) : Math.Max(triggerTicks, Convert.ToInt32(averageEntryPriceTicks + entryDirection * (Steps[i + 1].ProfitTrigger/100) * averageEntryPriceTicks));
							}
						}				

					// Steps are scanned from last to first, so the highest step whose trigger has
					// been reached wins. This assumes that steps are ordered by ascending
					// ProfitTrigger.
					break;
				}

			}

			// nothing to do until a step has been triggered
			if (!stepTriggered)
				return;

			// we want to save the price of the stop before we make a change
			int stopPriceTicks = Instrument.MasterInstrument.GetTicks(Strategies.Count == 0 ? Orders[0].StopPrice : ((SubmitIfTouched)Strategies[0]).TriggerPrice);

			// The stop orders are read directly, or from the attached submit-if-touched strategy
			// when there is one.
			OrderCollection orders = Strategies.Count == 0 ? Orders : ((SubmitIfTouched)Strategies[0]).Orders;
			bool firstOrder = false;

			// The stop only ever moves in the favourable direction. Orders that are terminated or
			// pending submit or cancel are left alone.
			foreach (Order o in orders)
				if (!o.TerminatedState && o.OrderState != OrderState.PendingSubmit && o.OrderState != OrderState.PendingCancel && entryDirection * breakevenPriceTicks > entryDirection * stopPriceTicks)
				{

					// need to check if a modify is already queued just in case of a leftover queued order not actually in the strategy
					if (o.OrderState == OrderState.PendingChange)
					{
						// flag the strategy as having a modify queued so it can get picked up later
						queued = true;
					}
					else
					{
						// A logged line and a sound are produced once per calculation, however
						// many orders are changed.
						if (!firstOrder)
						{
							// these are only formatted for logging purposes
							string oldStop = Instrument.MasterInstrument.FormatPrice(stopPriceTicks * Instrument.MasterInstrument.TickSize);
							string newStop = Instrument.MasterInstrument.FormatPrice(breakevenPriceTicks * Instrument.MasterInstrument.TickSize);
							LogEventArgs.ProcessEventArgs(new LogEventArgs((AutoBreakEven ? "Auto breakeven" : "Auto trail") + " price modification from '" + oldStop + "' to '" +  newStop + "'", LogLevel.Information, LogCategory.Strategy));
							// Play a sound indicating order modify is happening
							new Sound(AutoBreakEven ? SoundType.AutoBreakEven : SoundType.AutoTrail).Play();
							firstOrder = true;
						}

						// modify the actual StopLimit price while leaving the gap between the stop and the limit prices constant
						if (o.OrderType == OrderType.StopLimit)
							o.LimitPrice = breakevenPriceTicks * Instrument.MasterInstrument.TickSize - entryDirection * Math.Abs(o.StopPrice - o.LimitPrice);

						o.StopPrice = breakevenPriceTicks * Instrument.MasterInstrument.TickSize;

						o.Change();
					}
				}

			// an auto breakeven is done once no modification is left queued
			if (AutoBreakEven && !queued)
				Enabled = false;
		}

		/// <summary>
		/// The enabled state of the automatical strategy determines if calculations will occur.
		/// </summary>
		/// <value>true if calculations are to occur; otherwise false.</value>
		[Browsable(false)]
		public override bool Enabled
		{
			get { return base.Enabled; }
			set
			{
				// The trace entry is written only on a transition from disabled to enabled.
				if (!Enabled)
				{
					if (value && Cbi.Globals.TraceSwitch.Strategy)
						Trace.WriteLine(GetType().Name + " enabled:" + ToString());
				}

				// Re-enabling forces the initial trigger to be computed again from the current
				// entry price and steps.
				if (value)
					triggerTicks = 0;

				base.Enabled = value;
			}
		}

		/// <summary>
		/// Provides a hook to perform any additional initialization at the time the strategy gets enabled.
		/// </summary>
		protected override void Initialize()
		{
			Trace.Assert(Instrument.MasterInstrument.PointValue > 0);
			Trace.Assert(Instrument.MasterInstrument.TickSize > 0);
			
			if (this.Strategies.Count > 0)
				this.Strategies[0].Running = true;
		}

		/// <summary>
		/// Current implementation of OnMarketData
		/// </summary>
		/// <param name="e">The market data event.</param>
		protected override void OnMarketData(MarketDataEventArgs e)
		{
			if (Enabled && Steps.Count > 0)
			{
				if (Orders.Count > 0 || Strategies.Count > 0)
				{
					// An entry price of 0 means it has not been set yet, so there is nothing to
					// trail from.
					if (AverageEntryPrice != 0)
					{
						if (Account.Connection.Status != ConnectionStatus.Connected)
							return;

						int	direction = (Strategies.Count == 0 ? Orders[0].OrderAction : Strategies[0].Orders[0].OrderAction) == OrderAction.Buy || (Strategies.Count == 0 ? Orders[0].OrderAction : Strategies[0].Orders[0].OrderAction) == OrderAction.BuyToCover ? -1 : 1;

						// setup initial trigger for the first step
						if (triggerTicks == 0)
						{
							if (this.CalculationMode == CalculationMode.Ticks)
								triggerTicks = Instrument.MasterInstrument.GetTicks(AverageEntryPrice + direction * Steps[0].ProfitTrigger * Instrument.MasterInstrument.TickSize);
							else
								triggerTicks = Instrument.MasterInstrument.GetTicks(AverageEntryPrice + direction * Steps[0].ProfitTrigger * (AverageEntryPrice / 100));
						}

						// check what is being watched for changes, make sure we have proper changes
						if (UseLastPrice && e.MarketDataType != MarketDataType.Last)
							return;
						// A long position exits by selling, so its favourable price is read from
						// the bid. A short position reads from the ask.
						if (!UseLastPrice && direction > 0 && e.MarketDataType != MarketDataType.Bid)
							return;
						if (!UseLastPrice && direction < 0 && e.MarketDataType != MarketDataType.Ask)
							return;

						// check to make sure these changes are the first time the profit trigger has been hit
						if (direction > 0 && Instrument.MasterInstrument.GetTicks(e.Price) < triggerTicks)
							return;
						if (direction < 0 && Instrument.MasterInstrument.GetTicks(e.Price) > triggerTicks)
							return;

						price = e.Price;
						Calculate();
					}
				}
			}
			
		}

		protected override void OnOrderStatus(OrderStatusEventArgs e)
		{
			// Only order updates for the managed orders, or for the orders of the
			// submit-if-touched strategy, are handled.
			if (Running && !(Strategies.Count == 0 ? !Orders.Contains(e.Order) : !Strategies[0].Orders.Contains(e.Order)))
			{
				// check for orders pending a modification after a pendingchange event and handle them immediately
				if(queued)
				{
					// A modification that was skipped earlier because an order was in
					// PendingChange is retried on the next status update for the managed orders.
					queued = false;
					Calculate();
				} else {
					if (e.Order.TerminatedState)
					{
						bool filled = false;
						OrderCollection orders = Strategies.Count == 0 ? Orders : Strategies[0].Orders;
                        foreach (Order order in orders)
                            if (!order.TerminatedState)
							{
								filled = true;
							}

						// Once every managed order has terminated, there is nothing left to trail,
						// so the strategy stops running.
						if (!filled)
							Running = false;
					}
				}
			}
		}

		/// <summary>
		/// Produces a string representation of the automated strategy.
		/// </summary>
		/// <returns>A string representation of the automated strategy.</returns>
		public override string ToString()
		{
			return base.ToString() + " AutoBreakEven=" + AutoBreakEven + " AverageEntryPrice=" + averageEntryPrice + " CalculationMode=" +
				calculationMode + " UseLastPrice=" + useLastPrice + Steps.ToString();
		}

		private void Orders_InsertComplete(object sender, CollectionEventArgs e)
		{
			Order	order = (Order)e.Value;

			// validate type and throw exception for unsupported order types
			if (order.OrderType != OrderType.Stop && order.OrderType != OrderType.StopLimit)
				throw new ArgumentException("Invalid value order type");
		}

		/// <summary>
		/// Gets steps defined for the automated strategy.
		/// </summary>
		[Browsable(false)]
		public AutoTrailStepCollection Steps
		{
			get	{ return steps;	}
		}

		/// <summary>
		/// called when a strategy is added to the strategy collection
		/// </summary>
		private void Strategies_InsertComplete(object sender, CollectionEventArgs e)
		{
			// check to make sure that the strategy being added is a SIT
			if (Strategies.Count > 1 || !(Strategies[0] is SubmitIfTouched))
				throw new ArgumentException("Strategy only can manage one submit-if-touched strategy");
		}

		/// <summary>
		/// Gets or sets a value indicating whether calculations for the AutoTrail use the last price for calculations.
		/// </summary>
		/// <value>true if the last price is to be used for calculations; otherwise false to use the bid or ask price for calculations.</value>
		public bool UseLastPrice
		{
			get { return useLastPrice; }
			set { useLastPrice = value; }
		}

		public static bool UseLastPriceDefault
		{
			get
			{
				// The lock keeps the cached value and the settings read consistent when several
				// threads call this getter.
				lock (typeof(AtmStrategy))
				{
					// The value is cached as an int: -1 means not yet loaded, 0 means false and 1
					// means true.
					if (useLastPriceDefault != -1)
						return useLastPriceDefault == 1;

					try
					{
						useLastPriceDefault = (bool)new ConfigDeserializer(new string[] { "Options", "UseLastPriceDefault" }, typeof(bool)).Deserialize() ? 1 : 0;
					}
					catch
					{
						// When the setting cannot be read, it defaults to true and is written
						// back, so later starts can find a stored value.
						useLastPriceDefault = 1;
						new ConfigSerializer(new string[] { "Options", "UseLastPriceDefault" }, useLastPriceDefault == 1).Serialize();
					}

					return useLastPriceDefault == 1;
				}
			}
			// The setter only changes the cached value and does not write it to the settings.
			set { useLastPriceDefault = value ? 1 : 0; }
		}

		private static int useLastPriceDefault = -1;
	}
	#endregion

	/// <summary>
	/// Represents a managed AutoTrail strategy step
	/// </summary>
	public class AutoTrailStep : ICloneable
	{
		/// <summary>
		/// Initializes an instance of the <see cref="AutoTrailStep" /> class.
		/// Defaults to profit trigger, stop loss and frequency values of zero.
		/// </summary>
		public AutoTrailStep()
		{

		}

		/// <summary>
		/// Initializes an instance of the <see cref="AutoTrailStep" /> class.
		/// </summary>
		/// <param name="profitTrigger">Profit trigger amount.</param> 
		/// <param name="stopLoss">Stop loss amount.</param> 
		/// <param name="frequency">Frequency amount.</param> 
		public AutoTrailStep(double profitTrigger, double stopLoss, double frequency)
		{
			this.frequency = frequency;
			this.profitTrigger = profitTrigger;
			this.stopLoss = stopLoss;
		}
		#region ICloneable Members

		/// <summary>
		/// Creates a clone of the existing <see cref="AutoTrailStep" />.
		/// </summary> 
		/// <returns>A copy of the existing <see cref="AutoTrailStep" />.</returns>
		public object Clone()
		{
			// A new step is returned, so changing the clone leaves the original unchanged.
			return new AutoTrailStep{Frequency = this.Frequency, ProfitTrigger = this.ProfitTrigger, StopLoss = this.StopLoss};
		}
		#endregion

		/// <summary>
		/// The number of ticks in which the next auto-trailing step will occur.
		/// </summary>
		public double Frequency
		{
			get { return frequency; }
			// Negative values are clamped to 0. A Frequency of 0 makes Calculate count no
			// further steps.
			set { frequency = Math.Max(0, value); }
		}

		private double frequency;

		/// <summary>
		/// The number of ticks in favorable movement before the current automated trail step occurs.
		/// </summary>
		public double ProfitTrigger
		{
			get { return profitTrigger; }
			set { profitTrigger = Math.Max(0, value); }
		}

		private double profitTrigger;

		/// <summary>
		/// The number of ticks away to move a stop order to realize a new profit.
		/// </summary>
		public double StopLoss
		{
			get { return stopLoss; }
			set { stopLoss = Math.Max(0, value); }
		}

		private double stopLoss;
	}

	/// <summary>
	/// Represents a managed collection of AutoTrailStep objects.
	/// </summary>
	public class AutoTrailStepCollection : NTCollection
	{
		/// <summary>
		/// Initializes an instance of the <see cref="AutoTrailStepCollection" /> class.
		/// </summary>
		public AutoTrailStepCollection()
		{
		}

		/// <summary>
		/// Adds an AutoTrailStep object to the existing collection.
		/// </summary>
		/// <param name="step">An AutoTrailStep object to add</param>
		public void Add(AutoTrailStep step)
		{
			List.Add(step);
		}

		/// <summary>
		/// Determines if a particular AutoTrailStep object exists in this collection.
		/// </summary>
		/// <param name="value">An AutoTrailStep object to look for.</param>
		/// <returns>true if the AutoTrailStep object is in this collection.</returns>
		public bool Contains(AutoTrailStep value)
		{
			return List.Contains(value);
		}

		/// <summary>
		/// Copies items from this collection to another collection, specified by an index.
		/// </summary>
		/// <param name="array">A collection which receives the items from this collection.</param>
		/// <param name="index">An index specifying the place where copying occurs.</param>
		public void CopyTo(AutoTrailStep[] array, int index)
		{
			List.CopyTo(array, index); 
		}

		/// <summary>
		/// Returns a specific AutoTrailStep object within this collection.
		/// </summary>
		/// <param name="index">An index specifying the AutoTrailStep object within this collection to return.</param>
		public AutoTrailStep this[int index]
		{
			get { return (AutoTrailStep)List[index]; }
		}

		/// <summary>
		/// Returns the index to a specific AutoTrailStep within this collection.
		/// </summary>
		/// <param name="value">An AutoTrailStep object to find.</param>
		/// <returns>An index to the AutoTrailStep within this collection.</returns>
		public int IndexOf(AutoTrailStep value)
		{
			return List.IndexOf(value);
		}

		/// <summary>
		/// Removes an AutoTrailStep object from this collection.
		/// </summary>
		/// <param name="step">An AutoTrailStep object to remove.</param>
		public void Remove(AutoTrailStep step)
		{
			List.Remove(step);
		}

		/// <summary>
		/// Produces a string representation of this AutoTrailStepCollection.
		/// </summary>
		/// <returns>A string representation of this AutoTrailStepCollection.</returns> 
		public override string ToString()
		{
			string	s = "";

			for (int i = 0; i < Count; i++)
				s += (i == 0 ? "" : " ") + "Frequency" + i + "=" + this[i].Frequency + " ProfitTrigger" + i + "=" + this[i].ProfitTrigger + " StopLoss" + i + "=" + this[i].StopLoss;

			return s;
		}
	}
}
