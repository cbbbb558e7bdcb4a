/*
 * Flags with the values of Win32 FormatMessage options: single bits from 0x100 to 0x2000, and
 * MaxWidthMask 0xff in the low byte. A width value can therefore share a word with the flags
 * without overlap.
 */
namespace QUAREVIA.Framework.Domain.DataContract.Exceptions
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    [Flags]
    public enum FormatMessageFlags
    {
        AllocateBuffer = 0x100,
        IgnoreInserts = 0x200,
        FromString = 0x400,
        FromHModule = 0x800,
        FromSystem = 0x1000,
        ArgumentArray = 0x2000,
        MaxWidthMask = 0xff
    }
}
