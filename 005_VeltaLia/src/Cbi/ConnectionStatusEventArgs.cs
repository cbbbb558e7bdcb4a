#region Using declarations
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Forms;
using System.Timers;
#endregion

namespace VeltaLia.Cbi
{
	/// <summary>
	/// Handles connection status change events
	/// </summary>
	public class ConnectionStatusEventArgs : NTEventArgs
	{
		private ConnectionStatus	status;
		private Connection			connection;
		internal ConnectionStatus	oldStatus;
		private ConnectionStatus		oldPriceStatus;
		private ConnectionStatus		priceStatus;

		#region Properties

		public override ClassId ClassId { get { return ClassId.ConnectionStatusEventArgs; } }

		/// <summary>
		/// Connection to which the connection status change event args apply
		/// </summary>
		public Connection Connection { get { return connection; } }

		#endregion

		/// <summary>
		/// Initializes a new instance of the ConnectionStatusEventArgs class.
		/// </summary>
		/// <param name="currentConnection">Current Connection object</param>
		/// <param name="errorCode">Error code associated with the connection status change event</param>
		/// <param name="nativeError">Native error associated with the connection status change event</param>
		/// <param name="connectionStatusId">Connection status to evaluate</param>
		/// <param name="priceConnectionStatus">Price status connection to evaluate</param>
		public ConnectionStatusEventArgs(Connection currentConnection, ErrorCode errorCode, string nativeError, ConnectionStatus connectionStatusId, ConnectionStatus priceConnectionStatus)
			: base (currentConnection, errorCode, nativeError)
		{
			connection			= currentConnection;
			status			= connectionStatusId;
			oldStatus		= connection.Status;
			oldPriceStatus	= connection.PriceStatus;
			priceStatus		= priceConnectionStatus;
		}

		/// <summary>
		/// Original ConnectionStatus for analysis
		/// </summary>
		public ConnectionStatus OldStatus { get { return oldStatus; } }

		/// <summary>
		/// Original PriceStatus for analysis
		/// </summary>
		public ConnectionStatus OldPriceStatus { get { return oldPriceStatus; } }

		/// <summary>
		/// Processes a connection status change event
		/// </summary>
		protected internal override void Process()
		{
			if (Globals.TraceSwitch.Connect)
				Trace.WriteLine("(" + this.Connection.Name + ") Cbi.ConnectionStatusEventArgs.Process: " + Status + " " + PriceStatus);
			
			if (Status == ConnectionStatus.Connected && OldStatus == ConnectionStatus.Connecting)
			{	
				lock (Connection)
				{
					Connection.timer = new System.Windows.Forms.Timer();
					Connection.timer.Interval = Connection.Options.Provider == Provider.Replay ? 250 : ConnectOptions.TimerIntervalMilliSeconds;
					Connection.timer.Tick += new EventHandler(Connection.OnTimerTick);
					Connection.timer.Start();
			
					Connection.recorderTimer = new System.Timers.Timer(ConnectOptions.RecorderWriteMinutes*60*1000);
					Connection.recorderTimer.AutoReset = true;
					Connection.recorderTimer.Start();
					Connection.recorderTimer.Elapsed += new ElapsedEventHandler(Connection.RecorderTimerElapsed);
				}
				
				// Log default time to close
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Time to flatten=" + Position.DefaultTimeToClose.ToString(CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern) + ", Flatten all=" + (Position.FlattenAll ? "Enabled" : "Disabled"), LogLevel.Information, LogCategory.Connection));
				if (Globals.TraceSwitch.Connect)
					Trace.WriteLine("(" + this.Connection.Name + ") defaultTimeToClose=" + Position.DefaultTimeToClose + " flattenAll=" + Position.FlattenAll);
			}
			
			if (Status == ConnectionStatus.Disconnected)
			{	
				lock(Globals.Connections)
				{
					if (Globals.Connections.Contains(this.Connection))
						Globals.Connections.Remove(this.Connection);
				}
				
				// reload data if bars remained active
				try
				{
					lock(Data.Bars.poolBars.SyncRoot)
					{	
						foreach (Data.Bars bars in Data.Bars.poolBars)
						{
							if (bars.MarketData != null && bars.MarketData.Connection == this.Connection)
							{	
								bars.MarketDataSubscribed = false;
								bars.MarketDataSubscribed = true;
								if (!bars.MarketDataSubscribed) bars.poolReloadOnConnect = true;
							}
						}
					}
				}
				catch 
				{
				}
			}
			
			if (Connection.connectionStatus != null) 
				try
				{
					Connection.connectionStatus(Connection, this);
				}
				catch (Exception e) { Trace.WriteLine("Cbi.ConnectionStatusEventArgs.Process, exception caught: " + e.Message + ": " + this.GetType().Name + ": " + ToString()); }

			// we just set to Disconnected, any timers have been stopped and we don't need ConnectionStatus.
			if (Status == ConnectionStatus.Disconnected)
				Connection.ConnectionStatus -= new ConnectionStatusEventHandler(Globals.Connections.ConnectionStatusEvent);
		}

		/// <summary>
		/// Gets the connection's PriceStatus
		/// </summary>
		public ConnectionStatus PriceStatus
		{
			get { return priceStatus; }
		}

		/// <summary>
		/// Gets the connection's ConnectionStatus
		/// </summary>
		public ConnectionStatus Status
		{
			get { return status; }
		}

		/// <summary>
		/// Returns a string that contains the event
		/// </summary>
		/// <returns>A string of the event</returns>
		public override string ToString()
		{
			return (this.Connection.Options.Name.Length > 0 ? this.Connection.Options.Name : this.Connection.Options.Provider.ToString()) + ": Primary connection=" + Status + ", Price feed=" + PriceStatus;
		}
	}
}
