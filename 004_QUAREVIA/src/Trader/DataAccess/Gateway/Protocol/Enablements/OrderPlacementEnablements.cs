using System;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.Configuration;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements
{
    /// <summary>
    /// Keeps the order enablements text (OrderEnablementsResponse's tabulated data) in the local
    /// cache, with the version of its format, so a cache of another format is not read back.
    /// </summary>
    public static class OrderPlacementEnablements
    {
        private const string ENABLEMENTS_SECTION = "OrderEnablements";
        private const string VERSION_SECTION = "OrderEnablementsVersion";
        private const int FORMAT_VERSION = 1;

        public static bool IsStoredEnablementsHasValidVersion()
        {
            return ComponentHome<ILocalConfigurator>.IsComponentConfigured()
                && Convert.ToInt32(ComponentHome<ILocalConfigurator>.GetComponent().Load(StorageType.CachedEnablements, VERSION_SECTION)) == FORMAT_VERSION;
        }

        public static string ReadOrderEnablementsFromCache()
        {
            return ComponentHome<ILocalConfigurator>.GetComponent().Load(StorageType.CachedEnablements, ENABLEMENTS_SECTION) as string;
        }

        public static void SaveOrderEnablementsIntoCache(string enablements)
        {
            var configurator = ComponentHome<ILocalConfigurator>.GetComponent();
            configurator.Save(StorageType.CachedEnablements, ENABLEMENTS_SECTION, enablements);
            configurator.Save(StorageType.CachedEnablements, VERSION_SECTION, FORMAT_VERSION);
        }
    }
}
