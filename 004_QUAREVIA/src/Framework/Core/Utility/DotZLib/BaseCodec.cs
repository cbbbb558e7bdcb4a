using System;
using System.Runtime.InteropServices;

namespace QUAREVIA.Framework.Core.Utility.DotZLib
{
  #region Info
  /// <summary>
  /// The zlib library the codecs call.
  /// </summary>
  internal static class Info
  {
    [DllImport("ZLIB1.dll", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr zlibVersion();

    /// <summary>
    /// The library's version string, which deflateInit_ and inflateInit_ check.
    /// </summary>
    public static IntPtr Version
    {
      get { return zlibVersion(); }
    }
  }
  #endregion

  #region BaseCodec
  /// <summary>
  /// Common part of the zlib compressor and decompressor: the z_stream, the pinned input and
  /// output buffers and the chunk loop. After InitProcess, each Process call fills <see cref="Data"/>
  /// from its start and returns how many bytes it holds, until <see cref="Finished"/>.
  /// </summary>
  public abstract class BaseCodec : IDisposable
  {
    private const int OUT_BUFFER_SIZE = 16384;

    protected ZStream stream;
    protected byte[] outBuffer = new byte[OUT_BUFFER_SIZE];
    protected bool isDisposed;
    private GCHandle _inHandle;
    private GCHandle _outHandle;

    protected BaseCodec()
    {
      _outHandle = GCHandle.Alloc(outBuffer, GCHandleType.Pinned);
    }

    /// <summary>
    /// The flush mode handed to zlib; Finish for a whole buffer.
    /// </summary>
    protected FlushTypes FlushType { get; set; }

    /// <summary>
    /// The output buffer; a Process call's bytes start at index 0.
    /// </summary>
    public byte[] Data
    {
      get { return outBuffer; }
    }

    /// <summary>
    /// True once all input is consumed and the last Process call left room in the output.
    /// </summary>
    public bool Finished
    {
      get { return stream.avail_in == 0 && stream.avail_out != 0; }
    }

    /// <summary>
    /// Sets the input for a new job.
    /// </summary>
    public virtual void InitProcess(byte[] data, int from, int count)
    {
      freeInput();
      _inHandle = GCHandle.Alloc(data, GCHandleType.Pinned);
      stream.next_in = new IntPtr(_inHandle.AddrOfPinnedObject().ToInt64() + from);
      stream.avail_in = (uint)count;
      FlushType = FlushTypes.Finish;
    }

    /// <summary>
    /// Points the output at the start of the buffer; subclasses then run zlib.
    /// </summary>
    public virtual uint Process()
    {
      stream.next_out = _outHandle.AddrOfPinnedObject();
      stream.avail_out = (uint)outBuffer.Length;
      return 0;
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      freeInput();
      if (_outHandle.IsAllocated)
      {
        _outHandle.Free();
      }
    }

    private void freeInput()
    {
      if (_inHandle.IsAllocated)
      {
        _inHandle.Free();
      }
    }
  }
  #endregion
}
