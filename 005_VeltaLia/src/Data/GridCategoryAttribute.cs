using System;
using System.ComponentModel;

namespace VeltaLia.Data
{
	/// <summary>
	/// Category of a script's user parameter in the property grids. Like [Category("Parameters")]
	/// (see the script editor), it marks the property as a parameter, whatever its category name.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class GridCategoryAttribute : CategoryAttribute
	{
		public GridCategoryAttribute(string category) : base(category)
		{}

		/// <summary>
		/// True for a GridCategory attribute and for the "Parameters" category.
		/// </summary>
		public static bool IsParameterAttribute(Attribute attribute)
		{
			return attribute is GridCategoryAttribute || (attribute is CategoryAttribute && ((CategoryAttribute) attribute).Category == "Parameters");
		}
	}
}
