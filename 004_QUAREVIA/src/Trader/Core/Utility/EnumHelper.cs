/*
 * Caches an enum's values once per enum type in a static array. The two-parameter form also caches
 * the smallest and largest values converted to TBase for a range check.
 */
using System.Collections.Generic;
using System;

namespace QUAREVIA.Trader.Core.Utility
{
    public class EnumHelper<TEnum>
    {
        protected static readonly TEnum[] _values;

        static EnumHelper()
        {
            _values = (TEnum[]) Enum.GetValues(typeof (TEnum));
        }

        protected EnumHelper()
        {
        }

        public static Int32 Size
        {
            get { return _values.Length;  }
        }

        public static IEnumerable<TEnum> Values
        {
            get { return _values;  }
        }
    }

    public sealed class EnumHelper<TEnum, TBase> : EnumHelper<TEnum>
        where TBase : IConvertible, IComparable<TBase>
    {
        private static readonly TBase _enumMinValue;
        private static readonly TBase _enumMaxValue;

        static EnumHelper()
        {
            // The (TBase) cast unboxes an enum value, so TBase must be the enum's exact underlying
            // type or the type initializer throws. An enum with no members fails at index 0.
            var min = (TBase)_values.GetValue(0);
            var max = min;
            for (var i = 1; i < _values.Length; i++)
            {
                var current = (TBase)_values.GetValue(i);
                if (current.CompareTo(min) < 0) min = current;
                if (current.CompareTo(max) > 0) max = current;
            }
            _enumMinValue = min;
            _enumMaxValue = max;
        }

        private EnumHelper()
        {
        }

        public static bool IsValidValue(TBase value)
        {
            // Checks only the range: for members {1, 2, 5}, the value 3 passes although no member
            // has it.
            return ((value.CompareTo(_enumMinValue) >= 0)
                && (value.CompareTo(_enumMaxValue) <= 0));
        }
    }
}
