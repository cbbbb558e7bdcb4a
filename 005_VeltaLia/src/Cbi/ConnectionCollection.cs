#region Using declarations
using System;
using System.Collections;
#endregion

namespace VeltaLia.Cbi
{
	/// <summary>
	/// The connections of the program (Globals.Connections). Its ConnectionStatus event passes on
	/// the status changes of every connection it holds.
	/// </summary>
	public class ConnectionCollection : NTCollection
	{
		private ConnectionStatusEventHandler connectionStatus;

		public void Add(Connection connection)
		{
			List.Add(connection);
		}

		public bool Contains(Connection connection)
		{
			return List.Contains(connection);
		}

		public event ConnectionStatusEventHandler ConnectionStatus
		{
			add		{ lock (this) connectionStatus += value; }
			remove	{ lock (this) connectionStatus -= value; }
		}

		/// <summary>
		/// Handler each connection of Globals.Connections is given for its own status changes.
		/// </summary>
		internal void ConnectionStatusEvent(object sender, ConnectionStatusEventArgs e)
		{
			ConnectionStatusEventHandler handler = connectionStatus;
			if (handler != null)
				handler(sender, e);
		}

		public Connection GetConnectionByName(string name)
		{
			lock (this)
				foreach (Connection connection in List)
					if (connection.Name == name || connection.Options.Name == name)
						return connection;
			return null;
		}

		public int IndexOf(Connection connection)
		{
			return List.IndexOf(connection);
		}

		public void Remove(Connection connection)
		{
			List.Remove(connection);
		}

		public Connection this[int index]
		{
			get { return (Connection) List[index]; }
		}
	}
}
