using System;

namespace VeltaLia.Gui
{
	/// <summary>
	/// Arguments of the global cross hair move: the time and the values at the right and left
	/// price scales where the cross hair stands.
	/// </summary>
	public class CrosshairChangedEventArgs : EventArgs
	{
		private DateTime	time;
		private double		valueLeft;
		private double		valueRight;

		public CrosshairChangedEventArgs(DateTime time, double valueRight, double valueLeft)
		{
			this.time		= time;
			this.valueRight	= valueRight;
			this.valueLeft	= valueLeft;
		}

		public DateTime Time
		{
			get { return time; }
		}

		public double ValueLeft
		{
			get { return valueLeft; }
		}

		public double ValueRight
		{
			get { return valueRight; }
		}
	}
}
