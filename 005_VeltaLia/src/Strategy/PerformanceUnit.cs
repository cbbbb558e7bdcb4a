using VeltaLia.Data;
using VeltaLia.Gui.Chart;

namespace VeltaLia.Strategy
{
	/// <summary>
	/// Represents the available PerformanceUnit's that can be applied to various reports and elements of a 
	/// chart
	/// </summary>
	public enum PerformanceUnit
	{
		/// <summary>
		/// Indicates Currency was chosen
		/// </summary>
		Currency,

		/// <summary>
		/// Indicates Percent was chosen
		/// </summary>		
		Percent,
		
		/// <summary>
		/// Indicates Points was chosen
		/// </summary>
		Points
	}
}
