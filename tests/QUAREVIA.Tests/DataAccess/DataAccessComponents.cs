using System;
using System.Reflection;
using Microsoft.Practices.Unity;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;

// Under Mono the test host now and then dies with SIGSEGV after the last test when the gateway XML
// test ran alongside the quote parser test; run serially, the suite passes every time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace QUAREVIA.Tests.DataAccess
{
    /// <summary>
    /// Registers test components under the names ComponentHome resolves them by, without a
    /// configuration file.
    /// </summary>
    internal static class DataAccessComponents
    {
        /// <summary>
        /// The tests that register components share one container, so they run one after another.
        /// </summary>
        public const string Collection = "DataAccess components";

        private static readonly object _syncRoot = new object();

        public static void Register<T>(T instance) where T : class
        {
            var attribute = (ComponentNameAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(ComponentNameAttribute), false);
            lock (_syncRoot)
            {
                ComponentManager.Container.RegisterInstance(typeof(T), attribute.Name, instance);
                // ComponentHome resolves again only when the configuration age changes, and the age
                // stays zero until a configuration file is loaded, so it is raised here.
                var age = typeof(ComponentManager).GetField("_componentsAge", BindingFlags.NonPublic | BindingFlags.Static);
                age.SetValue(null, (int)age.GetValue(null) + 1);
            }
        }

        public static void RegisterLogger()
        {
            lock (_syncRoot)
            {
                if (!ComponentHome<ILogger>.IsComponentConfigured())
                    Register<ILogger>(new LoggerImpl());
            }
        }
    }
}
