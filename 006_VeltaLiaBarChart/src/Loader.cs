/*
 * Builds a new BarChart adapter around whichever connection each Create call receives.
 */
using System;

namespace VeltaLia.BarChart
{
	[Serializable]
	public class Loader : VeltaLia.Adapter.ILoader
	{
		public VeltaLia.Adapter.IAdapter Create(VeltaLia.Cbi.Connection connection)
		{
			return new BarChart(connection);
		}
	}
}
