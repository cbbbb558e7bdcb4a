using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using VeltaLia.Adapter;
using VeltaLia.Cbi;

namespace VeltaLia.Tests.Adapters
{
	/// <summary>
	/// Runs the adapter tests on one thread that owns the program's SynchronizeInvoke and pumps
	/// its messages, and connects a provider's adapter the way Connection.Connect does after its
	/// licence check (the default licence allows neither Hosted nor Tda, so the tests begin
	/// behind that check).
	/// </summary>
	internal static class AdapterConnection
	{
		private static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

		static AdapterConnection()
		{
			// the shared start first: it empties the user folder and the database the program uses
			TestEnvironment.Start();
			Thread thread = new Thread(() => { object sync = Globals.SynchronizeInvoke; foreach (Action action in work.GetConsumingEnumerable()) action(); });
			thread.IsBackground = true;
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
		}

		internal static void Run(Action test)
		{
			Exception error = null;
			ManualResetEvent done = new ManualResetEvent(false);
			work.Add(() => { try { test(); } catch (Exception ex) { error = ex; } finally { done.Set(); } });
			done.WaitOne();
			if (error != null)
				throw new Exception(error.Message, error);
		}

		/// <summary>
		/// Pumps the program's messages until done() or the time is up; returns done().
		/// </summary>
		internal static bool Pump(int milliseconds, Func<bool> done)
		{
			DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
			// done() is true once: events may run on another thread and change what it reads
			while (DateTime.Now < end)
			{
				if (done())
					return true;
				Application.DoEvents();
				Thread.Sleep(20);
			}
			return done();
		}

		internal static Connection Connect(ConnectOptions options, Action<ConnectionStatusEventArgs> status)
		{
			Connection connection = (Connection) Activator.CreateInstance(typeof(Connection), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] {options}, null);
			connection.ConnectionStatus += (sender, e) => status(e);
			connection.ProcessEventArgs(new ConnectionStatusEventArgs(connection, ErrorCode.NoError, string.Empty, ConnectionStatus.Connecting, ConnectionStatus.Connecting));
			lock (Globals.Connections)
				Globals.Connections.Add(connection);
			IAdapter adapter = ((ILoader) typeof(Connection).GetMethod("CreateLoader", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] {options.Provider})).Create(connection);
			Set(connection, "adapter", adapter);
			Set(connection, "iBars", adapter as IBars);
			Set(connection, "marketData", adapter as IMarketData);
			Set(connection, "marketDepth", adapter as IMarketDepth);
			Set(connection, "order", adapter as VeltaLia.Adapter.IOrder);
			Set(connection, "orderChange", adapter as IOrderChange);
			adapter.Connect();
			Pump(5000, () => connection.Status == ConnectionStatus.Connected || connection.Status == ConnectionStatus.Disconnected);
			return connection;
		}

		/// <summary>
		/// An order made and submitted to the connection's adapter as Account.CreateOrder and
		/// Order.Submit do after their licence checks (the default licence is simulation only);
		/// with send false it is only made, for Send.
		/// </summary>
		internal static Order Submit(Account account, Instrument instrument, OrderAction action, OrderType orderType, int quantity, double limitPrice, string name = "", bool send = true)
		{
			Order order = new Order();
			VeltaLia.Db.Globals.Engine.StartTracking(order, Wilson.ORMapper.InitialState.Inserted);
			order.OrderType		= orderType;
			order.Account		= account;
			order.OrderAction	= action;
			order.OrderEntry	= OrderEntry.Manual;
			order.Instrument	= instrument;
			order.LimitPrice	= limitPrice;
			order.Name			= name;
			order.Oco			= string.Empty;
			order.OrderId		= Guid.NewGuid().ToString("N");
			order.OrderState	= OrderState.Initialized;
			order.Quantity		= quantity;
			order.Time			= account.Connection.Now;
			order.TimeInForce	= TimeInForce.Day;
			lock (account.Orders)
				account.Orders.Add(order);
			account.Connection.ProcessEventArgs(new OrderStatusEventArgs(order, ErrorCode.NoError, string.Empty, order.OrderId, order.LimitPrice, order.StopPrice, order.Quantity, order.AvgFillPrice, order.Filled, OrderState.Initialized, order.Time));
			Pump(1000, () => order.History.Count > 0);
			if (send)
				Send(order);
			return order;
		}

		internal static void Send(Order order)
		{
			((VeltaLia.Adapter.IOrder) typeof(Connection).GetField("order", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(order.Account.Connection)).Submit(order);
		}

		private static void Set(Connection connection, string field, object value)
		{
			typeof(Connection).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(connection, value);
		}
	}
}
