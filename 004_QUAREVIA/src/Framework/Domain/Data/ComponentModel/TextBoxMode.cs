namespace QUAREVIA.Framework.Domain.Data.ComponentModel
{
    using System.Diagnostics.CodeAnalysis;
    using System.Windows.Forms;

    /// <summary>
    /// Silences the analyzer rule that objects to a plural-looking name on an enum without Flags.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1717:OnlyFlagsEnumsShouldHavePluralNames")]
    public enum TextBoxMode
    {
        SingleLine,
        MultiLine,
        Password = 2
    }
}
