/*
 * Flags for INI file handling; None is 0, and UpdateOrCreateDefaultsInFile is the one bit defined.
 */
namespace QUAREVIA.Framework.Core.Utility
{
    using System;

    [Flags]
    public enum IniFileOptions
    {
        None = 0,
        UpdateOrCreateDefaultsInFile = 1
    }
}
