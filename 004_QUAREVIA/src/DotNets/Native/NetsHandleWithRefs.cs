using System;
using Microsoft.Win32.SafeHandles;

namespace QUAREVIA.DotNets.Native
{
    /// <summary>
    /// A handle of the NETS library; the library object is released when the last reference to
    /// the handle goes.
    /// </summary>
    internal abstract class NetsHandleWithRefs : SafeHandleZeroOrMinusOneIsInvalid
    {
        protected NetsHandleWithRefs(bool ownsHandle) : base(ownsHandle)
        {
        }

        internal void Attach(IntPtr value)
        {
            SetHandle(value);
        }

        protected abstract void ReleaseHandleImpl();

        protected override bool ReleaseHandle()
        {
            ReleaseHandleImpl();
            return true;
        }
    }

    internal sealed class NetsSubsystemHandle : NetsHandleWithRefs
    {
        public NetsSubsystemHandle() : this(true) { }
        public NetsSubsystemHandle(bool ownsHandle) : base(ownsHandle) { }

        protected override void ReleaseHandleImpl()
        {
            UnsafeNativeMethods.NETSCS_StopSubsystem(handle);
        }
    }
}
