using System;

namespace V.DB.Payload
{
    /// <summary>
    /// The payload of a message, whichever way it was read.
    /// </summary>
    public class FlexPayload : IFlexObject, IDisposable
    {
        public FlexPayload(IFlexObject data)
        {
            Data = data;
        }

        public IFlexObject Data { get; }

        public T ToObject<T>() => Data == null ? default : Data.ToObject<T>();

        public void Dispose() => (Data as IDisposable)?.Dispose();
    }
}
