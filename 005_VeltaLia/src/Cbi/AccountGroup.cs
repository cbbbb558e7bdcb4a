using System;
using System.Data;
using System.Text;
using System.Xml;
using Wilson.ORMapper;

namespace VeltaLia.Cbi
{
	/// <summary>
	/// Represents a group of accounts.
	/// </summary>
	public class AccountGroup : IObjectHelper, IObjectNotification
	{
		#region Variables

		/// <summary>
		/// The event is static, so its handlers are shared by every AccountGroup instance.
		/// </summary>
		internal static ChangedEventHandler changed;

		private AccountCollection	accounts	= new AccountCollection();
		private string				id			= Guid.NewGuid().ToString("N");
		private string				name		= string.Empty;
		private XmlDocument			userData	= new XmlDocument();
		private byte[]				userDataImpl= new byte[] {};

		#endregion

		#region Constructors/Destructors

		/// <summary>
		/// Initializes a new instance of an account group.
		/// </summary>
		public AccountGroup()
		{
			// A new group starts named after its own Id, so its name is never empty.
			name = id;
			// A root element is created up front so that UserData can be serialized even when
			// nothing has been added to it.
			userData.AppendChild(userData.CreateElement(Globals.ProductName));
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the accounts within this group.
		/// </summary>
		public AccountCollection Accounts
		{
			get { return accounts; }
		}

		/// <summary>
		/// Occurs when something within this object changes.
		/// </summary>
		public static event ChangedEventHandler Changed
		{
			add { changed += value; }
			remove { changed -= value; }
		}

		/// <summary>
		/// Unique identifier for this object.
		/// </summary>
		public string Id
		{
			get { return id; }
		}

		/// <summary>
		/// Gets or sets the name of the group.
		/// </summary>
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		/// <summary>
		/// Gets or sets user specific custom properties.
		/// </summary>
		public XmlDocument UserData
		{
			get { return userData; }
			set { userData = value; }
		}
		#endregion

		#region Methods

		/// <summary>
		/// Gets or sets a persistent member value.
		/// </summary>
		public object this[string memberName]
		{
			get
			{
				switch (memberName)
				{
					case "Accounts":
						return accounts;
					case "Id":
						return id;
					case "Name":
						return name;
					case "userDataImpl":
						return userDataImpl;
				}
				// The mapper reaches members only by these names; "userDataImpl" must match the
				// mapped field name exactly.
				throw new Exception("Cbi.Account: Invalid Member '" + memberName + "'");
			}
			set
			{
				switch (memberName)
				{
					case "Id":
						id = (string) value;
						break;
					case "Name":
						name = (string) value;
						break;
					case "userDataImpl":
						userDataImpl = (byte[]) value;
						break;
					case "Accounts":
						// The existing collection is cleared and refilled rather than replaced, so
						// any references to Accounts that callers already hold stay valid.
						accounts.Clear();
						foreach (Account a in (ObjectList) value)
							accounts.Add(a);
						break;
					default:
						throw new Exception("Cbi.Account: Invalid Member '" + memberName + "'");
				}
			}
		}

		/// <summary>
		/// Signals that the ORMapper created this instance in the persistence store.
		/// </summary>
		public void OnCreated(Transaction transaction)
		{
			OnChanged(Operation.Insert);
		}

		/// <summary>
		/// Tells the Changed handlers (order entry account lists) what happened to this group.
		/// </summary>
		private void OnChanged(Operation operation)
		{
			ChangedEventHandler handler = changed;
			if (handler != null)
				handler(this, new ChangedEventArgs(operation, this));
		}

		/// <summary>
		/// Signals that the ORMapper is creating this instance in the persistence store.
		/// Allows other actions to be performed just before creation of a new instance.
		/// </summary>
		public void OnCreating(Transaction transaction)
		{
			// The XML is turned into UTF-16 bytes only just before the mapper writes the row.
			// Edits made to UserData after this point are not stored until the next create or
			// update.
			userDataImpl = new UnicodeEncoding().GetBytes(UserData.OuterXml);
		}

		/// <summary>
		/// Signals that the ORMapper deleted this instance in the persistence store.
		/// </summary>
		public void OnDeleted(Transaction transaction)
		{
			OnChanged(Operation.Remove);
		}

		/// <summary>
		/// Signals that the ORMapper is deleting this instance from the persistence store.
		/// Allows other actions to be performed just before deleting an instance.
		/// </summary>
		public void OnDeleting(Transaction transaction) {}

		/// <summary>
		/// Signals that the object was just materialized from a persistence store.
		/// </summary>
		public void OnMaterialized(IDataRecord dataRecord)
		{
			// An empty array means the column was never filled; that case is logged and the
			// default root element from the constructor stays in place.
			if (userDataImpl.Length > 0)
			{
				try
				{
					// The bytes are decoded as UTF-16 to match what OnCreating and OnUpdating
					// wrote. The XmlResolver is set to null so that loading resolves no external
					// entities or DTDs. A parse failure is logged rather than thrown, and UserData
					// keeps whatever it held before the load.
					UserData.Load(new XmlTextReader(new System.IO.StringReader(new UnicodeEncoding().GetString(userDataImpl))) { XmlResolver = null });
				}
				catch (Exception e)
				{
					LogEventArgs.ProcessEventArgs(new LogEventArgs("AccountGroup " + Id + ": unable to deserialize user data: " + e.Message, LogLevel.Error));
				}
			}
			else
				LogEventArgs.ProcessEventArgs(new LogEventArgs("AccountGroup " + Id + ": no user data", LogLevel.Error));
		}

		/// <summary>
		/// Signals that the ORMapper persisted that instance into a persistence store.
		/// Allows us to handle common persistence store errors such as primary key or
		/// unique constraint violations.
		/// </summary>
		/// <param name="transaction">The common Transaction performing this and other actions.</param>
		/// <param name="exception">The exception being thrown upon persistence error.</param>
		public void OnPersistError(Transaction transaction, Exception exception) {}

		/// <summary>
		/// Signals that the ORMapper updated the instance in the persistence store.
		/// </summary>
		public void OnUpdated(Transaction transaction)
		{
			OnChanged(Operation.Update);
		}

		/// <summary>
		/// Signals that the ORMapper is updating the instance in the persistence store.
		/// Allows other actions to be performed just before updating an instance.
		/// </summary>
		public void OnUpdating(Transaction transaction)
		{
			// This runs on every update, so the stored bytes always follow the current UserData,
			// including a document that was swapped through the setter.
			userDataImpl = new UnicodeEncoding().GetBytes(UserData.OuterXml);
		}

		#endregion
	}
}
