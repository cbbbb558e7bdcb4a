// Stand-in for the broker API behind 005's SampleAdapter (class LegacyApi), which can't be had.
// A plain in-memory broker: it logs a user in, keeps one account with its cash values, takes
// orders (submit, change, cancel of orders it knows) and subscriptions while connected, and
// knows no historical data. It is compiled into VeltaLia.Core, since its members use the core's
// types.
#region Using declarations
using System;
using System.Collections;
using VeltaLia.Cbi;
using VeltaLia.Data;
#endregion

namespace VeltaLia.SampleAdapter
{
	internal class LegacyApi
	{
		private Queue		accountNames	= new Queue();
		private bool		connected;
		private bool		initialized;
		private Hashtable	orders			= new Hashtable();
		private Hashtable	subscriptions	= new Hashtable();
		private string		user;

		public bool Init()
		{
			return initialized = true;
		}

		public bool Connect(string user, string password)
		{
			if (!initialized || user == null || user.Length == 0 || password == null || password.Length == 0)
				return false;
			this.user = user;
			accountNames.Clear();
			accountNames.Enqueue(user + "101");
			return connected = true;
		}

		public void Disconnect()
		{
			connected = false;
		}

		public void Reset()
		{
			accountNames.Clear();
			orders.Clear();
			subscriptions.Clear();
			user = null;
		}

		#region Account state read at connect
		public string GetNextAccountName()
		{
			return connected && accountNames.Count > 0 ? (string) accountNames.Dequeue() : null;
		}

		public AccountValue GetAccountItem(Account account, AccountItem accountItem)
		{
			double cash = SimOptions.Options.InitialCash;
			switch (accountItem)
			{
				case AccountItem.CashValue:
				case AccountItem.TotalCashBalance:	return new AccountValue(accountItem, cash, Currency.UsDollar);
				case AccountItem.ExcessEquity:		return new AccountValue(accountItem, cash * 2, Currency.UsDollar);
				default:							return new AccountValue(accountItem, 0, Currency.UsDollar);
			}
		}

		public Order GetNextOpenOrder()							{ return null; }
		public OrderStatusEventArgs GetNextOrderHistoryItem(Order order) { return null; }
		public Execution GetNextExecution()						{ return null; }
		public Position GetNextOpenPosition()					{ return null; }
		public NewsEventArgs GetNextNewsFromProviderRepository()	{ return null; }
		#endregion

		#region Orders
		public bool Submit(Order order)
		{
			if (!connected || order.Quantity <= 0 || orders.Contains(order.OrderId))
				return false;
			orders[order.OrderId] = order;
			return true;
		}

		public bool Change(Order order)
		{
			return connected && order.Quantity > 0 && orders.Contains(order.OrderId);
		}

		public bool Cancel(Order order)
		{
			if (!connected || !orders.Contains(order.OrderId))
				return false;
			orders.Remove(order.OrderId);
			return true;
		}
		#endregion

		#region Instruments, data
		/// <summary>
		/// Knows every instrument with a valid name, as the template gives it.
		/// </summary>
		public Instrument InstrumentLookup(Instrument instrumentTemplate)
		{
			return connected && MasterInstrument.IsValidName(instrumentTemplate.MasterInstrument.Name) ? instrumentTemplate : null;
		}

		public bool RequestBars(Bars bars)
		{
			return false;
		}

		private bool Subscribe(string kind, Instrument instrument)
		{
			if (!connected)
				return false;
			subscriptions[kind + instrument.FullName] = instrument;
			return true;
		}

		private void Unsubscribe(string kind, Instrument instrument)
		{
			subscriptions.Remove(kind + instrument.FullName);
		}

		public bool SubscribeFundamentalData(Instrument instrument)		{ return Subscribe("F", instrument); }
		public bool SubscribeMarketData(Instrument instrument)			{ return Subscribe("L1", instrument); }
		public bool SubscribeMarketDepth(Instrument instrument)			{ return Subscribe("L2", instrument); }
		public void UnsubscribeFundamentalData(Instrument instrument)	{ Unsubscribe("F", instrument); }
		public void UnsubscribeMarketData(Instrument instrument)		{ Unsubscribe("L1", instrument); }
		public void UnsubscribeMarketDepth(Instrument instrument)		{ Unsubscribe("L2", instrument); }
		#endregion
	}
}
