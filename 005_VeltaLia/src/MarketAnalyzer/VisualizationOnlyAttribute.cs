using System;

namespace VeltaLia.MarketAnalyzer
{
	/// <summary>
	/// Marks an indicator property that only changes how the indicator is drawn; a Market
	/// Analyzer indicator column leaves it out of its properties.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class VisualizationOnlyAttribute : Attribute
	{
	}
}
