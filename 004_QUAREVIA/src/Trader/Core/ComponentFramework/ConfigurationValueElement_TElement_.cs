using System;
using System.Xml;
using Microsoft.Practices.Unity;
using Microsoft.Practices.Unity.Configuration;

namespace QUAREVIA.Trader.Core.ComponentFramework
{
    /// <summary>
    /// Generic unity-configuration element type.
    /// </summary>
    /// <typeparam name="TElement">Any type</typeparam>
    /// <remarks>
    /// TElement is supposed to implement a public empty constructor taking no parameters.
    /// </remarks>
    public class ConfigurationValueElement<TElement> : ParameterValueElement
        where TElement : ICustomConfigurationElement, new()
    {
        private TElement _element;

        /// <summary>
        /// Gets actual value from associated element.
        /// </summary>
        /// <param name="container">Associated container with the element.</param>
        /// <param name="parameterType">The type of parameter being configured.</param>
        /// <returns>Value from the element.</returns>
        public override InjectionParameterValue GetInjectionParameterValue(IUnityContainer container, Type parameterType)
        {
            // The element instance read during Deserialize is injected as is; before Deserialize
            // runs it is the default value of TElement.
            return new InjectionParameter(typeof(TElement), _element);
        }

        /// <summary>
        /// Reads element data from xml reader from configuration.
        /// </summary>
        /// <param name="reader">Xml reader</param>
        public override void Deserialize(XmlReader reader)
        {
            // A new element is created on each read, so deserializing again replaces the previous
            // value.
            _element = new TElement();
            _element.DeserializeElement(reader);
        }
    }

    /// <summary>
    /// Raw Xml element.
    /// </summary>
    public sealed class RawXmlConfiguration : ConfigurationValueElement<RawXmlElement>
    {}
}
