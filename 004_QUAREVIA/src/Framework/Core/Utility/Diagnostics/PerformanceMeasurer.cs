using System;
using System.Collections.Generic;

namespace QUAREVIA.Framework.Core.Utility.Diagnostics
{
	#region Class PerformanceMeasurer

	/// <summary>
	/// <see cref="IPerformanceMeasurer"/> implementation.
	/// </summary>
	internal class PerformanceMeasurer : IPerformanceMeasurer, IDisposable
	{
		#region Fields

		/// <summary>
		/// This map is also the lock for creating and closing reporters. Reporters are created on
		/// first use, one per metric value, and live until CloseReporters.
		/// </summary>
		private readonly Dictionary<Enum, IPerformanceMetricReporter> _metricToReporterMap;
		private readonly PerformanceMetricsCategory _performanceMetricsCategory;
		private bool _isDisposed;

		#endregion   // Fields

		#region Construction and Destruction

		/// <summary>
		/// Creates new instance of <see cref="PerformanceMeasurer"/> class.
		/// </summary>
		/// <param name="enumType">Type of metric enum.</param>
		public PerformanceMeasurer(Type enumType)
		{
			// Counter names are built for every value of enumType first. CreateCategory then
			// removes and recreates the category on the machine.
			_performanceMetricsCategory = new PerformanceMetricsCategory(enumType);
			_metricToReporterMap = new Dictionary<Enum, IPerformanceMetricReporter>();
			_performanceMetricsCategory.CreateCategory();
		}

		#endregion  // Construction and Destruction

		#region Methods

		/// <summary>
		/// Gets the performance metric reporter.
		/// </summary>
		/// <param name="performanceMetric">The performance metric.</param>
		/// <returns>Performance metric reporter according to <paramref name="performanceMetric"/>.</returns>
		IPerformanceMetricReporter IPerformanceMeasurer.GetReporter(Enum performanceMetric)
		{
			// After disposal, null is returned instead of a reporter.
			if (_isDisposed)
			{
				return null;
			}
			lock (_metricToReporterMap)
			{
				IPerformanceMetricReporter result;
				if (!_metricToReporterMap.TryGetValue(performanceMetric, out result))
				{
					// Creates IPerformanceMetricReporter for the first use of corresponded metric.
					PerformanceMetricCountersInfo metricCountersInfo = _performanceMetricsCategory.GetCountersInfo(performanceMetric);
					result = new PerformanceMetricReporter(metricCountersInfo);
					_metricToReporterMap.Add(performanceMetric, result);
				}
				return result;
			}
		}

		/// <summary>
		/// Closes all opened metric reporters.
		/// </summary>
		void IPerformanceMeasurer.CloseReporters()
		{
			if (_isDisposed)
			{
				return;
			}
			lock (_metricToReporterMap)
			{
				foreach (IPerformanceMetricReporter metricReporter in _metricToReporterMap.Values)
				{
					// Disposing a reporter resets its counters to zero and closes them.
					using (metricReporter as IDisposable)
					{
					}
				}
				_metricToReporterMap.Clear();
			}
		}

		void IDisposable.Dispose()
		{
			if (_isDisposed == false)
			{
				((IPerformanceMeasurer)this).CloseReporters();
				// Counters are closed first. Only then is the category removed from the machine.
				_performanceMetricsCategory.DeleteCategory();
				GC.SuppressFinalize(this);
				_isDisposed = true;
			}
		}

		#endregion  // Methods
	}

	#endregion  // Class PerformanceMeasurer
}
