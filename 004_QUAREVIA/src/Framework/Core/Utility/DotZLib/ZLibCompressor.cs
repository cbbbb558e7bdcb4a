/*
 * Compresses byte buffers with the native zlib deflate routines. The constructor sets up the
 * native stream at the chosen level, InitProcess resets it for each new input, Process runs one
 * deflate pass and returns the bytes produced, and Dispose releases the native state once.
 */
using System;
using System.Runtime.InteropServices;
using log4net;

namespace QUAREVIA.Framework.Core.Utility.DotZLib
{
  #region ZLibCompressor

  /// <summary>
  /// Compresses an array of bytes
  /// </summary>
  public sealed class ZLibCompressor : BaseCodec
  {
    [DllImport("ZLIB1.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    static extern int deflateInit_(
      ref ZStream sz,
      int level,
      IntPtr vs,
      int size);

    [DllImport("ZLIB1.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern int deflate(ref ZStream sz, int flush);

    [DllImport("ZLIB1.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern int deflateReset(ref ZStream sz);

    [DllImport("ZLIB1.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern int deflateEnd(ref ZStream sz);


    public ZLibCompressor(CompressLevel level)
    {
      // Passing the version and struct size lets zlib check that its stream layout matches; any
      // non-zero result aborts construction.
      int err = deflateInit_(ref stream, (int)level, Info.Version, Marshal.SizeOf(stream));
      if ( err != 0 )
        throw new System.ApplicationException("Could not init ZLib::deflate");
    }

    public override uint Process()
    {
      base.Process();

              deflate(ref stream, (int)FlushType);

      // Bytes produced equal buffer size minus unused space, e.g. 1024 − 1000 = 24.
      return (uint)outBuffer.Length - stream.avail_out;
    }

    /// <summary>
    /// Initializes a compression job
    /// </summary>
    public override void InitProcess(Byte[] data, int from, int count)
    {
      base.InitProcess(data, from, count);
      // Resetting reuses the existing native allocation and level for a fresh stream.
      deflateReset(ref stream);
    }

    protected override void Dispose(bool disposing)
    {
      lock (this)
      {
        // The flag, checked under the lock, keeps deflateEnd from running twice.
        if (!isDisposed)
        {
          base.Dispose(disposing);
          deflateEnd(ref stream);
                    isDisposed = true;
        }
      }
    }
  }
  #endregion
}
