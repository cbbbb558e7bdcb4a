using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;

namespace QUAREVIA.Trader.Domain.OrderRouting.Transaction
{
	/// <summary>
	/// A live collection of transactions (fills, placements, cancels...) of the orders.
	/// </summary>
	public interface ITransactionCollection : IActiveCollection<ITransaction>
	{
	}
}
