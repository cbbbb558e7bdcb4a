/*
 * Mirrors zlib's stream record with sequential layout and 4-byte packing. Callers set the input
 * and output pointers and counts, and the running totals and checksum are read back from it.
 */
namespace QUAREVIA.Framework.Core.Utility.DotZLib
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Field order and types fix the marshalled layout, so adding, removing or reordering a field
    /// shifts every field after it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack=4)]
    public struct ZStream
    {
        public IntPtr next_in;
        public uint avail_in;
        public uint total_in;
        public IntPtr next_out;
        public uint avail_out;
        public uint total_out;
        /// <summary>
        /// Marshalled as a pointer to an ANSI string.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        private string msg;
        private uint state;
        private uint zalloc;
        private uint zfree;
        private uint opaque;
        private int data_type;
        public uint adler;
        private uint reserved;
    }
}
