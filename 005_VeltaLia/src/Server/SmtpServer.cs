/*
 * Runs a TCP listener that accepts mail sessions and turns TradeStation order notification emails
 * into orders on connected accounts, then checks that both sides fill. Connect starts a background
 * thread in ConnectNow. That thread subscribes to account order events, starts a one-second timer
 * and hands each accepted socket to a new SmtpSlot. Close unsubscribes, closes the slots and the
 * listener, and stops that thread. ProcessTradeStation parses an email's subject and body, builds,
 * changes or cancels orders, and records each submitted order in orders2Sync with its workspace
 * and signal; OnOrderStatus, "Filled Order" emails and OnTimerElapsed then compare the two fill
 * times in that record.
 */
#region Using declarations
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
using System.Xml;
using System.Windows.Forms;
using VeltaLia.Cbi;
using License = VeltaLia.Cbi.License;
using VeltaLia.Data;
using VeltaLia.Gui;
using VeltaLia.Strategy;
using Globals = VeltaLia.Cbi.Globals;
using Timer = System.Timers.Timer;
#endregion

namespace VeltaLia.Server
{
	public class SmtpServer : IDisposable
	{	
		#region Variables
		/// <summary>
		/// Set by Close and checked in the listener's catch block: when true, an exception from
		/// Accept is treated as shutdown rather than as a failure to retry.
		/// </summary>
		bool					closing				= false;
		/// <summary>
		/// Cached config flag shared by all instances: -1 until first read, then 0 or 1.
		/// </summary>
		static int				enabled				= -1;
		/// <summary>
		/// Makes License.Log run at most once per process, on the first processed email.
		/// </summary>
		static bool				logged				= false;
		int						maxConnections		= 100;
		internal static int		maxMessageSize		= 1000000;
		/// <summary>
		/// Limit orders submitted in SubmitAsIs mode that wait for TradeStation's fill email, after
		/// which they are handed to a MarketAfterTime.
		/// </summary>
		ArrayList				orders2Convert		= new ArrayList();
		/// <summary>
		/// Maps each submitted Order to its OrderSync record; OnOrderStatus handles only orders in
		/// here, and only these are checked by the timer.
		/// </summary>
		Hashtable				orders2Sync			= new Hashtable();
		/// <summary>
		/// Read once per instance from config; a non-numeric SmtpPort makes Convert throw here, so
		/// construction fails.
		/// </summary>
		int						port				= GetPort();
		/// <summary>
		/// Pause before rebuilding the listener after a failure in ConnectNow.
		/// </summary>
		int						recoveryWaitSecs	= 10;
		Socket					listener;
		SmtpSlotCollection		slots				= new SmtpSlotCollection();
		Timer					timer;
		Thread					thread;
		// TradeStation options
		private static TSOptions tsOptions			= null;
		#endregion
		
		/// <summary>
		/// Port to listen on: Config.xml Servers/SmtpPort, 25 by default.
		/// </summary>
		private static int GetPort()
		{
			// Either level may be missing; a null at any step falls back to port 25.
			XmlElement servers = Globals.ConfigFile[Globals.ProductName] == null ? null : Globals.ConfigFile[Globals.ProductName]["Servers"];
			if (servers != null && servers["SmtpPort"] != null)
				return Convert.ToInt32(servers["SmtpPort"].InnerText, CultureInfo.InvariantCulture);
			return 25;
		}

		public void Close()
		{
			// Locks on the instance so Close and Connect can't interleave on the thread field.
			lock (this)
			{	
				// Returns when already closing or never started, so a second Close, or the one
				// ConnectNow makes after shutdown, does nothing.
				if (closing || thread == null)
					return;
				
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Shutting down SMTP server"));
				closing = true;

				if (timer != null)
					timer.Stop();
				timer = null;
				
				// Unsubscribes from the same accounts ConnectNow and OnConnectionStatus subscribed
				// to, so no order events reach a stopped server.
				lock (Globals.Connections)
				{
					Globals.Connections.ConnectionStatus -= new ConnectionStatusEventHandler(OnConnectionStatus);
					foreach (Connection connection in Globals.Connections)
						if (connection.Status == ConnectionStatus.Connected || connection.Status == ConnectionStatus.ConnectionLost)
							lock (connection.Accounts)
								foreach (Account account in connection.Accounts)
									account.OrderStatus -= new OrderStatusEventHandler(OnOrderStatus);
				}

				lock (slots)
				{
					// Closes from an array copy so the loop does not enumerate the live collection
					// while slots shut down.
					SmtpSlot[] s = new SmtpSlot[slots.Count];
					slots.CopyTo(s, 0);
					foreach (SmtpSlot slot in s)
						slot.Close();
				}
			
				// Closing the listener makes the blocked Accept in ConnectNow throw; since closing
				// is already true, that thread then returns instead of retrying.
				if (listener != null)
				{
					try { listener.Close(); }
					catch {}
					listener = null;
				}
			
				if (thread != null)
				{
					// Aborts the listener thread if it is still running; thread is cleared so
					// Connect can start a fresh one later.
					try { thread.Abort(); }
					catch {}
					thread = null;
				}
			}
		}
		
		public void Connect()
		{
			lock (this)
			{
				// One listener thread per instance; calls made while it runs are ignored.
				if (thread != null)
					return;
				
				thread = new Thread(new ThreadStart(ConnectNow));
				thread.Name = "NT SMTP listener";
				// the listener ends with the program (File > Exit)
				thread.IsBackground = true;
				thread.Start();
			}
		}
		
		/// <summary>
		/// Body of the listener thread: sets up order tracking, then loops forever binding and
		/// accepting, and rebuilds after each failure until Close sets closing.
		/// </summary>
		private void ConnectNow()
		{	
			// Listen for TradeStation order status events
			timer = new Timer(1000);
			// Fires OnTimerElapsed every second for the fill sync check until Close stops it.
			timer.AutoReset = true;
			timer.Elapsed += new ElapsedEventHandler(OnTimerElapsed);
			timer.Start();
			
			// Each run starts with no tracked orders, so records from an earlier Connect are
			// dropped.
			orders2Sync.Clear();
			orders2Convert.Clear();
			
			lock (Globals.Connections)
			{
				foreach (Connection connection in Globals.Connections)
				{
					if (connection.Status == ConnectionStatus.Connected || connection.Status == ConnectionStatus.ConnectionLost)
						lock (connection.Accounts)
							foreach (Account account in connection.Accounts)
							{
								// Removing before adding keeps the handler from being attached
								// twice to an account that is already subscribed.
								account.OrderStatus -= new OrderStatusEventHandler(OnOrderStatus);
								account.OrderStatus += new OrderStatusEventHandler(OnOrderStatus);				
							}
				}
				// Accounts whose connection comes up later are subscribed through
				// OnConnectionStatus.
				Globals.Connections.ConnectionStatus += new ConnectionStatusEventHandler(OnConnectionStatus);
			}
			
			// i only counts attempts for the log line; there is no retry limit.
			for (int i = 0; true; i++)
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Starting SMTP server (port " + port + "/" + i + ")"));
				try
				{
					closing = false;
					listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
					// ReuseAddress lets a rebind to the same port succeed while earlier sockets on
					// it are still closing.
					listener.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
					// Listens on all IPv4 interfaces, with maxConnections (100) as the
					// pending-connection backlog.
					listener.Bind(new IPEndPoint(IPAddress.Any, port));
					listener.Listen(maxConnections);				
				
					// Accept blocks until a client connects; the loop has no exit other than an
					// exception.
					for (Socket s = listener.Accept(); ; s = listener.Accept())
					{	
						Trace.WriteLineIf(Globals.TraceSwitch.Order || Globals.TraceSwitch.Server, "Server.SmtpServer.ConnectNow: new connection");
						
						// Socket accepted
						SmtpSlot slot = null;
						// A socket whose SmtpSlot fails to construct is skipped, and the loop
						// keeps accepting.
						try
						{	slot = new SmtpSlot(this, s);	}
						catch {	continue;	}
						
						lock (slots)
						{	slots.Add(slot);	}
					}
				}
				catch (System.Exception ex)
				{
					// Failure while running: the error is logged, the thread waits
					// recoveryWaitSecs (10 s), every slot and the listener are dropped, and the
					// outer loop binds again.
					if (!closing)
					{
						LogEventArgs.ProcessEventArgs(new LogEventArgs("Unable to start/run SMTP server: " + ex.Message, LogLevel.Alert));

						Thread.Sleep(recoveryWaitSecs * 1000);
						try
						{
							lock (slots)
							{
								SmtpSlot[] s = new SmtpSlot[slots.Count];
								slots.CopyTo(s, 0);
								foreach (SmtpSlot slot in s)
									slot.Close();
								// A fresh collection, so the next run starts empty.
								slots = new SmtpSlotCollection();
								if (listener != null)
									listener.Close();
								listener = null;
							}
						}
						catch {}
					}
					else
					{
						// Shutdown path: Close returns at once because closing is set, and the
						// thread ends.
						Close();
						return;
					}
				}
			}
		}
		
		public void Dispose()
		{
			Close();
		}
		
		public static bool Enabled
		{
			get
			{	
				// Fast path without the lock once the value is cached.
				if (enabled != -1)
					return enabled == 1;
				
				lock (typeof(SmtpServer))
				{
					// Checked again inside the lock so only one thread reads the config.
					if (enabled == -1)
						try
						{
							enabled = ((bool)new ConfigDeserializer(
								new string[] { "Options", "SmtpServerEnabled" }, 
								typeof(bool)).Deserialize())?1:0;
						}
						catch
						{
							// A missing or unreadable setting counts as disabled and is written
							// back to config as false, so the next start finds it.
							enabled = 0;
							new ConfigSerializer(
								new string[] { "Options", "SmtpServerEnabled" }, 
								enabled == 1).Serialize();
						}
					return enabled == 1;
				}
			}
			// Changes only the cached value; nothing is written to config here.
			set	{	enabled = value?1:0;	}
		}
		
		/// <summary>
		/// Converts a price token to a double and returns -1 on any parse failure; callers treat a
		/// negative result as an error. Text after an apostrophe is a fractional part whose meaning
		/// depends on the tick size. Example with TickSize 0.015625 and "118'16.5": 16.5/32 =
		/// 0.515625, giving 118.515625 before rounding to the tick.
		/// </summary>
		private double GetPrice(Instrument instrument, string price)
		{	
			// A token without an apostrophe has one part and is returned as a plain number.
			string[] parsedPrice = price.Split('\'');
			double p = -1;
			
			try { p = Convert.ToDouble(parsedPrice[0], CultureInfo.InvariantCulture); }
			catch {	return -1;	}
			
			if (parsedPrice.Length == 1)
				return p;
			
			try	
			{	
				// Without a dot, or for other tick sizes, the part after the apostrophe counts
				// ticks: "1200'3" with TickSize 0.25 adds 0.75.
				if (parsedPrice[1].IndexOf('.') >= 0)
				{
					if (instrument.MasterInstrument.TickSize == 0.015625)
					{
						double fraction		= Convert.ToDouble(parsedPrice[1], CultureInfo.InvariantCulture);
						fraction			/= 32;
						p					+= fraction;
						p					= instrument.MasterInstrument.Round2TickSize(p);
					}
					else if (instrument.MasterInstrument.TickSize == 0.0078125)
					{
						// Whole 32nds are added first, then the first decimal digit picks an extra
						// step. Example "118'16.5": 16 adds 0.5 and digit 5 adds 0.015625, giving
						// 118.515625. Digits 2, 5 and 7 add one, two or three steps of 0.0078125;
						// 6 and any other digit add nothing.
						double fraction		= Convert.ToDouble(parsedPrice[1], CultureInfo.InvariantCulture);
						double ticks		= Math.Floor(fraction);
						p					+= ticks / 32;
						// Math.Round rounds halves to even, so a remainder of .25 (2.5 after
						// scaling) lands on 2.
						switch ((int)Math.Round((fraction - Math.Floor(fraction)) * 10))
						{	
							case 2: p += 0.0078125; break;
							case 5: p += 0.015625; break;
							case 6: break;
							case 7: p += 0.0234375; break;
						}
						p					= instrument.MasterInstrument.Round2TickSize(p);
					}
					else
						p += instrument.MasterInstrument.Round2TickSize(Convert.ToDouble(parsedPrice[1], CultureInfo.InvariantCulture) * instrument.MasterInstrument.TickSize);
				}
				else
					p += instrument.MasterInstrument.Round2TickSize(Convert.ToDouble(parsedPrice[1], CultureInfo.InvariantCulture) * instrument.MasterInstrument.TickSize);
			}
			catch {	return -1;	}
			
			return p;
		}
		
		/// <summary>
		/// Keeps OnOrderStatus attached to exactly the accounts of live connections: it attaches
		/// when a connection finishes connecting and detaches when the connection drops.
		/// </summary>
		private void OnConnectionStatus(object sender, ConnectionStatusEventArgs e)
		{
			// connected
			if (e.Status == ConnectionStatus.Connected && e.OldStatus == ConnectionStatus.Connecting)
				lock (e.Connection.Accounts)
					foreach (Account account in e.Connection.Accounts)
					{
						account.OrderStatus -= new OrderStatusEventHandler(OnOrderStatus);
						account.OrderStatus += new OrderStatusEventHandler(OnOrderStatus);				
					}
			// disconnected	
			else if (e.Status == ConnectionStatus.Disconnected)
				lock (e.Connection.Accounts)
					foreach (Account account in e.Connection.Accounts)
						account.OrderStatus -= new OrderStatusEventHandler(OnOrderStatus);
		}
		
		/// <summary>
		/// Only tracked orders matter. When the option is on, a rejected Stop or StopLimit is
		/// replaced by a Market order with the same account, instrument, action, quantity, time in
		/// force and OCO, and the rejected order is not marked reported. A fill stamps filled for
		/// the timer check. A cancel, or any other rejection, marks the record reported so it is
		/// never alerted on.
		/// </summary>
		private void OnOrderStatus(object sender, OrderStatusEventArgs e)
		{	
			if (!orders2Sync.Contains(e.Order))
				return;
			// if the order type is a stop and it was rejected then 
			// submit a on stop/market order instead
			else if (TSOptions.MarketOrderIfStopRejected && 
					e.OrderState == OrderState.Rejected && 
					(e.Order.OrderType == OrderType.Stop ||
					 e.Order.OrderType == OrderType.StopLimit))
			{
				string signal = orders2Sync.Contains(e.Order) ? ((OrderSync) orders2Sync[e.Order]).signal : String.Empty;
				string workSpace = orders2Sync.Contains(e.Order) ? ((OrderSync) orders2Sync[e.Order]).workSpace : String.Empty;
				
				Order order = e.Order.Account.CreateOrder(
					e.Order.Instrument,
					e.Order.OrderAction,
					OrderType.Market,
					e.Order.TimeInForce,
					e.Order.Quantity,
					0,
					0,
					e.Order.Oco,
					e.Order.Name,
					OrderEntry.Automated); 

				OrderSync orderSync = new OrderSync(
					workSpace, 					
					signal); // sends on-stop/market order
				// The replacement is tracked under the same workspace and signal, so its fill is
				// checked like an emailed order.
				orders2Sync.Add(order, orderSync);

				Trace.WriteLineIf(Globals.TraceSwitch.Order || Globals.TraceSwitch.Server, "Server.SmtpServer.OnOrderStatus0: " + orderSync + " @ " + order);
				order.Submit();
			}
			// update filled order info
			else if (e.OrderState == OrderState.Filled)
			{
				((OrderSync) orders2Sync[e.Order]).filled = DateTime.Now;
				Trace.WriteLineIf(Globals.TraceSwitch.Order || Globals.TraceSwitch.Server, "Server.SmtpServer.OnOrderStatus1: " + orders2Sync[e.Order] + " @ " + e.Order);
			}
			// order failed to enter system
			else if (e.OrderState == OrderState.Cancelled ||
				e.OrderState == OrderState.Rejected)
			{
				((OrderSync) orders2Sync[e.Order]).reported = true;
				Trace.WriteLineIf(Globals.TraceSwitch.Order || Globals.TraceSwitch.Server, "Server.SmtpServer.OnOrderStatus2: " + orders2Sync[e.Order] + " @ " + e.Order);
			}
		}
		
		/// <summary>
		/// Runs every second. Each record not yet reported gets one alert when one side has filled
		/// and the other has not within SyncTimoutSeconds, and reported is then set so the alert
		/// doesn't repeat. Example: with a timeout of 30 and our fill at time t with no
		/// TradeStation fill email, the alert comes on the first tick at or after t+30.
		/// </summary>
		private void OnTimerElapsed(object sender, ElapsedEventArgs e) // check TradeStation order sync is ok
		{
			// Zero turns the check off.
			if (TSOptions.SyncTimoutSeconds == 0)
				return;
			
			lock (orders2Sync)
				foreach (DictionaryEntry de in orders2Sync)
				{
					Order order		= (Order) de.Key;
					OrderSync sync	= (OrderSync) de.Value;
					
					if (!sync.reported)
					{	
						// Our order filled, but TradeStation's fill email has not come.
						if (sync.tsFilled == Globals.MinDate &&
							sync.filled != Globals.MinDate)
						{
							DateTime now = DateTime.Now;
							TimeSpan ts	= now.Subtract(sync.filled);
							if (ts.TotalSeconds >= TSOptions.SyncTimoutSeconds)
							{
								LogEventArgs.ProcessEventArgs(new LogEventArgs(
									Globals.ProductName + " order was filled more than " +
									TSOptions.SyncTimoutSeconds + " seconds ago, but " +
									"TradeStation order still is pending: " + order.Info, 
									LogLevel.Alert, LogCategory.ATI));
								sync.reported = true;
							}
						}
						else if (sync.filled == Globals.MinDate &&
								 sync.tsFilled != Globals.MinDate)
						{
							// TradeStation reported the fill, but our order has not filled.
							DateTime now = DateTime.Now;
							TimeSpan ts	= now.Subtract(sync.tsFilled);
							if (ts.TotalSeconds >= TSOptions.SyncTimoutSeconds)
							{
								LogEventArgs.ProcessEventArgs(new LogEventArgs(
									"TradeStation order was filled more than " +
									TSOptions.SyncTimoutSeconds + " seconds ago, but " +
									Globals.ProductName + " order still is pending: " + 
									order.Info, LogLevel.Alert, LogCategory.ATI));
								sync.reported = true;
							}
						}
					}
				}
		}
		
		/// <summary>
		/// Handles one email: arg0 is the subject, arg1 the body. The body's Order line holds the
		/// order text, and its Signal and Workspace lines identify the strategy. The subject words
		/// Replaced, Canceled, Filled or Active Order choose what happens. The order text is split
		/// into action, quantity, symbol and trailing price and type; matching tracked orders are
		/// then changed, cancelled or stamped as filled, or new orders are submitted for each
		/// account. Any parse or lookup failure logs an error and returns.
		/// </summary>
		internal void ProcessTradeStation(object arg0, object arg1)
		{
			string			acctStr				= String.Empty;
			string			body				= (string) arg1;
			Match			match				= null;
			StringDictionary map				= new StringDictionary();
			bool			mapContainsInstrument = false;
			string			order				= String.Empty;
			// Workspace QtyMult; 1 unless the workspace sets it.
			double			quantity			= 1;
			Regex			regexDotN			= null;
			string			signal				= String.Empty;
			string			subject				= (string) arg0;
			string			workSpace			= String.Empty;
			
			Trace.WriteLineIf(Globals.TraceSwitch.Order || Globals.TraceSwitch.Server, "Server.SmtpServer.ProcessTradeStation0: " + TSOptions);

			// Locks on the type because logged is static.
			lock (typeof(SmtpServer))
			{
				if (!logged)
				{	
					License.Log("SmtpServer");
					logged = true;
				}
			}
			
			// Each regex takes everything after "Key:" to the end of that line, and Trim drops the
			// trailing whitespace. Example: the body line "Order: Buy 2 ES 1200 Limit" gives order
			// "Buy 2 ES 1200 Limit".
			regexDotN = new Regex(@"(?<param>Order)[\s]{0,}:\s{0,}(?<value>.*)(\s|$)", RegexOptions.IgnoreCase);
			match = regexDotN.Match(body);
			if (match.Success)
			{
				order		= match.Result("${value}").Trim().Replace("  ", " ");
				// The default account applies unless the workspace names one.
				acctStr		= AutoTrade.DefaultAccount;
			}
			
			regexDotN = new Regex(@"(?<param>Signal)[\s]{0,}:\s{0,}(?<value>.*)(\s|$)", RegexOptions.IgnoreCase);
			match = regexDotN.Match(body);
			if (match.Success)
				signal = match.Result("${value}").Trim();
			
			regexDotN = new Regex(@"(?<param>Workspace)[\s]{0,}:\s{0,}(?<value>.*)(\s|$)", RegexOptions.IgnoreCase);
			match = regexDotN.Match(body);
			string[] lines;
			int    i;
			if (match.Success)
			{
				workSpace = match.Result("${value}").Trim();
				// Only a workspace naming the product, in any case, carries settings; the rest of
				// it is read as Key=Value entries separated by semicolons, e.g.
				// "Account=Sim101=2,Acct2;QtyMult=2;Map=A,B".
				if (workSpace.ToUpper().IndexOf(Globals.ProductName.ToUpper()) >= 0)
				{
					// Semicolons become line breaks so each key's .* stops at the end of its own
					// entry.
					string newline = workSpace.Replace(";", "\r\n");
					// Set for any workspace naming the product, whether or not a Map entry
					// follows; this is what lets such emails be processed below.
					mapContainsInstrument = true;
					
					regexDotN = new Regex(@"(?<param>Account)[\s]{0,}=\s{0,}(?<value>.*)(\s|$)", RegexOptions.IgnoreCase);
					match = regexDotN.Match(newline);
					if (match.Success)
						acctStr = match.Result("${value}").Trim();
				 
					regexDotN = new Regex(@"(?<param>QtyMult)[\s]{0,}=\s{0,}(?<value>.*)(\s|$)", RegexOptions.IgnoreCase);
					match = regexDotN.Match(newline);
					if (match.Success)
					{
						try	{ 	quantity = Convert.ToDouble(match.Result("${value}").Trim(), CultureInfo.InvariantCulture); }
						catch { LogEventArgs.ProcessEventArgs(new LogEventArgs(subject + ": unable to convert QtyMult '" + match.Result("${value}").Trim() + "'", LogLevel.Error, LogCategory.ATI));  return;} // unable to convert
					}
				 
					regexDotN = new Regex(@"(?<param>Map)[\s]{0,}=\s{0,}(?<value>.*)(\s|$)", RegexOptions.IgnoreCase);
					match = regexDotN.Match(newline);
					if (match.Success)
					{
						// Pairs of comma-separated names: "A,B,C,D" maps A to B and C to D. A
						// later pair for the same key wins, and an unpaired last name is ignored.
						lines = match.Result("${value}").Trim().Split(new char[]{','});
						for (i = 0; i + 1 < lines.Length; i += 2)
						{	
							if (map.ContainsKey(lines[i]))
								map[lines[i]] = lines[i + 1];
							else
								map.Add(lines[i], lines[i + 1]);
						}
					}
		        }
			}
			
			// Emails with no workspace, or with a workspace naming the product, are processed; a
			// workspace naming anything else is dropped without a log entry.
			if (workSpace.Length <= 0 || mapContainsInstrument)
			{
				// A non-empty errorStr means the email is logged with that prefix and then
				// dropped.
				string	errorStr			= String.Empty;
				// Order handling options
				if (TSOptions.OrderHandling.Equals(TSOrderHandling.SubmitMarketOrder))
				{
					// we have a eMailed new order execution from TS but we are in a state
					// where we only submit market order from email notification,
					// since this order was processed immediately we report it and continue with next order
					if (subject.ToUpper().IndexOf("REPLACED ORDER") >= 0 ||
						subject.ToUpper().IndexOf("ACTIVE ORDER") >= 0)
						errorStr	= "Order handling option is set to only submit market order on TS order fill notification - email ignored: ";
				}
				
				// Logs every accepted email, including the account list and any QtyMult other than
				// 1.
				LogEventArgs.ProcessEventArgs(new LogEventArgs(errorStr + subject + (order.Length > 0 ? ": " + order : string.Empty) + (acctStr.Length > 0 ? " on account(s) '" + acctStr + "'" : string.Empty) + (quantity != 1 ? " applying QtyMult=" + quantity : string.Empty), LogLevel.Information, LogCategory.ATI));
				
				// Without an order line there is nothing to trade.
				if (order.Length == 0 || errorStr.Length > 0)
					return;
				
				// "translate" order
				regexDotN = new Regex(@"(?<price>[0-9]+[\s]+[0-9]+/[0-9]+)", RegexOptions.IgnoreCase);
				// Rewrites mixed fractions as decimals: "105 3/8" splits into 105, 3 and 8 and
				// becomes 105.375 in the order text. Only the first piece and the last two are
				// used, so extra spaces inside the fraction don't matter.
				foreach (Match priceMatch in regexDotN.Matches(order))
				{
					if (priceMatch.Success)
					{	
						string[]	wholePieces = priceMatch.Result("${price}").Split(new char[]{',', ' ', '\t', '/'});
						double		price		= 0.0;
						try
						{
							price = Convert.ToDouble(wholePieces[0], CultureInfo.InvariantCulture) + 
									Convert.ToDouble(wholePieces[wholePieces.Length - 2], CultureInfo.InvariantCulture) / Convert.ToDouble(wholePieces[wholePieces.Length - 1], CultureInfo.InvariantCulture);
						}
						catch (System.Exception problem)
						{
							LogEventArgs.ProcessEventArgs(new LogEventArgs(subject + ": unable to convert fractional price '" + priceMatch.Result("${price}") + "': " + problem.Message, LogLevel.Error, LogCategory.ATI));
							return;
						}
						order = order.Replace(priceMatch.Result("${price}"), price.ToString(CultureInfo.InvariantCulture));
					}
				}
				
				// Replace "Buy To Cover" with "BuyToCover". This should allow more user freedom vis a vis
				// having spaces allowed in StrategySite orders. Otherwise, it's impossible to tell the
				// difference between the 3 token order: "Buy" ticker Qty and the 4 token order:
				// "Buy To Cover" ticker Qty 
				order = Regex.Replace(order, "^Buy[\\s]To[\\s]Cover[\\s]", "BuyToCover ", RegexOptions.IgnoreCase);
				// "Cover" alone is treated as BuyToCover too; only a phrase at the start of the
				// order is rewritten.
				order = Regex.Replace(order, "^Cover[\\s]", "BuyToCover ", RegexOptions.IgnoreCase);
				order = Regex.Replace(order, "^Sell[\\s]Short[\\s]", "SellShort ", RegexOptions.IgnoreCase);
				
				// Tokens are action, quantity and symbol, then, when there are more than four, a
				// price and type words at the end.
				string[]	splitOrder		= order.Split(new char[]{' '});
				OrderAction	action			= OrderAction.Buy;
				Instrument	instrument		= null;
				double		limitPrice		= 0;
				double		stopPrice		= 0;
				double		parsedPrice		= 0;
				OrderType	type			= OrderType.Market;
				int			quantityOrder	= 0;
                 
				// Zero or negative QtyMult is rejected here, after the email has been logged.
				if (quantity <= 0)
				{
					LogEventArgs.ProcessEventArgs(new LogEventArgs(subject + ": invalid QtyMult value '" + quantity + "'", LogLevel.Error, LogCategory.ATI));
					return;
				}

                if (splitOrder.Length > 0)
                {
                    // Compared case-insensitively through ToUpper; any other word stops the email.
                    if (splitOrder[0].ToUpper() == "BUY")
                        action = OrderAction.Buy;
                    else if (splitOrder[0].ToUpper() == "BUYTOCOVER")
                        action = OrderAction.BuyToCover;
                    else if (splitOrder[0].ToUpper() == "SELL")
                        action = OrderAction.Sell;
                    else if (splitOrder[0].ToUpper() == "SELLSHORT")
                        action = OrderAction.SellShort;
					else
                    {
						LogEventArgs.ProcessEventArgs(new LogEventArgs(subject + ": unknown order action '" + splitOrder[0] + "'", LogLevel.Error, LogCategory.ATI));
                        return;
                    }
				}

				// Separators are stripped before parsing, so "1,000" becomes 1000. The count is
				// then scaled by QtyMult, truncated and kept at least 1: 3 × 0.5 = 1.5 becomes 1.
				if (splitOrder.Length > 1)
				{
					try	
					{	quantityOrder = Math.Max(1, (int) (Convert.ToInt32(splitOrder[1].Replace(".", string.Empty).Replace(",", string.Empty).Replace("'", string.Empty)) * quantity)); }
					catch {	LogEventArgs.ProcessEventArgs(new LogEventArgs(subject + ": unable to convert order quantity '" + splitOrder[1] + "'", LogLevel.Error, LogCategory.ATI));  return;}
				}

				if (splitOrder.Length > 2)
				{
					// The symbol is looked up in the workspace Map first, and the mapped name goes
					// to ExternalAdapter.GetInstrument.
					string nt = splitOrder[2];
					if (map.ContainsKey(splitOrder[2]))
						nt = map[splitOrder[2]];
					if ((instrument = ExternalAdapter.GetInstrument(nt)) == null)
					{	
						LogEventArgs.ProcessEventArgs(new LogEventArgs(subject + ": unknown instrument '" + splitOrder[2] + (nt != splitOrder[2] ? "' mapped to '" + nt + "'" : string.Empty) + "'", LogLevel.Error, LogCategory.ATI));
						return;
					}
				}

				// break out prices in order
				if (splitOrder.Length > 4)
				{
					// With more than four tokens the last words name the type and the price sits
					// just before them; SubmitMarketOrder ignores them and always sends Market.
					if (TSOptions.OrderHandling.Equals(TSOrderHandling.SubmitMarketOrder))
					{
						type = OrderType.Market;
					}
					else // we are in SubmitAndForget or SubmitAsIs mode
					{
						// && binds tighter than ||, so this matches a trailing "Stop" or a
						// trailing "Stop Market", and the stop price is read three tokens from the
						// end. Example: "Sell 1 ES 1195 Stop Market" gives a Stop at 1195.
						if (splitOrder[splitOrder.Length - 1].ToUpper() == "STOP" ||
							splitOrder[splitOrder.Length - 2].ToUpper() == "STOP" &&
							splitOrder[splitOrder.Length - 1].ToUpper() == "MARKET")
						{
							if ((parsedPrice = GetPrice(instrument, splitOrder[splitOrder.Length - 3])) < 0)
							{	
								LogEventArgs.ProcessEventArgs(new LogEventArgs(subject + ": unable to convert stop price '" + splitOrder[splitOrder.Length - 3] + "'", LogLevel.Error, LogCategory.ATI));
								return;
							}
							type					= OrderType.Stop;
							stopPrice				= parsedPrice;
						}
						else if (splitOrder[splitOrder.Length - 2].ToUpper() == "STOP" &&
								 splitOrder[splitOrder.Length - 1].ToUpper() == "LIMIT")
						{
							// "Stop Limit" uses one price for both the stop and the limit.
							if ((parsedPrice = GetPrice(instrument, splitOrder[splitOrder.Length - 3])) < 0)
							{	
								LogEventArgs.ProcessEventArgs(new LogEventArgs(subject + ": unable to convert limit price '" + splitOrder[splitOrder.Length - 3] + "'", LogLevel.Error, LogCategory.ATI));
								return;
							}
							type					= OrderType.StopLimit;
							limitPrice				= stopPrice = parsedPrice;
						}
						else if (splitOrder[splitOrder.Length - 1].ToUpper() == "LIMIT")
						{
							// Example: "Buy 2 ES 1200.25 Limit" gives a Limit at 1200.25.
							if ((parsedPrice = GetPrice(instrument, splitOrder[splitOrder.Length - 2])) < 0)
							{	
								LogEventArgs.ProcessEventArgs(new LogEventArgs(subject + ": unable to convert limit price '" + splitOrder[splitOrder.Length - 2] + "'", LogLevel.Error, LogCategory.ATI));
								return;
							}
							type					= OrderType.Limit;
							limitPrice				= parsedPrice;
						}
						else if (splitOrder[splitOrder.Length - 1].ToUpper() == "MARKET")
							type = OrderType.Market;
						else
						{
							LogEventArgs.ProcessEventArgs(new LogEventArgs(subject + ": unknown order type '" + splitOrder[splitOrder.Length - 1] + "'", LogLevel.Error, LogCategory.ATI));
							return;
						}
					}
				}
				
				// Convert stop orders?
				if (TSOptions.StopOrderHandling.Equals(TSStopOrderHandling.Convert2StopLimit) && type == OrderType.Stop)
				{	// Stop+Limit [ASK] / Stop-Limit [BID]
					// The limit sits LimitPriceOffsetTicks beyond the stop: a buy stop at 100.00
					// with TickSize 0.25 and offset 2 gets limit 100.50, and a sell gets 99.50.
					type				= OrderType.StopLimit;
					limitPrice			= stopPrice + (action == OrderAction.Buy || action == OrderAction.BuyToCover ? 1 : -1) * instrument.MasterInstrument.TickSize * TSOptions.LimitPriceOffsetTicks;
				}

				// using submit and cancel & submit and forget replaces any open orders on status update
				if (TSOptions.OrderHandling.Equals(TSOrderHandling.SubmitAndForget) &&
					subject.ToUpper().IndexOf("REPLACED ORDER") >= 0 ||
					TSOptions.OrderHandling.Equals(TSOrderHandling.SubmitAsIs) &&
					subject.ToUpper().IndexOf("REPLACED ORDER") >= 0)
				{
					// Changes live tracked orders with the same workspace, signal, instrument and
					// action to the new quantity and prices. quantityOrder already includes the
					// workspace QtyMult, and quant is the account multiplier stored in the order's
					// _QtyMult. So with quantityOrder 2 and quant 3, an order of 6 keeps its
					// quantity. A price counts as changed when it differs by half a tick or more.
					foreach (DictionaryEntry de in orders2Sync)
					{
						Order order2 = (Order) de.Key;
						OrderSync orderSync2 = ((OrderSync) de.Value);
						string	tsSignal = orderSync2.signal;
						string	tsWorkSpace = orderSync2.workSpace;
						
						if (order2.Instrument.FullName == instrument.FullName && !order2.TerminatedState && order2.OrderState != OrderState.PendingCancel &&
							tsSignal == signal && tsWorkSpace == workSpace && order2.OrderAction == action)
						{
							double quant = 1;
							if (order2.UserData[Globals.ProductName]["_QtyMult"] != null)
							{
								try	
								{	quant = Convert.ToDouble(order2.UserData[Globals.ProductName]["_QtyMult"].InnerText, CultureInfo.InvariantCulture); }
								catch (System.Exception e2)
								{
									LogEventArgs.ProcessEventArgs(new LogEventArgs(subject + ": unable to convert _QtyMult '" + order2.UserData[Globals.ProductName]["_QtyMult"].InnerText + "' to integer: " + e2.Message, LogLevel.Error, LogCategory.ATI));
									// An unreadable _QtyMult skips just that order.
									continue;
								}
							}
							
							if (order2.Quantity != quantityOrder * quant ||
								Math.Abs(order2.LimitPrice - limitPrice) >= order2.Instrument.MasterInstrument.TickSize / 2 ||
								Math.Abs(order2.StopPrice - stopPrice) >= order2.Instrument.MasterInstrument.TickSize / 2)
							{
								order2.LimitPrice = limitPrice;
								order2.StopPrice = stopPrice;
								order2.Quantity = (int) Math.Max(1, quantityOrder * quant);
								order2.Change();
							}
						}
					}
				}
				
				if (TSOptions.OrderHandling.Equals(TSOrderHandling.SubmitAndForget) &&
					subject.ToUpper().IndexOf("CANCELED ORDER") >= 0 ||
					TSOptions.OrderHandling.Equals(TSOrderHandling.SubmitAsIs) &&
					subject.ToUpper().IndexOf("CANCELED ORDER") >= 0)
				{
					// Cancels every live tracked order matching workspace, signal, instrument and
					// action.
					foreach (DictionaryEntry de in orders2Sync)
					{
						Order order2 = (Order) de.Key;
						OrderSync orderSync2 = ((OrderSync) de.Value);
						string	tsSignal = orderSync2.signal;
						string	tsWorkSpace = orderSync2.workSpace;
						
						if (order2.Instrument.FullName == instrument.FullName && !order2.TerminatedState && order2.OrderState != OrderState.PendingCancel &&
							tsSignal == signal && tsWorkSpace == workSpace && order2.OrderAction == action)
						{
							Trace.WriteLineIf(Globals.TraceSwitch.Order || Globals.TraceSwitch.Server, "Server.SmtpServer.ProcessTradeStation: " + order2.ToString());
							order2.Cancel();
						}
					}
				}
				
				if (subject.ToUpper().IndexOf("FILLED ORDER") >= 0)
				{
					// Stamps tsFilled on each matching record that doesn't have one yet. If that
					// order was queued in orders2Convert and is still live, it is removed from the
					// queue and given to a MarketAfterTime running with ConvertSeconds.
					foreach (DictionaryEntry de in orders2Sync)
					{
						Order o = (Order) de.Key;
						OrderSync orderSync2 = ((OrderSync) de.Value);
						string	tsSignal = orderSync2.signal;
						string	tsWorkSpace = orderSync2.workSpace;
						
						if (o.Instrument.FullName == instrument.FullName && orderSync2.tsFilled == Globals.MinDate &&
							tsSignal == signal && tsWorkSpace == workSpace && o.OrderAction == action)
						{	
							orderSync2.tsFilled = DateTime.Now;
							Trace.WriteLineIf(Globals.TraceSwitch.Order || Globals.TraceSwitch.Server, "Server.SmtpServer.ProcessTradeStation1: " + de.Value + " @ " + o);
							
							lock (orders2Convert)
							{
								foreach (Order o2 in orders2Convert)
									if (o2 == o)
									{
										Trace.WriteLineIf(Globals.TraceSwitch.Order || Globals.TraceSwitch.Server, "Server.SmtpServer.ProcessTradeStation1a: " + o2);
										// The break right after Remove ends the foreach before it
										// can advance over the changed list.
										orders2Convert.Remove(o2);
										
										// VeltaLia order
										if (!o2.TerminatedState)
										{	
											MarketAfterTime marketAfterTime = new MarketAfterTime();
											marketAfterTime.Orders.Add(o2);
											marketAfterTime.Account = o2.Account;
											marketAfterTime.Instrument = o2.Instrument;
											marketAfterTime.MarketAfterSeconds = TSOptions.ConvertSeconds;
											marketAfterTime.Running = true;
										}
										break;
									}
							}
						}
					}
				}
				
				// New orders are submitted on a Filled email in SubmitMarketOrder mode, and on an
				// Active email in SubmitAndForget or SubmitAsIs mode.
				if (TSOptions.OrderHandling.Equals(TSOrderHandling.SubmitMarketOrder) &&
					subject.ToUpper().IndexOf("FILLED ORDER") >= 0 ||
					TSOptions.OrderHandling.Equals(TSOrderHandling.SubmitAndForget) &&
					subject.ToUpper().IndexOf("ACTIVE ORDER") >= 0 ||
					TSOptions.OrderHandling.Equals(TSOrderHandling.SubmitAsIs) &&
					subject.ToUpper().IndexOf("ACTIVE ORDER") >= 0)
				{
					// only ask for order entrien confirmation once per email
					bool askForConfirmation = true;
					// acctStr is a comma list of Name or Name=Multiplier: "Sim101=2,Acct2" trades
					// Sim101 with multiplier 2 and Acct2 with 1. An error on any entry returns,
					// and orders already placed for earlier entries stay in place.
					foreach (string account in acctStr.Split(new char[]{','}))
					{
						string searchAccount = account;
						string[] subOpt = searchAccount.Split(new char[]{'='});
						// Split never returns zero elements, so this rejects only entries with
						// more than one '='.
						if (subOpt.Length <= 0 || subOpt.Length > 2)
						{	
							LogEventArgs.ProcessEventArgs(new LogEventArgs(subject + ": Account/Quantity Multiplier syntax is incorrectly formatted '" + searchAccount + "'", LogLevel.Error, LogCategory.ATI));
							return;
						}
						
						double quantityMult = 1;
						if (subOpt.Length == 2)
						{ 
							try	{ 	quantityMult = Convert.ToDouble(subOpt[1], CultureInfo.InvariantCulture); }
							catch { LogEventArgs.ProcessEventArgs(new LogEventArgs(subject + ": unable to convert account multiplier '" + subOpt[1] + "'", LogLevel.Error, LogCategory.ATI));  return;}
							if (quantityMult <= 0) 
							{ LogEventArgs.ProcessEventArgs(new LogEventArgs(subject + ": invalid account multiplier '" + subOpt[1] + "'", LogLevel.Error, LogCategory.ATI)); return;}
						}
						
						// Looks the name up, with an exact case-sensitive match, among the
						// accounts of connected or connection-lost connections.
						Account currentAccount = null;
						lock (Globals.Connections)
						{
							foreach (Connection connection in Globals.Connections)
							{	
								if (connection.Status == ConnectionStatus.Connected || 
									connection.Status == ConnectionStatus.ConnectionLost)
								{
								
									lock (connection.Accounts)
									{
										foreach (Account a in connection.Accounts)
										{
											if (a.Name == subOpt[0])
											{
												currentAccount = a;
												break;
											}
										}
									}
								}
							}
						}
				 
						if (currentAccount == null)
						{
								LogEventArgs.ProcessEventArgs(new LogEventArgs(subject + ": account '" + subOpt[0] + "' not connected or does not exist", LogLevel.Error, LogCategory.ATI));
							return;
						}

						// Global simulation mode allows only simulation accounts.
						if (Gui.Globals.GlobalSimulationMode && currentAccount.Mode != Mode.Simulation)
						{
							LogEventArgs.ProcessEventArgs(
								new LogEventArgs("You can't place live trades while in global simulation mode.", LogLevel.Error, LogCategory.ATI));
							return;
						}
						
						// The dialog appears at most once per email, before the first order, and
						// declining stops the whole email; askForConfirmation is cleared only once
						// an order has been placed.
						if (askForConfirmation && Order.ConfirmOrderPlacement)
						{
							ConfirmOrderSubmission confirmOrderSubmission =	new ConfirmOrderSubmission();
						
							confirmOrderSubmission.SetOrderInfo(instrument, 
								(int) Math.Max(1, quantityOrder * quantityMult), 
								action, 
								type, 
								limitPrice, 
								stopPrice);
							
							if (confirmOrderSubmission.ShowDialog() != DialogResult.Yes)
								return;
						}
							 
						// In SubmitAsSimStop mode stop types are not sent to the broker. A Market
						// order is wrapped in a SimulatedStop that triggers at stopPrice, and the
						// loop moves on to the next account.
						if (TSOptions.StopOrderHandling.Equals(TSStopOrderHandling.SubmitAsSimStop))
						{
							if (type == OrderType.Stop || type == OrderType.StopLimit)
							{
								Order stopOrder	= null;
								

								SimulatedStop simStop = new SimulatedStop();
								// Time in force is Gtc for the listed providers and Day for all
								// others, the same rule used for regular orders below.
								simStop.Orders.Add(stopOrder = currentAccount.CreateOrder(
									instrument,
									action,
									OrderType.Market,
									currentAccount.Connection.Options.Provider == Provider.Gain
									 || currentAccount.Connection.Options.Provider == Provider.Provider6
									 || currentAccount.Connection.Options.Provider == Provider.Provider10
									 || currentAccount.Connection.Options.Provider == Provider.Provider21
									 	? TimeInForce.Gtc : TimeInForce.Day,
									(int) Math.Max(1, quantityOrder * quantityMult),
									limitPrice,
									stopPrice,
									0,
									0,
									OrderState.Initialized,
									null,
									null,
									null,
									null,	
									false,
									null,
									null,
									true,
									OrderEntry.Automated));
								
								simStop.TriggerPrice = stopPrice;
								simStop.VolumeTrigger = 1;
								simStop.Account = currentAccount;
								simStop.Instrument = instrument;
								
								// The account multiplier is stored in the order's user data so a
								// later Replaced email can recompute its quantity.
								stopOrder.UserData[Globals.ProductName].AppendChild(stopOrder.UserData.CreateElement("_QtyMult"));
								stopOrder.UserData[Globals.ProductName]["_QtyMult"].InnerText = quantityMult.ToString(CultureInfo.InvariantCulture);
								OrderSync simOrderSync = new OrderSync(
									workSpace, 
									signal);
								
								// On a Filled email TradeStation has already filled, so tsFilled
								// is set at once.
								if (subject.ToUpper().IndexOf("FILLED ORDER") >= 0)
									simOrderSync.tsFilled = DateTime.Now;
								orders2Sync.Add(simStop.Orders[0], simOrderSync);
	
								Trace.WriteLineIf(Globals.TraceSwitch.Order || Globals.TraceSwitch.Server, "Server.SmtpServer.ProcessTradeStation2: " + simStop.Orders[0] + " @ " + simOrderSync);
								simStop.Running = true;
								askForConfirmation = false;
								continue;
							}
						}

						// A marketable currency limit order is turned into a Market order when a
						// connection with currency market data is live. Example: a buy limit at
						// 1.2510 with the ask at 1.2505 becomes Market. The new type and
						// limitPrice carry over to the remaining accounts of this email.
						if (instrument.MasterInstrument.InstrumentType == InstrumentType.Currency &&
							type == OrderType.Limit)
						{
							Connection marketConnection = null;
							
							lock (Globals.Connections)
								foreach (Connection connection in Globals.Connections)
								{
									// Takes the first live connection that offers market data for
									// this instrument type.
									if (Array.IndexOf(connection.Features, Feature.MarketData) >= 0 &&
										Array.IndexOf(connection.InstrumentTypes, instrument.MasterInstrument.InstrumentType) >= 0 &&
										(connection.Status == ConnectionStatus.Connected ||
										 connection.Status == ConnectionStatus.ConnectionLost))
									{
										marketConnection = connection;
										break;
									}
								}
				
							// If we have current market data, determine if the desired limit price is valid
							// for the specified order action. If not, force the order to be a market
							// order with no limit.
							if (marketConnection != null)
							{
								switch (action)
								{
									case OrderAction.Buy:
									case OrderAction.BuyToCover:
								
										// Ask or Bid is null before any quote has arrived, and the
										// limit order then stands.
										if (marketConnection.MarketDataStreams[instrument].Ask != null &&
											limitPrice >= marketConnection.MarketDataStreams[instrument].Ask.Price - double.Epsilon)
										{
											LogEventArgs.ProcessEventArgs(
												new LogEventArgs("Submitting Market order in replace of Limit order: Requested TradeStation limit price is invalid since it is >= current ask price.",
												LogLevel.Warning, LogCategory.ATI));
											limitPrice = 0;
											type = OrderType.Market;
										}
								
										break;
								
									case OrderAction.Sell:
									case OrderAction.SellShort:
								
										if (marketConnection.MarketDataStreams[instrument].Bid != null &&
											limitPrice <= marketConnection.MarketDataStreams[instrument].Bid.Price + double.Epsilon)
										{
											LogEventArgs.ProcessEventArgs(
												new LogEventArgs("Submitting Market order in replace of Limit order: Requested TradeStation limit price is invalid since it is <= current bid price.",
												LogLevel.Warning, LogCategory.ATI));
											limitPrice = 0;
											type = OrderType.Market;
										}
								
										break;
								}
							}
						}

						Order currentOrder = currentAccount.CreateOrder(
							instrument,
							action,
							type,
							currentAccount.Connection.Options.Provider == Provider.Gain
							 || currentAccount.Connection.Options.Provider == Provider.Provider6
							 || currentAccount.Connection.Options.Provider == Provider.Provider10
							 || currentAccount.Connection.Options.Provider == Provider.Provider21
							 	? TimeInForce.Gtc : TimeInForce.Day,
							(int) Math.Max(1, quantityOrder * quantityMult),
							limitPrice,
							stopPrice,
							string.Empty, 
							string.Empty,
							OrderEntry.Automated);
						
						// Limit orders in SubmitAsIs mode with ConvertSeconds above zero are
						// queued until TradeStation reports its fill.
						if (TSOptions.OrderHandling.Equals(TSOrderHandling.SubmitAsIs) &&
							type == OrderType.Limit &&
							TSOptions.ConvertSeconds > 0)
						{
							lock (orders2Convert)
							{
								Trace.WriteLineIf(Globals.TraceSwitch.Order || Globals.TraceSwitch.Server, "Server.SmtpServer.ProcessTradeStation3a: " + currentOrder);
								orders2Convert.Add(currentOrder);
							}
						}
						
						currentOrder.UserData[Globals.ProductName].AppendChild(currentOrder.UserData.CreateElement("_QtyMult"));
						currentOrder.UserData[Globals.ProductName]["_QtyMult"].InnerText = quantityMult.ToString(CultureInfo.InvariantCulture);
						OrderSync orderSync = new OrderSync(
							workSpace, 
							signal);
						
						if (subject.ToUpper().IndexOf("FILLED ORDER") >= 0)
							orderSync.tsFilled = DateTime.Now;
						// Registered before Submit so status events from the submission find the
						// record in OnOrderStatus.
						orders2Sync.Add(currentOrder, orderSync);
						
						// watch for order status updates
						Trace.WriteLineIf(Globals.TraceSwitch.Order || Globals.TraceSwitch.Server, "Server.SmtpServer.ProcessTradeStation3b: " + currentOrder + " @ " + orderSync);
						currentOrder.Submit();
						askForConfirmation = false;
					}
				}
			}
		}
		
		/// <summary>
		/// Returns the live collection; ConnectNow replaces it after a failure, so a reference kept
		/// from before then no longer sees new slots.
		/// </summary>
		public SmtpSlotCollection SmtpSlots
		{
			get {	return slots;	}
		}

		/// <summary>
		/// Loaded once under a lock and cached for the process. A missing or unreadable config
		/// entry is replaced by defaults, which are saved back.
		/// </summary>
		public static TSOptions TSOptions
		{
			get	
			{	
				lock (typeof(TSOptions))
				{
					if (tsOptions == null)
						try
						{
							tsOptions = (TSOptions)new ConfigDeserializer(
								new string[] { "Options", "TSOptions" }, 
								typeof(TSOptions)).Deserialize();
						}
						catch
						{
							tsOptions = new TSOptions();
							new ConfigSerializer(
								new string[] { "Options", "TSOptions" }, 
								tsOptions).Serialize();
						}
					return tsOptions;
				}
			}
		}
		
		#region Private Classes
		/// <summary>
		/// Tracking record that pairs a submitted order with the workspace and signal of the
		/// TradeStation email that caused it. Globals.MinDate in filled or tsFilled means that side
		/// has not filled yet.
		/// </summary>
		private class OrderSync
		{
			/// <summary>
			/// Once true, the timer check skips the record for good.
			/// </summary>
			public bool reported;
			/// <summary>
			/// Together with workSpace, matched against later emails to find the orders they refer
			/// to.
			/// </summary>
			public string signal;
			public string workSpace;
			
			public DateTime filled			= Globals.MinDate;
			public DateTime submitted		= DateTime.Now;
			public DateTime tsFilled		= Globals.MinDate;
			
			public OrderSync (string workSpace, 
			                  string signal) 
			{ 
				this.signal = signal;
				this.workSpace = workSpace; 
			}
			
			public override string ToString() 
			{	
				return "workSpace='" + workSpace + "' signal='" + signal + "' reported=" + reported + " submitted='" + submitted + "' filled='" + filled + "' tsFilled='" + tsFilled + "'";
			}
		}
		#endregion
	}

}
