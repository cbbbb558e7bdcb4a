using System;
using System.Diagnostics;

namespace QUAREVIA.Trader.Core.ComponentFramework
{
    /// <summary>
    /// Specifies a name of the component ComponentName(Assembly.ClassName) that can be registered in Unity container. Thus,
    /// using component name you can easily find corresponding class <see cref="ComponentHome&lt;TComponent&gt;" />
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface, AllowMultiple = false, Inherited = false)]
    public sealed class ComponentNameAttribute : Attribute
    {
        /// <summary>
        /// The name used as the Unity registration name; ComponentHome rejects null or empty names.
        /// </summary>
        private readonly string _name;

        /// <summary>
        /// Initialize an instance of the <see cref="ComponentNameAttribute"/> class
        /// </summary>
        /// <param name="name">The name of the component</param>
        public ComponentNameAttribute(string name)
        {
            _name = name;
        }

        /// <summary>
        /// Gets the name of the component
        /// </summary>
        public string Name
        {
            [DebuggerStepThrough]
            get { return _name; }
        }
    }
}
