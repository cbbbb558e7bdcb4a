/*
 * Holds one named instance's XML configuration and its string arguments.
 */
namespace QUAREVIA.Framework.Core.ComponentsContract
{
    using System.Collections.Generic;
    using System.Xml;

    public interface IInstanceConfiguration
    {
        IDictionary<string, string> Arguments { get; }
        XmlElement Configuration { get; }
        string Name { get; }
        /// <summary>
        /// There are three ways to read an optional argument: as a string with a string default, as
        /// T with a typed default, or as a bool that says whether it was found, with the value
        /// passed out.
        /// </summary>
        string GetOptionalArgument(string name, string defaultValue);
        T GetOptionalArgument<T>(string name, T defaultValue);
        bool GetOptionalArgument<T>(string name, out T value);
    }
}
