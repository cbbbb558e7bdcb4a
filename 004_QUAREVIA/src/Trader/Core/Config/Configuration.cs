using System;
using System.Configuration;
using System.Globalization;
using System.IO;

namespace QUAREVIA.Trader.Core.Config
{
    /// <summary>
    /// The application's static settings. Each is read from the host's appSettings under its own
    /// name, with the default given here when absent. The *Override flags tell the sessions to
    /// use the server addresses of the local configuration instead of those the balancing and
    /// login services hand out, so that every host can be pointed at a chosen machine.
    /// </summary>
    public static class Configuration
    {
        /// <summary>
        /// Name of the Unity configuration file ComponentManager.LoadDefault reads, next to the assembly.
        /// </summary>
        public const string XmlConfigurationFileName = "QUAREVIA.config";

        private static int _dataFeedVersionProvidedByGateway;

        /// <summary>
        /// Folder of this assembly.
        /// </summary>
        public static string GetAssemblyPath()
        {
            return Path.GetDirectoryName(typeof(Configuration).Assembly.Location);
        }

        public static string GetString(string name, string defaultValue)
        {
            return ConfigurationManager.AppSettings[name] ?? defaultValue;
        }

        public static int GetInt32(string name, int defaultValue)
        {
            string value = ConfigurationManager.AppSettings[name];
            return value == null ? defaultValue : int.Parse(value, CultureInfo.InvariantCulture);
        }

        public static double GetDouble(string name, double defaultValue)
        {
            string value = ConfigurationManager.AppSettings[name];
            return value == null ? defaultValue : double.Parse(value, CultureInfo.InvariantCulture);
        }

        public static bool GetBoolean(string name, bool defaultValue)
        {
            string value = ConfigurationManager.AppSettings[name];
            return value == null ? defaultValue : bool.Parse(value);
        }

        public static TimeSpan GetTimeSpan(string name, TimeSpan defaultValue)
        {
            string value = ConfigurationManager.AppSettings[name];
            return value == null ? defaultValue : TimeSpan.Parse(value, CultureInfo.InvariantCulture);
        }

        #region Server overrides

        public static bool AuthServiceOverride
        {
            get { return GetBoolean("AuthServiceOverride", false); }
        }

        public static bool GatewayOverride
        {
            get { return GetBoolean("GatewayOverride", false); }
        }

        public static bool IMSOverride
        {
            get { return GetBoolean("IMSOverride", false); }
        }

        public static bool DataServerOverride
        {
            get { return GetBoolean("DataServerOverride", false); }
        }

        public static bool SkipAutoUpgrade
        {
            get { return GetBoolean("SkipAutoUpgrade", false); }
        }

        #endregion

        #region Data feed

        /// <summary>
        /// The data feed version: the configured one, else the one the gateway gave at logon.
        /// </summary>
        public static int DataFeedVersion
        {
            get { return GetInt32("DataFeedVersion", _dataFeedVersionProvidedByGateway); }
        }

        public static void SetDataFeedVersionProvidedByGateway(int dataFeedVersion)
        {
            _dataFeedVersionProvidedByGateway = dataFeedVersion;
        }

        public static TimeSpan DataServerRequestsTimeout
        {
            get { return GetTimeSpan("DataServerRequestsTimeout", TimeSpan.FromSeconds(30)); }
        }

        public static TimeSpan SlowNetworkThreshold
        {
            get { return GetTimeSpan("SlowNetworkThreshold", TimeSpan.FromSeconds(1)); }
        }

        public static int FailoverToCurrentChannelAttempts
        {
            get { return GetInt32("FailoverToCurrentChannelAttempts", 3); }
        }

        /// <summary>
        /// The default symbol for the demo or live environment; the second one when requested.
        /// </summary>
        public static string GetDefaultSymbol(bool demoMode, bool second)
        {
            return GetString((demoMode ? "Demo" : string.Empty) + (second ? "SecondDefaultSymbol" : "DefaultSymbol"), string.Empty);
        }

        #endregion

        #region Order routing

        public static TimeSpan PositionRequestDelay
        {
            get { return GetTimeSpan("PositionRequestDelay", TimeSpan.FromSeconds(1)); }
        }

        public static int AccountQuantityLimit
        {
            get { return GetInt32("AccountQuantityLimit", 100); }
        }

        public static int OrderActionsLimitPerSession
        {
            get { return GetInt32("OrderActionsLimitPerSession", 100); }
        }

        public static int OrderActionsLimitPerAccount
        {
            get { return GetInt32("OrderActionsLimitPerAccount", 50); }
        }

        /// <summary>
        /// Interval of the order action limits, in milliseconds.
        /// </summary>
        public static int OrderActionsLimitInterval
        {
            get { return GetInt32("OrderActionsLimitInterval", 1000); }
        }

        public static bool DisplayLegOfExceptionOrders
        {
            get { return GetBoolean("DisplayLegOfExceptionOrders", false); }
        }

        /// <summary>
        /// Timeout of a collateral inquiry, in seconds.
        /// </summary>
        public static double CollateralInquiryRequestTimeout
        {
            get { return GetDouble("CollateralInquiryRequestTimeout", 10.0); }
        }

        /// <summary>
        /// Longest timeout of a collateral inquiry, in seconds.
        /// </summary>
        public static int CollateralInquiryMaxRequestTimeout
        {
            get { return GetInt32("CollateralInquiryMaxRequestTimeout", 60); }
        }

        public static int CollateralInquiryParallelRequestCount
        {
            get { return GetInt32("CollateralInquiryParallelRequestCount", 10); }
        }

        #endregion

        #region Files and diagnostics

        /// <summary>
        /// Seconds to wait after a watched file changes before reading it.
        /// </summary>
        public static double ChangingFileThrottlingValue
        {
            get { return GetDouble("ChangingFileThrottlingValue", 1.0); }
        }

        /// <summary>
        /// Seconds to wait before the units configuration is loaded again.
        /// </summary>
        public static double UnitsConfigurationLoadingTimeout
        {
            get { return GetDouble("UnitsConfigurationLoadingTimeout", 5.0); }
        }

        public static bool EnablePerformanceCounters
        {
            get { return GetBoolean("EnablePerformanceCounters", false); }
        }

        #endregion
    }
}
