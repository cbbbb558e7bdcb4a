using System;
using System.Runtime.InteropServices;
using log4net;

namespace QUAREVIA.Framework.Core.Utility.DotZLib
{
  #region ZLibDecompressor
  /// <summary>
  /// Decompresses a byte-array into another byte-array
  /// </summary>
  public sealed class ZLibDecompressor : BaseCodec
  {
    /// <summary>
    /// inflateInit_ receives the library version and the ZStream size, so a layout mismatch makes
    /// it return nonzero.
    /// </summary>
    [DllImport("ZLIB1.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    static extern int inflateInit_(ref ZStream sz, IntPtr vs, int size);

    [DllImport("ZLIB1.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern int inflate(ref ZStream sz, int flush);

    [DllImport("ZLIB1.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern int inflateReset(ref ZStream sz);

    [DllImport("ZLIB1.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern int inflateEnd(ref ZStream sz);

    public ZLibDecompressor()
    {
      // Any nonzero code means the inflate state was not allocated, so construction fails and no
      // native state is left behind.
      int err = inflateInit_(ref stream, Info.Version, Marshal.SizeOf(stream));
      if ( err != 0 )
        throw new System.ApplicationException("Could not init ZLib::inflate");
    }

    public override void InitProcess(Byte[] data, int offset, int count)
    {
      base.InitProcess(data, offset, count);
      // The reset follows the base setup so each buffer is decoded as a fresh zlib stream and not
      // as a continuation of the last one.
      inflateReset(ref stream);
    }

    public override uint Process()
    {
      base.Process();

      // The caller should call Process repeatedly until the procssed
      // byte count is zero.
      FlushType = FlushTypes.Finish;

      // Negative zlib codes are errors, except the buffer code (-5), which only means the output
      // space ran out before the stream finished; positive ones such as end-of-stream or
      // need-dictionary are not treated as failures here.
      int err = inflate(ref stream, (int)FlushType);
      if ( err < 0 && err != -5 )
        throw new System.ApplicationException("Failed to decompress the data");

      // This is output capacity minus space left unused; a zero result tells the caller that no
      // more output is coming.
      return (uint)outBuffer.Length - stream.avail_out;
    }

    protected override void Dispose(bool disposing)
    {
      lock (this)
      {
        if (!isDisposed)
        {
          base.Dispose(disposing);
          // inflateEnd runs only once under the lock; a second Dispose call skips it because
          // isDisposed is already set.
          inflateEnd(ref stream);
          isDisposed = true;
        }
      }
    }
  }
  #endregion
}
