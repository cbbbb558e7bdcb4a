/*
 * Represents a span of the day between two times of day and answers whether two spans overlap or
 * whether a moment falls inside one. Frames built with the checking constructor have no day part
 * and a start that is not after the end, while the parameterless constructor leaves both at zero.
 */
using System;
using QUAREVIA.Framework.Core.Utility;

namespace QUAREVIA.Framework.Domain.Data
{
  [Serializable]
  public class DayTimeFrame
  {
    public const char DAY_TIME_FRAME_DELIMITER = '-';

    public TimeSpan Start { get; internal set; }

    public TimeSpan End { get; internal set; }

    public DayTimeFrame()
    {
    }

    /// <exception cref="ArgumentException">Time span days are specified in <paramref name="start"/> or <paramref name="end"/>.
    /// <paramref name="start"/> is after then <paramref name="end"/>.</exception>
    public DayTimeFrame(TimeSpan start, TimeSpan end)
    {
      QUAREVIAUtils.VerifyArgument(start.Days == 0, "Days must not be specified in day time frame start.");
      QUAREVIAUtils.VerifyArgument(end.Days == 0, "Days must not be specified in day time frame end.");
      QUAREVIAUtils.VerifyArgument(start <= end, "Day time frame start must precede end.");

      Start = start;
      End = end;
    }

    public Boolean Intersects(DayTimeFrame dayTimeFrame)
    {
      TimeSpan otherStart = dayTimeFrame.Start;
      TimeSpan otherEnd = dayTimeFrame.End;
      // Frames that only touch do not overlap: for 08:00-10:00 and 10:00-12:00 both strict tests
      // fail.
      if (otherStart < End && otherEnd > Start)
      {
        return true;
      }
      // Catches zero-length frames at a shared start, which the strict test misses: 08:00-08:00
      // against 08:00-12:00 fails 08:00 > 08:00 above but counts as intersecting here.
      if (otherStart == Start)
      {
        if (otherStart == otherEnd || Start == End)
        {
          return true;
        }
      }
      return false;
    }

    public Boolean Contains(DateTime time)
    {
      // Milliseconds are dropped and both ends are inclusive, so with End 10:00 a time of 10:00:00
      // matches but 10:00:30 does not.
      TimeSpan timeOfInterest = new TimeSpan(time.Hour, time.Minute, time.Second);
      return timeOfInterest >= Start && timeOfInterest <= End;
    }

    public override string ToString()
    {
      // Produces forms such as 8:05-17:30, with hours unpadded, minutes in two digits and seconds
      // not shown.
      return string.Format("{0}:{1:d2}{4}{2}:{3:d2}", Start.Hours, Start.Minutes, End.Hours, End.Minutes, DAY_TIME_FRAME_DELIMITER);
    }

    public override int GetHashCode()
    {
      // Equal frames share the same Start, so they get the same hash.
      return Start.Milliseconds;
    }

    public override bool Equals(object obj)
    {
      var other = obj as DayTimeFrame;
      if(other == null)
      {
        return false;
      }

      return Start == other.Start && End == other.End;
    }
  }
}
