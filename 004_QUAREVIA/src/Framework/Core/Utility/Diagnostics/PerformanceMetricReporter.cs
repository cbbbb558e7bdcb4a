/*
 * Times calls of one metric with a stopwatch and writes the results into three writable
 * performance counters, named by the category and counter names in a
 * PerformanceMetricCountersInfo. BeginReport restarts the stopwatch, EndReport stops it and adds
 * one call and its elapsed microseconds to the counters, and CancelReport discards the timing. The
 * instance has a single stopwatch, so it times one interval at a time. After Dispose the counters
 * are zeroed and closed, and all three report methods return without effect.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace QUAREVIA.Framework.Core.Utility.Diagnostics
{
	#region Class PerformanceMetricReporter

	/// <summary>
	/// <see cref="IPerformanceMetricReporter"/> implementation.
	/// </summary>
	internal class PerformanceMetricReporter: IPerformanceMetricReporter, IDisposable
	{
		#region Fields

		/// <summary>
		/// Holds one counter per PerformanceMetricCounterType value; the three fields below cache
		/// the entries used by EndReport.
		/// </summary>
		private readonly IDictionary<PerformanceMetricCounterType, PerformanceCounter> _counters = new Dictionary<PerformanceMetricCounterType, PerformanceCounter>();
		private readonly Stopwatch _stopwatch = new Stopwatch();
		private readonly PerformanceCounter _callPerSecCounter;
		private readonly PerformanceCounter _avgMicrosecPerCallBaseCounter;
		private readonly PerformanceCounter _avgMicrosecPerCallCounter;
		private bool isDisposed;

		#endregion  // Fields

		#region Construction and Destruction

		/// <summary>
		/// Creates new instance of <see cref="PerformanceMetricReporter"/>.
		/// </summary>
		/// <param name="performanceMetricCountersInfo">Provides counters and corresponded category for <see cref="PerformanceMetricReporter"/>.</param>
		public PerformanceMetricReporter(PerformanceMetricCountersInfo performanceMetricCountersInfo)
		{
			QUAREVIAUtils.VerifyArgumentNotNull(performanceMetricCountersInfo, "countersInfo");
			// PerformanceMetricCountersInfo checks that every counter type has a name, so the
			// indexer lookup finds one for each type.
			foreach (PerformanceMetricCounterType counterType in Enum.GetValues(typeof(PerformanceMetricCounterType)))
			{
				PerformanceCounter counter = createAndInitCounter(performanceMetricCountersInfo.CategoryName, performanceMetricCountersInfo[counterType]);
				_counters.Add(counterType, counter);
			}
			_callPerSecCounter = _counters[PerformanceMetricCounterType.CallsPerSec];
			_avgMicrosecPerCallBaseCounter = _counters[PerformanceMetricCounterType.AvgMicrosecPerCallBase];
			_avgMicrosecPerCallCounter = _counters[PerformanceMetricCounterType.AvgMicrosecPerCall];
		}

		private static void closeCounter(PerformanceCounter counter)
		{
			if (counter != null)
			{
				// Zeroes the counter's value before releasing it.
				counter.RawValue = 0;
				counter.Close();
			}
		}

		private static PerformanceCounter createAndInitCounter(string categoryName, string counterName)
		{
			PerformanceCounter counter = new PerformanceCounter();
			counter.CategoryName = categoryName;
			counter.CounterName = counterName;
			counter.MachineName = @"."; // Performance data for the local computer is to be read.
			// Must be writable because EndReport calls Increment and IncrementBy.
			counter.ReadOnly = false;
			counter.RawValue = 0;
			((System.ComponentModel.ISupportInitialize)(counter)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(counter)).EndInit();
			return counter;
		}

		#endregion  // Construction and Destruction

		#region IDisposable

		/// <summary>
		/// Frees performance counters resorces. Must be called when instance of <see cref="PerformanceMetricReporter"/> don't needed.
		/// </summary>
		public void Dispose()
		{
			if (isDisposed == false)
			{
				foreach (PerformanceCounter counter in _counters.Values)
				{
					closeCounter(counter);
				}
				GC.SuppressFinalize(this);
				isDisposed = true;
			}
		}

		#endregion  // IDisposable

		#region IPerformanceMetricReporter

		/// <summary>
		/// Begins performance report of current metric.
		/// </summary>
		void IPerformanceMetricReporter.BeginReport()
		{
			if (isDisposed)
			{
				return;
			}
			_stopwatch.Reset();
			_stopwatch.Start();
		}

		/// <summary>
		/// Ends performance report of current metric.
		/// </summary>
		void IPerformanceMetricReporter.EndReport()
		{
			if (isDisposed)
			{
				return;
			}
			// With no BeginReport, or after a cancel or an earlier EndReport, nothing is recorded,
			// so no zero-length call is counted.
			if (!_stopwatch.IsRunning)
			{
				return;
			}
			_stopwatch.Stop();
			TimeSpan elapsed = _stopwatch.Elapsed;
			// Converts ticks to whole microseconds with integer division: 25 ms is 250000 ticks,
			// and 250000 * 1000 / 10000 gives 25000.
			long elapsedinMicrosec = elapsed.Ticks * 1000 / TimeSpan.TicksPerMillisecond;
			_callPerSecCounter.Increment();
			// The base counter counts calls and the next counter sums microseconds; the category
			// creates them as AverageBase and AverageCount64, so readers see the sum divided by
			// the call count.
			_avgMicrosecPerCallBaseCounter.Increment();
			_avgMicrosecPerCallCounter.IncrementBy(elapsedinMicrosec);
			_stopwatch.Reset();
		}

		/// <summary>
		/// Cancels performance report of current metric.
		/// </summary>
		void IPerformanceMetricReporter.CancelReport()
		{
			if (isDisposed)
			{
				return;
			}
			_stopwatch.Reset();
		}

		#endregion  // IPerformanceMetricReporter
	}

	#endregion  // Class PerformanceMetricReporter
}
