using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
    /// <summary>Provides extension methods for <see cref="OrderCollection"/>.</summary>
    public static class OrderCollectionExtensions
    {
        /// <summary>Retrieves data for all orders in this collection.</summary>
        /// <param name="collection">Order collection to retrieve details for.</param>
        public static void RetrieveDataFromGateway(this IActiveCollection<IOrder> collection)
        {
            // Only OrderCollection supports retrieval; any other implementation is silently
            // ignored.
            var activeCollection = collection as OrderCollection;
            if (activeCollection != null)
                activeCollection.RetrieveDataFromGateway();
        }
    }
}
