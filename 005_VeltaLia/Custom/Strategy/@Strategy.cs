#region Using declarations
using System;
using VeltaLia.Data;
#endregion

// This namespace holds all strategies and is required. Do not change it.
namespace VeltaLia.Strategy
{
	/// <summary>
	/// Base class of the user's strategies. The wrapper methods the script editor generates for
	/// each indicator are added to this partial class.
	/// </summary>
	public partial class Strategy : StrategyBase
	{
		/// <summary>
		/// The variables the strategy wizard's conditions and actions read and set.
		/// </summary>
		public double Variable0, Variable1, Variable2, Variable3, Variable4, Variable5, Variable6, Variable7, Variable8, Variable9;
	}
}
