/*
 * Contract for handling a Windows Forms key as a hot key, returning a bool.
 */
using System.Windows.Forms;

namespace VeltaLia.Data
{
    public interface IHotKeyProcessor
    {
        bool HotKey(Keys hotKey);
    }
}
