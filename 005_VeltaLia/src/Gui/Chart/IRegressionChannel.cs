using System;
using System.Drawing;
using VeltaLia.Data;

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	///	For use with DrawRegressionChannel()
	/// </summary>
	public interface IRegressionChannel : IDrawObject
	{
		/// <summary>
		///	The end bar index of the plotted regression channel
		/// </summary>		
		int EndBarsAgo { get; set; }
		
		/// <summary>
		///	The end chart DateTime of the plotted regression channel
		/// </summary>		
		DateTime EndTime { get; set; }

		/// <summary>
		///	The end Y value of the plotted regression channel
		/// </summary>		
		double EndY { get; set; }
		
		/// <summary>
		///	Extend supporting lines to the left; for use with DrawRegressionChannelUser()
		/// </summary>
		bool ExtendLeft { get; set; }
		
		/// <summary>
		///	Extend supporting lines to the right; for use with DrawRegressionChannelUser()
		/// </summary>		
		bool ExtendRight { get; set; }

		/// <summary>
		///	Specifies wether or not to use standard deviations when calculating the channel; for use with DrawRegressionChannelUser() 
		/// </summary>
		bool IsStdDevType { get; set; }
		
		/// <summary>
		///	The color of the value line; for use with DrawRegressionChannelUser()
		/// </summary>
		Pen Pen { get; set; }
		
		/// <summary>
		///	The color of the lower standard deviation; for use with DrawRegressionChannelUser()
		/// </summary>		
		Pen PenLower { get; set; }
		
		/// <summary>
		///	The color of the upper standard deviation; for use with DrawRegressionChannelUser()
		/// </summary>		
		Pen PenUpper { get; set; }
		
		/// <summary>
		///	The price type to plot the regression; for use with DrawRegressionChannelUser()
		/// </summary>
		PriceType PriceType { get; set; }
		
		/// <summary>
		///	The start bar index of the plotted regression channel
		/// </summary>
		int StartBarsAgo { get; set; }
		
		/// <summary>
		///	The start chart DateTime of the plotted regression channel
		/// </summary>	
		DateTime StartTime { get; set; }
		
		/// <summary>
		///	The start chart Y value of the plotted regression channel
		/// </summary>		
		double StartY { get; set; }
		
		/// <summary>
		///	The number of standard deviations to apply to the lower deviation; for use with DrawRegressionChannelUser()
		/// </summary>		
		double StdDevLower { get; set; }
		
		/// <summary>
		///	The number of standard deviations to apply to the upper deviation; for use with DrawRegressionChannelUser()
		/// </summary>
		double StdDevUpper { get; set; }
	}
}
