using Newtonsoft.Json;

namespace V.DB.Payload
{
    /// <summary>
    /// A JSON value whose type is chosen by the reader. Json.NET reads and writes it as the plain
    /// JSON it holds.
    /// </summary>
    [JsonConverter(typeof(V.Json.FlexObjectConverter))]
    public interface IFlexObject
    {
        T ToObject<T>();
    }
}
