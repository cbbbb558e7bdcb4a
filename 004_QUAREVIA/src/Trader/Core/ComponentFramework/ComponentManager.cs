using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Practices.Unity;
using Microsoft.Practices.Unity.Configuration;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;

namespace QUAREVIA.Trader.Core.ComponentFramework
{
    /// <summary>
    /// The <c>ComponentManager</c> class manages lifetime of components, injects dependencies
    /// etc. During instantiation ComponentManager reads configuration and creates components
    /// accordingly. This configuration comes in Microsoft Unity Configuration format. And
    /// although the configuration is next to XML, altering of this by hand might be tedious
    /// because of the usage of Regular Expressions for type specification. Most of the xml
    /// elements in configuration are self-descriptive. And in advance additional configuration
    /// details description can be found in Microsoft Unity and Microsoft Unity Configuration
    /// documentation. The assembly and most of important classes and interface in the assembly
    /// can be described by the following simple graph:
    /// <img src="../UML/Component.png"/>
    /// </summary>
    public static class ComponentManager
    {
        /// <summary>
        /// Delegate for using with Reset
        /// </summary>
        public delegate void ResetCallback();

        /// <summary>
        /// The age is incremented at each configuration load, so a value above zero means a
        /// configuration has been loaded.
        /// </summary>
        internal const int COMPONENT_AGE_ZERO = 0;
        private static readonly object _syncRoot = new object();
        private static readonly AutoResetEvent _stopEventSync = new AutoResetEvent(false);
        private static UnityContainer _unityContainer;
        private static FrameworkLifecycleImpl _frameworkLifecycle;
        private static bool _isStarted;
        private static int _componentsAge = COMPONENT_AGE_ZERO;

        /// <summary>
        /// Gets the underlying Unity IUnityContainer.
        /// </summary>
        /// <remarks>
        /// This is the interface to work with unity container.
        /// Its method might be useful in conjunction with custom factories as well.
        /// </remarks>
        internal static IUnityContainer Container
        {
            get
            {
                // Lock to optimize scenario, when startup thread requires sub-thread creation
                lock (_syncRoot)
                {
                    // The container is created lazily, and again after Shutdown has set it to
                    // null.
                    if (_unityContainer == null)
                    {
                        _unityContainer = new UnityContainer();
                    }

                    return _unityContainer;
                }
            }
        }

        /// <summary>
        /// Indicates weather the container has been configured and started.
        /// </summary>
        public static bool IsStarted
        {
            get
            {
                // Lock to achive _unityContainer check and _isStarted check in one atomic action
                lock (_syncRoot)
                {
                    // After Shutdown the container is null, so this reports false even if the flag
                    // was left set.
                    return _unityContainer != null && _isStarted;
                }
            }
        }

        /// <summary>
        /// Event that occurs when the manager stops, supplies the parameter with the delegate.
        /// </summary>
        public static event Action Stopped;

        /// <summary>
        /// Resolves a component by type.
        /// </summary>
        /// <typeparam name="T">Expected type of the component.</typeparam>
        /// <returns>component instance</returns>
        public static T Resolve<T>()
        {
            return Container.Resolve<T>();
        }

        /// <summary>
        /// Loads default configuration and prepares framework for work.
        /// </summary>
        public static void LoadDefault()
        {
            LoadConfiguration(Path.Combine(Config.Configuration.GetAssemblyPath(), Config.Configuration.XmlConfigurationFileName));
        }

        /// <summary>
        /// Loads specified configuration and prepares framework for work.
        /// </summary>
        /// <param name="configurationFile">Path to the configuration file.</param>
        public static void LoadConfiguration(string configurationFile)
        {
            // verify file is specified
            if (string.IsNullOrEmpty(configurationFile))
            {
                // A null or empty path does nothing, leaving the manager unstarted and throwing
                // nothing.
                return;
            }

            // verify not already initialized (allow repeated calls)
            if (IsStarted)
            {
                // The started check and the configuration below do not share one lock, so two
                // concurrent calls can both configure.
                return;
            }

            try
            {
                // The age is raised before configuration, even when loading later fails.
                Interlocked.Increment(ref _componentsAge);

                lock (_syncRoot)
                {
                    // load configuration file and configure container
                    var configFileMap = new ExeConfigurationFileMap { ExeConfigFilename = configurationFile };
                    var config = ConfigurationManager.OpenMappedExeConfiguration(configFileMap, ConfigurationUserLevel.None);

                    var unityConfigSection = config.GetSection("unity") as UnityConfigurationSection;
                    if (unityConfigSection == null)
                    {
                        // The Unity section must be called "unity".
                        throw new ConfigurationErrorsException("No 'unity' section found");
                    }

                    // The wire messages the sessions deserialize are registered before any component runs.
                    QUAREVIA.Framework.Domain.Data.MessageRegistrator.RegisterMessages();
                    QUAREVIA.Market.Domain.Data.MessageRegistrator.RegisterMessages();
                    QUAREVIA.Market.Domain.Metadata.MessageRegistrator.RegisterMessages();

                    unityConfigSection.Configure(Container);

                    // The configuration must register an ILogger named "Logger"; the lifecycle
                    // object depends on it.
                    var logger = Container.Resolve<ILogger>("Logger");
                    logger.Info("Component manager has been configured.");

                    Container.RegisterInstance(typeof(IFrameworkLifecycle), "FrameworkLifecycle", new FrameworkLifecycleImpl(logger));
                }
                // The lifecycle object is read back through the component home so Stop and
                // Shutdown act on the registered instance. Outside the lock: the home's lock is
                // taken before this one by a late sender asking the home whether the framework works.
                _frameworkLifecycle = (FrameworkLifecycleImpl)ComponentHome<IFrameworkLifecycle>.GetComponent();

                // start all 'runnable' components
                var runnableComponents = Container.ResolveAll<IRunnableComponent>();

                // runnableComponents must be resolved before start in other case start section will be locked for a long time
                foreach (var component in runnableComponents)
                {
                    // Components are started outside the lock, in the order the container returns
                    // them; one that throws leaves the rest unstarted.
                    component.Start();
                }
            }
            catch (Exception)
            {
                // A failed load leaves the manager unstarted, but components already started are
                // not stopped.
                _isStarted = false;
                throw;
            }

            // The started flag is set only after every runnable component has started.
            _isStarted = true;
        }

        /// <summary>
        /// Stops the component manager.
        /// </summary>
        public static void Stop()
        {
            // If the specified delegates are paralleled will be a change on unsynchronized event handler
            lock (_syncRoot)
            {
                // Flag is used during 'start' and
                // shutdown is forbidden during 'start'.
                _isStarted = false;

                // First, stop framework must be stop
                _frameworkLifecycle.Stop();

                // Then stop all components
                foreach (var component in Container.ResolveAll<IRunnableComponent>())
                {
                    // The framework lifecycle is stopped before the components, so components
                    // checking IsWorking already see false.
                    component.Stop();
                }
            }

            ComponentHome<ILogger>.GetComponent().Debug("All components were stopped.");

            // Work with event is out of lock to avoid possible deadlock in delegates
            var handler = Stopped;
            if (handler != null)
            {
                ComponentHome<ILogger>.GetComponent().Debug("There is handler for Stopped.");
                // The Stopped handlers are posted to the synchronization context, so they run
                // after Stop returns unless the context runs them inline.
                Synchronizer.Context.Post((arg) => handler(), null);
                return;
            }

            ComponentHome<ILogger>.GetComponent().Debug("There is no handler for Stopped.");
        }

        /// <summary>
        /// Shudowns the component manager.
        /// </summary>
        public static void Shutdown()
        {
            // The lifecycle must already be stopped, or an error is logged; Shutdown must follow a
            // load.
            _frameworkLifecycle.Shutdown();
            _unityContainer.Dispose();
            // Clearing the reference lets Container build a new container on the next load.
            _unityContainer = null;
        }

        /// <summary>
        /// Gets age of current configuration
        /// </summary>
        internal static int ComponentsAge
        {
            get
            {
                return _componentsAge;
            }
        }

        /// <summary>
        /// Resetting manager reconfigure everything.
        /// 1. Stop all components and sets 'shutdowned' flag.
        /// 2. Shutdown component container.
        /// 3. Configure all components and container from configuration file.
        /// 4. Start component and get framework started flag.
        /// NOTE: Use this method with care, because it Stops and Start Container',
        /// e.g. htis method has side effect.
        /// </summary>
        [DebuggerStepThrough]
        internal static void ResetManager(string configurationFile)
        {
            if (IsStarted)
            {
                // Restarting needs a full stop and shutdown first, because LoadConfiguration
                // returns early while the manager is started.
                StopAndShutdown();
            }

            LoadConfiguration(configurationFile);
        }

        /// <summary>
        /// Stop, waits for stopping and shutdown component manager.
        /// </summary>
        internal static void StopAndShutdown()
        {
            // change synchronizer context to produce synchronous Stop
            Synchronizer.Context = new SynchronizationContext();
            // The handler removes itself after running, so repeated calls do not pile up handlers.
            Stopped += processStopped;
            Stop();
            // The wait is at most 5 seconds; if it times out, this returns without reporting
            // whether shutdown finished.
            _stopEventSync.WaitOne(5000);
        }

        private static void processStopped()
        {
            // Removing the handler before Shutdown keeps later Stop calls from shutting down
            // again.
            Stopped -= processStopped;
            Shutdown();
            _stopEventSync.Set();
        }
    }
}
