/*
 * Holds one optimizer input: a strategy property name, its type, a Min to Max range stepped by
 * Increment, and a current value. Value converts whatever is assigned into ParameterType.
 * ParameterType and Value are XmlIgnore, so XML uses the two Serializable text properties in their
 * place. SetPropertyValue writes the value into a strategy's property by reflection. Clone copies
 * every field but shares the same value object.
 */
#region Using declarations
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Xml.Serialization;
#endregion

namespace VeltaLia.Strategy
{
	/// <summary>
	/// A strategy input the optimizer varies: the property Name of the strategy, its type, the range
	/// Min..Max stepped by Increment and the current Value.
	/// </summary>
	[TypeConverter(typeof(ParameterConverter))]
	public class Parameter : ICloneable
	{
		#region Variables
		/// <summary>
		/// Defaults are a step of 1 and type int, with Min and Max starting at 0.
		/// </summary>
		private double	increment	= 1;
		private double	max;
		private double	min;
		private string	name		= string.Empty;
		private Type	parameterType = typeof(int);
		private object	value;
		#endregion

		public Parameter()
		{}

		public Parameter(string name, Type parameterType, object value)
		{
			this.name			= name;
			this.parameterType	= parameterType;
			// Goes through the Value setter, so the value is converted into parameterType.
			Value				= value;
		}

		public object Clone()
		{
			Parameter clone		= new Parameter();
			clone.increment		= increment;
			clone.max			= max;
			clone.min			= min;
			clone.name			= name;
			clone.parameterType	= parameterType;
			clone.value			= value;
			return clone;
		}

		public double Increment
		{
			get { return increment; }
			set { increment = value; }
		}

		public double Max
		{
			get { return max; }
			set { max = value; }
		}

		public double Min
		{
			get { return min; }
			set { min = value; }
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		[XmlIgnore]
		public Type ParameterType
		{
			get { return parameterType; }
			set { parameterType = value; }
		}

		[Browsable(false)]
		public string ParameterTypeSerializable
		{
			get { return parameterType == null ? string.Empty : parameterType.FullName; }
			set
			{
				// Type.GetType without an assembly name searches only the calling assembly and
				// mscorlib, so every loaded assembly is tried next. If none has the type,
				// parameterType stays null.
				parameterType = Type.GetType(value);
				if (parameterType == null)
					foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
						if ((parameterType = assembly.GetType(value)) != null)
							break;
			}
		}

		/// <summary>
		/// Sets the strategy's property Name to Value.
		/// </summary>
		public void SetPropertyValue(StrategyBase strategy)
		{
			PropertyInfo property = strategy.GetType().GetProperty(name);
			if (property == null || !property.CanWrite)
				throw new ArgumentException("Strategy '" + strategy.GetType().Name + "' has no settable property '" + name + "'");
			// Converts with the invariant culture into the property's own type, so an int value of
			// 5 can set a double property to 5.0.
			property.SetValue(strategy, Convert.ChangeType(value, property.PropertyType, CultureInfo.InvariantCulture), null);
		}

		public override string ToString()
		{
			return name + "=" + ValueSerializable;
		}

		/// <summary>
		/// The current value, held in ParameterType: a double assigned to an int parameter is rounded.
		/// </summary>
		[XmlIgnore]
		public object Value
		{
			get { return value; }
			set
			{
				// Converts only when the target is primitive, decimal or string and the value is
				// IConvertible of another type; anything else is stored as given. For int and long
				// targets the value is rounded first. Math.Round rounds halves to even, so 2.6
				// becomes 3 and 2.5 becomes 2.
				if (value != null && parameterType != null && value.GetType() != parameterType && value is IConvertible
						&& (parameterType.IsPrimitive || parameterType == typeof(decimal) || parameterType == typeof(string)))
					value = Convert.ChangeType(parameterType == typeof(int) || parameterType == typeof(long) ? Math.Round(Convert.ToDouble(value, CultureInfo.InvariantCulture)) : value, parameterType, CultureInfo.InvariantCulture);
				this.value = value;
			}
		}

		/// <summary>
		/// The value as invariant text; set parses it in ParameterType (enums by name).
		/// </summary>
		[Browsable(false)]
		public string ValueSerializable
		{
			get { return value == null ? string.Empty : Convert.ToString(value, CultureInfo.InvariantCulture); }
			set
			{
				// Parses using the current parameterType, so ParameterTypeSerializable must be set
				// before this. Empty text for a non-enum type is stored as the empty string.
				if (parameterType != null && parameterType.IsEnum)
					this.value = Enum.Parse(parameterType, value);
				else if (parameterType != null && value.Length > 0 && typeof(IConvertible).IsAssignableFrom(parameterType))
					this.value = Convert.ChangeType(value, parameterType, CultureInfo.InvariantCulture);
				else
					this.value = value;
			}
		}
	}
}
