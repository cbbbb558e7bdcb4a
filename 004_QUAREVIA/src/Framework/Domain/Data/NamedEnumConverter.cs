/*
 * Converts enum values to their description text and back, and falls back to parsing the name when
 * no description matches.
 */
using System;
using System.ComponentModel;
using QUAREVIA.Framework.Core.Utility;

namespace QUAREVIA.Framework.Domain.Data
{
  /// <summary>
  /// Enables conversion of enum to and from string using <see cref="DescriptionAttribute"/> values.
  /// </summary>
  public class NamedEnumConverter : EnumConverter
  {
    public NamedEnumConverter(Type type) : base(type)
    {
    }

    public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
    {
      if (value is Enum && destinationType == typeof(string))
      {
        return EnumUtil.GetEnumDescription((Enum)value);
      }

      return base.ConvertTo(context, culture, value, destinationType);
    }

    public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
    {
      if (value is String)
      {
        // The description lookup runs first, so a description wins over an enum name with the same
        // text; if neither lookup succeeds, the base converter receives the string.
        object convertedEnum = EnumUtil.GetEnumByDescription(EnumType, (string)value);
        if (convertedEnum != null)
        {
          return convertedEnum;
        }
        Enum parsedEnum;
        if(EnumUtil.TryParse(EnumType, (string) value, out parsedEnum))
        {
          return parsedEnum;
        }
      }

      return base.ConvertFrom(context, culture, value);
    }
  }
}
