/*
 * Subclasses QuickFix's SecurityType field, adding only an empty constructor.
 */
using System.Runtime.CompilerServices;
using QuickFix;

namespace CustomFields
{
    internal class SecurityType : QuickFix.SecurityType
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SecurityType()
        {
        }
    }
}
