#region Using declarations
using System;
using VeltaLia.Data;
#endregion

// This namespace holds all indicators and is required. Do not change it.
namespace VeltaLia.Indicator
{
	/// <summary>
	/// Base class of the user's indicators. The wrapper methods the script editor generates for
	/// each indicator are added to this partial class.
	/// </summary>
	public partial class Indicator : IndicatorBase
	{
	}
}
