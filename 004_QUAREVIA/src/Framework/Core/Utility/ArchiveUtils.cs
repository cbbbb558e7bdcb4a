using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Framework.Core.Utility
{
    /// <summary>
    /// Helpers for archives written with a bit writer and read back with a bit reader.
    /// </summary>
    public static class ArchiveUtils
    {
        /// <summary>
        /// Writes a value of <typeparamref name="TData"/> to an archive.
        /// </summary>
        public delegate void SerializeDelegate<TData>(IBitWriter archive, TData data);

        /// <summary>
        /// Reads a value of <typeparamref name="TData"/> from an archive.
        /// </summary>
        public delegate TData DeserializeDelegate<TData>(IBitReader archive);

        public static void WriteUInt32(IBitWriter archive, uint value)
        {
            archive.WriteUInt(value, 32);
        }

        public static uint ReadUInt32(IBitReader archive)
        {
            return archive.ReadUInt(32);
        }
    }
}
