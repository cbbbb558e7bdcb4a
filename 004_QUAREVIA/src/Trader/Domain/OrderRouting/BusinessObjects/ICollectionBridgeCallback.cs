namespace QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects
{
	/// <summary>
	/// What BizCollectionBridge calls on every registered collection of its item type.
	/// </summary>
	public interface ICollectionBridgeCallback<T>
	{
		void ProcessChangedEvent(T changedItem);

		void ProcessAuthorizedAccountAdded(int accountId);

		void ProcessClear(bool rerequestData);

		void Remove(T bizItem);
	}
}
