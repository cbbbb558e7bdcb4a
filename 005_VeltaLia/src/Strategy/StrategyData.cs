/*
 * Saves a strategy to storage and brings it back. When the OR mapper creates or updates a record,
 * it reads fields through the string indexer and first calls OnCreating or OnUpdating. Those calls
 * serialize the attached StrategyBase, plus an ordered _Instruments list, into UTF-16 XML bytes in
 * UserData. After loading, the mapper fills the fields through the same indexer and calls
 * OnMaterialized, which rebuilds a StrategyBase of type ClassName from those bytes and shares its
 * collections. Recover then points the loaded orders, executions and child strategies at the live
 * objects of an account, and static helpers delete stored strategies through their master/detail
 * links.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using Wilson.ORMapper;
using VeltaLia.Cbi;
using VeltaLia.Data;

namespace VeltaLia.Strategy
{
	public class StrategyData : IObjectHelper, IObjectNotification
	{
		/// <summary>
		/// Starts as an empty Account so the indexer's "accountId" member has an object to store
		/// the loaded id in. Recover later replaces it with the live account.
		/// </summary>
		internal Account		    account     = new Account();
		internal string accountId   = string.Empty;

		private string				assembly;
		private Category			category;
		private string				className;
		private ExecutionCollection	executions  = new ExecutionCollection();
		private string				id;
		private string				name;
		/// <summary>
		/// Set by OnCreated and OnMaterialized, so it is true once the record exists in storage.
		/// </summary>
		internal bool				persisted;
		/// <summary>
		/// Guards OnRestore so deserialization succeeds at most once. It is set only at the end of
		/// a successful restore, so a failed or skipped restore leaves it false.
		/// </summary>
		private bool				restored;
		private bool				running;
		private bool				terminal;
		/// <summary>
		/// Holds UTF-16 XML written by OnSave. When it is empty, OnRestore only logs "no user data"
		/// and leaves strategy null.
		/// </summary>
		private byte[]				userData = new byte[0];
		private string				workspace = string.Empty;

		/// <summary>
		/// The setter also pushes the account into every Position, so the positions always follow
		/// the strategy's account. The indexer's "Account" member goes through this setter for the
		/// same reason.
		/// </summary>
		internal Account Account
		{
			get { return account; }
			set
			{
				account = value;
				foreach (Position position in Positions)
					position.Account = value;
			}
		}

		/// <summary>
		/// Re-links this record and its whole child tree to a live account. strategies holds the
		/// running StrategyBase objects, and any child whose Id is found there replaces the loaded
		/// copy. Orders and executions are swapped for the account's objects with the same Token;
		/// when none exists, the loaded one is kept and moved to the account.
		/// </summary>
		internal void Recover(Account account, StrategyCollection strategies)
		{
			Account = account;

			// Account is assigned before this check. The rest needs a restored Strategy, because
			// each execution is also passed to Strategy.AddAllExecutions below.
			if (Strategy == null)
				return;

			// Clear and Add change the collection in place, so the locked object is the same one
			// throughout.
			lock (Strategies)
			{
				/* 
					strategies contains all the StrategyBase objects that are currently running 
				*/
				ArrayList list = new ArrayList();
				foreach (StrategyBase s in Strategies)
				{
					StrategyBase rs = strategies.FindById(s.Id);
					if (rs != null)
						list.Add(rs);	// this strategy is still running
					else
						list.Add(s);
				}

				// Events are off while the list is briefly empty and refilled, so listeners see no
				// transient changes. FireEvents is set back to true afterwards, whatever its
				// earlier value was.
				Strategies.FireEvents = false;
				Strategies.Clear();
				foreach (StrategyBase s in list)
				{
					// Recursion re-links every nested child against the same account and running
					// set, depth first. Each child is then marked as not top-level.
					s.StrategyData.Recover(account, strategies);
					s.topLevel = false;
					Strategies.Add(s);
				}
				Strategies.FireEvents = true;

				// The same list is reused for orders after its strategy entries are cleared.
				list.Clear();
				foreach (Order order in Orders)
				{
					// restore the reference to the object
					Order foundOrder = account.Orders.FindByToken(order.Token);
					if (foundOrder == null)
					{
						foundOrder = order;
						foundOrder.Account = account;
					}

					// An empty master name means the instrument was loaded only by Id. It is
					// reloaded from the engine and swapped for the instance returned by
					// Instrument.GetObject for that name, type, exchange, expiry, strike and
					// right. If either lookup returns null, continue skips the order, so it is
					// dropped from Orders.
					if (foundOrder.Instrument.MasterInstrument.Name.Length == 0)
					{
						Instrument i = (Instrument) Db.Globals.Engine.GetObject(typeof(VeltaLia.Cbi.Instrument), foundOrder.Instrument.Id);
						if (i == null)
							continue;

						MasterInstrument mi = (MasterInstrument) Db.Globals.Engine.GetObject(typeof(VeltaLia.Cbi.MasterInstrument), i.MasterInstrument.Id);
						if (mi == null)
							continue;

						foundOrder.Instrument = Instrument.GetObject(mi.Name, mi.InstrumentType, i.Exchange, i.Expiry, i.StrikePrice, i.Right);
					}
					list.Add(foundOrder);
				}
				Orders.FireEvents = false;
				Orders.Clear();
				foreach (Order order in list)
					Orders.Add(order);
				Orders.FireEvents = true;

				list.Clear();
				// Executions go through the same token lookup and instrument repair as orders. An
				// execution whose lookup fails is dropped in the same way.
				foreach (Execution execution in Executions)
				{
					// restore the reference to the object
					Execution foundExecution = account.Executions.FindByToken(execution.Token);
					if (foundExecution == null)
					{
						foundExecution = execution;
						foundExecution.Account = account;
					}

					if (foundExecution.Instrument.MasterInstrument.Name.Length == 0)
					{
						Instrument i = (Instrument) Db.Globals.Engine.GetObject(typeof(VeltaLia.Cbi.Instrument), foundExecution.Instrument.Id);
						if (i == null)
							continue;

						MasterInstrument mi = (MasterInstrument) Db.Globals.Engine.GetObject(typeof(VeltaLia.Cbi.MasterInstrument), i.MasterInstrument.Id);
						if (mi == null)
							continue;

						foundExecution.Instrument = Instrument.GetObject(mi.Name, mi.InstrumentType, i.Exchange, i.Expiry, i.StrikePrice, i.Right);
					}
					list.Add(foundExecution);
				}
				Executions.FireEvents = false;
				Executions.Clear();
				foreach (Execution execution in list)
				{
					Executions.Add(execution);
					// Each kept execution is also handed to the strategy while events are still
					// off.
					Strategy.AddAllExecutions(null, execution, null, false, false, false);
				}
				Executions.FireEvents = true;
			}
		}

		/// <summary>
		/// Called from OnMaterialized, after the mapper has filled className, userData, instruments
		/// and the loaded collections through the indexer.
		/// </summary>
		private void OnRestore()
		{
			if (restored)
				return;

			if (userData.Length > 0)
			{
				try
				{
					XmlDocument doc = new XmlDocument();

					// we need to make sure the defined class really exists
					Type type = Globals.Assemblies.GetType(ClassName);
					if (type == null)
					{
						Cbi.LogEventArgs.ProcessEventArgs(new LogEventArgs("Unable to restore strategy '" + ClassName + "' with ID '" + Id + "'. Most likely this strategy no longer is supported by the custom assemblies.", LogLevel.Error));
						SelectProcedure sp = new SelectProcedure(typeof(StrategyData), "update nt_strategy set running = @running where id = '" + EscapeSql(Id) + "'");
						sp.AddParameter("@running", false);
						Db.Globals.Engine.ExecuteCommand(sp);

						return;
					}

					// Decodes the bytes with the same UTF-16 encoding that OnSave used, then
					// builds an instance of type from the _Impl element.
					doc.Load(new XmlTextReader(new StringReader(new UnicodeEncoding().GetString(userData))));
					strategy = (StrategyBase) new Deserializer(doc, new string[1] {"_Impl"}, type).Deserialize();

					// Parameters are rebuilt from the XML. Numbers are parsed with the invariant
					// culture, so "0.5" reads the same in any locale.
					strategy.Parameters.Clear();
					foreach(XmlNode node in doc[Globals.ProductName]["_Impl"]["Parameters"])
					{
						Parameter p = new Parameter();
						p.Increment						= Convert.ToDouble(node["Increment"].InnerText, CultureInfo.InvariantCulture);
						p.Max							= Convert.ToDouble(node["Max"].InnerText, CultureInfo.InvariantCulture);
						p.Min							= Convert.ToDouble(node["Min"].InnerText, CultureInfo.InvariantCulture);
						p.Name							= node["Name"].InnerText;
						p.ParameterTypeSerializable		= node["ParameterTypeSerializable"].InnerText;
						p.ValueSerializable				= node["ValueSerializable"].InnerText;
						
						strategy.Parameters.Add(p);
					}

					// bp and i are copies taken before instruments and BarsPeriods are replaced
					// below. i holds the instruments loaded through Instruments_.
					Period[] bp = (Period[]) strategy.BarsPeriods.Clone();
					Instrument[] i = (Instrument[]) instruments.Clone();

					// Each saved _Instruments entry is matched to a loaded instrument by ToString.
					// An empty or unmatched entry gives null. k counts every entry, nulls
					// included, so bp[k] stays aligned with the saved order. For a saved list
					// ["A", "", "B"], k=0 sets A as the only instrument, k=1 is skipped, and k=2
					// adds B with bp[2]. This requires BarsPeriods to have an entry at every index
					// k that is used.
					if (doc[Globals.ProductName]["_Instruments"] != null)
					{
						int k = 0; 
						foreach (XmlNode node in doc[Globals.ProductName]["_Instruments"])
						{
							Instrument instrument = null;
							if (node.InnerText.Length > 0)
							{
								foreach (Instrument instr in i)
									if (instr != null && instr.ToString() == node.InnerText)
									{
										instrument = instr;
										break;
									}
							}
							
							// the first instrument replaces the existing one
							if (k == 0)
							{
								// The first entry resets both arrays and BarsPeriods to a single
								// slot, and it may be null. Later instruments are appended through
								// strategy.Add with inInitialize set around the call.
								instruments = strategy.StrategyData.Instruments = new Instrument[1] {instrument};
								strategy.Positions[0].Instrument = instrument;
								strategy.BarsPeriods = new Period[1] {bp[0]};
							}
							else if (instrument != null)
							{
								strategy.inInitialize = true;
								strategy.Add(instrument.ToString(), bp[k]);
								strategy.inInitialize = false;
							}
							k++;
						}
					}

					// Takes the final arrays after the Add calls, which may have grown them.
					instruments = strategy.Instruments;
					positions = strategy.Positions;

					strategy.recoveredStrategy = true;	// tell the strategy this is a restored strategy

					// Copies the executions, orders and child strategies loaded into this record
					// into the strategy's own collections with events off. Each earlier FireEvents
					// value is put back afterwards.
					ExecutionCollection executions = strategy.Executions;
					OrderCollection orders = strategy.Orders;
					StrategyCollection strategies = strategy.Strategies;

					bool tempFireEvents = executions.FireEvents;
					executions.FireEvents = false;
					foreach (Execution e in Executions)
						executions.Add(e);
					executions.FireEvents = tempFireEvents;

					tempFireEvents = orders.FireEvents;
					orders.FireEvents = false;
					foreach (Order o in Orders)
						orders.Add(o);
					orders.FireEvents = tempFireEvents;

					tempFireEvents = strategies.FireEvents;
					strategies.FireEvents = false;
					foreach (StrategyBase s in Strategies)
						strategies.Add(s);
					strategies.FireEvents = tempFireEvents;

					// From here on, this record and the strategy share the same collection
					// objects, and the parsed document becomes strategy.UserData, which OnSave
					// later serializes into.
					strategy.strategyData = this;
					strategy.strategyData.executions = executions;
					strategy.strategyData.orders = orders;
					strategy.strategyData.strategies = strategies;
					strategy.UserData = doc;

					restored = true;

					// strategy was set through the field rather than the Strategy property, so the
					// positions are linked here instead.
					foreach (Position p in positions)
						p.strategy = strategy;
				}
				catch (Exception e)
				{
					// Any failure in parsing or rebuilding is logged, and restored stays false.
					Cbi.LogEventArgs.ProcessEventArgs(new LogEventArgs("Strategy " + Id + ": unable to deserialize user data: " + e.Message, LogLevel.Error));
				}
			}
			else
				Cbi.LogEventArgs.ProcessEventArgs(new LogEventArgs("Strategy " + Id + ": no user data", LogLevel.Error));
		}

		/// <summary>
		/// Does nothing when no strategy is attached.
		/// </summary>
		private void OnSave()
		{
			if (strategy == null)
				return;

			// These names are what OnRestore uses to find the type again.
			Assembly = strategy.GetType().Assembly.GetName().Name;
			ClassName = strategy.GetType().FullName;

			// Writes the strategy under _Impl inside strategy.UserData. The document must already
			// have a Globals.ProductName root element.
			new Serializer(strategy.UserData, new string[1] {"_Impl"}, strategy).Serialize();

			// clear out the instrument list since we're going to resave it
			if (strategy.UserData[Globals.ProductName]["_Instruments"] != null)
				strategy.UserData[Globals.ProductName].RemoveChild(strategy.UserData[Globals.ProductName]["_Instruments"]);

			strategy.UserData[Globals.ProductName].AppendChild(strategy.UserData.CreateElement("_Instruments"));
			foreach (Instrument instrument in Instruments)
			{
				XmlElement s = strategy.UserData.CreateElement("Instrument");
				// A null instrument is written as an empty element so later entries keep their
				// index, which OnRestore relies on.
				s.InnerText = instrument == null ? string.Empty : instrument.ToString();
				strategy.UserData[Globals.ProductName]["_Instruments"].AppendChild(s);
			}

			// The encoded XML is what the mapper stores for the "UserData" member.
			UserData = new UnicodeEncoding().GetBytes(strategy.UserData.OuterXml);
		}

		#region IObjectNotification
		public void OnCreated(Transaction transaction)
		{
			persisted = true;
		}

		/// <summary>
		/// Serializes before the mapper reads the fields for the insert.
		/// </summary>
		public void OnCreating(Transaction transaction)
		{
			OnSave();
		}

		public void OnDeleted(Transaction transaction)
		{
		}

		public void OnDeleting(Transaction transaction)
		{
		}

		/// <summary>
		/// Runs after the mapper has set all fields, so OnRestore sees the loaded data.
		/// </summary>
		public void OnMaterialized(IDataRecord dataRecord)
		{
			persisted = true;
			OnRestore();
		}

		public void OnPersistError(Transaction transaction, System.Exception exception)
		{
		}

		public void OnUpdated(Transaction transaction)
		{
		}

		/// <summary>
		/// Serializes before the mapper reads the fields for the update.
		/// </summary>
		public void OnUpdating(Transaction transaction)
		{
			OnSave();
		}
		#endregion

		#region IObjectHelper
		/// <summary>
		/// Maps storage member names to fields. Unknown names throw in both the getter and the
		/// setter.
		/// </summary>
		public object this[string memberName]
		{
			get
			{
				switch (memberName)
				{
					case "Id":				return id;
					case "Account":			return account;
					// Returns null through the final return when there is no account.
					case "accountId":		if (account != null) return account.id; break;
					case "Assembly":		return assembly;
					case "Category":		return (int) category;
					case "ClassName":		return className;
					case "Name":			return name;
					case "Running":			return running;
					case "StartedAt":		return startedAt;
					case "StoppedAt":		return stoppedAt;
					case "Template":		return template;
					case "Terminal":		return terminal;
					case "Unmanaged":		return unmanaged;
					case "UserData":		return userData;
					case "Workspace":		return workspace;

					// Each "_" list member returns a new ArrayList snapshot of the current
					// collection.
					case "Executions_":		{ // hack: support wilson custom-typecast lists
												ArrayList tempExecutions = new ArrayList();
												foreach (Execution e in Executions)
													tempExecutions.Add(e); 

												return tempExecutions; 
											}

					// Skips null entries and keeps only the first instrument for each Id, in
					// order. For example, [A, null, A2 with A's Id, B] gives [A, B].
					case "Instruments_":	{ // hack: support wilson custom-typecast lists
												ArrayList tempInstruments = new ArrayList();
												foreach(Instrument instrument in Instruments)
												{
													if (instrument == null)
														continue;

													bool found = false;
													foreach (Instrument i in tempInstruments)
														if (i.Id == instrument.Id)
														{
															found = true;
															break;
														}

													if (!found)
														tempInstruments.Add(instrument); 
												}

												return tempInstruments; 
											}

					case "Orders_":			{ // hack: support wilson custom-typecast lists
												ArrayList tempOrders = new ArrayList();
												foreach (Order o in Orders)
													tempOrders.Add(o); 

												return tempOrders; 
											}

					// Child strategies are returned as their StrategyData records, not as
					// StrategyBase objects.
					case "Strategies_":		{ // hack: support wilson custom-typecast lists
												ArrayList tempStrategies = new ArrayList();
												foreach (StrategyBase s in Strategies)
													tempStrategies.Add(s.StrategyData); 

												return tempStrategies; 
											}

					default:				throw new Exception("Invalid Member");
				}

				return null;
			}

			set
			{
				switch (memberName)
				{
					case "Id":				id = (string) value;					return;
					case "Account":			Account = (Account) value;				return;
					// Writes into whatever account object is current, which at load time is the
					// empty Account created with this object.
					case "accountId":		if (account != null) account.id = (string) value;	return;
					case "Assembly":		assembly = (string) value;				return;
					case "Category":		category = (Category) value;			return;
					case "ClassName":		className = (string) value;				return;
					case "Name":			name = (string) value;					return;
					case "Running":			running = (bool) value;					return;
					case "StartedAt":		startedAt = (DateTime) value;			return;
					case "StoppedAt":		stoppedAt = (DateTime) value;			return;
					case "Template":		template = (string) value;				return;
					case "Terminal":		terminal = (bool) value;				return;
					case "Unmanaged":		unmanaged = (int) value;				return;
					case "UserData":		userData = (byte[]) value;				return;
					case "Workspace":		workspace = (string) value;				return;

					// Clears and refills the existing collection in place, so OnRestore later
					// copies the loaded items from it.
					case "Executions_":	{ // hack: support wilson custom-typecast lists
											executions.Clear();
											foreach (Execution e in (IList) value)
												executions.Add(e);
											break;
										}

					case "Instruments_":	{ // hack: support wilson custom-typecast lists
												int j = 0;
												// The array has at least one slot, so Instruments[0]
												// exists even for an empty list; a count of 0 gives
												// one null entry. An instrument with an empty master
												// name is replaced by the cached instrument with the
												// same Id, if one exists.
												instruments = new Instrument[Math.Max(1, ((IList) value).Count)];	// create at least one item in the array
												
												foreach (Instrument instrument in (IList) value)
												{
													Instrument i = instrument;
													if (i.MasterInstrument.Name.Length == 0)
														foreach(Instrument ic in VeltaLia.Cbi.Instrument.cache.Values)
															if (instrument.Id == ic.Id)
															{
																i = ic;
																break;
															}
											
													instruments[j++] = i;
												}												

												break;
											}

					case "Orders_":		{ // hack: support wilson custom-typecast lists
											orders.Clear();
											foreach (Order o in (IList) value)
												orders.Add(o);
											break;
										}
					case "Strategies_":	{ // hack: support wilson custom-typecast lists
											strategies.Clear();
											// Only children whose own restore produced a Strategy
											// are kept.
											foreach (StrategyData s in (IList) value)
												if (s.Strategy != null)
													strategies.Add(s.Strategy);
											break;
										}
					default:			throw new Exception("Invalid Member");
				}
			}
		}
		#endregion
		
		private OrderCollection		orders     = new OrderCollection();
		[System.Xml.Serialization.XmlIgnore]
		internal string Id { get {return id; } set { id = value; } }

		internal string Assembly { get {return assembly; } set { assembly = value; } }
		internal Category Category { get {return category; } set { category = value; } }
		internal string ClassName { get {return className; } set { className = value; } }

		/// <summary>
		/// Setting true disables the strategy, so Strategy must not be null then. When the
		/// strategy's IsNinjaScript check is true, Workspace is also reset to "/".
		/// </summary>
		internal bool Terminal 
		{ 
			get { return terminal; } 
			set 
			{ 
				terminal = value; 
				if (Terminal)
				{
					Strategy.Enabled = false;
					if (Strategy.IsNinjaScript)
						Workspace = "/";
				}
			} 
		}
		public string Template { get {return template; } set { template = value; } }

		internal int Unmanaged { get {return unmanaged; } set { unmanaged = value; } }
		internal byte[] UserData { get {return userData; } set { userData = value; } }
		internal string Workspace { get {return workspace; } set { workspace = value; } }
		internal string Name { get {return name; } set { name = value; } }
		internal bool Running { get {return running; } set { running = value; } }

		internal DateTime StartedAt { get {return startedAt; } set { startedAt = value; } }
		internal DateTime StoppedAt { get {return stoppedAt; } set { stoppedAt = value; } }

		/// <summary>
		/// One null slot by default, matching the single default position.
		/// </summary>
		private Instrument[]		instruments = new Instrument[1];
		internal ExecutionCollection Executions { get {return executions; } set { executions = value; } }
		internal Instrument[] Instruments {	get { return instruments; } set { instruments = value; } }

		internal ArrayList Executions_ { get { return (ArrayList) this["Executions_"]; } set { this["Executions_"] = value; } }
		internal ArrayList Instruments_ { get { return (ArrayList) this["Instruments_"]; } set { this["Instruments_"] = value; } }
		internal ArrayList Orders_ { get { return (ArrayList) this["Orders_"]; } set { this["Orders_"] = value; } }
		internal ArrayList Strategies_ { get { return (ArrayList) this["Strategies_"]; } set { this["Strategies_"] = value; } }

		internal OrderCollection Orders { get {return orders; } set { orders = value; } }

		/// <summary>
		/// The default single flat position has no instrument or account until the Account and
		/// Strategy setters or OnRestore fill them in.
		/// </summary>
		private Position[]			positions = new Position[1]{new Position(null, null, MarketPosition.Flat, 0, Currency.Unknown, 0d)};
		internal Position[] Positions { get {return positions; } set { positions = value; } }

		private DateTime			startedAt = Globals.MinDate;
		private DateTime			stoppedAt = Globals.MinDate;

		private string				template = string.Empty;
		private int					unmanaged;
		/// <summary>
		/// Deletes the account's orders and executions, then each strategy stored for the account
		/// along with its nested details, all in one transaction committed at the end.
		/// </summary>
		internal static void DeleteStrategiesByAccount(string accountId)
		{
			using (Transaction transaction = Db.Globals.Engine.BeginTransaction())
			{
				transaction.ExecuteDelete(typeof(Order), "account = '" + EscapeSql(accountId) + "'");
				transaction.ExecuteDelete(typeof(Execution), "account = '" + EscapeSql(accountId) + "'");

				ArrayList strategies = new ArrayList();
				SelectProcedure sp = new SelectProcedure(typeof(VeltaLia.Strategy.StrategyData), "select id from nt_strategy where account = '" + EscapeSql(accountId) + "'");
				DataSet ds = Db.Globals.Engine.GetDataSet(sp);

				for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
					strategies.Add((string) ds.Tables[0].Rows[i][0]);

				foreach (string strategyId in strategies)
					DeleteStrategy(transaction, strategyId);

				transaction.Commit();
			}
		}

		/// <summary>
		/// Deletes the detail strategies linked to this master first, recursively, and then the
		/// record itself. This removes a whole tree, leaves first.
		/// </summary>
		internal static void DeleteStrategy(Transaction transaction, string strategyId)
		{
			ArrayList strategies = new ArrayList();
			SelectProcedure sp = new SelectProcedure(typeof(VeltaLia.Strategy.StrategyData), "select strategydetail from nt_strategy2strategy where strategymaster = '" + EscapeSql(strategyId) + "'");
			DataSet ds = Db.Globals.Engine.GetDataSet(sp);

			for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
				strategies.Add((string) ds.Tables[0].Rows[i][0]);

			foreach (string id in strategies)
				DeleteStrategy(transaction, id);

			transaction.ExecuteDelete(typeof(VeltaLia.Strategy.StrategyData), "id = '" + EscapeSql(strategyId) + "'");
		}

		/// <summary>
		/// Doubles single quotes so a value stays inside its quoted literal, so "a'b" becomes
		/// "a''b". null becomes an empty string.
		/// </summary>
		private static string EscapeSql(string value)
		{
			return value == null ? string.Empty : value.Replace("'", "''");
		}

		private StrategyCollection	strategies = new StrategyCollection();
		internal StrategyCollection Strategies
		{
			get {return strategies; }
			set { strategies = value; }
		}

		private StrategyBase		strategy;
		/// <summary>
		/// Like Account, the setter pushes the strategy into every Position.
		/// </summary>
		public StrategyBase Strategy
		{
			get {return strategy; } 
			set 
			{
				strategy = value; 
				foreach (Position position in Positions)
					position.strategy = value;
			} 
		}
		/// <summary>
		/// A new record gets a 32-hex-digit GUID as both Id and Name. Loading through the indexer
		/// overwrites both.
		/// </summary>
		public StrategyData()
		{
			Name = Id = Guid.NewGuid().ToString("N");
		}
	}
}
