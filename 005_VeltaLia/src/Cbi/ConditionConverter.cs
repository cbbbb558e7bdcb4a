/*
 * Lets property grids show a Condition as words and parse them back. Words are made by putting a
 * space before each capital that follows a lower-case letter, then lower-casing all but the first
 * character. Parsing compares the trimmed text without regard to case, and anything else goes to
 * the base EnumConverter.
 */
#region Using declarations
using System;
using System.ComponentModel;
using System.Globalization;
using System.Text.RegularExpressions;
#endregion

namespace VeltaLia.Cbi
{
	/// <summary>
	/// Shows a Condition in property grids as words ("Cross above" for CrossAbove) and reads
	/// those words, or the member name, back.
	/// </summary>
	public class ConditionConverter : EnumConverter
	{
		public ConditionConverter() : base(typeof(Condition))
		{}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (value is string)
				foreach (Condition condition in Enum.GetValues(typeof(Condition)))
					if (string.Compare(ToText(condition), ((string) value).Trim(), true, CultureInfo.InvariantCulture) == 0)
						return condition;
			// Text that matches no word form goes to the base converter, along with non-strings.
			return base.ConvertFrom(context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string) && value is Condition)
				return ToText((Condition) value);
			return base.ConvertTo(context, culture, value, destinationType);
		}

		private static string ToText(Condition condition)
		{
			// "CrossAbove" becomes "Cross Above" here and "Cross above" on the next line.
			string words = Regex.Replace(condition.ToString(), "(?<=[a-z])([A-Z])", " $1");
			return words.Substring(0, 1) + words.Substring(1).ToLowerInvariant();
		}
	}
}
