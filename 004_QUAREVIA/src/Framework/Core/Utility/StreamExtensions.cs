using System.IO;

namespace QUAREVIA.Framework.Core.Utility
{
    public static class StreamExtensions
    {
        /// <summary>
        /// Reads until <paramref name="count"/> bytes are read or the stream ends; returns the
        /// number read. Stream.Read may return fewer bytes than asked for before the end.
        /// </summary>
        public static int ReadEx(this Stream stream, byte[] buffer, int offset, int count)
        {
            int total = 0;
            int read;
            while (total < count && (read = stream.Read(buffer, offset + total, count - total)) > 0)
            {
                total += read;
            }
            return total;
        }
    }
}
