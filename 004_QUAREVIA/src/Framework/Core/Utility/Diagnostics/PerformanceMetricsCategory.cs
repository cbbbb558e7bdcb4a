using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace QUAREVIA.Framework.Core.Utility.Diagnostics
{
	#region Class PerformanceMetricsCategory

	/// <summary>
	/// Wraps one machine counter category per metric enum type, with three counters for each enum
	/// value.
	/// </summary>
	internal class PerformanceMetricsCategory
	{
		#region Constants

		/// <summary>
		/// DeleteAllCategories matches on this prefix and on the description prefix. Changing
		/// either leaves categories created earlier out of its reach.
		/// </summary>
		private const string CATEGORY_NAME_PREFIX = @"QUAREVIA, "; // Should start from "QUAREVIA" to be readable in Perfmon through other categories.
		private const string CATEGORY_DESCRIPTION = @"QUAREVIA performance counter category created by ";

		#endregion   // Constants

		#region Fields

		private readonly string _categoryName;
		private readonly string _categoryDescription;
		private readonly Dictionary<Enum, PerformanceMetricCountersInfo> _metricToCountersInfo;

		#endregion  // Fields

		#region Construction and Destruction

		/// <summary>
		/// Creates new instance of <see cref="PerformanceMetricsCategory"/>.
		/// </summary>
		/// <param name="enumType">Type of metric enum.</param>
		public PerformanceMetricsCategory(Type enumType)
		{
			QUAREVIAUtils.VerifyArgumentNotNull(enumType, "enumType");
			QUAREVIAUtils.VerifyArgument(enumType.IsEnum, "{0} is not enumeration!", enumType.Name);
			// The category uses the enum's simple name. Example: enum OrderMetrics gives
			// "QUAREVIA, OrderMetrics".
			_categoryName = string.Format("{0}{1}", CATEGORY_NAME_PREFIX, enumType.Name);
			_categoryDescription = string.Format("{0}{1} for metrics category {2}", CATEGORY_DESCRIPTION, GetType().FullName, enumType.FullName);
			_metricToCountersInfo = new Dictionary<Enum, PerformanceMetricCountersInfo>();
			// If two names share one value, Add throws ArgumentException, because both boxed
			// values are equal keys.
			foreach (Enum metric in Enum.GetValues(enumType))
			{
				_metricToCountersInfo.Add(metric, createCountersInfo(_categoryName, metric));
			}
		}

		/// <summary>
		/// Creates new counters info.
		/// </summary>
		/// <param name="categoryName">Name of performance counters category.</param>
		/// <param name="metric">The performance metric.</param>
		/// <returns>The counters info.</returns>
		private static PerformanceMetricCountersInfo createCountersInfo(string categoryName, Enum metric)
		{
			Dictionary<PerformanceMetricCounterType, string> counterNames = new Dictionary<PerformanceMetricCounterType, string>();
			string metricName = Enum.GetName(metric.GetType(), metric);

			// Names must be unique within the category. Example: metric Submit gives "Submit
			// (calls/sec)", "Submit (avg. microsec/call)" and "Submit (AverageBase)".
			counterNames.Add(PerformanceMetricCounterType.CallsPerSec, string.Format("{0} (calls/sec)", metricName));
			counterNames.Add(PerformanceMetricCounterType.AvgMicrosecPerCall, string.Format("{0} (avg. microsec/call)", metricName));
			counterNames.Add(PerformanceMetricCounterType.AvgMicrosecPerCallBase, string.Format("{0} (AverageBase)", metricName));

			return new PerformanceMetricCountersInfo(categoryName, counterNames);
		}

		#endregion  // Construction and Destruction

		#region Methods

		/// <summary>
		/// Creates performance counter category.
		/// </summary>
		public void CreateCategory()
		{
			// Delete existing Performance Counters Category
			DeleteCategory();

			// Add the counters
			CounterCreationDataCollection counterCreation = new CounterCreationDataCollection();
			// Counters cannot be added to an existing category, and Create fails on an existing
			// name. So all metrics are gathered and the category is created once, after the delete
			// above. Values from an earlier run are lost.
			foreach (PerformanceMetricCountersInfo countersInfo in _metricToCountersInfo.Values)
			{
				counterCreation.AddRange(createCountersData(countersInfo));
			}

			// Create the category
			PerformanceCounterCategory.Create(_categoryName, _categoryDescription, PerformanceCounterCategoryType.SingleInstance, counterCreation);
		}

		/// <summary>
		/// Creates creation data for the counters of one metric.
		/// </summary>
		/// <param name="counterInfo">Metric counters info.</param>
		private static CounterCreationData[] createCountersData(PerformanceMetricCountersInfo counterInfo)
		{
			// Order matters: an AverageBase counter must directly follow the AverageCount64
			// counter it serves, or Create fails.
			return new[]
			{
				createCounterData(PerformanceCounterType.RateOfCountsPerSecond32, counterInfo[PerformanceMetricCounterType.CallsPerSec]),
				createCounterData(PerformanceCounterType.AverageCount64, counterInfo[PerformanceMetricCounterType.AvgMicrosecPerCall]),
				createCounterData(PerformanceCounterType.AverageBase, counterInfo[PerformanceMetricCounterType.AvgMicrosecPerCallBase]),
			};
		}

		private static CounterCreationData createCounterData(PerformanceCounterType counterType, string counterName)
		{
			CounterCreationData counterData = new CounterCreationData();
			counterData.CounterType = counterType;
			counterData.CounterName = counterName;
			return counterData;
		}

		/// <summary>
		/// Deletes performance counter category.
		/// </summary>
		public void DeleteCategory()
		{
			// Delete throws on a missing category, hence the check.
			if (Exists)
			{
				PerformanceCounterCategory.Delete(_categoryName);
			}
		}

		/// <summary>
		/// Deletes all custom categories with <see cref="CATEGORY_NAME_PREFIX"/>.
		/// </summary>
		public static void DeleteAllCategories()
		{
			// Scans every category on the machine. Requiring both the name and the help prefix
			// limits deletion to categories this class created, in any process.
			PerformanceCounterCategory[] categories = PerformanceCounterCategory.GetCategories();
			foreach (PerformanceCounterCategory category in categories)
			{
				string categoryName = category.CategoryName;
				string categoryHelp = category.CategoryHelp;
				if (!string.IsNullOrEmpty(categoryName) && !string.IsNullOrEmpty(categoryHelp) && categoryName.StartsWith(CATEGORY_NAME_PREFIX) && categoryHelp.StartsWith(CATEGORY_DESCRIPTION))
				{
					PerformanceCounterCategory.Delete(categoryName);
				}
			}
		}

		#endregion  // Methods

		#region Properties

		public bool Exists
		{
			get
			{
				return PerformanceCounterCategory.Exists(_categoryName);
			}
		}

		#endregion   // Properties

		#region Methods

		/// <summary>
		/// Gets the performance metric counters info.
		/// </summary>
		/// <param name="metric">The metric.</param>
		public PerformanceMetricCountersInfo GetCountersInfo(Enum metric)
		{
			PerformanceMetricCountersInfo result;
			// Returns null for a value not defined in the enum type.
			_metricToCountersInfo.TryGetValue(metric, out result);
			return result;
		}

		#endregion  // Methods
	}

	#endregion  // Class PerformanceMetricsCategory
}
