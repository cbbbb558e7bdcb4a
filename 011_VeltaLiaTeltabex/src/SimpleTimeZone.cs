#region Using declarations
using System;
#endregion

namespace VeltaLia.Teltabex
{
	/// <summary>
	/// The two zones the broker's times come in: Eastern (historic bars) and Central standard
	/// time without daylight saving (quotes and ticks).
	/// </summary>
	internal class SimpleTimeZone
	{
		internal static readonly SimpleTimeZone	CstNdst	= new SimpleTimeZone(TimeZoneInfo.CreateCustomTimeZone("CstNdst", TimeSpan.FromHours(-6), "CstNdst", "CstNdst"));
		internal static readonly SimpleTimeZone	Est		= new SimpleTimeZone(Cbi.Globals.Est);

		private TimeZoneInfo zone;

		private SimpleTimeZone(TimeZoneInfo zone)
		{
			this.zone = zone;
		}

		internal DateTime ToUniversalTime(DateTime time)
		{
			return TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(time, DateTimeKind.Unspecified), zone);
		}
	}
}
