using System.Reflection;

namespace QUAREVIA.Trader.DataAccess.Utility
{
    /// <summary>Settings of this client that it reports to the servers.</summary>
    public static class ConfigurationSettings
    {
        /// <summary>The version of this library, as major.minor.build.</summary>
        public static string ClientVersion
        {
            get { return typeof(ConfigurationSettings).Assembly.GetName().Version.ToString(3); }
        }
    }
}
