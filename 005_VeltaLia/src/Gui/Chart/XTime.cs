namespace VeltaLia.Gui.Chart
{
	using System;

	/// <summary>
	/// An internal structure used to calculate proper chart rendering of various drawing elements
	/// </summary>
	internal struct XTime
	{
		/// <summary>
		/// Beginning bar time
		/// </summary>
		public DateTime	beginTime;
		
		/// <summary>
		/// Ending bar time
		/// </summary>
		public DateTime	endTime;
		
		/// <summary>
		/// X axis pixel offset
		/// </summary>
		public int		x;	
	}
}
