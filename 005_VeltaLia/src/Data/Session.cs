using System;
using System.Collections;
using System.Globalization;
using System.Text;
using VeltaLia.Cbi;

namespace VeltaLia.Data
{
	/// <summary>
	/// One trading session of a week: begin day and time to end day and time, in the session
	/// template's time zone. An end at or before the begin runs into the following week.
	/// </summary>
	[Serializable]
	public class SessionOfDay
	{
		private DayOfWeek	beginDay;
		private TimeSpan	beginTime;
		private DayOfWeek	endDay;
		private TimeSpan	endTime;

		public SessionOfDay(DayOfWeek beginDay, TimeSpan beginTime, DayOfWeek endDay, TimeSpan endTime)
		{
			this.beginDay	= beginDay;
			this.beginTime	= beginTime;
			this.endDay		= endDay;
			this.endTime	= endTime;
		}

		public DayOfWeek BeginDay	{ get { return beginDay; } }
		public TimeSpan BeginTime	{ get { return beginTime; } }
		public DayOfWeek EndDay		{ get { return endDay; } }
		public TimeSpan EndTime		{ get { return endTime; } }

		/// <summary>Length of the session; a full week when the end equals the begin.</summary>
		internal TimeSpan Duration
		{
			get
			{
				TimeSpan ret = TimeSpan.FromDays(((int) endDay - (int) beginDay + 7) % 7) + endTime - beginTime;
				return ret <= TimeSpan.Zero ? ret + TimeSpan.FromDays(7) : ret;
			}
		}

		/// <summary>"Mon 09:30-Mon 16:15"</summary>
		public override string ToString()
		{
			return Day2String(beginDay) + " " + beginTime.ToString(@"hh\:mm") + "-" + Day2String(endDay) + " " + endTime.ToString(@"hh\:mm");
		}

		private static string Day2String(DayOfWeek day)
		{
			return CultureInfo.InvariantCulture.DateTimeFormat.GetAbbreviatedDayName(day);
		}

		internal static SessionOfDay Parse(string text)
		{
			string[] parts = text.Trim().Split('-');
			string[] begin = parts[0].Trim().Split(' ');
			string[] end = parts[1].Trim().Split(' ');
			return new SessionOfDay(String2Day(begin[0]), TimeSpan.ParseExact(begin[1], @"hh\:mm", CultureInfo.InvariantCulture),
				String2Day(end[0]), TimeSpan.ParseExact(end[1], @"hh\:mm", CultureInfo.InvariantCulture));
		}

		private static DayOfWeek String2Day(string text)
		{
			for (DayOfWeek day = DayOfWeek.Sunday; day <= DayOfWeek.Saturday; day++)
				if (string.Compare(Day2String(day), text, true, CultureInfo.InvariantCulture) == 0)
					return day;
			throw new FormatException("Data.SessionOfDay: invalid day '" + text + "'");
		}
	}

	/// <summary>
	/// Session template (table nt_sessiontemplate): the weekly trading sessions of an instrument in
	/// a time zone. Times handed in and out are local times. No sessions of day means the market
	/// is open around the clock.
	/// "@Sun 17:00-Mon 16:15;Mon 17:00-Tue 16:15|Central Standard Time" (String2Session,
	/// Session2String) describes a session without a template; any other text names a template.
	/// </summary>
	public class Session : ICloneable
	{
		/// <summary>Name of the template every new instrument gets</summary>
		public const string SystemDefault			= "Default";
		/// <summary>Session value of a chart or analyzer that takes the instrument's session</summary>
		public const string UseInstrumentSettings	= "<Use instrument settings>";

		private string				templateName		= string.Empty;
		private string				timeZone			= string.Empty;
		private byte[]				sessionsOfDay		= new byte[0];
		private SessionOfDay[]		sessionsOfDayCache;
		private TimeZoneInfo		timeZoneInfo;
		internal DateTime			nextBeginTime		= Globals.MinDate;
		internal DateTime			nextEndTime			= Globals.MinDate;

		public object Clone()
		{
			Session ret			= new Session();
			ret.templateName	= templateName;
			ret.timeZone		= timeZone;
			ret.sessionsOfDay	= sessionsOfDay;
			return ret;
		}

		/// <summary>
		/// Finds the session that holds the local time, or else the next one to begin, and
		/// returns its local begin and end. With includesEndTimeStamp (bars stamped at their end)
		/// a time equal to a session's end belongs to that session, and a time equal to its begin
		/// to the one before. Returns false when there are no sessions of day; begin and end are
		/// then the calendar day of the time.
		/// </summary>
		public bool GetNextBeginEnd(DateTime time, bool includesEndTimeStamp, out DateTime begin, out DateTime end)
		{
			SessionOfDay[] sessions = SessionsOfDay;
			if (sessions.Length == 0)
			{
				begin	= time.Date;
				end		= time.Date.AddDays(1);
				return false;
			}

			DateTime zoneTime	= ToZone(time);
			DateTime weekStart	= zoneTime.Date.AddDays(-(int) zoneTime.DayOfWeek);
			DateTime bestBegin	= Globals.MaxDate;
			DateTime bestEnd	= Globals.MaxDate;

			for (int week = -1; week <= 1; week++)
				foreach (SessionOfDay session in sessions)
				{
					DateTime b = weekStart.AddDays(week * 7 + (int) session.BeginDay).Add(session.BeginTime);
					DateTime e = b.Add(session.Duration);
					bool contains = includesEndTimeStamp ? (b < zoneTime && zoneTime <= e) : (b <= zoneTime && zoneTime < e);
					bool after = includesEndTimeStamp ? b >= zoneTime : b > zoneTime;
					if (contains)
					{
						begin	= FromZone(b);
						end		= FromZone(e);
						return true;
					}
					if (after && b < bestBegin)
					{
						bestBegin	= b;
						bestEnd		= e;
					}
				}

			begin	= FromZone(bestBegin);
			end		= FromZone(bestEnd);
			return true;
		}

		/// <summary>
		/// Trading day of the session that holds (or follows) the local time, and that session's
		/// local end. The trading day is the date, in the session's time zone, on which the
		/// session ends; a session ending at 00:00 is the previous day's, and its end is then
		/// given as that day's last moment, so that a daily bar ends on its own date.
		/// </summary>
		public void GetSessionDate(DateTime time, bool includesEndTimeStamp, out DateTime sessionDate, out DateTime sessionEnd)
		{
			DateTime begin;
			if (!GetNextBeginEnd(time, includesEndTimeStamp, out begin, out sessionEnd))
			{
				sessionDate = time.Date;
				return;
			}
			sessionDate = ToZone(sessionEnd.AddSeconds(-1)).Date;
			if (ToZone(sessionEnd) == sessionDate.AddDays(1))
				sessionEnd = sessionEnd.AddTicks(-1);
		}

		/// <summary>
		/// A local time that exists in the time zone: a time skipped by a daylight saving change
		/// moves forward by the change.
		/// </summary>
		public static DateTime GetValidTime(TimeZoneInfo timeZoneInfo, DateTime time)
		{
			return timeZoneInfo.IsInvalidTime(time) ? time.AddHours(1) : time;
		}

		public bool InSession(DateTime time, Period period, bool includesEndTimeStamp)
		{
			return InSession(time, period, includesEndTimeStamp, BarsType.GetInstance(period));
		}

		/// <summary>
		/// True if the time falls in a session. Intraday times are checked against the session's
		/// begin and end (kept in NextBeginTime/NextEndTime for the next call); daily and longer
		/// bars are checked by date: a date is in session when a session ends on it. Without a
		/// bars type, the period's is taken. Bars built from minutes are stamped at their end
		/// whatever includesEndTimeStamp says: a time equal to a session's end is in it, one equal
		/// to its begin is not.
		/// </summary>
		public bool InSession(DateTime time, Period period, bool includesEndTimeStamp, BarsType barsType)
		{
			SessionOfDay[] sessions = SessionsOfDay;
			if (sessions.Length == 0)
				return true;

			if (barsType == null)
				barsType = BarsType.GetInstance(period);

			if (!barsType.IsIntraday)
			{
				foreach (SessionOfDay session in sessions)
					if ((session.EndTime == TimeSpan.Zero ? (DayOfWeek) (((int) session.EndDay + 6) % 7) : session.EndDay) == time.DayOfWeek)
						return true;
				return false;
			}

			includesEndTimeStamp = includesEndTimeStamp || barsType.BuiltFrom == PeriodType.Minute;
			bool contains = includesEndTimeStamp ? (nextBeginTime < time && time <= nextEndTime) : (nextBeginTime <= time && time < nextEndTime);
			if (!contains)
			{
				GetNextBeginEnd(time, includesEndTimeStamp, out nextBeginTime, out nextEndTime);
				contains = includesEndTimeStamp ? (nextBeginTime < time && time <= nextEndTime) : (nextBeginTime <= time && time < nextEndTime);
			}
			return contains;
		}

		/// <summary>Local begin of the session last found by InSession</summary>
		public DateTime NextBeginTime { get { return nextBeginTime; } }

		/// <summary>Local end of the session last found by InSession</summary>
		public DateTime NextEndTime { get { return nextEndTime; } }

		/// <summary>
		/// The template name, or for a session without a template its "@sessions|time zone" text.
		/// </summary>
		public string Session2String()
		{
			if (templateName.Length > 0)
				return templateName;

			StringBuilder ret = new StringBuilder("@");
			foreach (SessionOfDay session in SessionsOfDay)
				ret.Append(ret.Length > 1 ? ";" : string.Empty).Append(session);
			return ret.Append("|").Append(timeZone).ToString();
		}

		public SessionOfDay[] SessionsOfDay
		{
			get
			{
				if (sessionsOfDayCache == null)
				{
					ArrayList list = new ArrayList();
					foreach (string text in Encoding.UTF8.GetString(sessionsOfDay).Split(';'))
						if (text.Trim().Length > 0)
							list.Add(SessionOfDay.Parse(text));
					sessionsOfDayCache = (SessionOfDay[]) list.ToArray(typeof(SessionOfDay));
				}
				return sessionsOfDayCache;
			}
			set
			{
				StringBuilder text = new StringBuilder();
				foreach (SessionOfDay session in value)
					text.Append(text.Length > 0 ? ";" : string.Empty).Append(session);
				sessionsOfDay		= Encoding.UTF8.GetBytes(text.ToString());
				sessionsOfDayCache	= null;
				nextBeginTime		= nextEndTime = Globals.MinDate;
			}
		}

		/// <summary>
		/// "@..." gives a session without template; any other text the stored template of that
		/// name, or null if there is none.
		/// </summary>
		public static Session String2Session(string text)
		{
			if (text.StartsWith("@"))
			{
				string[] parts	= text.Substring(1).Split('|');
				Session ret		= new Session();
				ret.sessionsOfDay = Encoding.UTF8.GetBytes(parts[0]);
				if (parts.Length > 1)
					ret.timeZone = parts[1];
				return ret;
			}

			Session template;
			lock (Db.Globals.Engine)
				template = (Session) Db.Globals.Engine.GetObject(typeof(Session), text);
			return template == null ? null : (Session) template.Clone();
		}

		public string TemplateName
		{
			get { return templateName; }
			set { templateName = value; }
		}

		/// <summary>Time zone id of the session times; empty for the local time zone</summary>
		public string TimeZone
		{
			get { return timeZone; }
			set
			{
				timeZone		= value;
				timeZoneInfo	= null;
			}
		}

		public TimeZoneInfo TimeZoneInfo
		{
			get
			{
				if (timeZoneInfo == null)
					timeZoneInfo = timeZone.Length == 0 ? TimeZoneInfo.Local : TimeZoneInfo.FindSystemTimeZoneById(timeZone);
				return timeZoneInfo;
			}
		}

		private DateTime FromZone(DateTime time)
		{
			return time >= Globals.MaxDate ? time : TimeZoneInfo.ConvertTime(GetValidTime(TimeZoneInfo, time), TimeZoneInfo, TimeZoneInfo.Local);
		}

		private DateTime ToZone(DateTime time)
		{
			return TimeZoneInfo.ConvertTime(GetValidTime(TimeZoneInfo.Local, new DateTime(time.Ticks)), TimeZoneInfo.Local, TimeZoneInfo);
		}
	}
}
