#region Using declarations
using System;
using System.Diagnostics;
using System.Threading;
using VeltaLia.Data;
#endregion

namespace VeltaLia.Cbi
{
	/// <summary>
	/// Fills the orders of a simulation account from the market data of its connection: after
	/// SimOptions' communication and exchange delays an order works; a market order fills at the
	/// ask (buying) or bid (selling), a limit order once that price reaches its limit, a stop
	/// order once the last price reaches its stop, a stop-limit order as a limit order once its
	/// stop is reached. Each fill is reported as an OrderStatusEventArgs and an
	/// ExecutionUpdateEventArgs.
	/// </summary>
	internal class Simulator : IDisposable
	{
		private MarketData	marketData;
		private Order		order;
		private bool		stopTriggered;

		internal Simulator(Order order)
		{
			this.order = order;
		}

		/// <summary>
		/// Stops watching the market data (simulation account reset).
		/// </summary>
		public void Dispose()
		{
			Unsubscribe();
		}

		private Connection Connection
		{
			get { return order.Account.Connection; }
		}

		private bool IsBuy
		{
			get { return order.OrderAction == OrderAction.Buy || order.OrderAction == OrderAction.BuyToCover; }
		}

		internal void Cancel()
		{
			Unsubscribe();
			Report(OrderState.PendingCancel, order.AvgFillPrice, order.Filled);
			Delay(SimOptions.Options.DelayCommunication, delegate { Report(OrderState.Cancelled, order.AvgFillPrice, order.Filled); });
		}

		internal void Change()
		{
			Report(OrderState.PendingChange, order.AvgFillPrice, order.Filled);
			Delay(SimOptions.Options.DelayCommunication + SimOptions.Options.DelayExchange, delegate
			{
				if (order.OrderState != OrderState.PendingChange)
					return;
				Report(OrderState.Working, order.AvgFillPrice, order.Filled);
				TryFill();
			});
		}

		internal void Submit()
		{
			Report(OrderState.PendingSubmit, 0, 0);
			Delay(SimOptions.Options.DelayCommunication, delegate
			{
				if (order.OrderState != OrderState.PendingSubmit)
					return;
				Report(OrderState.Accepted, 0, 0);
				Delay(SimOptions.Options.DelayExchange, delegate
				{
					if (order.OrderState != OrderState.Accepted)
						return;
					Watch();
				});
			});
		}

		/// <summary>
		/// Works the order (submitted, or recovered at connect) and fills it from the market data
		/// once its price is reached.
		/// </summary>
		internal void Watch()
		{
			if (order.OrderState != OrderState.Working)
				Report(OrderState.Working, order.AvgFillPrice, order.Filled);
			try
			{
				marketData = Connection.MarketDataStreams[order.Instrument];
				marketData.MarketDataItem += new MarketDataItemEventHandler(OnMarketData);
			}
			catch (Exception ex)
			{
				marketData = null;
				Trace.WriteLine("(" + Connection.Name + ") Cbi.Simulator.Watch: no market data for '" + order.Instrument.FullName + "': " + ex.Message);
			}
			TryFill();
		}

		/// <summary>
		/// Runs the action after the delay in milliseconds, on the UI thread; at once for none.
		/// </summary>
		private void Delay(int milliSeconds, ThreadStart action)
		{
			if (milliSeconds <= 0)
			{
				action();
				return;
			}
			System.Threading.Timer timer = null;
			timer = new System.Threading.Timer(delegate
			{
				timer.Dispose();
				Globals.SynchronizeInvoke.Invoke(action, null);
			}, null, milliSeconds, Timeout.Infinite);
		}

		private void Fill(double price)
		{
			int quantity = order.Quantity - order.Filled;
			Unsubscribe();
			Report(OrderState.Filled, price, order.Quantity);
			Connection.ProcessEventArgs(new ExecutionUpdateEventArgs(Connection, ErrorCode.NoError, string.Empty, Operation.Insert, Guid.NewGuid().ToString("N"),
				order.Account, order.Instrument, order.Instrument.Exchange, Connection.Now, IsBuy ? MarketPosition.Long : MarketPosition.Short,
				order.OrderId, quantity, price, false));
		}

		private void OnMarketData(object sender, MarketDataEventArgs e)
		{
			if (e.MarketDataType == MarketDataType.Ask || e.MarketDataType == MarketDataType.Bid || e.MarketDataType == MarketDataType.Last)
				TryFill();
		}

		private void Report(OrderState orderState, double avgFillPrice, int filled)
		{
			Connection.ProcessEventArgs(new OrderStatusEventArgs(order, ErrorCode.NoError, string.Empty, order.OrderId, order.LimitPrice, order.StopPrice,
				order.Quantity, avgFillPrice, filled, orderState, Connection.Now));
		}

		private void TryFill()
		{
			if (marketData == null || order.OrderState != OrderState.Working)
				return;

			double ask	= marketData.Ask != null && marketData.Ask.Price > 0 ? marketData.Ask.Price : (marketData.Last != null ? marketData.Last.Price : 0);
			double bid	= marketData.Bid != null && marketData.Bid.Price > 0 ? marketData.Bid.Price : (marketData.Last != null ? marketData.Last.Price : 0);
			double last	= marketData.Last != null && marketData.Last.Price > 0 ? marketData.Last.Price : (IsBuy ? ask : bid);
			double price = IsBuy ? ask : bid;
			if (price <= 0)
				return;

			if ((order.OrderType == OrderType.Stop || order.OrderType == OrderType.StopLimit) && !stopTriggered)
			{
				stopTriggered = IsBuy ? last >= order.StopPrice : last <= order.StopPrice;
				if (!stopTriggered)
					return;
			}

			switch (order.OrderType)
			{
				case OrderType.Market:
				case OrderType.Stop:
					Fill(price);
					break;
				case OrderType.Limit:
				case OrderType.StopLimit:
					if (IsBuy ? price <= order.LimitPrice : price >= order.LimitPrice)
						Fill(IsBuy ? Math.Min(price, order.LimitPrice) : Math.Max(price, order.LimitPrice));
					break;
			}
		}

		private void Unsubscribe()
		{
			if (marketData == null)
				return;
			try { marketData.MarketDataItem -= new MarketDataItemEventHandler(OnMarketData); }
			catch { }
			marketData = null;
		}
	}
}
