using System;

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	///	For use with DrawTrendChannel(), DrawTrendChannelUser()
	/// </summary>
	public interface ITrendChannel : IDrawObject
	{
		/// <summary>
		///	The first draw point bar index of the trend channel
		/// </summary>
		int Anchor1BarsAgo { get; set; }
		
		/// <summary>
		///	The second draw point bar index of the trend channel
		/// </summary>		
		int Anchor2BarsAgo { get; set; }
		
		/// <summary>
		///	The third draw point bar index of the trend channel
		/// </summary>		
		int Anchor3BarsAgo { get; set; }

		/// <summary>
		///	The chart DateTime of the first draw point of the trend channel
		/// </summary>
		DateTime Anchor1Time{ get; set; }
		
		/// <summary>
		///	The chart DateTime of the second draw point of the trend channel
		/// </summary>
		DateTime Anchor2Time{ get; set; }

		/// <summary>
		///	The chart DateTime of the third draw point of the trend channel
		/// </summary>
		DateTime Anchor3Time{ get; set; }
		
		/// <summary>
		///	The chart Y value of the first draw point plotted on the chart
		/// </summary>
		double Anchor1Y { get; set; }
		
		/// <summary>
		///	The chart Y value of the second draw point plotted on the chart
		/// </summary>
		double Anchor2Y { get; set; }
		
		/// <summary>
		///	The chart Y value of the third draw point plotted on the chart
		/// </summary>
		double Anchor3Y { get; set; }
	
		/// <summary>
		///	If true, will extend the trendchannel to the left
		/// </summary>
		bool ExtendLeft { get; set; }
		
		/// <summary>
		///	If true, will extend the trendchannel to the right
		/// </summary>		
		bool ExtendRight { get; set; }
	}
}
