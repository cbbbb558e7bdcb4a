using System;
using System.Xml.Serialization;

namespace VeltaLia.Cbi
{
	/// <summary>
	/// A connection options class used to provide connection settings to Replay
	/// connections.
	/// </summary>
    public class ReplayOptions : ConnectOptions
    {
		/// <summary>
		/// Gets or sets the date to start replay from.
		/// </summary>
		[XmlIgnore]
		public DateTime From { get { return from; } set { from = value; } }

        /// <summary>
        /// Of the three dates, only this one lacks XmlIgnore, so it is the only one XmlSerializer
        /// writes and reads back.
        /// </summary>
        public DateTime FromTime { get { return fromTime; } set { fromTime = value; } }

		/// <summary>
		/// Gets or sets the date to end replay at.
		/// </summary>
		[XmlIgnore]
		public DateTime To { get { return to; } set { to = value; } }
			
		#region Private Properties

		/// <summary>
		/// These are evaluated afresh for each new instance, at local time. One created at 09:15
		/// gets midnight at the start of the previous day in all three fields, so From and To start
		/// equal.
		/// </summary>
		private DateTime from = DateTime.Now.AddDays(-1).Date;
        private DateTime fromTime = DateTime.Now.AddDays(-1).Date;

		private DateTime to = DateTime.Now.AddDays(-1).Date;

		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="ReplayOptions" /> class.
		/// </summary>
		public ReplayOptions()
		{
			Mode = Mode.Live;
			Provider = Provider.Replay;
		}
	}
}
