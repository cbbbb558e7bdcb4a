/*
 * Event arguments for account notifications. The public AccountEventArgs constructor finds or
 * creates the persisted Account record through Db.Globals.Engine, keyed by name, provider and
 * mode. The internal constructor wraps an account already in hand, which the collection's replay
 * uses. Process hands an AccountEventArgs to the sender connection's Accounts handler and an
 * AccountUpdateEventArgs to the account's own update handler.
 */
namespace VeltaLia.Cbi
{
	using System;
	using System.Collections;
	using VeltaLia.Data;
	using System.Diagnostics;
	using VeltaLia.Gui;
	using Wilson.ORMapper;

	public class AccountEventArgs : NTEventArgs
	{
		private Account account;

		public AccountEventArgs(Connection connection, ErrorCode errorCode, string nativeError, string name, Mode mode) : base(connection, errorCode, nativeError)
		{
			// Simulation accounts always use the Simulator provider (as Db.Globals creates the special
			// accounts) whatever the connection's provider is, so simulated and live accounts with
			// the same name stay separate records.
			Provider provider = (mode == Mode.Simulation) ? Provider.Simulator : connection.Options.Provider;
			// Single quotes are doubled so the name stays inside the SQL literal; for example a'b
			// becomes a''b, giving the filter name = 'a''b'.
			string escapedName = (name == null) ? null : name.Replace("'", "''");
			// Locking the engine makes the lookup and a possible insert one step, so two
			// concurrent events for the same new account cannot both insert a record.
			lock (Db.Globals.Engine)
			{
				IList list = Db.Globals.Engine.GetObjectSet(new ObjectQuery(typeof(Account), "name = '" + escapedName + "' and provider = " + ((int) provider) + " and mode = " + ((int) mode), ""));
				if (list.Count == 0)
				{
					// No match: a new record is created, tracked as Inserted and persisted at
					// once, so the next lookup finds it.
					this.account = new Account(connection, name, mode, provider);
					Db.Globals.Engine.StartTracking(this.account, InitialState.Inserted);
					Db.Globals.Engine.PersistChanges(this.account);
				}
				else
				{
					// If several records match, the first one returned is used.
					this.account = (Account) list[0];
				}
			}
			// Done in both branches, so a record loaded from the database is tied to the
			// connection that raised this event.
			this.account.Connection = connection;
		}

		internal AccountEventArgs(Connection connection, ErrorCode errorCode, string nativeError, Account account) : base(connection, errorCode, nativeError)
		{
			this.account = account;
		}

		protected internal override void Process()
		{
			if (VeltaLia.Cbi.Globals.TraceSwitch.Connect)
			{
				System.Diagnostics.Trace.WriteLine("(" + ((Connection) this.Sender).Name + ") Cbi.AccountEventArgs.Process: " + this.Account.Name);
			}
			// The Sender must be a Connection; the combined handler built by the collection's
			// Account event is invoked, and nothing happens if nobody subscribed.
			if (((Connection) this.Sender).Accounts.accountEventHandler != null)
			{
				((Connection) this.Sender).Accounts.accountEventHandler(this.Sender, this);
			}
		}

		public Account Account
		{
			get
			{
				return this.account;
			}
		}

		public override VeltaLia.Cbi.ClassId ClassId
		{
			get
			{
				return VeltaLia.Cbi.ClassId.AccountEventArgs;
			}
		}
	}

	public class AccountUpdateEventArgs : NTEventArgs
	{
		private Account account;
		private DateTime time;

		public AccountUpdateEventArgs(Connection currentConnection, ErrorCode errorCode, string nativeError, Account account, AccountItem itemType, Currency currency, double newValue, DateTime time) : base(currentConnection, errorCode, nativeError)
		{
			this.account = account;
			this.ItemType = itemType;
			this.Currency = currency;
			this.Value = newValue;
			this.time = time;
		}

		protected internal override void Process()
		{
			// Tracing needs the Order switch and skips cash-value updates from the Simulator
			// provider.
			if (VeltaLia.Cbi.Globals.TraceSwitch.Order && ((this.Account.Provider != Provider.Simulator) || (this.ItemType != AccountItem.CashValue)))
			{
				System.Diagnostics.Trace.WriteLine("(" + this.Account.Connection.Name + ") Cbi.AccountUpdateEventArgs.Process: " + this.ToString());
			}
			if (this.Account.accountUpdateEventHandler != null)
			{
				this.Account.accountUpdateEventHandler(this.Sender, this);
			}
		}

		public override string ToString()
		{
			// The value is written only for Simulation-mode accounts; for any other mode it is
			// masked as *****.
			return string.Concat(new string[] { "Account='", this.Account.Name, "' ItemType='", this.ItemType.ToString(), "' Currency='", this.Currency.ToString(), "' Value=", (this.Account.Mode == Mode.Simulation) ? this.Value.ToString() : "*****" });
		}

		public Account Account
		{
			get
			{
				return this.account;
			}
		}

		public Currency Currency { get; private set; }

		public AccountItem ItemType { get; private set; }

		public override VeltaLia.Cbi.ClassId ClassId
		{
			get
			{
				return VeltaLia.Cbi.ClassId.AccountUpdateEventArgs;
			}
		}

		public double Value { get; private set; }

		public DateTime Time
		{
			get
			{
				return this.time;
			}
		}
	}
}
