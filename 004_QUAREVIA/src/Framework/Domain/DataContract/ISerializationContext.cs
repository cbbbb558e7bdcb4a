/*
 * Named serialization parameters, with a presence check and an optional bool read.
 */
namespace QUAREVIA.Framework.Domain.DataContract
{
    public interface ISerializationContext
    {
        bool Contains(string parameter);
        bool GetOptionalBoolArgument(string parameter, bool defaultValue);
        string this[string parameter] { get; }
    }
}
