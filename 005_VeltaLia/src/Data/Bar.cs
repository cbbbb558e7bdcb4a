#region Using declarations
using System;
#endregion

namespace VeltaLia.Data
{
	/// <summary>
	/// Represents time and array indexed based data.
	/// </summary>
	public class Bar : IBar
	{
		/// <summary>
		/// Unlike Bar.Update, this object has no update path. Every field is set once in the
		/// constructor and never changes.
		/// </summary>
		private double 	close;
		/// <summary>
		/// This is internal and written only by the constructor. No member shown here reads it.
		/// </summary>
		internal int 	firstBar;
		/// <summary>
		/// After this becomes true, Update never clears it. A later update that passes false leaves
		/// the flag set.
		/// </summary>
		private bool	firstBarOfSession;
		/// <summary>
		/// Update only ever widens high and low. For example, with high 10, an update with newHigh
		/// 9 leaves it at 10, and one with newHigh 11 raises it to 11.
		/// </summary>
		private double 	high;
		private double 	low;
		private double 	open;
		/// <summary>
		/// Update only moves time forward. An update with an earlier time leaves this value as it
		/// is.
		/// </summary>
		private DateTime time;
		/// <summary>
		/// Update adds addVolume to this total instead of replacing it. Callers must pass only the
		/// increment, not the running total.
		/// </summary>
		private long 	volume;
		#region Constructor
		
		/// <summary>
		/// This constructor does not check that low &lt;= open/close &lt;= high. Callers must
		/// supply a consistent bar.
		/// </summary>
		internal Bar(double open, double high, double low, double close, DateTime time, long volume, bool firstBarOfSession, int firstBar)
		{
			this.close = close;
			this.firstBar = firstBar;
			this.firstBarOfSession = firstBarOfSession;
			this.high = high;
			this.low = low;
			this.open = open;			
			this.time = time;
			this.volume = volume;
		}
		#endregion
		
		#region Properties
		
		/// <summary>
		/// Returns the closing price for this bar.
		/// </summary>
		public double Close 
		{
			get {return close;}						
		}
		
		/// <summary>
		/// True if this bar is the first bar of a trading session; false otherwise.
		/// </summary>
		public bool FirstBarOfSession 
		{
			get {return firstBarOfSession;}			
		}

		/// <summary>
		/// Returns the high price for this bar.
		/// </summary>
		public double High 
		{
			get {return high;}			
		}

		/// <summary>
		/// Returns the low price for this bar.
		/// </summary>
		public double Low 
		{
			get {return low;}			
		}

		/// <summary>
		/// Returns the opening price for this bar.
		/// </summary>
		public double Open 
		{
			get {return open;}			
		}

		/// <summary>
		/// Returns the time for this bar. e.g. if the bar periodicity is daily then the time value would be the time for the close of that trading day.
		/// </summary>
		public DateTime Time 
		{
			get {return time;}			
		}

		/// <summary>
		/// Returns the sum of trading volume for this bar.
		/// </summary>
		public long Volume 
		{
			get {return volume;}						
		}
		#endregion

		#region Methods
		
		/// <summary>
		/// Returns the state of the bar as a string.
		/// </summary>
		/// <returns>String representation of the bar.</returns>
		public override string ToString()
		{
			// Doubles and the time are formatted with the current culture, so the output varies by
			// locale.
			return open + "/" + high + "/" + low + "/" + close + "/" + volume + "/" + time + "/" + firstBarOfSession;
		}						

		/// <summary>
		/// Updates the state for the bar with new information.
		/// </summary>
		/// <param name="newHigh">New high price called during the bar.</param>
		/// <param name="newLow">New low price called during the bar.</param>
		/// <param name="newClose">New close price called during the bar.</param>
		/// <param name="newTime">New time called during the bar.</param>
		/// <param name="addVolume">Incremental amount of volume should be added to total volume for the bar.</param>
		/// <param name="isFirstBarOfSession">Flag indicating if this bar is the first of a trading session.</param>
		internal void Update(double newHigh, double newLow, double newClose, DateTime newTime, long addVolume, bool isFirstBarOfSession)
		{
			// check to see if we have a new high
			if (newHigh > high) 
				high = newHigh;

			// check to see if we have a new low
			if (newLow < low) 
				low = newLow;

			// check to see if we have a new time			
			if (newTime > time) 
				time = newTime;

			// check to see if we have a new session
			if (isFirstBarOfSession) 
				firstBarOfSession = true;

			// regardless we'll always have a new close
			close = newClose;
			
			// always need to update the volume
			volume += addVolume;
		}
		#endregion
	}
}
