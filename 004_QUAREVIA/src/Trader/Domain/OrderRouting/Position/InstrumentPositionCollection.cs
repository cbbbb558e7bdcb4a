namespace QUAREVIA.Trader.Domain.OrderRouting.Position
{
	using System.Collections.Generic;
	using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;

	/// <summary>
	/// Live view of instrument positions: filled from a source collection and kept up to date by
	/// the position throttler's change notifications it is registered with.
	/// </summary>
	internal sealed class InstrumentPositionCollection<TBaseCollection>
		: DelayedSortActiveCollectionBase<IInstrumentPosition, string>
		where TBaseCollection : IEnumerable<IInstrumentPosition>
	{
		public InstrumentPositionCollection(IFilter<IInstrumentPosition> filters,
			ISort<IInstrumentPosition> sorts, TBaseCollection sourceCollection,
			WeakEventListenerManager<IInstrumentPosition> eventListenerManager)
			: base(filters, sorts, sourceCollection)
		{
			if (eventListenerManager != null)
				eventListenerManager.AddListener(this);

			// A collection built from existing positions holds all it will get at once.
			DataComplete = sourceCollection != null;
		}

		public override void RetrieveDataFromGateway()
		{
			// Positions come from the position manager, not from a gateway query.
		}
	}
}
