/*
 * Picks which occurrence of a weekday in a month is meant, 1 to 4 or Last as 5; the default 0
 * names no member.
 */
namespace QUAREVIA.Framework.Core.Utility
{
    public enum DayOfWeekPositionInMonth
    {
        First = 1,
        Second = 2,
        Third = 3,
        Fourth = 4,
        Last = 5
    }
}
