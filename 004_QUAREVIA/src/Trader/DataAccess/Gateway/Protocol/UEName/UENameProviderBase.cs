using System.Globalization;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.UEName
{
    /// <summary>
    /// Names new orders for the gateway: the brand and application prefixes, the next order number
    /// of this user and the metric of the placement.
    /// </summary>
    internal abstract class UENameProviderBase : IUENameProvider
    {
        private readonly string _ueNameLetter;
        private readonly string _applicationPrefix;
        private readonly string _brandPrefix;

        protected UENameProviderBase(string ueNameLetter, string applicationPrefix, string brandPrefix)
        {
            _ueNameLetter = ueNameLetter;
            _applicationPrefix = applicationPrefix ?? string.Empty;
            _brandPrefix = brandPrefix ?? string.Empty;
        }

        public string GetNewOrderName(OrderMetrics metrics)
        {
            string metric = metrics == null ? null : metrics.Metric as string;
            return _brandPrefix + _applicationPrefix
                + OrderNumberProvider.Instance.GetNextOrderNumber().ToString(CultureInfo.InvariantCulture)
                + (metric ?? string.Empty);
        }

        public string GetUENameLetter()
        {
            return _ueNameLetter;
        }
    }
}
