namespace QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects
{
	/// <summary>
	/// Kind of change reported by an active collection.
	/// </summary>
	public enum ChangeType
	{
		Add,
		Modify,
		Remove,
		/// <summary>The collection as a whole changed (items moved, reset).</summary>
		Collection,
		/// <summary>The collection has received all its data.</summary>
		DataComplete
	}
}
