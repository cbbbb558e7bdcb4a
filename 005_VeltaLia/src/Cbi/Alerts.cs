#region Using declarations
using System;
using System.Collections;
using System.Drawing;
#endregion

namespace VeltaLia.Cbi
{
	/// <summary>
	/// An alert raised by a Market Analyzer condition or a news filter.
	/// </summary>
	public class AlertEventArgs : EventArgs
	{
		/// <summary>
		/// Next number for an alert id (conditions number their alerts).
		/// </summary>
		internal static int	nextId		= 0;

		private Color		backColor;
		private Color		foreColor;
		private string		id;
		private Instrument	instrument;
		private string		message;
		private Priority	priority;
		private int			rearmSeconds;
		private string		soundLocation;
		private DateTime	time;

		public AlertEventArgs(Instrument instrument, string id, Priority priority, string message, string soundLocation, int rearmSeconds, Color backColor, Color foreColor, DateTime time)
		{
			this.backColor		= backColor;
			this.foreColor		= foreColor;
			this.id				= id;
			this.instrument		= instrument;
			this.message		= message;
			this.priority		= priority;
			this.rearmSeconds	= rearmSeconds;
			this.soundLocation	= soundLocation;
			this.time			= time;
		}

		public Color BackColor			{ get { return backColor; } }
		public Color ForeColor			{ get { return foreColor; } }
		public string Id				{ get { return id; } }
		public Instrument Instrument	{ get { return instrument; } }
		public string Message			{ get { return message; } }
		public Priority Priority		{ get { return priority; } }
		public int RearmSeconds			{ get { return rearmSeconds; } }
		public string SoundLocation		{ get { return soundLocation; } }
		public DateTime Time			{ get { return time; } }
	}

	/// <summary>
	/// The alerts raised so far (Globals.Alerts). An alert id fires again only after its rearm
	/// seconds (never, for 0) or after Reset.
	/// </summary>
	public class AlertCollection
	{
		private AlertEventHandler	alert;
		private Hashtable			lastAlerts	= new Hashtable();

		public event AlertEventHandler Alert
		{
			add		{ lock (this) alert += value; }
			remove	{ lock (this) alert -= value; }
		}

		public void Clear()
		{
			lock (lastAlerts)
				lastAlerts.Clear();
		}

		public void ProcessEventArgs(AlertEventArgs e)
		{
			lock (lastAlerts)
			{
				AlertEventArgs last = (AlertEventArgs) lastAlerts[e.Id];
				if (last != null && (last.RearmSeconds <= 0 || e.Time < last.Time.AddSeconds(last.RearmSeconds)))
					return;
				lastAlerts[e.Id] = e;
			}

			LogEventArgs.ProcessEventArgs(new LogEventArgs(e.Message, LogLevel.Alert));
			if (e.SoundLocation != null && e.SoundLocation.Length > 0)
				Gui.Globals.PlaySound(e.SoundLocation);
			if (alert != null)
				Globals.SynchronizeInvoke.AsyncInvoke(alert, new object[] { this, e });
		}

		public void Reset(string id)
		{
			lock (lastAlerts)
				lastAlerts.Remove(id);
		}
	}

	/// <summary>
	/// Arguments of ChangedEventHandler: what changed.
	/// </summary>
	public class ChangedEventArgs : EventArgs
	{
		private Operation	operation;
		private object		value;

		public ChangedEventArgs(object value) : this(Operation.Update, value)
		{
		}

		public ChangedEventArgs(Operation operation, object value)
		{
			this.operation	= operation;
			this.value		= value;
		}

		/// <summary>
		/// Whether the value was inserted, updated or removed.
		/// </summary>
		public Operation Operation
		{
			get { return operation; }
		}

		public object Value
		{
			get { return value; }
		}
	}
}
