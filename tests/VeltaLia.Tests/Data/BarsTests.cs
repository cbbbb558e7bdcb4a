/*
 * Checks that Bars turns the same seven ticks into tick, minute and daily bars inside a two-day
 * session template. Also checks that disposing bars frees the instrument for a later GetBars on
 * another thread. Build makes fresh bars and feeds them the ticks. Dump writes each bar as day and
 * time followed by open/high/low/close/volume, so one string comparison covers the whole series.
 */
using System;
using System.Threading;
using VeltaLia.Cbi;
using VeltaLia.Data;
using Xunit;

namespace VeltaLia.Tests.Data
{
	public class BarsTests
	{
		private static readonly DateTime monday = new DateTime(2026, 12, 7);

		/// <summary>
		/// Each tick is added in time order as a bar whose four prices are equal, with volume 1 and
		/// 0.25 passed along; the load range starts three days before the Monday.
		/// </summary>
		private static Bars Build(PeriodType periodType, int value)
		{
			TestEnvironment.Start();
			Instrument instrument	= Instrument.GetObject("ES 03-27");
			Session session			= Session.String2Session("@Mon 09:30-Mon 16:00;Tue 09:30-Tue 16:00");
			Bars bars = Bars.GetBars(instrument, new Period(periodType, value, MarketDataType.Last), monday.AddDays(-3), monday.AddDays(1), session, false, false);
			object[][] ticks = {
				new object[] { 100.0, monday.AddHours(9.5).AddSeconds(10) },
				new object[] { 101.0, monday.AddHours(9.5).AddSeconds(40) },
				new object[] { 102.0, monday.AddHours(9.5).AddSeconds(65) },
				new object[] { 99.0,  monday.AddHours(9.5).AddSeconds(110) },
				new object[] { 103.0, monday.AddHours(15).AddMinutes(59).AddSeconds(30) },
				new object[] { 104.0, monday.AddDays(1).AddHours(9.5).AddSeconds(5) },
				new object[] { 105.0, monday.AddDays(1).AddHours(9.75).AddSeconds(30) } };
			foreach (object[] tick in ticks)
				bars.Add((double) tick[0], (double) tick[0], (double) tick[0], (double) tick[0], (DateTime) tick[1], 1, 0.25, true);
			return bars;
		}

		private static string Dump(Bars bars)
		{
			string text = string.Empty;
			for (int i = 0; i < bars.Count; i++)
				text += bars.GetTime(i).ToString("ddd HH:mm:ss") + " " + bars.GetOpen(i) + "/" + bars.GetHigh(i) + "/" + bars.GetLow(i) + "/" + bars.GetClose(i) + "/" + bars.GetVolume(i) + "; ";
			return text;
		}

		[Fact]
		public void BarsBuiltFromTicksForTickMinuteAndDayPeriods()
		{
			// Tick 2 pairs ticks within a session: the lone 103 at 15:59:30 closes Monday by
			// itself with volume 1 instead of joining Tuesday's 104.
			Assert.Equal("Mon 09:30:40 100/101/100/101/2; Mon 09:31:50 102/102/99/99/2; Mon 15:59:30 103/103/103/103/1; Tue 09:45:30 104/105/104/105/2; ", Dump(Build(PeriodType.Tick, 2)));
			// Minute bars carry their closing time: 09:30:10 and 09:30:40 make the 09:31:00 bar,
			// 103 at 15:59:30 lands in 16:00:00, and Tuesday's 09:30:05 tick lands in 09:31:00.
			Assert.Equal("Mon 09:31:00 100/101/100/101/2; Mon 09:32:00 102/102/99/99/2; Mon 16:00:00 103/103/103/103/1; Tue 09:31:00 104/104/104/104/1; Tue 09:46:00 105/105/105/105/1; ", Dump(Build(PeriodType.Minute, 1)));
			// Day bars: Monday's five ticks give open 100, high 103, low 99, close 103 and volume
			// 5.
			Assert.Equal("Mon 00:00:00 100/103/99/103/5; Tue 00:00:00 104/105/104/105/2; ", Dump(Build(PeriodType.Day, 1)));
		}

		[Fact]
		public void GetBarsOnAnotherThreadAfterDisposedBarsLeftThePool()
		{
			TestEnvironment.Start();
			Instrument instrument	= Instrument.GetObject("YM 03-27");
			Session session			= Session.String2Session("@Mon 09:30-Mon 16:00;Tue 09:30-Tue 16:00");
			Period period			= new Period(PeriodType.Minute, 1, MarketDataType.Last);
			Bars bars = Bars.GetBars(instrument, period, monday.AddDays(-3), monday.AddDays(1), session, false, false);
			Assert.NotNull(bars.PoolSource);

			// Dispose has a thread pool thread take the bars out of the pool under the instrument's lock.
			bars.Dispose();
			// Waits up to 20 seconds for the asynchronous removal from the pool.
			Assert.True(TestEnvironment.WaitFor(() => bars.PoolSource == null, 20000));

			Bars again = null;
			Thread thread = new Thread(() => again = Bars.GetBars(instrument, period, monday.AddDays(-3), monday.AddDays(1), session, false, false));
			// The thread is a background thread, so a GetBars stuck on the lock can't keep the
			// test process alive; the 20-second Join limit then fails the test instead of hanging
			// it.
			thread.IsBackground = true;
			thread.Start();
			Assert.True(thread.Join(20000), "GetBars still waits for the instrument's lock");
			Assert.NotNull(again);
		}
	}
}
