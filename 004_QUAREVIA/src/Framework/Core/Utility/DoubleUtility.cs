using System;
using System.Collections.Generic;
using System.Globalization;

namespace QUAREVIA.Framework.Core.Utility
{
  /// <summary>
  /// Double utility class.
  /// </summary>
  public static class DoubleUtility
  {
    /// <summary>Zero value.</summary>
    public const double ZERO = 0.0;

    /// <summary>Null value.</summary>
    public static double NullValue
    {
      // The marker for a missing number is a large negative finite value rather than NaN, so exact
      // equality against it works.
      get { return -1e+28; }
    }

    /// <summary>String constant to be used when a value is not available.</summary>
    public const string NotAvailable = "N/A";

    /// <summary>Determines if the <paramref name="number"/> is null.</summary>
    public static bool IsNull(double number)
    {
      // The exact == test holds because the marker is always produced from the same literal; a
      // marker that went through arithmetic no longer matches.
      return number == NullValue;
    }

    /// <summary>
    /// Checks that the supplied arguments are not null and adds them
    /// </summary>
    /// <param name="left">The augend</param>
    /// <param name="right">The addend</param>
    /// <returns>If anything went wrong, it returns null. Otherwise, returns <c>left+right</c></returns>
    public static double CheckAndAdd(double left, double right)
    {
      // If either operand is the marker, the result is the marker, so a missing value propagates
      // instead of turning into a wrong number.
      bool failed =
        IsNull(left) || IsNull(right);
      if (failed)
        return NullValue;

      return left + right;
    }

    ///<summary>
    /// Checks that the supplied arguments are not null and substract them
    ///</summary>
    ///<param name="left">The minuend</param>
    ///<param name="right">The subtrahend</param>
    ///<returns>If anything went wrong, it returns null. Otherwise, returns <c>left-right</c></returns>
    public static double CheckAndSubstract(double left, double right)
    {
      bool failed =
        IsNull(left) || IsNull(right);
      if (failed)
        return NullValue;

      return left - right;
    }

    ///<summary>
    /// Checks that the supplied arguments are not null and multiplies them
    ///</summary>
    ///<param name="left">The multiplier</param>
    ///<param name="right">The multiplicand</param>
    ///<returns>If anything went wrong, it returns null. Otherwise, returns <c>left*right</c></returns>
    public static double CheckAndMultiply(double left, double right)
    {
      bool failed =
        IsNull(left) || IsNull(right);
      if (failed)
        return NullValue;

      return left * right;
    }

    ///<summary>
    /// Checks that the supplied arguments are not null and divides them
    ///</summary>
    ///<param name="left">The dividend</param>
    ///<param name="right">The divisor</param>
    ///<returns>If anything went wrong, it returns null. Otherwise, returns <c>left/right</c></returns>
    public static double CheckAndDivide(double left, double right)
    {
      bool failed =
        IsNull(left) || IsNull(right);
      if (failed)
        return NullValue;

      // A zero divisor is not checked here, so it gives an infinity or NaN under IEEE rules and
      // not the marker.
      return left / right;
    }

    /// <summary>
    /// This utility function should be used for formatting of any double numbers to the screen.
    /// Formats given double number to decimal notation with grouping and culture info from current thread.
    /// </summary>
    /// <param name="number">The number to format.</param>
    /// <param name="returnNA">If the <paramref name="number"/> is null, return the string "N/A" if <paramref name="returnNA"/> is true, or the empty string if false.</param>
    public static string FormatDecimal(double number, bool returnNA)
    {
      if (IsNull(number))
      {
        if (returnNA)
          return NotAvailable;
        return String.Empty;
      }

      // N2 groups thousands and keeps two decimals in the thread culture; in en-US, 1234.5 becomes
      // "1,234.50".
      return number.ToString("N2", CultureInfo.CurrentCulture);
    }

    /// <summary>
    /// This utility function should be used to format doubles to a string which does not use scientific notation.
    /// It formats using the invariant culture, but with a set of "#" which categorizes any large, or small number without the use of scientific notation.
    /// </summary>
    /// <param name="number">Number to format.</param>
    public static string FormatNonScientificInvariantCulture(double number)
    {
      // Up to 15 optional fractional digits avoid exponent notation; 0.00001 prints as "0.00001"
      // and not as "1E-05".
      return number.ToString("0.###############", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// This utility function suggests an epsilon-value for <paramref name="firstValue"/> and <paramref name="secondValue"/> comparison.
    /// </summary>
    /// <param name="firstValue">First value in comparison</param>
    /// <param name="secondValue">Second value in comparison</param>
    /// <returns>Epsilon value for double comparison</returns>
    public static double EpsilonFor(double firstValue, double secondValue)
    {
      // The tolerance is scaled by the smaller magnitude; for 100 and 200 it is 100 / 1e12 =
      // 1e-10.
      double epsilon = Math.Min(Math.Abs(firstValue), Math.Abs(secondValue)) / 1.0e+12;
      // When an operand is zero the scaled value is 0, so it is floored at double.Epsilon, which
      // keeps Compare's argument check from throwing.
      return (epsilon > double.Epsilon) ? epsilon : double.Epsilon;
    }

    #region IComparer implementation for double
    /// <summary>
    /// Compares the double values
    /// </summary>
    public readonly static IComparer<double> Comparer = new DoubleComparer();
    #endregion

    /// <summary>
    /// Compares <paramref name="firstValue"/> and <paramref name="secondValue"/>. These values can be limited or no limited.
    /// If values are not limited the function uses EpsilonFor method to establish the epsilon for comparison.
    /// </summary>
    /// <param name="firstValue">First value in comparison</param>
    /// <param name="secondValue">Second value in comparison</param>
    /// <returns>
    /// Returns 0 if firstValue could be considered as equal to secondValue,
    ///			1 if firstValue is greater than secondValue,
    ///			-1 if firstValue is less than secondValue.
    /// </returns>
    public static int Compare(double firstValue, double secondValue)
    {
      // The tolerance is derived from the pair itself, so comparisons stay relative whatever the
      // magnitude of the values.
      return Compare(firstValue, secondValue, EpsilonFor(firstValue, secondValue));
    }

    ///<summary>
    /// Compares the values that represented by double?
    ///</summary>
    ///<param name="firstValue">First value in comparison</param>
    ///<param name="secondValue">Second value in comparison</param>
    ///<returns>
    /// Returns 0 if firstValue could be considered as equal to secondValue,
    ///			1 if firstValue is greater than secondValue,
    ///			-1 if firstValue is less than secondValue.
    /// </returns>
    public static int Compare(double? firstValue, double? secondValue)
    {
      // A missing value sorts before any present value, and two missing values count as equal.
      if (!firstValue.HasValue && secondValue.HasValue)
      {
        return -1;
      }

      if (firstValue.HasValue && !secondValue.HasValue)
      {
        return 1;
      }

      if (!firstValue.HasValue && !secondValue.HasValue)
      {
        return 0;
      }

      return Compare(firstValue.Value, secondValue.Value);
    }

    /// <summary>
    /// Compares <paramref name="firstValue"/> and <paramref name="secondValue"/> with specified <paramref name="epsilon"/>.
    /// </summary>
    /// <param name="firstValue">First value in comparison</param>
    /// <param name="secondValue">Second value in comparison</param>
    /// <param name="epsilon">Epsilon — maximum difference between the two values</param>
    /// <returns>
    /// Returns 0 if firstValue could be considered as equal to secondValue,
    ///			1 if firstValue is greater than secondValue,
    ///			-1 if firstValue is less than secondValue.
    /// </returns>
    public static int Compare(double firstValue, double secondValue, double epsilon)
    {
      // A zero or negative tolerance is refused, since no pair could ever fall strictly within it.
      if (epsilon < double.Epsilon)
        throw new System.ArgumentException("epsilon");

      // NaN and infinities bypass the tolerance test because subtracting them yields NaN, and
      // CompareTo gives them a consistent order.
      if (Double.IsNaN(firstValue) || Double.IsNaN(secondValue) ||
        Double.IsInfinity(firstValue) || Double.IsInfinity(secondValue))
        return firstValue.CompareTo(secondValue);

      double delta = Math.Abs(firstValue - secondValue);

      // The test is strict: a difference exactly equal to epsilon counts as unequal.
      if (delta < epsilon)
        return 0;

      return (firstValue > secondValue) ? 1 : -1;
    }
  }
}
