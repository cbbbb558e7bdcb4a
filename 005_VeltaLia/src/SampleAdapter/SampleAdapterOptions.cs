#region Using declarations
using System;
using VeltaLia.Cbi;
#endregion

namespace VeltaLia.SampleAdapter
{
	/// <summary>
	/// Connection options of the sample adapter: user, password and mode of ConnectOptions.
	/// </summary>
	public class SampleAdapterOptions : ConnectOptions
	{
		public SampleAdapterOptions()
		{
			Mode = Mode.Simulation;
		}
	}
}
