using System;

namespace QUAREVIA.Trader.DataAccess.Gateway
{
    /// <summary>
    /// There are several classes derived from this one, that are used to create metric of different order action.
	/// They make some special Order Action manipulations before creation xml-metrics.
    /// </summary>
	public abstract class OrderMetrics
    {
        /// <summary>
        /// Gets/sets metric of specific order action.
        /// Setter performs all special actions with order action before set it.
        /// </summary>
        public abstract Object Metric { get; set; }

        /// <summary>
        /// Gets order action reply metric.
        /// </summary>
        public abstract MetricType ReplyMetricType();
    }

    /// <summary>
    /// Place order metrics class. Needs for the Place Order action metrics maintenance.
    /// </summary>
    public sealed class PlaceOrderMetrics : OrderMetrics
    {
        /// <summary>
        /// Compared by prefix only, so a metric counts as fast click when it starts with this code.
        /// </summary>
        private const string FAST_CLICK_CODE = "_27";
		
        private string _placeOrderMetric = String.Empty;

        /// <summary>
        /// Gets/sets metric of place order action.
        /// Setter cut unnecessary postfix.
        /// </summary>
        public override Object Metric
        {
            get { return _placeOrderMetric; }

            set
            {
                // Values that are not strings become empty, which keeps later Length and
                // StartsWith calls from hitting null.
                _placeOrderMetric = value as string ?? String.Empty;
                if (_placeOrderMetric.Length > 2)
                {
                    // The search for '_' starts at index 2, so a leading code such as "_27"
                    // survives. For example, "_27_5_x" is cut to "_27".
                    int unnecessaryPostfixIndex = _placeOrderMetric.IndexOf('_', 2);
                    if (unnecessaryPostfixIndex != -1)
                        _placeOrderMetric = _placeOrderMetric.Substring(0, unnecessaryPostfixIndex);
                }
            }
        }

        /// <summary>
        /// Gets value 'true' if order was placed with fast click, otherwise returns 'false'
        /// </summary>
        public bool PlacedWithFastClick
        {
            get { return _placeOrderMetric.StartsWith(FAST_CLICK_CODE); }
        }

        /// <summary>
        /// Gets order action reply metric.
        /// </summary>
        public override MetricType ReplyMetricType()
        {
            return MetricType.PlaceOrderMetric;
        }
    }
}
