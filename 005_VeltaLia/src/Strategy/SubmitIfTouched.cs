#region Using declarations
using System;
using System.ComponentModel;
using VeltaLia.Cbi;
using VeltaLia.Data;
#endregion

namespace VeltaLia.Strategy
{
	/// <summary>
	/// Holds its orders on the client and submits them once the market touches TriggerPrice: a buy
	/// when the last price trades at or above it, a sell at or below it. VolumeTrigger, when above 0,
	/// asks for that much volume traded at or through the trigger first.
	/// </summary>
	public class SubmitIfTouched : StrategyBase
	{
		private long	touchedVolume;
		private double	triggerPrice;
		private int		volumeTrigger;

		public SubmitIfTouched()
		{
			RequiresBars = false;
		}

		public override object Clone()
		{
			SubmitIfTouched clone = (SubmitIfTouched) base.Clone();
			if (clone != null)
				clone.Instrument = Instrument;
			return clone;
		}

		protected override void OnMarketData(MarketDataEventArgs e)
		{
			if (!Running || e.MarketDataType != MarketDataType.Last || Orders.Count == 0)
				return;

			Order order = Orders[0];
			if (order.TerminatedState)
			{
				Running = false;
				return;
			}
			if (!(order.Long ? e.Price >= triggerPrice - double.Epsilon : e.Price <= triggerPrice + double.Epsilon))
				return;

			touchedVolume += e.Volume;
			if (touchedVolume < volumeTrigger)
				return;

			LogEventArgs.ProcessEventArgs(new LogEventArgs("Submit-if-touched triggered at " + Instrument.MasterInstrument.FormatPrice(e.Price) + ": " + order, LogLevel.Information, LogCategory.Strategy));
			// The held orders leave the strategy before they are sent, so their prices are their own again.
			OrderCollection orders = (OrderCollection) Orders.Clone();
			Running = false;
			foreach (Order o in orders)
				if (!o.TerminatedState)
				{
					Orders.Remove(o);
					o.SubmitIfTouched = false;
					o.Submit();
				}
		}

		public override string ToString()
		{
			return base.ToString() + " TriggerPrice=" + triggerPrice + " VolumeTrigger=" + volumeTrigger;
		}

		/// <summary>
		/// The price that releases the orders.
		/// </summary>
		public double TriggerPrice
		{
			get { return triggerPrice; }
			set { triggerPrice = Instrument == null ? value : Instrument.MasterInstrument.Round2TickSize(value); }
		}

		/// <summary>
		/// Volume that must trade at or through TriggerPrice before the orders are released.
		/// </summary>
		public int VolumeTrigger
		{
			get { return volumeTrigger; }
			set { volumeTrigger = Math.Max(0, value); touchedVolume = 0; }
		}
	}
}
