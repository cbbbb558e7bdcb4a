using System;
using System.Runtime.InteropServices;

namespace QUAREVIA.Trader.Core.Utility
{
	/// <summary>
	/// High resolution timer.
	/// </summary>
	public sealed class TimeCounter
	{
		/// <summary>
		/// Query performance counter call.
		/// </summary>
		/// <param name="performanceCount">Performance counter.</param>
		/// <returns>True if operation was successful.</returns>
		[DllImport("kernel32.dll", EntryPoint = "QueryPerformanceCounter")]
		private static extern Boolean QueryPerformanceCounter(ref Int64 performanceCount);

		/// <summary>
		/// Query performance frequency call.
		/// </summary>
		/// <param name="frequency">Performance frequency.</param>
		/// <returns>True if operation was successful.</returns>
		[DllImport("kernel32.dll", EntryPoint = "QueryPerformanceFrequency")]
		private static extern Boolean QueryPerformanceFrequency(ref Int64 frequency);

		// kernel32 is only there on Windows; elsewhere the machine's counter behind Stopwatch.
		private static readonly Boolean _kernel32 = Environment.OSVersion.Platform == PlatformID.Win32NT;
		private static readonly Double _freq;
		static TimeCounter()
		{
			Int64 count = System.Diagnostics.Stopwatch.Frequency;
			// The frequency is read once per process, in counter ticks per second.
			if (_kernel32) QueryPerformanceFrequency(ref count);
			_freq = count;
		}

		private Int64 _start;

		/// <summary>
		/// Constructs not started time counter.
		/// </summary>
		public TimeCounter()
			: this(false)
		{
		}

		/// <summary>
		/// Constructs a time counter, optionally starts counting.
		/// </summary>
		/// <param name="startNow">Starts time invervals counting.</param>
		public TimeCounter(Boolean startNow)
		{
			if (startNow)
			{
				Start();
			}
		}

		/// <summary>
		/// Current timestamp.
		/// </summary>
		private static Int64 finish
		{
			get
			{
				Int64 count = System.Diagnostics.Stopwatch.GetTimestamp();
				// This reads the current counter value on every call; the name reflects its use as
				// the end point of an interval.
				if (_kernel32) QueryPerformanceCounter(ref count);
				return count;
			}
		}

		/// <summary>
		/// Returns the time interval that has elapsed since the moment, when
		/// the counter was started.
		/// </summary>
		public TimeSpan Interval
		{
			get
			{
				return TimeSpan.FromSeconds(getIntervalCore());
			}
		}

		/// <summary>
		/// Starts measuring of time intervals.
		/// </summary>
		public void Start()
		{
			// Without Start, _start stays 0 and Interval measures from the counter's origin.
			_start = finish;
		}

		/// <summary>
		/// Implements getting the length of the elapsed interval in seconds.
		/// </summary>
		/// <returns>Elapsed interval in seconds.</returns>
		private Double getIntervalCore()
		{
			// Example: a frequency of 10,000,000 and a tick difference of 25,000,000 give 2.5
			// seconds.
			return ((finish - _start) / _freq);
		}
	}
}
