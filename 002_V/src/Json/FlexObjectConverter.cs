/*
 * Json.NET converter that lets IFlexObject values pass through serialization. Reading loads the
 * JSON into a JToken held by a JsonFlexObject; writing asks the object for a JToken and writes
 * that.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using V.DB.Payload;

namespace V.Json
{
    /// <summary>
    /// Reads any JSON value into an IFlexObject and writes one back as the JSON it holds.
    /// </summary>
    public class FlexObjectConverter : JsonConverter
    {
        /// <summary>
        /// Matches the interface itself and every type that implements it.
        /// </summary>
        public override bool CanConvert(Type objectType) => typeof(IFlexObject).IsAssignableFrom(objectType);

        /// <summary>
        /// Whatever objectType asks for, the result is always a JsonFlexObject.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return new JsonFlexObject(JToken.Load(reader));
        }

        /// <summary>
        /// A flex object that yields no token is written as JSON null.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            (((IFlexObject)value).ToObject<JToken>() ?? JValue.CreateNull()).WriteTo(writer);
        }
    }

    public class JsonFlexObject : IFlexObject
    {
        public JsonFlexObject(JToken token)
        {
            Token = token;
        }

        public JToken Token { get; }

        public T ToObject<T>() => Token.ToObject<T>();
    }
}
