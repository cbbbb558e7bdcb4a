#region Using declarations
using System;
#endregion

namespace VeltaLia.Data
{
	/// <summary>
	/// This class represents a time and array indexed based tick bar.
	/// </summary>
	internal class Tick : IBar
	{
		/// <summary>
		/// Tick has no update method. All of its state is fixed at construction.
		/// </summary>
		private bool		firstBarOfSession;
		/// <summary>
		/// This single price stands for the whole bar. Open, High, Low and Close all return it, so
		/// the bar's range is always zero.
		/// </summary>
		private double		tick;
		private DateTime	time;
		private long 		volume;   

		/// <summary>
		/// Constructor.
		/// </summary>
		internal Tick(double tick, DateTime time, long volume, bool firstBarOfSession)
		{
			this.firstBarOfSession = firstBarOfSession;
			this.tick = tick;
			this.time = time;
			this.volume = volume;
		}	
		
		/// <summary>
		/// Returns the closing price for this bar.
		/// </summary>
		public double Close 
		{
			get {return tick;}						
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
			get {return tick;}			
		}

		/// <summary>
		/// Returns the low price for this bar.
		/// </summary>
		public double Low 
		{
			get {return tick;}			
		}

		/// <summary>
		/// Returns the opening price for this bar.
		/// </summary>
		public double Open 
		{
			get {return tick;}			
		}

		/// <summary>
		/// Returns the time for this bar. e.g. if the bar periodicity is daily then the time value would be the time for the close of that trading day.
		/// </summary>
		public DateTime Time 
		{
			get {return time;}			
		}

		/// <summary>
		/// Returns the state of the bar as a string.
		/// </summary>
		/// <returns>String representation of the bar.</returns>
		public override string ToString()
		{
			// Unlike Bar.ToString, this omits the first-bar-of-session flag, and it orders time
			// after volume.
			return tick + "/" + volume + "/" + time;
		}						

		/// <summary>
		/// Returns the sum of trading volume for this bar.
		/// </summary>
		public long Volume 
		{
			get {return volume;}						
		}		
	}
}
