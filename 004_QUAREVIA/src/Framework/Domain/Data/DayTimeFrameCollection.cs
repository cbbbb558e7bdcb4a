/*
 * Holds a list of non-overlapping day time frames and converts it to and from a text form such as
 * "8:00-12:00; 13:00-17:00". Add rejects any frame that intersects one already held, so frames
 * added directly and frames parsed from text follow the same rule. Deserialize checks the whole
 * string against one regular expression and builds frames from its captures. Serialize joins frame
 * strings with a semicolon and a space, which the same expression accepts back. The type converter
 * lets the collection be read from and written as a string wherever TypeConverter lookups are
 * used.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using QUAREVIA.Framework.Core.Utility;

namespace QUAREVIA.Framework.Domain.Data
{
  [Serializable]
  [TypeConverter(typeof(DayTimeFrameCollectionConverter))]
  public class DayTimeFrameCollection
  {
    public const char DAY_TIME_FRAME_COLLECTION_DELIMITER = ';';

    private const string DayTimeFrameStartGroup = "Start";
    private const string DayTimeFrameEndGroup = "End";
    /// <summary>
    /// Matches times such as 8:00 or 17:30: hours have one or two digits with a first digit of 0-2,
    /// and minutes run from 00 to 59.
    /// </summary>
    private const string DayTimeSpanPattern = @"[0-2]?\d:[0-5]\d";
    /// <summary>
    /// One frame is a start, a dash and an end, with any whitespace around each part; start and end
    /// go into named groups.
    /// </summary>
    private static readonly string DayTimeFramePattern = string.Format(@"\s*(?<{1}>{0})\s*{3}\s*(?<{2}>{0})\s*", DayTimeSpanPattern, DayTimeFrameStartGroup, DayTimeFrameEndGroup,
      DayTimeFrame.DAY_TIME_FRAME_DELIMITER);
    /// <summary>
    /// Anchored, so the whole string must be one frame followed by any number of further frames,
    /// each after a semicolon.
    /// </summary>
    private static readonly string DayTimeFrameCollectionPattern = string.Format("^{0}({1}{0})*$", DayTimeFramePattern, DAY_TIME_FRAME_COLLECTION_DELIMITER);

    private readonly List<DayTimeFrame> _items = new List<DayTimeFrame>();

    public DayTimeFrameCollection()
    {
    }

    /// <exception cref="ArgumentException">Any pair of contained time frames intersects.</exception>
    public void Add(DayTimeFrame dayTimeFrame)
    {
      // Each new frame is checked against every frame already held, and the first conflict throws
      // before anything is added.
      foreach (DayTimeFrame item in _items)
      {
        QUAREVIAUtils.VerifyArgument(!item.Intersects(dayTimeFrame), "Time frames {0} and {1} intersect.", item, dayTimeFrame);
      }
      _items.Add(dayTimeFrame);
    }

    public Boolean IsEmpty
    {
      get { return _items.Count == 0; }
    }

    public Boolean Contains(DateTime time)
    {
      foreach (DayTimeFrame dayTimeFrame in _items)
      {
        if (dayTimeFrame.Contains(time))
        {
          return true;
        }
      }
      return false;
    }

    public static DayTimeFrameCollection Deserialize(string serializedDayTimeFrameCollection)
    {
      var result = new DayTimeFrameCollection();
      // Null or empty text gives an empty collection instead of an error.
      if (string.IsNullOrEmpty(serializedDayTimeFrameCollection))
      {
        return result;
      }

      var match = Regex.Match(serializedDayTimeFrameCollection, DayTimeFrameCollectionPattern);
      QUAREVIAUtils.VerifyArgument(match.Success, "Day time frame collection format is incorrect.");
      // A named group inside a repeated part keeps one capture per repetition, so the i-th start
      // pairs with the i-th end: "8:00-12:00; 13:00-17:00" gives starts 8:00 and 13:00 and ends
      // 12:00 and 17:00.
      var dayTimeFrameStartGroup = match.Groups[DayTimeFrameStartGroup];
      var dayTimeFrameEndGroup = match.Groups[DayTimeFrameEndGroup];
      QUAREVIAUtils.Verify(dayTimeFrameStartGroup.Captures.Count == dayTimeFrameEndGroup.Captures.Count,
        "Inconsistent numbers of day time frame starts and ends are found.");
      for (int i = 0; i < dayTimeFrameStartGroup.Captures.Count; i++)
      {
        // Each pair still goes through the frame constructor and Add, so a start after its end or
        // overlapping frames throw here.
        var start = TimeSpan.Parse(dayTimeFrameStartGroup.Captures[i].Value);
        var end = TimeSpan.Parse(dayTimeFrameEndGroup.Captures[i].Value);
        result.Add(new DayTimeFrame(start, end));
      }
      return result;
    }

    /// <exception cref="ArgumentNullException"><paramref name="dayTimeFrameCollection"/> is null.</exception>
    public static String Serialize(DayTimeFrameCollection dayTimeFrameCollection)
    {
      QUAREVIAUtils.VerifyArgumentNotNull(dayTimeFrameCollection, "dayTimeFrameCollection");

      var sb = new StringBuilder();
      foreach (var dayTimeFrame in dayTimeFrameCollection._items)
      {
        // The separator goes only between frames, so a single frame gives just its own text and an
        // empty collection gives an empty string.
        if (sb.Length != 0)
        {
          sb.Append(DAY_TIME_FRAME_COLLECTION_DELIMITER);
          sb.Append(' ');
        }
        sb.Append(dayTimeFrame);
      }
      return sb.ToString();
    }

    public override string ToString()
    {
      return Serialize(this);
    }
  }

  public class DayTimeFrameCollectionConverter : TypeConverter
  {
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
    {
      if(sourceType == typeof(string))
      {
        return true;
      }

      return base.CanConvertFrom(context, sourceType);
    }

    public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
    {
      if(destinationType == typeof(string))
      {
        return true;
      }

      return base.CanConvertTo(context, destinationType);
    }

    /// <summary>
    /// Only strings are handled here; any other value goes to the base converter.
    /// </summary>
    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
      var serializedValue = value as string;
      if(serializedValue != null)
      {
        return DayTimeFrameCollection.Deserialize(serializedValue);
      }

      return base.ConvertFrom(context, culture, value);
    }

    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
    {
      var dayTimeFrameCollection = value as DayTimeFrameCollection;
      if(destinationType == typeof(string) && dayTimeFrameCollection != null)
      {
        return DayTimeFrameCollection.Serialize(dayTimeFrameCollection);
      }

      return base.ConvertTo(context, culture, value, destinationType);
    }
  }
}
