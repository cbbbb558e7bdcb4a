/*
 * Wraps a native group handle in a NetsHandleWithRefs subclass whose release calls
 * NETSCS_UninitializeGroup; the parameterless constructor passes ownsHandle as true.
 */
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;
using QUAREVIA.DotNets;

namespace QUAREVIA.DotNets.Native
{
    internal sealed class NetsGroupHandle : NetsHandleWithRefs
    {
        public NetsGroupHandle() : this(true) { }
        public NetsGroupHandle(bool ownsHandle) : base(ownsHandle) { }

        protected override void ReleaseHandleImpl()
        {
            UnsafeNativeMethods.NETSCS_UninitializeGroup(handle);
        }
    }
}
