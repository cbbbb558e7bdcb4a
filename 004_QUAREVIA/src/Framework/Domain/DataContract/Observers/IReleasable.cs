/*
 * Anything that is released through a single Release call.
 */
namespace QUAREVIA.Framework.Domain.DataContract.Observers
{
    public interface IReleasable
    {
        void Release();
    }
}
