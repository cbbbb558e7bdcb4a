namespace VeltaLia.Indicator
{
	using System.Collections;

	/// <summary>
	/// A list of indicators (a chart's indicators to save, a performance chart's indicators).
	/// </summary>
	public class IndicatorCollection : CollectionBase
	{
		public int Add(IndicatorBase indicator)
		{
			return List.Add(indicator);
		}

		public IndicatorBase this[int index]
		{
			get { return (IndicatorBase) List[index]; }
		}
	}
}
