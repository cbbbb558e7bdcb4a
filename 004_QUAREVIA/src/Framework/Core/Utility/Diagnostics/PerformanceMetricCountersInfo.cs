using System;
using System.Collections.Generic;

namespace QUAREVIA.Framework.Core.Utility.Diagnostics
{
	#region Class PerformanceMetricCountersInfo

	/// <summary>
	/// Container for performance counters info.
	/// </summary>
	internal class PerformanceMetricCountersInfo
	{
		#region Fields

		private readonly string _categoryName;
		private readonly IDictionary<PerformanceMetricCounterType, string> _counterNames;

		#endregion  // Fields

		#region Construction and Destruction

		/// <summary>
		/// Creates new instance of <see cref="PerformanceMetricCountersInfo"/>.
		/// </summary>
		/// <param name="categoryName">Name of category containing counters of current metric.</param>
		/// <param name="counterNames">Performance metric counters names.</param>
		public PerformanceMetricCountersInfo(string categoryName, IDictionary<PerformanceMetricCounterType, string> counterNames)
		{
			QUAREVIAUtils.VerifyArgumentNotNullOrEmpty(categoryName, "categoryName");
			QUAREVIAUtils.VerifyArgumentNotNull(counterNames, "counterNames");
			// Every PerformanceMetricCounterType value needs a non-empty name, so the indexer
			// never misses for a defined value. A new counter type also needs its name in
			// createCountersInfo.
			foreach (PerformanceMetricCounterType counterType in Enum.GetValues(typeof(PerformanceMetricCounterType)))
			{
				string counterName;
				QUAREVIAUtils.VerifyArgument(counterNames.TryGetValue(counterType, out counterName), "All types of performance metric counters should be supported!");
				QUAREVIAUtils.VerifyArgumentNotNullOrEmpty(counterName, "Performance metric counter name should not be empty!");
			}
			_categoryName = categoryName;
			// The dictionary is kept by reference, so later changes by the caller show through the
			// indexer.
			_counterNames = counterNames;
		}

		#endregion  // Construction and Destruction

		#region Properties

		/// <summary>
		/// Gets the <see cref="System.String"/> with the specified performance metric counter type.
		/// </summary>
		public string this[PerformanceMetricCounterType performanceMetricCounterType]
		{
			get
			{
				// An undefined counter type throws KeyNotFoundException.
				return _counterNames[performanceMetricCounterType];
			}
		}

		/// <summary>
		/// Gets the name of category containing counters of current metric.
		/// </summary>
		/// <value>Category name.</value>
		public string CategoryName
		{
			get
			{
				return _categoryName;
			}
		}

		#endregion  // Properties
	}

	#endregion  // Class PerformanceMetricCountersInfo
}
