using System;
using System.Diagnostics;

namespace QUAREVIA.Framework.Core.Utility.Diagnostics
{
	#region Class PerformanceLog

	/// <summary>
	/// Begins, ends or cancels the process of performance measuring of metric depended operation. Measuring results are in the same process Performance Counter.
	/// </summary>
	public static class PerformanceLog
	{
		#region Constants

		/// <summary>
		/// Calls to every method marked with this condition are removed at compile time unless the
		/// calling assembly defines PERFORMANCE_MEASURING. Their arguments are then not evaluated
		/// either.
		/// </summary>
		public const string CALL_CONDITION = @"PERFORMANCE_MEASURING";

		#endregion   // Constants

		#region Methods

		/// <summary>
		/// Begins performance report for argument metric.
		/// </summary>
		/// <param name="metric">The performance metric.</param>
		[Conditional(CALL_CONDITION)]
		public static void BeginReport(Enum metric)
		{
			// metric must not be null, because getReporter calls metric.GetType().
			IPerformanceMetricReporter metricReporter = getReporter(metric);
			metricReporter.BeginReport();
		}

		/// <summary>
		/// Ends performance report for argument metric.
		/// </summary>
		/// <param name="metric">The performance metric.</param>
		[Conditional(CALL_CONDITION)]
		public static void EndReport(Enum metric)
		{
			IPerformanceMetricReporter metricReporter = getReporter(metric);
			metricReporter.EndReport();
		}

		/// <summary>
		/// Cancels performance report for argument metric.
		/// </summary>
		/// <param name="metric">The performance metric.</param>
		[Conditional(CALL_CONDITION)]
		public static void CancelReport(Enum metric)
		{
			IPerformanceMetricReporter metricReporter = getReporter(metric);
			metricReporter.CancelReport();
		}

		/// <summary>
		/// Receives metric reporter by metric.
		/// </summary>
		/// <param name="metric">The performance metric.</param>
		/// <param name="metricReporter">[Out] Metric reporter. </param>
		[Conditional(CALL_CONDITION)]
		public static void GetReporter(Enum metric, ref IPerformanceMetricReporter metricReporter)
		{
			// Conditional methods cannot have out parameters, hence ref. When the symbol is
			// undefined, this call is removed and metricReporter keeps whatever it held before.
			// Initialise it to null so the reporter overloads below skip it.
			metricReporter = getReporter(metric);
		}

		/// <summary>
		/// Begins performance report for argument metric.
		/// </summary>
		/// <param name="metricReporter">The performance metric reporter.</param>
		[Conditional(CALL_CONDITION)]
		public static void BeginReport(IPerformanceMetricReporter metricReporter)
		{
			// A null reporter is ignored. This covers a removed GetReporter call or a disposed
			// measurer.
			if (metricReporter != null)
			{
				metricReporter.BeginReport();
			}
		}

		/// <summary>
		/// Ends performance report for argument metric.
		/// </summary>
		/// <param name="metricReporter">The performance metric reporter.</param>
		[Conditional(CALL_CONDITION)]
		public static void EndReport(IPerformanceMetricReporter metricReporter)
		{
			if (metricReporter != null)
			{
				metricReporter.EndReport();
			}
		}

		/// <summary>
		/// Cancels performance report for argument metric.
		/// </summary>
		/// <param name="metricReporter">The performance metric reporter.</param>
		[Conditional(CALL_CONDITION)]
		public static void CancelReport(IPerformanceMetricReporter metricReporter)
		{
			if (metricReporter != null)
			{
				metricReporter.CancelReport();
			}
		}

		#endregion  // Methods

		#region Other

		/// <summary>
		/// There is one measurer per enum type and one reporter per enum value. The first call for
		/// a type creates its counter category.
		/// </summary>
		private static IPerformanceMetricReporter getReporter(Enum metric)
		{
			IPerformanceMeasurer measurer = PerformanceMeasurerFactory.GetInstance(metric.GetType());
			IPerformanceMetricReporter result = measurer.GetReporter(metric);
			return result;
		}

		#endregion
	}

	#endregion  // Class PerformanceLog
}
