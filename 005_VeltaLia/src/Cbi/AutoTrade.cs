/*
 * Executes trading instructions read from semicolon-separated text files dropped into the user
 * data folder's incoming directory. It publishes order, position, strategy, account and connection
 * state back, both as files in the outgoing directory and as keyed values on Globals.AtiServer. A
 * FileSystemWatcher reports writes, and the handler marshals each one to the GUI thread;
 * ProcessFileNow then feeds every line to ProcessOif, which dispatches by command to the Process
 * methods. Account, order, position and connection events drive the Update overloads, and any file
 * write that fails is queued and retried once a second by a Windows Forms timer. All state is
 * static, the watcher doubles as the single-instance marker, and Enabled switches the watcher and
 * most of the publishing.
 */
#region Using declarations
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using VeltaLia.Data;
using VeltaLia.Gui;
using Wilson.ORMapper;
#endregion

namespace VeltaLia.Cbi
{	
	/// <summary>
	/// This class implements 'Automated Trading' based on order instruction files.
	/// </summary>
	public class AutoTrade : IDisposable
	{
		/// <summary>
		/// Maps an internal account name (key) to the first external name an instruction file used
		/// for it. FindAccountByName fills it and GetExternalAccounts reads it.
		/// </summary>
		private static SortedList				accounts2Extern;
		/// <summary>
		/// Connections whose status file failed to write, waiting for OnTick to retry them.
		/// </summary>
		private static ConnectionCollection		connections2Write;
		/// <summary>
		/// Cached default account name. Empty means not loaded yet, so the next DefaultAccount read
		/// goes back to the config.
		/// </summary>
		private static string					defaultAccount;
		/// <summary>
		/// Names of files already processed, consulted only while IgnoreDuplicateFiles is true.
		/// Names are added here and nothing in this class removes them.
		/// </summary>
		private static Hashtable				files;
		/// <summary>
		/// Watches the incoming folder. Being non-null marks that the single instance exists, and
		/// its EnableRaisingEvents flag is the live value behind Enabled.
		/// </summary>
		private static FileSystemWatcher		fsw;
		/// <summary>
		/// Orders whose status file failed to write, retried by OnTick.
		/// </summary>
		private static OrderCollection			orders2Write;
		/// <summary>
		/// Positions whose file failed to write, retried by OnTick.
		/// </summary>
		private static PositionCollection		positions2Write;
		/// <summary>
		/// A Windows Forms timer, so OnTick runs on the GUI message loop. Only a failed write
		/// switches it on, and it switches itself off once all three queues are empty.
		/// </summary>
		private static System.Windows.Forms.Timer	timer;

		/// <summary>
		/// Constructor.
		/// Throws a <see cref="System.ArgumentException">ArgumentException</see>  
		/// when this class has already been used once.
		/// </summary>
		public AutoTrade()
		{	
			// Locking on the type means two concurrent constructions cannot both see fsw as null.
			// Assigning fsw inside the lock is what claims the single instance, which is why the
			// second construction throws.
			lock (typeof(AutoTrade))
			{
				if (fsw != null)
					throw new ArgumentException("There only can be one instance of class AutoTrade.");	
				else
					fsw = new FileSystemWatcher();
			}
			
			// A missing incoming folder is created and a warning is traced. The outgoing folder is
			// created every time, because CreateDirectory does nothing when the folder already
			// exists.
			if (!Directory.Exists(Core.UserDataDir + "incoming"))
			{
				Trace.WriteLine("WARNING: creating directory '" + Core.UserDataDir + "incoming'");
				Directory.CreateDirectory(Core.UserDataDir + "incoming");
			}
			Directory.CreateDirectory(Core.UserDataDir + "outgoing");
			
			// These collections and the timer must exist before Enabled is read below, because its
			// setter republishes state through GetExternalAccounts and may touch the timer.
			accounts2Extern	= new SortedList();
			connections2Write	= new ConnectionCollection();
			defaultAccount	= string.Empty;
			files				= new Hashtable();
			
			// fsw
			fsw.NotifyFilter	= NotifyFilters.LastWrite; 
			// the watcher takes the path as is (Mono maps no backslashes for it)
			fsw.Path				= (Core.UserDataDir + "incoming").Replace('\\', Path.DirectorySeparatorChar);
			
			orders2Write		= new OrderCollection();
			positions2Write	= new PositionCollection();
			timer				= new System.Windows.Forms.Timer();
			
			// event handler
			fsw.Changed								+= new FileSystemEventHandler(OnFswChanged);
			// Account resets publish the pre-reset order state and zero everything else.
			// Connection changes attach per-account handlers. The global simulation flag gates the
			// live-trading commands.
			Account.BeforeReset						+= new EventHandler(OnBeforeResetAccount);
			Globals.Connections.ConnectionStatus	+= new ConnectionStatusEventHandler(OnConnectionStatus);
			Gui.Globals.GlobalSimulationModeChanged	+= new VeltaLia.Gui.GlobalSimulationModeChangedEventHandler(OnGlobalSimulationModeChanged);
			timer.Tick								+= new EventHandler(OnTick);
			
			// Enabled is read only for its side effect. The first read loads the stored setting
			// and passes it through the setter, which clears the outgoing folder and, when the
			// setting is on, purges incoming and starts the watcher.
			if (Enabled)
				{}
			
			// One-second retry interval. The timer stays off until some write fails.
			timer.Interval = 1000;
		}
		
		/// <summary>
		/// Runs when a connection's account collection announces an account; OnConnectionStatus
		/// attaches it. It wires that account's value, order-status and position events to the
		/// publishing handlers.
		/// </summary>
		private void Accounts_Account(object sender, AccountEventArgs e)
		{
			e.Account.AccountUpdate	+= new AccountUpdateEventHandler(OnAccountUpdate);
			e.Account.OrderStatus		+= new OrderStatusEventHandler(OnOrderStatus);
			e.Account.PositionUpdate	+= new PositionUpdateEventHandler(OnPositionUpdate);
		}
		
		/// <summary>
		/// Deletes every file in the outgoing folder. A file that cannot be deleted is logged and
		/// the remaining files are still attempted.
		/// </summary>
		private static void ClearOutgoingFolder()
		{
			string[] files = Directory.GetFiles(Core.UserDataDir + "outgoing");
			foreach (string file in files)
				try
				{
					File.Delete(file);
				}
				catch (Exception e)
				{
					LogEventArgs.ProcessEventArgs(new LogEventArgs("Outgoing file deletion error '" + file + "' Exception '" + e.Message + "'", LogLevel.Error, LogCategory.ATI));	
				}
		}
		
		/// <summary>
		/// Account used when an instruction leaves the account field empty; it is also the account
		/// published under the empty alias. The first read loads Options/AutoTradeDefaultAccount.
		/// If that throws, it falls back to the simulation account name and writes that back to the
		/// config. The setter changes only the cached value, not the stored config.
		/// </summary>
		public static string DefaultAccount
		{
			get
			{
				lock(typeof(Globals))
				{
					// An empty string doubles as "not loaded", so setting the property to "" makes
					// the next read reload from config.
					if (defaultAccount.Length == 0)
					{
						try
						{
							defaultAccount = (string) new ConfigDeserializer(new string[] {"Options", "AutoTradeDefaultAccount"}, typeof(string)).Deserialize(); 
						}
						catch (Exception)
						{
							defaultAccount = Connection.SimulationAccountName;
							new ConfigSerializer(new string[] {"Options", "AutoTradeDefaultAccount"}, defaultAccount).Serialize(); 
						}
					}	
					
					// The return happens inside the lock, so a reader never sees a half-finished
					// load.
					return defaultAccount;
				}
			}
			set
			{
				// The setter does not lock, unlike the getter.
				defaultAccount = value;
			}
		}
		
		/// <summary>
		/// Implementation of <see cref="System.IDisposable">IDisposable</see>.
		/// </summary>
		public void Dispose()
		{
			// Detaches handlers only from accounts of connections that are currently Connected,
			// taking the same Connections-then-Accounts lock order used everywhere else in this
			// class.
			lock (Globals.Connections)
			{
				foreach (Connection connection in Globals.Connections)
					if (connection.Status == ConnectionStatus.Connected)
						lock (connection.Accounts)
							foreach (Account account in connection.Accounts)
							{
								account.AccountUpdate	-= new AccountUpdateEventHandler(OnAccountUpdate);
								account.OrderStatus		-= new OrderStatusEventHandler(OnOrderStatus);
								account.PositionUpdate	-= new PositionUpdateEventHandler(OnPositionUpdate);
							}
			}
			
			Globals.Connections.ConnectionStatus	-= new ConnectionStatusEventHandler(OnConnectionStatus);
			
			if (fsw != null)
			{
				fsw.EnableRaisingEvents = false;
				fsw.Dispose();
			}
			
			// Clearing fsw makes Enabled report false from now on. It also makes the
			// single-instance check pass again for a later construction.
			fsw = null;
			
			if (timer != null)
			{
				timer.Enabled = false;
				timer.Dispose();
			}

			timer = null;
		}
		
		/// <summary>
		/// This property turns AutoTrade on or off.
		/// </summary>
		public static bool Enabled
		{
			// Returns false before the constructor has created the watcher and after Dispose has
			// cleared it. The first read loads Options/AutoTrade/Enabled, writing false back when
			// that fails. It then routes the value through the setter so folder cleanup and
			// republishing run once at startup.
			get
			{
				lock (typeof(AutoTrade))
				{
					if (fsw == null)
						return false;
					
					// The setter takes the same lock again, which Monitor allows on the owning
					// thread. settingsLoaded is set before that call, so the load happens only
					// once.
					if (!settingsLoaded)
					{
						try
						{
							fsw.EnableRaisingEvents = (bool) new ConfigDeserializer(new string[] {"Options", "AutoTrade", "Enabled"}, typeof(bool)).Deserialize();
						}
						catch (Exception)
						{
							fsw.EnableRaisingEvents = false;
							new ConfigSerializer(new string[] {"Options", "AutoTrade", "Enabled"}, fsw.EnableRaisingEvents).Serialize();
						}
						
						settingsLoaded = true;
						Enabled = fsw.EnableRaisingEvents;
					}
				
					// License usage is logged at most once per process, whether enabling first
					// happens here or in the setter.
					if (fsw.EnableRaisingEvents && !logged)
					{
						License.Log("AutoTrade");
						logged = true;
					}
					
					return fsw.EnableRaisingEvents;
				}
			}
			// Enabling clears outgoing and deletes leftover incoming files so old instructions are
			// not executed. It then republishes the orders, positions, strategies and account
			// values of every connected account. Disabling clears outgoing and stops the retry
			// timer. The watcher is switched last, so no new file is picked up before the purge.
			// The value is not written to config here.
			set
			{
				lock (typeof(AutoTrade))
				{
					if (value && !logged)
					{
						License.Log("AutoTrade");
						logged = true;
					}
				}
				
				ClearOutgoingFolder();
				
				if (value)
				{
					// Deletion failures are logged per file and do not stop the loop.
					string[] files = Directory.GetFiles(Core.UserDataDir + "incoming");
					foreach (string file in files)
						try
						{
							File.Delete(file);
						}
						catch (Exception e)
						{
							LogEventArgs.ProcessEventArgs(new LogEventArgs("Incoming file deletion error '" + file + "' Exception '" + e.Message + "'", LogLevel.Error, LogCategory.ATI));	
						}
					
					// Lock order is Connections, then Accounts, then the account's Orders,
					// Positions or Strategies, matching the other traversals in this class.
					lock (Globals.Connections)
						foreach (Connection connection in Globals.Connections)
							if (connection.Status == ConnectionStatus.Connected)
								lock (connection.Accounts)
									foreach (Account account in connection.Accounts)
									{
										lock (account.Orders)
											foreach (Order order in account.Orders)
												Update(order);
											
										lock (account.Positions)
											foreach (Position position in account.Positions)
												Update(position, Operation.Insert);
											
										lock (account.Strategies)
											foreach (VeltaLia.Strategy.StrategyBase strategyBase in account.Strategies)
												Update(strategyBase);
										
										// Account totals are written under every alias, so a
										// client reading under whichever name it used finds them.
										foreach (string externalAccountName in GetExternalAccounts(account))
											Update(account, externalAccountName);
									}
				}
				else
					timer.Enabled = false;
				
				fsw.EnableRaisingEvents = value;
			}
		}
		
		/// <summary>
		/// An empty name means DefaultAccount. The match compares both names upper-cased, so it
		/// ignores case. The first match across all connections is returned, or null when there is
		/// none.
		/// </summary>
		private static Account FindAccountByName(string accountName)
		{
			string account = accountName;
			
			if (account.Length == 0)
				account = DefaultAccount;
			
			lock (Globals.Connections)
				foreach (Connection connection in Globals.Connections)
					lock (connection.Accounts)
						foreach (Account innerAccount in connection.Accounts)
							if (innerAccount.Name.ToUpper() == account.ToUpper())
							{
								// Records an alias only when the external name is not yet a value
								// and the internal name is not yet a key, so the first spelling
								// wins. Example: an instruction naming "acc1" for account "ACC1"
								// stores ACC1→"acc1". A later "Acc1" is ignored. An empty name for
								// the default account stores ACC1→"".
								int index = accounts2Extern.GetValueList().IndexOf(accountName);
								if (index < 0 && !accounts2Extern.Contains(innerAccount.Name))
									accounts2Extern.Add(innerAccount.Name, accountName);
								
								return innerAccount;
							}
			
			return null;
		}
		
		/// <summary>
		/// Finds an order by its user order ID.
		/// </summary>
		/// <param name="Id">User order ID</param>
		/// <returns>The found instance of <see cref="VeltaLia.Cbi.Order">Order</see>, otherwise null reference if user order ID can't
		/// be found.</returns>
		public static Order FindOrderByUserOrderId(string Id)
		{
			// Scans each account's orders from the highest index down. If two orders share an ID,
			// the one at the higher index in the first account searched is returned. IDs compare
			// through GetOrderId, so either a file-supplied ID or the order token matches.
			lock (Globals.Connections)
				foreach (Connection connection in Globals.Connections)
					lock (connection.Accounts)
						foreach (Account account in connection.Accounts)
							lock (account.Orders)
								for (int index = account.Orders.Count - 1; index >= 0; index--)
									if (GetOrderId(account.Orders[index]) == Id)
										return account.Orders[index];
	
			return null;
		}
		
		/// <summary>
		/// Finds a running strategy by its strategy unique ID.
		/// </summary>
		/// <param name="strategyId">Strategy unique ID</param>
		/// <returns>The found instance of <see cref="VeltaLia.Strategy.AtmStrategy">AtmStrategy</see>, otherwise null reference if strategy unique ID can't
		/// be found.</returns>
		public static VeltaLia.Strategy.AtmStrategy FindStrategyByName(string strategyId)
		{
			// Only running ATM strategies in the Regular category match, and the name comparison
			// is exact and case-sensitive.
			lock (Globals.Connections)
				foreach (Connection connection in Globals.Connections)
					lock (connection.Accounts)
						foreach (Account account in connection.Accounts)
							lock (account.Strategies)
								foreach (VeltaLia.Strategy.StrategyBase strategyBase in account.Strategies)
									if (strategyBase is VeltaLia.Strategy.AtmStrategy && strategyBase.Category == VeltaLia.Strategy.Category.Regular &&
										strategyBase.Name == strategyId && strategyBase.Running)
										return (VeltaLia.Strategy.AtmStrategy) strategyBase;
			
			return null;
		}
		
		/// <summary>
		/// Builds the names under which an account's values are published. These are its recorded
		/// alias; the empty name and the default name when it is the default account; and its own
		/// name, with no duplicates. Example: default account "ACC1" with alias "acc1" yields
		/// "acc1", "" and "ACC1".
		/// </summary>
		internal static StringCollection GetExternalAccounts(Account internalAccount)
		{
			StringCollection externalAccounts = new StringCollection();
			
			if (accounts2Extern.Contains(internalAccount.Name))
				externalAccounts.Add(accounts2Extern[internalAccount.Name] as string);
			
			if (internalAccount.Name == DefaultAccount && !externalAccounts.Contains(string.Empty))
				externalAccounts.Add(string.Empty);
			
			if (internalAccount.Name == DefaultAccount && !externalAccounts.Contains(DefaultAccount))
				externalAccounts.Add(DefaultAccount);
			
			if (!externalAccounts.Contains(internalAccount.Name))
				externalAccounts.Add(internalAccount.Name);
					
			return externalAccounts;
		}
		
		/// <summary>
		/// Prefers the ID an instruction file attached in the order's UserData. An order without
		/// one, or with an empty one, is identified by its token. Files, values and lookups all use
		/// this same ID.
		/// </summary>
		private static string GetOrderId(Order order)
		{	
			if (order.UserData[Globals.ProductName]["AutomatedTradingOrderId"] != null && order.UserData[Globals.ProductName]["AutomatedTradingOrderId"].InnerText.Length > 0)
				return order.UserData[Globals.ProductName]["AutomatedTradingOrderId"].InnerText;

			return order.Token;	// uniq order ID
		}
		
		/// <summary>
		/// Used to enable/disable the check for duplicated IncomingData watcher events. 
		/// </summary>
		public static bool IgnoreDuplicateFiles
		{	
			// Tri-state cache: -1 not loaded, 0 false, 1 true. Once loaded, reads return without
			// locking. The lock and second check make only one thread load it. When the config
			// read throws, it stores false and writes that back.
			get
			{
				if (ignoreDuplicateFiles != -1)
					return ignoreDuplicateFiles == 1;
				
				lock (typeof(ConnectOptions))
				{
					if (ignoreDuplicateFiles == -1)
					{
						try
						{
							ignoreDuplicateFiles = (bool) new ConfigDeserializer(new string[] {"Options", "IgnoreDuplicateFiles"}, typeof(bool)).Deserialize() ? 1 : 0;
						}
						catch (Exception)
						{
							ignoreDuplicateFiles = 0;
							new ConfigSerializer(new string[] {"Options", "IgnoreDuplicateFiles"}, ignoreDuplicateFiles == 1).Serialize();
						}
					}
					
					return ignoreDuplicateFiles == 1;
				}
			}
			set
			{
				// Only the cached value changes; the config is not updated.
				ignoreDuplicateFiles = value ? 1 : 0;
			}
		}
		
		/// <summary>
		/// Runs whether or not Enabled is set. Only buying power, cash value and realized
		/// profit/loss are published, formatted with the invariant culture so the decimal separator
		/// is always a period.
		/// </summary>
		private void OnAccountUpdate(object sender, AccountUpdateEventArgs e)
		{
			if (e.ItemType == AccountItem.BuyingPower)
			{
				foreach (string externalAccountName in GetExternalAccounts(e.Account))
					Globals.AtiServer.SetValue("BuyingPower|" + externalAccountName, e.Value.ToString(CultureInfo.InvariantCulture));
			}
			else if (e.ItemType == AccountItem.CashValue)
			{
				foreach (string externalAccountName in GetExternalAccounts(e.Account))
					Globals.AtiServer.SetValue("CashValue|" + externalAccountName, e.Value.ToString(CultureInfo.InvariantCulture));
			}
			else if (e.ItemType == AccountItem.RealizedProfitLoss)
			{
				foreach (string externalAccountName in GetExternalAccounts(e.Account))
					Globals.AtiServer.SetValue("RealizedPnL|" + externalAccountName, e.Value.ToString(CultureInfo.InvariantCulture));
			}
		}
		
		/// <summary>
		/// The sender must be the Account being reset. Order state is published as it stands before
		/// the reset. Position, strategy and list values are then zeroed or emptied under every
		/// alias, so readers do not keep old numbers.
		/// </summary>
		private void OnBeforeResetAccount(object sender, EventArgs e)
		{
			lock (((Account) sender).Orders)
				foreach (Order order in ((Account) sender).Orders)
				{
					string orderId = GetOrderId(order);

					Globals.AtiServer.SetValue("OrderStatus|" + orderId,	order.OrderState.ToString());
					Globals.AtiServer.SetValue("Filled|" + orderId,			order.Filled.ToString(CultureInfo.InvariantCulture));
					Globals.AtiServer.SetValue("AvgFillPrice|" + orderId,	order.AvgFillPrice.ToString(CultureInfo.InvariantCulture));
				}
			
			lock (((Account) sender).Positions)
				foreach (Position position in ((Account) sender).Positions)
					foreach (string externalInstrumentName in ExternalAdapter.GetExternalInstrument(position.Instrument))
						foreach (string externalAccountName in GetExternalAccounts((Account) sender))
						{
							// One pair of keys for every combination of external instrument name
							// and account alias.
							Globals.AtiServer.SetValue("MarketPosition|" + externalInstrumentName + "|" + externalAccountName, 0.ToString(CultureInfo.InvariantCulture));
							Globals.AtiServer.SetValue("AvgEntryPrice|" + externalInstrumentName + "|" + externalAccountName, 0.ToString(CultureInfo.InvariantCulture));
						}
				
			lock (((Account) sender).Strategies)
				foreach (VeltaLia.Strategy.StrategyBase strategyBase in ((Account) sender).Strategies)
					if (strategyBase is VeltaLia.Strategy.AtmStrategy)
					{
						Globals.AtiServer.SetValue("StrategyPosition|" + strategyBase.Name, 0.ToString(CultureInfo.InvariantCulture));
						Globals.AtiServer.SetValue("StopOrders|" + strategyBase.Name, string.Empty);
						Globals.AtiServer.SetValue("TargetOrders|" + strategyBase.Name, string.Empty);
					}
			
			foreach (string externalAccountName in GetExternalAccounts((Account) sender))
			{
				Globals.AtiServer.SetValue("Orders|" + externalAccountName, string.Empty);
				Globals.AtiServer.SetValue("Strategies|" + externalAccountName, string.Empty);
			}
		}
		
		/// <summary>
		/// Attaches Accounts_Account only on a Connecting→Connected transition; every other
		/// transition detaches it. When enabled, and the connection is neither connecting nor lost,
		/// it writes the status file and, if connected, republishes all account state.
		/// </summary>
		private void OnConnectionStatus(object sender, ConnectionStatusEventArgs e)
		{
			if (e.Status == ConnectionStatus.Connected && e.OldStatus == ConnectionStatus.Connecting)
				e.Connection.Accounts.Account += new AccountEventHandler(Accounts_Account);
			else
				e.Connection.Accounts.Account -= new AccountEventHandler(Accounts_Account);
			
			if (Enabled && e.Connection.Status != ConnectionStatus.Connecting && e.Connection.Status != ConnectionStatus.ConnectionLost)
			{
				// Uses the connection's current Status rather than e.Status when deciding what to
				// write.
				Update(e.Connection);
				
				if (e.Connection.Status == ConnectionStatus.Connected)
					lock (e.Connection.Accounts)
						foreach (Account account in e.Connection.Accounts)
						{
							lock (account.Orders)
								foreach (Order order in account.Orders)
									Update(order);
						
							lock (account.Positions)
								foreach (Position position in account.Positions)
									Update(position, Operation.Insert);
								
							lock (account.Strategies)
								foreach (VeltaLia.Strategy.StrategyBase strategyBase in account.Strategies)
									Update(strategyBase);
							
							foreach (string externalAccountName in GetExternalAccounts(account))
								Update(account, externalAccountName);
						}
			}
		}
		
		/// <summary>
		/// Watcher events arrive on a thread-pool thread. Invoke blocks until ProcessFileNow has
		/// finished on the synchronizing thread, so instruction files are processed one at a time
		/// there.
		/// </summary>
		private void OnFswChanged(object sender, FileSystemEventArgs e)
		{
			Globals.SynchronizeInvoke.Invoke(new Connection.WorkerArgs1(ProcessFileNow), new object[] {e});
		}
		
		private void OnGlobalSimulationModeChanged(object sender, VeltaLia.Gui.GlobalSimulationModeChangedEventArgs e)
		{
			// Read by placing, closing and cancel-all to restrict them to simulation accounts.
			globalSimulationMode = e.Enabled;
		}
		
		/// <summary>
		/// Rewrites the order's file and values, then refreshes each alias's order and strategy
		/// lists, since the order may be new to them.
		/// </summary>
		private void OnOrderStatus(object sender, OrderStatusEventArgs e)
		{
			if (!Enabled)
				return;
			
			Update(e.Order);
			
			foreach (string externalAccountName in GetExternalAccounts(e.Order.Account))
				Update(e.Order.Account, externalAccountName);
		}
		
		private void OnPositionUpdate(object sender, PositionUpdateEventArgs e)
		{
			if (Enabled)
				Update(e.Position, e.Operation);
		}
		
		/// <summary>
		/// Each queue is copied and cleared before retrying. A failing Update adds the item back to
		/// the live queue, so iterating the copy avoids changing the collection under enumeration.
		/// Only still-failing items remain for the next tick.
		/// </summary>
		private void OnTick(object sender, EventArgs e)
		{
			OrderCollection		orders		= null;
			PositionCollection	positions	= null;
			ConnectionCollection connections  = null;
			
			if (orders2Write.Count > 0)
			{
				orders = (OrderCollection) orders2Write.Clone();
				orders2Write.Clear();
				
				foreach (Order order in orders)
					Update(order);
			}
			
			if (positions2Write.Count > 0)
			{
				positions = (PositionCollection) positions2Write.Clone();
				positions2Write.Clear();
				
				foreach (Position position in positions)
					Update(position, position.MarketPosition == MarketPosition.Flat ? Operation.Remove : Operation.Insert);
			}
			
			if (connections2Write.Count > 0)
			{
				connections = (ConnectionCollection) connections2Write.Clone();
				connections2Write.Clear();
			
				foreach (Connection connection in connections)
					Update(connection);
			}
			
			// The timer stops only after a tick in which every retry succeeded.
			if (orders2Write.Count == 0 && positions2Write.Count == 0 && connections2Write.Count == 0)
				timer.Enabled = false;
		}
		
		/// <summary>
		/// An instruction line has 13 semicolon-separated fields. They are: 0 command, 1 account, 2
		/// instrument, 3 action, 4 quantity, 5 order type, 6 limit price, 7 stop price, 8 time in
		/// force, 9 passed through to CreateOrder, 10 order ID, 11 strategy template, 12 strategy
		/// ID. Example: "CANCELALLORDERS" followed by twelve semicolons has 13 fields.
		/// </summary>
		internal static void ProcessOif(string line)
		{
			string[]	oif		= line.Split(';');
			string		command	= oif[0].ToUpper();
			
			// Split always returns at least one element, so reading oif[0] first is fine. An empty
			// line gives one field and is rejected here.
			if (oif.Length != 13)
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("OIF, '" + line + "' has invalid # of parameters, should be 13 but is " + oif.Length.ToString(), LogLevel.Error, LogCategory.ATI));	
				return;
			}
			
			LogEventArgs.ProcessEventArgs(new LogEventArgs("AT, '" + line + "' processing ", LogLevel.Information, LogCategory.ATI));

			// The command is matched upper-cased, so commands are case-insensitive. The handlers
			// re-split the line themselves.
			switch (command)
			{
				case "PLACE"			: 
				case "REVERSEPOSITION"	: ProcessPlaceAndReverse(line); break;
				case "CHANGE"			: ProcessChange(line); break;
				case "CANCEL"			: ProcessCancel(line); break;
				case "CLOSEPOSITION"	: ProcessClosePosition(line); break;
				case "CLOSESTRATEGY"	: ProcessCloseStrategy(line); break;
				case "CANCELALLORDERS"	: ProcessCancelAllOrders(); break;
				case "FLATTENEVERYTHING": ProcessFlattenEverything(); break;
				default : LogEventArgs.ProcessEventArgs(new LogEventArgs("OIF, '" + line + "' command parameter '" + command + "' is unknown", LogLevel.Error, LogCategory.ATI)); break;
			}
		}
		
		/// <summary>
		/// Validates account, simulation mode, connection, instrument, action, quantity, type,
		/// prices and time in force, in that order, logging and returning at the first failure. It
		/// then takes one of three paths. With no template and no strategy ID it submits a plain
		/// order. With a strategy ID only it adds the order to that running strategy. With a
		/// template it starts a new strategy.
		/// </summary>
		private static void ProcessPlaceAndReverse(string line)
		{
			string[]	oif			= line.Split(';');
			Account		account		= FindAccountByName(oif[1]);
			Instrument	instrument	= null;
			OrderAction	action		= OrderAction.Buy;
			int			quantity	= 0;
			OrderType	orderType	= OrderType.Limit;
			double		limitPrice	= 0;
			double		stopPrice	= 0;
			TimeInForce	timeInForce	= TimeInForce.Day;
	        
		    if (account == null)
		    {
		    	LogEventArgs.ProcessEventArgs(new LogEventArgs("OIF, '" + line + "' account does not exist '" + oif[1] + "'", LogLevel.Error, LogCategory.ATI));	
		    	return;
		    }
		    
			// While global simulation mode is on, only simulation accounts may trade.
			if (globalSimulationMode && account.Mode != Mode.Simulation)
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("You can't place live trades while in global simulation mode.", LogLevel.Error, LogCategory.ATI));	
				return;
			}

	        // A lost connection is still accepted, as in the other handlers except CLOSESTRATEGY.
	        if (account.Connection.Status != ConnectionStatus.Connected && 
				account.Connection.Status != ConnectionStatus.ConnectionLost)
	        {
	        	LogEventArgs.ProcessEventArgs(new LogEventArgs("OIF, '" + line + "' account '" + account.Name + "' not connected'", LogLevel.Error, LogCategory.ATI));	
	        	return;
	        }
	        
	        // The file's instrument name is translated to an internal instrument; unknown names
	        // stop here.
	        instrument = ExternalAdapter.GetInstrument(oif[2]);
			if (instrument == null)
	        {
	        	LogEventArgs.ProcessEventArgs(new LogEventArgs("OIF, '" + line + "' holds unknown instrument '" + oif[2] + "'", LogLevel.Error, LogCategory.ATI));
	        	return;
	        }
			
			try
			{
				action = (OrderAction) Enum.Parse(typeof(OrderAction), oif[3], true);
			}
			catch
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("OIF, '" + line + "' invalid action parameter '" + oif[3] + "'", LogLevel.Error, LogCategory.ATI));
				return;
			}
			
			try
			{
				// An empty quantity leaves 0.
				if (oif[4].Length > 0)
					quantity = Convert.ToInt32(oif[4], CultureInfo.InvariantCulture);
			}
			catch
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("OIF, '" + line + "' holds invalid quantity '" + oif[4] + "'", LogLevel.Error, LogCategory.ATI));
				return;
			}
			
			try
			{
				orderType = (OrderType) Enum.Parse(typeof(OrderType), oif[5], true);
			}
			catch
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("OIF, '" + line + "' invalid order type parameter '" + oif[5] + "'", LogLevel.Error, LogCategory.ATI));
				return;
			}
			
			// A bad or empty price is fatal only for order types that use it; otherwise it stays
			// 0. Example: a market order with limit field "abc" proceeds with limitPrice 0.
			try
			{
				if (oif[6].Length > 0)
					limitPrice = Convert.ToDouble(oif[6], CultureInfo.InvariantCulture);
			}
			catch
			{
				if (orderType == OrderType.Limit || orderType == OrderType.StopLimit)
				{
					LogEventArgs.ProcessEventArgs(new LogEventArgs("OIF, '" + line + "' holds invalid limit price '" + oif[6] + "'", LogLevel.Error, LogCategory.ATI));
					return;
				}
			}
			
			try
			{
				if (oif[7].Length > 0)
					stopPrice = Convert.ToDouble(oif[7], CultureInfo.InvariantCulture);
			}
			catch
			{
				if (orderType == OrderType.Stop || orderType == OrderType.StopLimit)
				{
					LogEventArgs.ProcessEventArgs(new LogEventArgs("OIF, '" + line + "' holds invalid stop price '" + oif[7] + "'", LogLevel.Error, LogCategory.ATI));
					return;
				}
			}
			
			try
			{
				// An empty time in force keeps Day. The parsed value must also be one the
				// account's connection supports.
				if (oif[8].Length > 0)
					timeInForce = (TimeInForce) Enum.Parse(typeof(TimeInForce), oif[8], true);
			}
			catch
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("OIF, '" + line + "' holds invalid time in force parameter '" + oif[8] + "'", LogLevel.Error, LogCategory.ATI));
				return;
			}
			
			if (Array.IndexOf(account.Connection.TimeInForces, timeInForce) < 0)				
	         {	
	         	LogEventArgs.ProcessEventArgs(new LogEventArgs("OIF, '" + line + "' time in force parameter not supported by this account '" + oif[8] + "'", LogLevel.Error, LogCategory.ATI));	
	         	return;
	         }
			
			// Reversal ignores the file's action. It takes the side opposite the current position,
			// so long becomes Sell and anything else Buy. It closes the position through
			// ProcessClosePosition on the same line, then places the new order for the quantity in
			// field 4.
			if (oif[0].ToUpper() == "REVERSEPOSITION")
			{
				Position position = account.Positions.FindByInstrument(instrument);
				if (position == null)
				{
					LogEventArgs.ProcessEventArgs(new LogEventArgs("OIF, '" + line + "' there is no position to reverse", LogLevel.Error, LogCategory.ATI));
					return;
				}
				
				action = position.MarketPosition == MarketPosition.Long ? OrderAction.Sell : OrderAction.Buy;
				ProcessClosePosition(line);
			}
		        
 			// The confirmation dialog appears only when confirmation is globally on and the
 			// command is not a reversal. Any answer but Yes drops the instruction.
 			if (Order.ConfirmOrderPlacement && oif[0].ToUpper() != "REVERSEPOSITION")
	        {
	        	ConfirmOrderSubmission confirmOrderSubmission = new ConfirmOrderSubmission();
	        	confirmOrderSubmission.SetOrderInfo(instrument, quantity, action, orderType, limitPrice, stopPrice);
	        	if (confirmOrderSubmission.ShowDialog() != DialogResult.Yes) 
	        		return;
	        }
			
			// Plain order. The file's order ID is attached before Submit, so any status written
			// after submission is keyed by it.
			if (oif[11].Length == 0 && oif[12].Length == 0)
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Submitting order without strategy...", LogLevel.Information, LogCategory.Order));
				Order order = account.CreateOrder(instrument, action, orderType, timeInForce, quantity, limitPrice, stopPrice, oif[9], string.Empty, OrderEntry.Automated);
				
				if (oif[10].Length > 0)
				{
					order.UserData[Globals.ProductName].AppendChild(order.UserData.CreateElement("AutomatedTradingOrderId"));
					order.UserData[Globals.ProductName]["AutomatedTradingOrderId"].InnerText = oif[10];
				}
				
				order.Submit();
				return;
			}
			
			// Adding to a running strategy. Example: while the strategy is flat with a Buy entry
			// pending, a Sell is refused, because it would act as an exit before any entry filled.
			if (oif[11].Length == 0 && oif[12].Length > 0)
			{
				VeltaLia.Strategy.AtmStrategy strategy = FindStrategyByName(oif[12]);
				if (strategy == null)
				{
					LogEventArgs.ProcessEventArgs(new LogEventArgs("OIF, '" + line + "' strategy id '" + oif[12] + "' does not exist", LogLevel.Error, LogCategory.ATI));
					return;
				}
				
				if (strategy.Position.MarketPosition == MarketPosition.Flat && strategy.EntryOrders.Count > 0)
				{
					OrderAction entryAction = strategy.EntryOrders[0].OrderAction;
					if (((entryAction == OrderAction.Buy || entryAction == OrderAction.BuyToCover) && (action == OrderAction.Sell || action == OrderAction.SellShort))
						|| ((entryAction == OrderAction.Sell || entryAction == OrderAction.SellShort) && (action == OrderAction.Buy || action == OrderAction.BuyToCover)))
					{
						LogEventArgs.ProcessEventArgs(new LogEventArgs("You can't submit an exit order to a strategy until any of its entry orders has been filled.", LogLevel.Alert, LogCategory.Strategy));
						return;
					}
				}
				
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Submitting order to an active strategy", LogLevel.Information, LogCategory.Order));
				strategy.Orders.Add(account.CreateOrder(instrument, action, orderType, timeInForce, quantity, limitPrice, stopPrice, oif[9], string.Empty, OrderEntry.Automated));
				return;
			}
			
			// Starting a new strategy from a template requires the licensed feature.
			if (Array.IndexOf(License.LicensedFeatures, LicensedFeature.AdvancedStrategyManagement) < 0)
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("OIF, '" + line + "' you are not authorized for the Advanced Strategy Management feature", LogLevel.Error, LogCategory.ATI));
				return;
			}
			
			// A strategy ID already used by a running strategy is refused. An empty ID skips this
			// check and gets a generated name later.
			VeltaLia.Strategy.StrategyBase strategyBase = null;
			if (oif[12].Length > 0)
				strategyBase = FindStrategyByName(oif[12]);
			
			if (strategyBase != null)
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("OIF, '" + line + "' strategy id '" + oif[12] + "' already in use", LogLevel.Error, LogCategory.ATI));
				return;
			}
			
			// Loads templates whose name equals field 11 in category 2. If several ATM rows match,
			// the last one wins. The code works on the object Clone returns rather than the loaded
			// template.
			SelectProcedure selectProcedure = new SelectProcedure(typeof(VeltaLia.Strategy.StrategyData), "select * from nt_strategy where name = @name and category = 2");
			selectProcedure.AddParameter("@name", oif[11]);
			foreach (VeltaLia.Strategy.StrategyData strategyData in (CollectionBase) VeltaLia.Db.Globals.Engine.GetObjectSet(selectProcedure))
				if (strategyData.Strategy is VeltaLia.Strategy.AtmStrategy)
					strategyBase = (VeltaLia.Strategy.AtmStrategy) ((VeltaLia.Strategy.AtmStrategy) strategyData.Strategy).Clone();
			
			if (strategyBase == null)
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("OIF, '" + line + "' holds invalid strategy template name '" + oif[11] + "'", LogLevel.Error, LogCategory.ATI));
				return;
			}
			
			int									strategyQuantity	= 0;
			VeltaLia.Strategy.AtmStrategy	atmStrategy			= null;
			if (strategyBase is VeltaLia.Strategy.AtmStrategy)
				atmStrategy = (VeltaLia.Strategy.AtmStrategy) strategyBase;
			
			// Strategy quantity is the sum of bracket quantities. Example: brackets of 1 and 2
			// give 3. An order quantity of 2 is rejected, 3 passes and 4 passes with a warning.
			foreach (VeltaLia.Strategy.Bracket bracket in atmStrategy.Brackets)
				strategyQuantity += bracket.Quantity;
			
			if (quantity < strategyQuantity)
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("OIF, '" + line + "' order quantity '" + quantity + "' must be equal to or greater than strategy quantity '" + strategyQuantity + "'", LogLevel.Error, LogCategory.ATI));
				return;
			}
			
			if (quantity > strategyQuantity)
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Entry order quantity is greater than cumulative totals of stop loss/profit target quantities", LogLevel.Warning, LogCategory.Strategy));
			
			atmStrategy.Template = oif[11];
			// Shadow templates are dropped for simulation accounts, with a warning.
			if (atmStrategy.ShadowTemplate.Length > 0 && account.Mode == Mode.Simulation)
			{
				atmStrategy.ShadowTemplate = string.Empty;
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Can't initiate a shadow strategy from a simulation account", LogLevel.Warning, LogCategory.Strategy));
			}
			     	
			LogEventArgs.ProcessEventArgs(new LogEventArgs("Submitting order with strategy", LogLevel.Information, LogCategory.Order));
			strategyBase.Category	= VeltaLia.Strategy.Category.Regular;
			// An empty strategy ID gets a new GUID as the strategy name.
			strategyBase.Name		= oif[12].Length == 0 ? Guid.NewGuid().ToString() : oif[12];
			
			Order strategyOrder = account.CreateOrder(instrument, action, orderType, timeInForce, quantity, limitPrice, stopPrice, oif[9], string.Empty, OrderEntry.Automated);
			strategyBase.Orders.Add(strategyOrder);
			
			// The file's order ID is attached to the entry order so status files and lookups use
			// it.
			if (oif[10].Length > 0)
			{
				strategyOrder.UserData[Globals.ProductName].AppendChild(strategyOrder.UserData.CreateElement("AutomatedTradingOrderId"));
				strategyOrder.UserData[Globals.ProductName]["AutomatedTradingOrderId"].InnerText = oif[10];
			}
			
			atmStrategy.UseStopMarket	= false;
			// Running is set last, after the entry order, its ID and the stop setting are in
			// place.
			strategyBase.Running		= true;
		} // end of ProcessPlaceAndReverse
		
		/// <summary>
		/// Zero or empty quantity and prices mean "leave unchanged", and field 10 is required. With
		/// a strategy ID, field 10 names a strategy order such as "entry1" or "stop2". Without one,
		/// field 10 is looked up as an order ID.
		/// </summary>
		private static void ProcessChange(string line)
		{				
			string[]	oif			= line.Split(';');
			double		limitPrice	= 0;
			int			quantity	= 0;
			double		stopPrice	= 0;
			
			if (oif[10].Length == 0)
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("OIF, '" + line + "' is missing order ID/Name parameter", LogLevel.Error, LogCategory.ATI));
				return;
			}
			
			try
			{
				if (oif[4].Length > 0)
					quantity = Convert.ToInt32(oif[4], CultureInfo.InvariantCulture);
			}
			catch
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("OIF, '" + line + "' holds invalid quantity '" + oif[4] + "'", LogLevel.Error, LogCategory.ATI));
				return;
			}
			
			try
			{
				if (oif[6].Length > 0)
					limitPrice = Convert.ToDouble(oif[6], CultureInfo.InvariantCulture);
			}
			catch
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("OIF, '" + line + "' holds invalid limit price '" + oif[6] + "'", LogLevel.Error, LogCategory.ATI));
				return;
			}
			
			try
			{
				if (oif[7].Length > 0)
					stopPrice = Convert.ToDouble(oif[7], CultureInfo.InvariantCulture);
			}
			catch
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("OIF, '" + line + "' holds invalid stop price '" + oif[7] + "'", LogLevel.Error, LogCategory.ATI));
				return;
			}
			
			if (oif[12].Length > 0)
			{
				VeltaLia.Strategy.AtmStrategy strategy = FindStrategyByName(oif[12]);
				
				if (strategy == null)
		        {
		        	LogEventArgs.ProcessEventArgs(new LogEventArgs("OIF, '" + line + "' unknown strategy", LogLevel.Error, LogCategory.ATI));
		        	return;
		        }
	
		        if (strategy.Account.Connection.Status != ConnectionStatus.Connected && 
								strategy.Account.Connection.Status != ConnectionStatus.ConnectionLost)
		        {
		        	LogEventArgs.ProcessEventArgs(new LogEventArgs("OIF, '" + line + "' account '" + strategy.Account.Name + "' not connected", LogLevel.Error, LogCategory.ATI));	
		        	return;
		        }

				// Accepted names are entry, exit, stop or target, case-insensitive, followed by a
				// number that does not start with 0. Example: "Target2" passes; "target0" and
				// "target" fail.
				if (!Regex.Match(oif[10], "^entry[1-9][0-9]*$", RegexOptions.IgnoreCase).Success && !Regex.Match(oif[10], "^exit[1-9][0-9]*$", RegexOptions.IgnoreCase).Success
					&& !Regex.Match(oif[10], "^stop[1-9][0-9]*$", RegexOptions.IgnoreCase).Success && !Regex.Match(oif[10], "^target[1-9][0-9]*$", RegexOptions.IgnoreCase).Success)
		        {
		        	LogEventArgs.ProcessEventArgs(new LogEventArgs("OIF, '" + line + "' invalid order ID/Name '" + oif[10] + "'", LogLevel.Error, LogCategory.ATI));
		        	return;
		        }

				int		index	= 0;
				string	type	= String.Empty;

				// get the order attributes from the OIF order id
				try
				{
					// Stripping letters leaves the number and stripping digits leaves the kind.
					// Example: "Stop12" gives index 11 and type "stop".
					index	= Convert.ToInt32(Regex.Replace(oif[10], @"[a-zA-Z]*", "")) - 1;
					type	= Regex.Replace(oif[10], @"[1-9][0-9]*", "").ToLower();
				}
				catch
				{
		        	LogEventArgs.ProcessEventArgs(new LogEventArgs("OIF, '" + line + "' unable to change order ID/Name '" + oif[10] + "'", LogLevel.Error, LogCategory.ATI));
		        	return;
				}

				if (type == "entry" || type == "exit")
				{
					// map entry/exit contraption to underlying collection
					OrderCollection orders = type == "entry" ? strategy.EntryOrders : strategy.ExitOrders;
					
					// The index must fall within the entry or exit collection.
					if (index > orders.Count - 1)
			        {
			        	LogEventArgs.ProcessEventArgs(new LogEventArgs("OIF, '" + line + "' invalid order ID/Name '" + oif[10] + "'", LogLevel.Error, LogCategory.ATI));	
			        	return;
			        }
					
					// Market orders have no price to change.
					if (orders[index].OrderType == OrderType.Market)
			        {
			        	LogEventArgs.ProcessEventArgs(new LogEventArgs("OIF, '" + line + "' invalid order type for order ID/Name '" + oif[10] + "'", LogLevel.Error, LogCategory.ATI));
			        	return;
			        }
							
					if (type == "exit" && limitPrice != 0 && orders[index].LimitPrice != limitPrice)
					{
						orders[index].LimitPrice = limitPrice;
						orders[index].Change();
					}
					else if (type == "stop" && stopPrice != 0 && orders[index].StopPrice != stopPrice)
					{
						orders[index].StopPrice = stopPrice;
						orders[index].Change();
					}
					
					// Limit and stop changes are gathered so the order is sent one Change for
					// both.
					bool priced = false;
					if (limitPrice != 0 && orders[index].LimitPrice != limitPrice)
					{
						orders[index].LimitPrice = limitPrice;
						priced = true;
					}
					
					if (stopPrice != 0 && orders[index].StopPrice != stopPrice)
					{
						orders[index].StopPrice = stopPrice;
						priced = true;
					}
					
					if (priced)
						orders[index].Change();
						
					// A positive quantity resizes the strategy. It passes the first order's limit
					// price when that order is a limit order, and its stop price otherwise.
					if (quantity > 0)
						strategy.SetOutstandingEntryQuantity(orders[0].OrderType == OrderType.Limit ? orders[0].LimitPrice : orders[0].StopPrice, quantity);
					return;
				}

				// Stop and target numbers index brackets, so they must not exceed the bracket
				// count.
				if (type == "stop" || type == "target")
				{
					if (index > strategy.Brackets.Count - 1)
			        {
			        	LogEventArgs.ProcessEventArgs(new LogEventArgs("OIF, '" + line + "' invalid order order ID/Name '" + oif[10] + "'", LogLevel.Error, LogCategory.ATI));	
			        	return;
			        }
					
					// map stop/target contraption to underlying collection
					OrderCollection orders = type == "stop" ? strategy.GetStopOrders(index) : strategy.GetTargetOrders(index);
					if (orders.Count == 0)
					{
						LogEventArgs.ProcessEventArgs(new LogEventArgs("OIF, '" + line + "' no such order", LogLevel.Error, LogCategory.ATI));
						return;
					}
					
					int pendingChangeQuantity = 0;
							
					// Every order in the bracket's stop or target collection is repriced, and
					// their quantities are summed for the resize check below.
					lock (orders)
						foreach (Order order in orders)
						{
							pendingChangeQuantity += order.Quantity;
				
							if (type == "target" && limitPrice != 0 && order.LimitPrice != limitPrice)
							{
								order.LimitPrice = limitPrice;
								order.Change();
							}
							else if (type == "stop" && stopPrice != 0 && order.StopPrice != stopPrice)
							{
								if (order.OrderType == OrderType.StopLimit)
								{		
									// A stop-limit keeps its stop-to-limit gap when the stop
									// moves. Example: a Sell with stop 100 and limit 99 moved to
									// stop 95 gets limit 94. A Buy with stop 100 and limit 101
									// moved to 105 gets limit 106.
									double priceDelta = Math.Abs(order.StopPrice - order.LimitPrice);
									order.LimitPrice = stopPrice + (order.OrderAction == OrderAction.Buy || order.OrderAction == OrderAction.BuyToCover ? priceDelta : -priceDelta);
								}
								
								order.StopPrice = stopPrice;
								order.Change();
							}
						}
					
					// A resize is requested only when the given quantity differs from the total
					// already held by the bracket's orders.
					if (quantity > 0 && quantity != pendingChangeQuantity)
						strategy.SetOutstandingExitQuantity(type == "target" ? orders[0].LimitPrice : orders[0].StopPrice, quantity);
				}
				return;
			}

			// Plain order path. The order must exist, be connected (or lost) and not be
			// terminated.
			Order changeOrder = FindOrderByUserOrderId(oif[10]);
			
			if (changeOrder == null)
			{
	        	LogEventArgs.ProcessEventArgs(new LogEventArgs("OIF, '" + line + "' order with ID/Name'" + oif[10] + "' does not exist", LogLevel.Error, LogCategory.ATI));	
	        	return;
			}
			
			if (changeOrder.Connection.Status != ConnectionStatus.Connected && changeOrder.Connection.Status != ConnectionStatus.ConnectionLost)
	        {
	        	LogEventArgs.ProcessEventArgs(new LogEventArgs("OIF, '" + line + "' account '" + changeOrder.Account.Name + "' not connected", LogLevel.Error, LogCategory.ATI));	
	        	return;
	        }
				
	        if (changeOrder.TerminatedState)
	        {
	        	LogEventArgs.ProcessEventArgs(new LogEventArgs("OIF, '" + line + "' order with ID/Name '" + oif[10] + "' is in a terminated state and can't be changed", LogLevel.Error, LogCategory.ATI));	
	        	return;
	        }

			// Stop and stop-limit orders need a non-zero stop price in every change line, even
			// when only the quantity changes.
			if (stopPrice == 0 && (changeOrder.OrderType == OrderType.StopLimit || changeOrder.OrderType == OrderType.Stop))
			{	
				LogEventArgs.ProcessEventArgs(new LogEventArgs("OIF, '" + line + "' order with ID/Name '" + oif[10] + "' stop price parameter can't be zero", LogLevel.Error, LogCategory.ATI));
				return;
			}

			// Zero keeps the current value. Example: "0" quantity with limit 101.5 changes only
			// the limit.
			changeOrder.LimitPrice	= limitPrice == 0 ? changeOrder.LimitPrice : limitPrice;
			changeOrder.Quantity	= quantity == 0 ? changeOrder.Quantity : quantity;
			changeOrder.StopPrice	= stopPrice == 0 ? changeOrder.StopPrice : stopPrice;
			changeOrder.Change();
		}
		
		/// <summary>
		/// Same ID grammar and index rules as ProcessChange. Entry and exit names cancel one order.
		/// Stop and target names cancel every order of that bracket's collection. Without a
		/// strategy ID, the order is found by its ID.
		/// </summary>
		private static void ProcessCancel(string line)
		{	
			string[] oif = line.Split(';');
			
			if (oif[10].Length == 0)
	        {
	        	LogEventArgs.ProcessEventArgs(new LogEventArgs("OIF, '" + line + "' missing order ID/Name'", LogLevel.Error, LogCategory.ATI));
	        	return;
	        }
			
			if (oif[12].Length > 0)
			{
				VeltaLia.Strategy.AtmStrategy strategy = FindStrategyByName(oif[12]);
				
				if (strategy == null)
		        {
		        	LogEventArgs.ProcessEventArgs(new LogEventArgs("OIF, '" + line + "' unknown strategy", LogLevel.Error, LogCategory.ATI));
		        	return;
		        }
				
				if (strategy.Account.Connection.Status != ConnectionStatus.Connected && strategy.Account.Connection.Status != ConnectionStatus.ConnectionLost)
		        {
		        	LogEventArgs.ProcessEventArgs(new LogEventArgs("OIF, '" + line + "' account '" + strategy.Account.Name + "' not connected", LogLevel.Error, LogCategory.ATI));	
		        	return;
		        }

	            if (!Regex.Match(oif[10], "^entry[1-9][0-9]*$", RegexOptions.IgnoreCase).Success && !Regex.Match(oif[10], "^exit[1-9][0-9]*$", RegexOptions.IgnoreCase).Success
					&& !Regex.Match(oif[10], "^stop[1-9][0-9]*$", RegexOptions.IgnoreCase).Success && !Regex.Match(oif[10], "^target[1-9][0-9]*$", RegexOptions.IgnoreCase).Success)
	            {
	            	LogEventArgs.ProcessEventArgs(new LogEventArgs("OIF, '" + line + "' invalid order ID/Name '" + oif[10] + "'", LogLevel.Error, LogCategory.ATI));
	            	return;
	            }

				int index		= 0;
				string type	= string.Empty;
				
	            // get the order attributes from the OIF order id
				try
				{
					index	= Convert.ToInt32(Regex.Replace(oif[10], @"[a-zA-Z]*", "")) - 1;
					type	= Regex.Replace(oif[10], @"[1-9][0-9]*", "").ToLower();
				}
				catch
				{
	            	LogEventArgs.ProcessEventArgs(new LogEventArgs("OIF, '" + line + "' unable to cancel order ID/Name '" + oif[10] + "'", LogLevel.Error, LogCategory.ATI));
		        	return;
				}
				
				if (type == "entry" || type == "exit")
				{
					// map entry/exit contraption to underlying collection
					OrderCollection orders = type == "entry" ? strategy.EntryOrders : strategy.ExitOrders;
					
					if (index > orders.Count - 1)
			        {
			        	LogEventArgs.ProcessEventArgs(new LogEventArgs("OIF, '" + line + "' invalid order order ID/Name '" + oif[10] + "'", LogLevel.Error, LogCategory.ATI));
						return;
			        }
					
					if (Globals.TraceSwitch.Order)
						Trace.WriteLine("Cbi.AutoTrade.ProcessCancel: cancel order: " + orders[index].ToString());
					
					orders[index].Cancel();
							
					// we need further proceeding, since there may exist multiple limit exit orders
					if (orders[index].OrderType != OrderType.Limit)
						return;
							
					// Cancelling a limit order also cancels every order in the same collection
					// with the same limit price, including the indexed order again.
					lock (orders)
						foreach (Order order in orders)
							if (order.LimitPrice == orders[index].LimitPrice)
							{
								if (Globals.TraceSwitch.Order)
									Trace.WriteLine("Cbi.AutoTrade.ProcessCancel: cancel order: " + order.ToString());
								
								order.Cancel();
							}
				}
				else if (type == "stop" || type == "target")
				{
					if (index > strategy.Brackets.Count - 1)
			        {
			        	LogEventArgs.ProcessEventArgs(new LogEventArgs("OIF, '" + line + "' invalid order order ID/Name '" + oif[10] + "'", LogLevel.Error, LogCategory.ATI));
						return;
			        }

					// map stop/target contraption to underlying collection
					OrderCollection orders = type == "stop" ? strategy.GetStopOrders(index) : strategy.GetTargetOrders(index);
					
					lock (orders)
						foreach (Order order in orders)
						{
							if (Globals.TraceSwitch.Order)
								Trace.WriteLine("Cbi.AutoTrade.ProcessCancel: cancel order: " + order.ToString());
							
							order.Cancel();
						}
				}
				
				return;
			}
			
	        Order cancelOrder = FindOrderByUserOrderId(oif[10]);
			
			if (cancelOrder == null)
	        {
	        	LogEventArgs.ProcessEventArgs(new LogEventArgs("OIF, '" + line + "' order with ID/Name'" + oif[10] + "' does not exist", LogLevel.Error, LogCategory.ATI));
				return;
	        }
	        
	        if (cancelOrder.Connection.Status != ConnectionStatus.Connected && cancelOrder.Connection.Status != ConnectionStatus.ConnectionLost)
	        {
	        	LogEventArgs.ProcessEventArgs(new LogEventArgs("OIF, '" + line + "' account '" + cancelOrder.Account.Name + "' not connected", LogLevel.Error, LogCategory.ATI));	
	        	return;
	        }
			
			if (Globals.TraceSwitch.Order)
				Trace.WriteLine("Cbi.AutoTrade.ProcessCancel: cancel order: " + cancelOrder.ToString());
			
			cancelOrder.Cancel();
		} // end of ProcessCancel
		
		/// <summary>
		/// Mirrors the placement checks for account, simulation mode, connection and instrument.
		/// The reversal path also calls it with its own line. A missing position is logged and
		/// nothing is closed.
		/// </summary>
		private static void ProcessClosePosition(string line)
		{
			string[]	oif			= line.Split(';');
			Account		account		= FindAccountByName(oif[1]);
			Instrument	instrument	= null;
			Position	position	= null;
			
			if (account == null)
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("OIF, '" + line + "' account does not exist '" + oif[1] + "'", LogLevel.Error, LogCategory.ATI));
				return;
			}
			
			if (globalSimulationMode && account.Mode != Mode.Simulation)
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("You can't place live trades while in global simulation mode.", LogLevel.Error, LogCategory.ATI));
				return;
			}
			
			if (account.Connection.Status != ConnectionStatus.Connected && account.Connection.Status != ConnectionStatus.ConnectionLost)
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("OIF, '" + line + "' account '" + account.Name + "' not connected'", LogLevel.Error, LogCategory.ATI));
				return;
			}
			
			instrument = ExternalAdapter.GetInstrument(oif[2]);
			if (instrument == null)
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("OIF, '" + line + "' holds unknown instrument '" + oif[2] + "'", LogLevel.Error, LogCategory.ATI));
				return;
			}
			
			position = account.Positions.FindByInstrument(instrument);
			if (position == null)
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("OIF, '" + line + "' position does not exist '" + oif[2] + "'", LogLevel.Error, LogCategory.ATI));
				return;
			}
			
			position.Close();
		}
		
		private static void ProcessCloseStrategy(string line)
		{
			string[] oif = line.Split(';');
			
			if (oif[12].Length == 0)
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("OIF, '" + line + "' missing strategy ID", LogLevel.Error, LogCategory.ATI));
				return;
			}
			
			VeltaLia.Strategy.AtmStrategy strategy = FindStrategyByName(oif[12]);
			if (strategy == null)
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("OIF, '" + line + "' unknown strategy", LogLevel.Error, LogCategory.ATI));
				return;
			}
			
			// Only Connected passes here. Unlike the other handlers, a lost connection is
			// rejected.
			if (strategy.Account.Connection.Status != ConnectionStatus.Connected)
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("OIF, '" + line + "' account '" + strategy.Account.Name + "' not connected", LogLevel.Error, LogCategory.ATI));
				return;
			}
			
			strategy.CloseStrategy();
		}
		
		/// <summary>
		/// Covers only connected connections. In global simulation mode, live accounts keep their
		/// orders.
		/// </summary>
		private static void ProcessCancelAllOrders()
		{
			lock (Globals.Connections)
				foreach (Connection connection in Globals.Connections)
					if (connection.Status == ConnectionStatus.Connected)
						lock (connection.Accounts)
							foreach (Account account in connection.Accounts)
							{
								if (globalSimulationMode)
								{
									if (account.Mode == Mode.Simulation)
										account.CancelAllOrders(null);
								}
								else
									account.CancelAllOrders(null);
							}
		}
		
		/// <summary>
		/// Runs on the synchronizing thread via OnFswChanged. With duplicate checking on, a name
		/// already seen is skipped before any reading or deletion. The file is deleted afterwards
		/// in every other case: after processing, after a read error, and when the name does not
		/// match.
		/// </summary>
		private void ProcessFileNow(object o)
		{
			FileSystemEventArgs e = (FileSystemEventArgs) o;
			
			if (IgnoreDuplicateFiles)
				lock (files)
				{
					if (files.Contains(e.Name))
						return;
				
					files.Add(e.Name, e.Name);
				}
			
			// The name must start with "oif" and contain ".txt" after it, ignoring case. Example:
			// "OIF_1.TXT" matches; "order.txt" is logged as unknown and deleted.
			if (Regex.Match(e.Name, @"^oif.*\.txt", RegexOptions.IgnoreCase).Success)
			{
				StreamReader reader = null;
				
				try
				{
					reader = new StreamReader(e.FullPath);
				}
				catch (Exception exception)
				{
					LogEventArgs.ProcessEventArgs(new LogEventArgs("OIF read error '" + e.FullPath + "' Exception '" + exception.Message + "'", LogLevel.Error, LogCategory.ATI));
				}
				
				if (reader != null)
				{				
					// Lines are processed in file order. A line that fails to read is replaced by
					// an empty line, which ProcessOif logs as having the wrong number of fields.
					while (reader.Peek() >= 0)
					{
						string line = "";
						
						try
						{
							line = reader.ReadLine();
						}
						catch (Exception exception)
						{
							LogEventArgs.ProcessEventArgs(new LogEventArgs("OIF line read error line '" + line + "' Exception '" + exception.Message + "'", LogLevel.Error, LogCategory.ATI));
							line = string.Empty;
						}
						
						// ReadLine returns null at end of stream.
						if (line == null)
							continue;
						
						ProcessOif(line);
					}
					
					reader.Close();
				}
			}
			else
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Unknown OIF file type '" + e.FullPath + "'", LogLevel.Error, LogCategory.ATI));
			
			try
			{
				File.Delete(e.FullPath);
			}
			catch (Exception exception)
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("OIF delete error '" + e.FullPath + "' Exception '" + exception.Message + "'", LogLevel.Error, LogCategory.ATI));
			}
		}
		
		private static void ProcessFlattenEverything()
		{
			// Delegates the whole operation to a static GUI routine. Nothing here checks
			// simulation mode or connection state.
			VeltaLia.Gui.SuperDom.SuperDom.FlattenEverything();
		}

		/// <summary>
		/// Publishes the account's order ID list and ATM strategy name list under one alias, joined
		/// with "|", refreshing each strategy's values on the way. Then it publishes its totals.
		/// </summary>
		private static void Update(Account account, string accountName)
		{
			string orders = string.Empty;
			lock (account.Orders)
				foreach (Order order in account.Orders)
					orders += (orders.Length > 0 ? "|" : string.Empty) + GetOrderId(order);
							
			Globals.AtiServer.SetValue("Orders|" + accountName, orders);

			string strategies = string.Empty;
			lock (account.Strategies)
			{
				foreach (VeltaLia.Strategy.StrategyBase strategyBase in account.Strategies)
					if (strategyBase is VeltaLia.Strategy.AtmStrategy)
					{
						Update(strategyBase);
						strategies += (strategies.Length > 0 ? "|" : string.Empty) + strategyBase.Name;
					}
			}
			
			Globals.AtiServer.SetValue("Strategies|" + accountName, strategies);
				
			// Keys carry no currency, so with several currencies the values of the last one
			// enumerated remain.
			foreach (Currency currency in account.Currencies)
			{
				Globals.AtiServer.SetValue("BuyingPower|" + accountName, account.GetAccountValue(AccountItem.BuyingPower, currency).Value.ToString(CultureInfo.InvariantCulture));
				Globals.AtiServer.SetValue("CashValue|" + accountName, account.GetAccountValue(AccountItem.CashValue, currency).Value.ToString(CultureInfo.InvariantCulture));
				Globals.AtiServer.SetValue("RealizedPnL|" + accountName, account.GetAccountValue(AccountItem.RealizedProfitLoss, currency).Value.ToString(CultureInfo.InvariantCulture));
			}
		}
		
		private static void Update(Connection connection)
		{	
			// A connection without a name is written under its provider's name.
			string name = connection.Name.Length > 0 ? connection.Name : connection.Options.Provider.ToString();
			
			try
			{	
				// Writes a file named after the connection holding its status upper-cased. A
				// failure queues the connection and starts the retry timer.
				string file = Core.UserDataDir + "outgoing\\" + VeltaLia.Gui.Globals.ToFileName(name) + ".txt";
				
				using(StreamWriter writer = new StreamWriter(file))
					writer.WriteLine(connection.Status.ToString().ToUpper());
			}
			catch (Exception e)
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Connection Status File, '" + name + "': unable to write connection status: " + e.Message, LogLevel.Error, LogCategory.ATI));	
				connections2Write.Add(connection);
				timer.Enabled = true;
			}
		}
		
		private static void Update(Order order)
		{	
			// Orders still in the Initialized state are neither published nor written.
			if (order.OrderState == OrderState.Initialized)
				return;
			
			string orderId = GetOrderId(order);
	
			string file = Core.UserDataDir + "outgoing\\" + VeltaLia.Gui.Globals.ToFileName(order.Account.Name) + "_" + VeltaLia.Gui.Globals.ToFileName(orderId) + ".txt";

			try
			{
				Globals.AtiServer.SetValue("OrderStatus|" + orderId,	order.OrderState.ToString());
				Globals.AtiServer.SetValue("Filled|" + orderId,			order.Filled.ToString(CultureInfo.InvariantCulture));
				Globals.AtiServer.SetValue("AvgFillPrice|" + orderId,	order.AvgFillPrice.ToString(CultureInfo.InvariantCulture));
				
				// Writes one line as state;filled;average fill price, for example
				// "<STATE>;2;1234.5", into a file named account_orderId. On failure the order is
				// queued and the timer started, but values already set on the server stay set.
				using(StreamWriter writer = new StreamWriter(file))
					writer.WriteLine(order.OrderState.ToString().ToUpper() + separator + order.Filled + separator + order.AvgFillPrice.ToString(CultureInfo.InvariantCulture));
			}
			catch (Exception e)
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Order Status File, '" + file + "': unable to write order status: " + e.Message, LogLevel.Error, LogCategory.ATI));	
				orders2Write.Add(order);
				timer.Enabled = true;
			}
		}
		
		/// <summary>
		/// The signed quantity is +quantity for long and -quantity otherwise, and 0 on removal.
		/// Example: short 3 at 1234.5 gives -3 and 1234.5. It is written for every pairing of
		/// external instrument name and account alias.
		/// </summary>
		private static void Update(Position position, Operation operation)
		{	
			foreach (string externalInstrumentName in ExternalAdapter.GetExternalInstrument(position.Instrument))
				foreach (string externalAccountName in GetExternalAccounts(position.Account))
				{
					Globals.AtiServer.SetValue("MarketPosition|" + externalInstrumentName + "|" + externalAccountName, 
						(operation == Operation.Remove ? 0 : (position.MarketPosition == MarketPosition.Long ? 1 : -1) * position.Quantity).ToString());
					
					Globals.AtiServer.SetValue("AvgEntryPrice|" + externalInstrumentName + "|" + externalAccountName, 
							(operation == Operation.Remove ? 0 : position.AvgPrice).ToString(CultureInfo.InvariantCulture));
				}

			string file = Core.UserDataDir + "outgoing\\" + VeltaLia.Gui.Globals.ToFileName(position.Instrument.ToString()) + "_" + VeltaLia.Gui.Globals.ToFileName(position.Account.Name) + "_position.txt";

			try
			{
				// The file line is position;quantity;average price, for example LONG;3;1234.5 or
				// FLAT;0;0 on removal. On failure the position is queued for OnTick.
				using(StreamWriter writer = new StreamWriter(file))
					writer.WriteLine((operation == Operation.Remove ? MarketPosition.Flat : position.MarketPosition).ToString().ToUpper() + 
							separator + (operation == Operation.Remove ? 0 : position.Quantity) + 
							separator + (operation == Operation.Remove ? "0" : position.AvgPrice.ToString(CultureInfo.InvariantCulture)));
			}
			catch (Exception e)
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Position Update File, '" + file + "': unable to write position update status: " + e.Message, LogLevel.Error, LogCategory.ATI));	
				positions2Write.Add(position);
				timer.Enabled = true;
			}
		}
		
		/// <summary>
		/// Only ATM strategies are published. Position comes from the first entry of the strategy's
		/// execution positions, signed as in the position update, or 0 when there is none. Stop and
		/// target order IDs are published as "|"-joined lists, with simulated stops counted as
		/// stops.
		/// </summary>
		internal static void Update(VeltaLia.Strategy.StrategyBase strategyBase)
		{
			if (strategyBase is VeltaLia.Strategy.AtmStrategy)
			{
				PositionCollection positions = strategyBase.Executions.Positions;
				Globals.AtiServer.SetValue("StrategyPosition|" + strategyBase.Name, (positions.Count > 0 ? 
						(positions[0].MarketPosition == MarketPosition.Long ? 1 : -1) * positions[0].Quantity : 0).ToString());
				
				string stopOrders = string.Empty, targetOrders = string.Empty;
				
				lock (strategyBase.Orders)
					foreach (Order order in strategyBase.Orders)
						if (VeltaLia.Strategy.AtmStrategy.IsStop(order) || VeltaLia.Strategy.AtmStrategy.IsSimStop(order))
							stopOrders += (stopOrders.Length > 0 ? "|" : string.Empty) + GetOrderId(order);
						else if (VeltaLia.Strategy.AtmStrategy.IsTarget(order))
							targetOrders += (targetOrders.Length > 0 ? "|" : string.Empty) + GetOrderId(order);
				
				Globals.AtiServer.SetValue("StopOrders|"	+ strategyBase.Name, stopOrders);
				Globals.AtiServer.SetValue("TargetOrders|"	+ strategyBase.Name, targetOrders);
			}
		}
		
		/// <summary>
		/// Whether license usage has been logged yet this process.
		/// </summary>
		private static bool				logged					= false;
		/// <summary>
		/// Last value reported by the global simulation mode event; false until the first event
		/// arrives.
		/// </summary>
		private static bool				globalSimulationMode	= false;
		/// <summary>
		/// -1 until IgnoreDuplicateFiles has been loaded; see that property.
		/// </summary>
		private static int				ignoreDuplicateFiles	= -1;
		/// <summary>
		/// Field separator in order and position status files.
		/// </summary>
		private static string			separator				= ";";
		/// <summary>
		/// Whether the Enabled getter has loaded the stored setting yet.
		/// </summary>
		private static bool				settingsLoaded			= false;
		/// <summary>
		/// Created during static initialization, after the fields above (initializers run in text
		/// order), so the constructor runs once per process; a second AutoTrade instance throws
		/// because fsw is already set.
		/// </summary>
		internal static AutoTrade 		autoTrade				= new AutoTrade();
	}
}
