/*
 * Work that can be run with Process and tidied up with CleanUp.
 */
namespace QUAREVIA.Framework.Core.Utility.Processing
{
    public interface IProcessable
    {
        void CleanUp();
        void Process();
    }
}
