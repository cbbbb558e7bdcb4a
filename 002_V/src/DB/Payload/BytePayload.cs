/*
 * Wraps a pooled byte buffer that holds JSON and deserializes it on demand with one shared
 * Json.NET serializer.
 */
using System;
using System.Buffers;
using System.IO;
using Newtonsoft.Json;

namespace V.DB.Payload
{
    /// <summary>
    /// UTF-8 JSON received from the hub, in a buffer rented from the shared pool and returned on
    /// Dispose.
    /// </summary>
    public class BytePayload : IFlexObject, IDisposable
    {
        static readonly JsonSerializer Serializer = JsonSerializer.CreateDefault();

        /// <summary>
        /// A rented array may be longer than the length asked for, so the segment limits reads to
        /// the first length bytes.
        /// </summary>
        BytePayload(byte[] array, int length)
        {
            Buffer = new ArraySegment<byte>(array, 0, length);
        }

        public ArraySegment<byte> Buffer { get; private set; }

        public static BytePayload FromPool(int length) => new BytePayload(ArrayPool<byte>.Shared.Rent(length), length);

        public T ToObject<T>()
        {
            // Reads only the segment's bytes; StreamReader decodes them as UTF-8 unless a byte
            // order mark says otherwise.
            using (var reader = new JsonTextReader(new StreamReader(new MemoryStream(Buffer.Array, Buffer.Offset, Buffer.Count))))
            {
                return Serializer.Deserialize<T>(reader);
            }
        }

        public void Dispose()
        {
            var array = Buffer.Array;
            // Buffer is cleared first, so a second Dispose finds a null array and does not return
            // the array to the pool twice.
            Buffer = default;
            if (array != null)
            {
                ArrayPool<byte>.Shared.Return(array);
            }
        }
    }
}
