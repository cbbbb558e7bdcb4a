// Stand-in: keeps the old Microsoft.Practices.Unity container names and hands every call on to
// the served Unity 5 container.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Microsoft.Practices.Unity
{
    /// <summary>The container interface under its old name.</summary>
    public interface IUnityContainer : global::Unity.IUnityContainer
    {
    }

    /// <summary>The Unity 5 container under its old name.</summary>
    public class UnityContainer : global::Unity.UnityContainer, IUnityContainer
    {
    }

    /// <summary>Marks the constructor the container uses.</summary>
    [AttributeUsage(AttributeTargets.Constructor)]
    public sealed class InjectionConstructorAttribute : Attribute
    {
    }

    /// <summary>Names the registration a parameter or property is resolved from.</summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class DependencyAttribute : Attribute
    {
        public DependencyAttribute()
        {
        }

        public DependencyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>A value handed to a constructor parameter by the configuration.</summary>
    public abstract class InjectionParameterValue
    {
        /// <summary>The Unity 5 form of this value.</summary>
        public abstract object ToUnityParameter();
    }

    /// <summary>A fixed value of the given type.</summary>
    public class InjectionParameter : InjectionParameterValue
    {
        private readonly Type _type;
        private readonly object _value;

        public InjectionParameter(Type parameterType, object parameterValue)
        {
            _type = parameterType;
            _value = parameterValue;
        }

        public override object ToUnityParameter()
        {
            return new global::Unity.Injection.InjectionParameter(_type, _value);
        }
    }

    /// <summary>A value resolved from the container, by type and optional name.</summary>
    public class ResolvedParameter : InjectionParameterValue
    {
        private readonly Type _type;
        private readonly string _name;

        public ResolvedParameter(Type parameterType, string name)
        {
            _type = parameterType;
            _name = name;
        }

        public override object ToUnityParameter()
        {
            return new global::Unity.Injection.ResolvedParameter(_type, _name);
        }
    }

    /// <summary>The old extension methods, handed on to Unity 5.</summary>
    public static class UnityContainerExtensions
    {
        public static T Resolve<T>(this IUnityContainer container)
        {
            return (T)container.Resolve(typeof(T), null);
        }

        public static T Resolve<T>(this IUnityContainer container, string name)
        {
            return (T)container.Resolve(typeof(T), name);
        }

        public static IEnumerable<T> ResolveAll<T>(this IUnityContainer container)
        {
            return global::Unity.UnityContainerExtensions.ResolveAll<T>(container);
        }

        public static bool IsRegistered<T>(this IUnityContainer container, string name)
        {
            return container.IsRegistered(typeof(T), name);
        }

        public static IUnityContainer RegisterInstance(this IUnityContainer container, Type type, string name, object instance)
        {
            container.RegisterInstance(type, name, instance, new global::Unity.Lifetime.ContainerControlledLifetimeManager());
            return container;
        }

        /// <summary>
        /// Registers a mapping. Unity 5 reads only its own attributes, so the constructor that
        /// carries the old [InjectionConstructor]/[Dependency] attributes is handed on as an
        /// injection constructor unless the caller gives one.
        /// </summary>
        public static IUnityContainer RegisterType(this IUnityContainer container, Type from, Type to, string name, bool singleton,
            ConstructorInfo constructor, object[] constructorArguments)
        {
            // As the old container did, the lifetime and constructor belong to the implementation
            // under its name, so mappings of several interfaces to it share one singleton; a
            // mapping that gives neither only adds the interface to an implementation registered before.
            if (from != to)
            {
                if (singleton || constructor != null || !container.IsRegistered(to, name))
                {
                    RegisterType(container, to, to, name, singleton, constructor, constructorArguments);
                }
                container.RegisterType(from, to, name, null, new global::Unity.Injection.InjectionMember[0]);
                return container;
            }
            var members = new List<global::Unity.Injection.InjectionMember>();
            if (constructor != null)
            {
                members.Add(new global::Unity.Injection.InjectionConstructor(constructor, constructorArguments));
            }
            else
            {
                var ctor = to.GetConstructors().FirstOrDefault(c => c.IsDefined(typeof(InjectionConstructorAttribute), false));
                if (ctor == null && to.GetConstructors().Any(c => c.GetParameters().Any(p => p.IsDefined(typeof(DependencyAttribute), false))))
                {
                    ctor = to.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
                }
                if (ctor != null)
                {
                    members.Add(new global::Unity.Injection.InjectionConstructor(ctor, ctor.GetParameters().Select(ResolvedFor).ToArray()));
                }
            }
            foreach (PropertyInfo property in to.GetProperties())
            {
                var dependency = (DependencyAttribute)Attribute.GetCustomAttribute(property, typeof(DependencyAttribute));
                if (dependency != null)
                {
                    members.Add(new global::Unity.Injection.InjectionProperty(property.Name, new global::Unity.Injection.ResolvedParameter(property.PropertyType, dependency.Name)));
                }
            }
            global::Unity.Lifetime.ITypeLifetimeManager lifetime = singleton
                ? new global::Unity.Lifetime.ContainerControlledLifetimeManager()
                : (global::Unity.Lifetime.ITypeLifetimeManager)new global::Unity.Lifetime.TransientLifetimeManager();
            container.RegisterType(from, to, name, lifetime, members.ToArray());
            return container;
        }

        private static object ResolvedFor(ParameterInfo parameter)
        {
            var dependency = (DependencyAttribute)Attribute.GetCustomAttribute(parameter, typeof(DependencyAttribute));
            return new global::Unity.Injection.ResolvedParameter(parameter.ParameterType, dependency == null ? null : dependency.Name);
        }
    }
}
