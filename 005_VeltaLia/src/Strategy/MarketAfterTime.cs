/*
 * A strategy that needs no bars. Once MarketAfterSeconds have passed after Initialize, it changes
 * every order that is not terminated, not already market and not pending cancel into a market
 * order, then stops itself. If all its orders terminate before that, OnOrderStatus stops it
 * earlier. OnTermination disposes the timer.
 */
#region Using declarations
using System;
using System.Timers;
using VeltaLia.Cbi;
#endregion

namespace VeltaLia.Strategy
{
	/// <summary>
	/// Turns its working orders into market orders once they have not filled within
	/// MarketAfterSeconds of the strategy starting.
	/// </summary>
	public class MarketAfterTime : StrategyBase
	{
		private int		marketAfterSeconds	= 30;
		private Timer	timer;

		public MarketAfterTime()
		{
			RequiresBars = false;
		}

		protected override void Initialize()
		{
			// A one-shot timer, since AutoReset is false. A value of 0 is raised to 1 second, so
			// 30 gives 30000 ms and 0 gives 1000 ms.
			timer			= new Timer(Math.Max(1, marketAfterSeconds) * 1000);
			timer.AutoReset	= false;
			timer.Elapsed	+= new ElapsedEventHandler(OnElapsed);
			timer.Start();
		}

		/// <summary>
		/// Seconds an order may work before it goes to market.
		/// </summary>
		[System.ComponentModel.Description("Seconds an order may work before it goes to market.")]
		[Data.GridCategory("Parameters")]
		public int MarketAfterSeconds
		{
			get { return marketAfterSeconds; }
			set { marketAfterSeconds = Math.Max(0, value); }
		}

		private void OnElapsed(object sender, ElapsedEventArgs e)
		{
			// Elapsed is raised on a thread-pool thread, so this check leaves a strategy that has
			// already stopped alone.
			if (!Running)
				return;
			lock (Orders)
				foreach (Order order in Orders)
					if (!order.TerminatedState && order.OrderType != OrderType.Market && order.OrderState != OrderState.PendingCancel)
					{
						LogEventArgs.ProcessEventArgs(new LogEventArgs("Converting order to market after " + marketAfterSeconds + " seconds: " + order, LogLevel.Information, LogCategory.Strategy));
						order.OrderType = OrderType.Market;
						order.Change();
					}
			Running = false;
		}

		protected override void OnOrderStatus(OrderStatusEventArgs e)
		{
			// The strategy stops only when every order is terminated; a single order still live
			// returns early.
			if (e.Order.TerminatedState)
			{
				lock (Orders)
					foreach (Order order in Orders)
						if (!order.TerminatedState)
							return;
				Running = false;
			}
		}

		protected override void OnTermination()
		{
			if (timer != null)
				timer.Dispose();
		}
	}
}
