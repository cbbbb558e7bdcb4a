namespace QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects
{
	/// <summary>
	/// A business object with the key that identifies it inside an active collection.
	/// </summary>
	public interface IIdentityProvider<T>
	{
		T UniqueIdentifier { get; }
	}
}
