using System;

namespace QUAREVIA.Trader.Core.Utility
{
	/// <summary>
	/// Specifies that a class supports delayed sorting with BindingList.
	/// Using this attribute causes that BindingList to apply sorting changes to underlying list
	/// only when Sort operation is called.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
	public sealed class SupportsDelayedSortingAttribute : Attribute
	{
	}
}
