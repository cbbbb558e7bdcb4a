namespace VeltaLia.Gui.Chart
{
	/// <summary>
	///	Defines common properties for all user created or indicator plotted chart objects.
	/// </summary>
	public interface IDrawObject
	{
		/// <summary>
		///	If changed, does the indicator apply to autoscale calculations. 
		///	If otherwise not changed then is the indicator to be included in autoscale calculations
		/// </summary>
		bool AutoScale { get; set; }
		
		/// <summary>
		///	The draw type represents the type of chart object that was plotted
		/// </summary>
		DrawType DrawType { get; }

		/// <summary>
		///	Represents if the chart object can be changed at a later date
		/// </summary>		
		bool Locked { get; set; }

		/// <summary>
		///	Tag is used as a convenience item to identify the chart object plotted
		/// </summary>		
		string Tag { get; }

		/// <summary>
		///	Specifies whether or not the object should be in a higher z-order than normal plots
		/// </summary>
		bool SeparateZOrder { get; set; }
		
		/// <summary>
		///	Determines whether or not the IDrawObject was user drawn
		/// </summary>
		bool UserDrawn { get; }	
	}
}
