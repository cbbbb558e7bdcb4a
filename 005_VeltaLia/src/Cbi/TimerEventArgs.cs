#region Using declarations
using System;
#endregion

namespace VeltaLia.Cbi
{
	/// <summary>
	/// An event to handle timer events
	/// </summary>
	public class TimerEventArgs : NTEventArgs
	{
		private Connection	connection;
		private DateTime	time;
		private bool		sync;

		#region Properties

		public override ClassId ClassId { get { return ClassId.TimerEventArgs; } }

		/// <summary>
		/// Gets the connection
		/// </summary>
		public Connection Connection { get { return connection; } }

		#endregion

		/// <summary>
		/// Processes a new timer event
		/// </summary>
		protected internal override void Process()
		{
			if(this.Connection.timerEventHandler != null)
				this.Connection.timerEventHandler(this.Connection, this);
		}
		
		/// <summary>
		/// Indiciates whether data needs to be synchronized for a connection
		/// </summary>
		public bool Sync { get { return sync; } }
		
		/// <summary>
		/// Date time to the second of a timer event
		/// </summary>
		public DateTime Time { get { return time; } }

		/// <summary>
		/// Initializes a new instance of the TimerEventArgs class
		/// </summary>
		public TimerEventArgs(Connection currentConnection, ErrorCode errorCode, String nativeError, DateTime time, bool sync)
			: base (currentConnection, errorCode, nativeError)
		{
			connection = currentConnection;
			this.time = time;
			this.sync = sync;
		}
	}
}
