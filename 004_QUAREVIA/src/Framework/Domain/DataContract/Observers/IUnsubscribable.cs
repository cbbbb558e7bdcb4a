/*
 * Anything that ends its subscription through Unsubscribe.
 */
namespace QUAREVIA.Framework.Domain.DataContract.Observers
{
    public interface IUnsubscribable
    {
        void Unsubscribe();
    }
}
