using System;
using System.Collections;
using System.ComponentModel;
using VeltaLia.Cbi;
using VeltaLia.Gui.Chart;

namespace VeltaLia.Data
{
	/// <summary>
	/// Builds the bars of one period type from incoming ticks or base bars. Every non-abstract
	/// bars type of this assembly registers itself for its period type; GetInstance hands out a
	/// copy set to the requested period.
	/// </summary>
	public abstract class BarsType : ICloneable
	{
		private static Hashtable	registered;
		private Operation			operation		= Operation.Insert;
		private Period				period;

		protected BarsType(PeriodType periodType)
		{
			period = new Period(periodType, 1, MarketDataType.Last);
		}

		/// <summary>Adds the tick or base bar to the bars, opening a new bar or updating the last one.</summary>
		public abstract void Add(Bars bars, double open, double high, double low, double close, DateTime time, long volume, bool isRealtime);

		/// <summary>Opens a new bar.</summary>
		protected void AddBar(Bars bars, double open, double high, double low, double close, DateTime time, long volume, bool isRealtime)
		{
			bars.Add2(open, high, low, close, time, volume, 0, isRealtime);
			if (isRealtime)
				bars.LastPrice = close;
			bars.tickCount	= 1;
			operation		= Operation.Insert;
		}

		/// <summary>
		/// Daily data into bars of Period.Value weeks, months or years: the last bar is extended
		/// while the day falls in its group of periods (period numbers from periodOf).
		/// </summary>
		protected void AddOrUpdate(Bars bars, double open, double high, double low, double close, DateTime time, long volume, bool isRealtime, Func<DateTime, long> periodOf)
		{
			if (bars.Count > 0 && periodOf(time) / bars.Period.Value == periodOf(bars.TimeLastBar) / bars.Period.Value)
				UpdateBar(bars, open, high, low, close, time, volume, isRealtime);
			else
				AddBar(bars, open, high, low, close, time, volume, isRealtime);
		}

		public abstract void ApplyDefaults(BarsData barsData);

		/// <summary>Period type the bars are built from (tick, minute or day data)</summary>
		public abstract PeriodType BuiltFrom { get; }

		public abstract string ChartDataBoxDate(DateTime time);

		public abstract string ChartLabel(ChartControl chartControl, DateTime time);

		/// <summary>Chart styles this bars type can be drawn with: all registered ones unless a bars type narrows them.</summary>
		public virtual ChartStyleType[] ChartStyleTypesSupported { get { return ChartStyle.Supported; } }

		public abstract object Clone();

		public abstract int DefaultValue { get; }

		public abstract string DisplayName { get; }

		/// <summary>
		/// End time of the intraday bar that holds the time: bars of the given length counted
		/// from the session's begin (midnight without sessions) and cut at the session's end.
		/// Bars are stamped at their end, so a time on a bar boundary closes that bar.
		/// </summary>
		protected static DateTime GetBarEnd(Bars bars, DateTime time, TimeSpan length)
		{
			DateTime begin, end;
			bool hasSessions = bars.Session.GetNextBeginEnd(time, true, out begin, out end);
			long count = Math.Max(1, (long) Math.Ceiling((time - begin).Ticks / (double) length.Ticks));
			DateTime barEnd = begin.AddTicks(count * length.Ticks);
			return hasSessions && barEnd > end ? end : barEnd;
		}

		public abstract int GetInitialLookBackDays(Period period, int barsBack);

		public static BarsType GetInstance(Period period)
		{
			BarsType template = (BarsType) Registered[period.Id];
			if (template == null)
				return null;

			BarsType ret	= (BarsType) template.Clone();
			ret.period		= (Period) period.Clone();
			return ret;
		}

		public abstract double GetPercentComplete(Bars bars, DateTime now);

		/// <summary>
		/// The period's properties this bars type uses (type, value and data type), for the
		/// property grids.
		/// </summary>
		public virtual PropertyDescriptorCollection GetProperties(PropertyDescriptor propertyDescriptor, Period period, Attribute[] attributes)
		{
			PropertyDescriptorCollection ret = new PropertyDescriptorCollection(null);
			foreach (PropertyDescriptor descriptor in TypeDescriptor.GetProperties(period, attributes))
				if (descriptor.Name == "Id" || descriptor.Name == "Value" || descriptor.Name == "MarketDataType")
					ret.Add(descriptor);
			return ret;
		}

		public abstract bool IsIntraday { get; }

		/// <summary>Whether the last Add opened a bar (Insert) or updated one (Update)</summary>
		public Operation Operation
		{
			get { return operation; }
			set { operation = value; }
		}

		public Period Period
		{
			get { return period; }
			set { period = value; }
		}

		/// <summary>Makes a bars type available for its period type.</summary>
		public static void Register(BarsType barsType)
		{
			lock (typeof(BarsType))
				Registered[barsType.Period.Id] = barsType;
		}

		private static Hashtable Registered
		{
			get
			{
				lock (typeof(BarsType))
				{
					if (registered == null)
					{
						registered = new Hashtable();
						foreach (Type type in typeof(BarsType).Assembly.GetTypes())
							if (type.IsSubclassOf(typeof(BarsType)) && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null)
							{
								BarsType barsType = (BarsType) Activator.CreateInstance(type);
								registered[barsType.Period.Id] = barsType;
							}
					}
					return registered;
				}
			}
		}

		/// <summary>Period types that have a bars type</summary>
		public static PeriodType[] Supported
		{
			get
			{
				ArrayList ret = new ArrayList(Registered.Keys);
				ret.Sort();
				return (PeriodType[]) ret.ToArray(typeof(PeriodType));
			}
		}

		/// <summary>Part of the bar's length that has passed by now</summary>
		protected static double TimeBasedPercentComplete(Bars bars, DateTime now, TimeSpan length)
		{
			if (bars.Count == 0)
				return 0;
			return Math.Max(0, Math.Min(1, 1 - (bars.TimeLastBar - now).Ticks / (double) length.Ticks));
		}

		public abstract string ToString(Period period);

		/// <summary>
		/// Extends the last bar. A daily or longer bar is found by the date of its time, so its
		/// session bar, keyed by the date the bar opened on, moves to the date it now ends on.
		/// </summary>
		protected void UpdateBar(Bars bars, double open, double high, double low, double close, DateTime time, long volume, bool isRealtime)
		{
			Bar sessionBar = IsIntraday ? null : bars.GetSessionBar(bars.TimeLastBar.Date);
			if (sessionBar != null)
				lock (bars.sessionBars)
				{
					bars.RemoveSessionBar(bars.TimeLastBar.Date);
					bars.sessionBars[time.Date] = sessionBar;
				}
			if (bars.UseMemBars)
				bars.memBars.UpdateLastBar(high, low, close, time, volume, false, bars);
			else
				((Bar) bars.Get(bars.Count - 1)).Update(high, low, close, time, volume, false);

			if (isRealtime)
				bars.LastPrice = close;
			bars.timeLastBar = time;
			bars.tickCount++;
			operation = Operation.Update;
		}
	}
}
