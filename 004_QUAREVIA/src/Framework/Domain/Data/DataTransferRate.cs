using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using QUAREVIA.Framework.Core.Utility;

namespace QUAREVIA.Framework.Domain.Data
{
  /// <summary>
  /// Defines data transfer rate value (number of bytes transferred during second) and methods supporting various data transfer rate representations.
  /// </summary>
  [Serializable]
  public struct DataTransferRate
  {
    /// <summary>
    /// Returned by TryParse when parsing fails.
    /// </summary>
    public static readonly DataTransferRate Zero = new DataTransferRate(0);

    private static readonly IDictionary<string, int> _suffixMultipliers = new Dictionary<string, int>
      {
        {"KBps", 1024},
        {"MBps", 1024 * 1024},
        {"Bps", 1}
      };

    private readonly int _totalBytesPerSecond;

    public int TotalBytesPerSecond
    {
      [DebuggerStepThrough]
      get
      {
        return _totalBytesPerSecond;
      }
    }

    public double TotalKilobytesPerSecond
    {
      [DebuggerStepThrough]
      get
      {
        // Divides by 1024, not 1000, so 1536 bytes per second is 1.5 KBps.
        return _totalBytesPerSecond/(1024.0);
      }
    }

    public double TotalMegabytesPerSecond
    {
      [DebuggerStepThrough]
      get
      {
        return _totalBytesPerSecond/(1024.0*1024.0);
      }
    }

    public DataTransferRate(int totalBytesPerSecond)
    {
      _totalBytesPerSecond = totalBytesPerSecond;
    }

    public static DataTransferRate FromKilobytesPerSecond(double value)
    {
      // The cast truncates toward zero. For example, 1.5 gives 1536 and 0.0005 gives 0.
      var totalBytesPerSecond = (int)(value*1024);
      return new DataTransferRate(totalBytesPerSecond);
    }

    public static DataTransferRate FromMegabytesPerSecond(double value)
    {
      var totalBytesPerSecond = (int)(value*1024*1024);
      return new DataTransferRate(totalBytesPerSecond);
    }

    /// <exception cref="FormatException"><paramref name="s"/> is not in a valid format.</exception>
    /// <exception cref="OverflowException"><paramref name="s"/> represents a number that is less than <see cref="int.MinValue"/> or greater than <see cref="int.MaxValue"/>.</exception>
    public static DataTransferRate Parse(string s)
    {
      return Parse(s, NumberFormatInfo.CurrentInfo);
    }

    /// <exception cref="QUAREVIA.Framework.Core.Utility.ArgumentNullException"><paramref name="s"/> is null.</exception>
    /// <exception cref="FormatException"><paramref name="s"/> is not in a valid format.</exception>
    /// <exception cref="OverflowException"><paramref name="s"/> represents a number that is less than <see cref="int.MinValue"/> or greater than <see cref="int.MaxValue"/>.</exception>
    public static DataTransferRate Parse(string s, IFormatProvider formatProvider)
    {
      QUAREVIAUtils.VerifyArgumentNotNull(s, "s");

      foreach(var suffixMultiplier in _suffixMultipliers)
      {
        var suffix = suffixMultiplier.Key;
        if(s.EndsWith(suffix))
        {
          var multiplier = suffixMultiplier.Value;
          var number = s.Substring(0, s.Length - suffix.Length);
          // Only plain Bps must be an integer, so "10.5Bps" throws FormatException. KBps and MBps
          // accept fractions, so "1.5KBps" gives 1536.
          var numericValue = multiplier == 1? int.Parse(number, formatProvider) : double.Parse(number, formatProvider);
          // Truncates any fraction of a byte, e.g. "0.001KBps" gives 1.024, which becomes 1.
          var totalBytesPerSecond = (int)(numericValue*multiplier);
          return new DataTransferRate(totalBytesPerSecond);
        }
      }

      // A bare number such as "100" reaches here, because a suffix is required.
      throw new FormatException("Unrecognized suffix or no suffix is specified for data transfer rate.");
    }

    public static bool TryParse(string s, out DataTransferRate dataTransferRate)
    {
      return TryParse(s, NumberFormatInfo.CurrentInfo, out dataTransferRate);
    }

    public static bool TryParse(string s, IFormatProvider formatProvider, out DataTransferRate dataTransferRate)
    {
      try
      {
        dataTransferRate = Parse(s, formatProvider);
        return true;
      }
      catch(Exception e)
      {
        Log.Debug(e, "Failed to parse data transfer rate from '{0}'.", s);
        dataTransferRate = Zero;
        return false;
      }
    }
  }
}
