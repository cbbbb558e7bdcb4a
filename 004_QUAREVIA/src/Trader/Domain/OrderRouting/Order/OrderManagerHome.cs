/*
 * The private constructor means no code outside this class can create an instance of this
 * IOrderManager component home.
 */
using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
    public sealed class OrderManagerHome : ComponentHome<IOrderManager>
    {
        private OrderManagerHome()
        {
        }
    }
}
