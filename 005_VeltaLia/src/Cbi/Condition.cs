/*
 * Comparison conditions, with ConditionConverter attached as the enum's TypeConverter.
 */
using System.ComponentModel;

namespace VeltaLia.Cbi
{
	[TypeConverter(typeof(ConditionConverter))]
	public enum Condition
	{
		Equals,
		Less,
		Greater,
		NotEqual,
		GreaterEqual,
		LessEqual,
		CrossAbove,
		CrossBelow
	}
}
