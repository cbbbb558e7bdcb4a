/*
 * Keeps refreshable objects, added by Register and removed by Unregister.
 */
namespace QUAREVIA.Framework.Domain.DataContract.Observers
{
    public interface IRefreshableItemsRepository
    {
        void Register(IRefreshable refreshableObject);
        void Unregister(IRefreshable refreshableObject);
    }
}
