using System;
using System.Diagnostics;
using System.Threading;
using Microsoft.Practices.Unity;

namespace QUAREVIA.Trader.Core.ComponentFramework
{
    /// <summary>
    /// Provides a convenient static sugar for retrieving the associated component instance registered in Unity container.
    /// </summary>
    /// <typeparam name="TComponent">The type of the component.</typeparam>
    public abstract class ComponentHome<TComponent> where TComponent : class
    {
        /// <summary>
        /// Each closed generic type has its own static fields, so every TComponent has its own lock
        /// and cache.
        /// </summary>
        private static readonly object _syncRoot = new object();
        
        // Name of the compoment correpondent TComponent type, taken from its ComponentName attribute
        private static readonly string _componentName;

        // Cached component instance
        private static TComponent _componentInstance;

        // The last component age (version). If this field's value is less than current age, new instance
        // must be resolved from container.
        private static int _componentAge = 0;

        static ComponentHome()
        {
            // A type without a usable ComponentName fails its static constructor, and every later
            // use throws TypeInitializationException.
            Type compomentType = typeof(TComponent);
            if (!compomentType.IsDefined(typeof(ComponentNameAttribute), false))
            {
                throw new ComponentCreationException(compomentType.ToString(),
                                             "Component home class doesn't contains required attribute ComponentName.");
            }
            _componentName = ((ComponentNameAttribute)Attribute.GetCustomAttribute(compomentType, typeof(ComponentNameAttribute), false)).Name;
            if (string.IsNullOrEmpty(_componentName))
            {
                throw new ComponentCreationException(compomentType.ToString(),
                                             "Component home class doesn't contains required attribute ComponentName.");
            }
        }

        /// <summary>
        /// Gets a value indicating whether component for specified type is configured in <see cref="ComponentManager.Container"/>.
        /// </summary>
        /// <returns>true if component for specified type is configured in <see cref="ComponentManager.Container"/></returns>
        [DebuggerStepThrough]
        public static bool IsComponentConfigured()
        {
            return ComponentManager.Container.IsRegistered<TComponent>(_componentName);
        }

        /// <summary>
        /// Gets the component registered in Unity container by associated type keyed with defined name
        /// </summary>
        /// <returns>Registered component instance</returns>
        public static TComponent GetComponent()
        {
            lock (_syncRoot)
            {
                int newComponentAge = ComponentManager.ComponentsAge;

                // If the component age has changed (e.g. the ComponentManager object has been created or restored) 
                // we need to resolve a fresh instance from container.
                if (Interlocked.Exchange(ref _componentAge, newComponentAge) != newComponentAge)
                {
                    // A new instance is resolved only when the age differs, so ResetComponent sets
                    // it to 0 to force the next resolve.
                    _componentInstance = ComponentManager.Container.Resolve<TComponent>(_componentName);
                    // The age is read again after Resolve, so an age changed during resolution is
                    // recorded as well.
                    _componentAge = ComponentManager.ComponentsAge;
                }
                return _componentInstance;
            }
        }

        /// <summary>
        /// Resets the component in this home
        /// </summary>
        internal static void ResetComponent()
        {
            IRunnableComponent component;
            lock (_syncRoot)
            {
                component = _componentInstance as IRunnableComponent;

                // Reset the stored component age to force the re-resolving of the component
                // since the next time GetComponent is called.
                _componentAge = 0;
            }
            // Stop the component after it has been reset in case it is a runnable component
            if (component != null)
            {
                // Stopped outside the lock, so a Stop that calls back into this home cannot
                // deadlock.
                component.Stop();
            }
        }
    }
}
