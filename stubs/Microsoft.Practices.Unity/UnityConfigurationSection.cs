// Stand-in: the <unity> XML configuration section of the old Microsoft.Practices.Unity.Configuration
// API, which the served Unity 5 package lacks. It reads the section and registers its types in a
// Unity 5 container through the old-name extensions.
//
// <unity>
//   <sectionExtension type="Namespace.Extension, Assembly" />
//   <alias alias="ILogger" type="Namespace.ILogger, Assembly" />
//   <container>
//     <register type="ILogger" mapTo="LoggerImpl" name="Logger">
//       <lifetime type="singleton" />
//       <constructor>
//         <param name="a" value="5" />                 a converted value
//         <param name="b" dependencyName="Other" />    a named registration
//         <param name="c"><xmlConfiguration>...</xmlConfiguration></param>  an extension element
//       </constructor>
//     </register>
//   </container>
// </unity>
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;

namespace Microsoft.Practices.Unity.Configuration
{
    /// <summary>Base of the elements that give a constructor parameter its value.</summary>
    public abstract class ParameterValueElement : ConfigurationElement
    {
        public abstract InjectionParameterValue GetInjectionParameterValue(IUnityContainer container, Type parameterType);

        public virtual void Deserialize(XmlReader reader)
        {
            DeserializeElement(reader, false);
        }
    }

    /// <summary>Adds element names to the section.</summary>
    public abstract class SectionExtension
    {
        public abstract void AddExtensions(SectionExtensionContext context);
    }

    /// <summary>What an extension may add: value elements known by their tag.</summary>
    public class SectionExtensionContext
    {
        internal readonly Dictionary<string, Type> Elements = new Dictionary<string, Type>();

        public void AddElement<TElement>(string tag) where TElement : ParameterValueElement, new()
        {
            Elements[tag] = typeof(TElement);
        }
    }

    /// <summary>The &lt;unity&gt; configuration section.</summary>
    public class UnityConfigurationSection : ConfigurationSection
    {
        private XElement _xml;

        protected override void DeserializeSection(XmlReader reader)
        {
            _xml = XElement.Load(reader);
        }

        /// <summary>Registers every type of the section's containers in the given container.</summary>
        public void Configure(IUnityContainer container)
        {
            var context = new SectionExtensionContext();
            var aliases = new Dictionary<string, string>();
            foreach (XElement element in _xml.Elements())
            {
                switch (element.Name.LocalName)
                {
                    case "sectionExtension":
                        var extension = (SectionExtension)Activator.CreateInstance(Type.GetType((string)element.Attribute("type"), true), true);
                        extension.AddExtensions(context);
                        break;
                    case "alias":
                    case "typeAlias":
                        aliases[(string)element.Attribute("alias")] = (string)element.Attribute("type");
                        break;
                }
            }
            Func<string, Type> resolveType = name =>
            {
                string typeName;
                // Names resolve only through aliases or Type.GetType, unlike Unity, which also
                // searches the section's namespace and assembly elements.
                return Type.GetType(aliases.TryGetValue(name, out typeName) ? typeName : name, true);
            };
            // Every <container> element's register children go into the one container given,
            // whatever the container's name; Unity's own Configure(container) applies only the
            // unnamed container, and this stub also ignores instance, property, method and
            // extension elements.
            foreach (XElement register in _xml.Elements().Where(e => e.Name.LocalName == "container").SelectMany(c => c.Elements()).Where(e => e.Name.LocalName == "register"))
            {
                Type from = resolveType((string)register.Attribute("type"));
                Type to = register.Attribute("mapTo") == null ? from : resolveType((string)register.Attribute("mapTo"));
                XElement lifetime = register.Elements().FirstOrDefault(e => e.Name.LocalName == "lifetime");
                // Only a lifetime naming singleton or ContainerControlled gives a singleton, and
                // every other lifetime is registered as transient in this stub, unlike Unity,
                // which honours lifetimes such as perthread or external.
                bool singleton = lifetime != null && ((string)lifetime.Attribute("type")).IndexOf("singleton", StringComparison.OrdinalIgnoreCase) >= 0
                    || lifetime != null && ((string)lifetime.Attribute("type")).IndexOf("ContainerControlled", StringComparison.Ordinal) >= 0;
                ConstructorInfo ctor = null;
                object[] arguments = null;
                XElement constructor = register.Elements().FirstOrDefault(e => e.Name.LocalName == "constructor");
                if (constructor != null)
                {
                    arguments = ConstructorArguments(container, context, to, constructor.Elements().Where(e => e.Name.LocalName == "param").ToList(), out ctor);
                }
                container.RegisterType(from, to, (string)register.Attribute("name"), singleton, ctor, arguments);
            }
        }

        private static object[] ConstructorArguments(IUnityContainer container, SectionExtensionContext context, Type type, List<XElement> parameters, out ConstructorInfo ctor)
        {
            var names = parameters.Select(p => (string)p.Attribute("name")).ToList();
            ctor = type.GetConstructors().FirstOrDefault(c => c.GetParameters().Select(p => p.Name).SequenceEqual(names));
            if (ctor == null)
            {
                throw new ConfigurationErrorsException(string.Format(CultureInfo.InvariantCulture, "{0} has no constructor ({1})", type, string.Join(", ", names)));
            }
            var result = new List<object>();
            ParameterInfo[] infos = ctor.GetParameters();
            for (int i = 0; i < infos.Length; i++)
            {
                result.Add(ParameterValue(container, context, parameters[i], infos[i].ParameterType).ToUnityParameter());
            }
            return result.ToArray();
        }

        private static InjectionParameterValue ParameterValue(IUnityContainer container, SectionExtensionContext context, XElement parameter, Type parameterType)
        {
            XElement valueElement = parameter.Elements().FirstOrDefault();
            Type elementType;
            if (valueElement != null && context.Elements.TryGetValue(valueElement.Name.LocalName, out elementType))
            {
                var element = (ParameterValueElement)Activator.CreateInstance(elementType);
                using (XmlReader reader = valueElement.CreateReader())
                {
                    reader.MoveToContent();
                    element.Deserialize(reader);
                }
                return element.GetInjectionParameterValue(container, parameterType);
            }
            if (parameter.Attribute("value") != null)
            {
                object value = TypeDescriptor.GetConverter(parameterType).ConvertFromInvariantString((string)parameter.Attribute("value"));
                return new InjectionParameter(parameterType, value);
            }
            return new ResolvedParameter(parameterType, (string)parameter.Attribute("dependencyName"));
        }
    }
}
