/*
 * A delayed-sort collection of realtime instrument positions that can be layered on another such
 * collection and mirror its data-complete state. The source's items are loaded at construction;
 * later item changes arrive through the weak event manager passed in, which calls the base
 * OnEvent. When the source is a RealtimeInstrumentPositionCollection of IActiveCollection, this
 * collection follows its data-complete event; any other non-null source counts as already
 * complete.
 */
namespace QUAREVIA.Trader.Domain.OrderRouting.Position
{
	using System.Collections.Generic;
	using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;

	internal sealed class RealtimeInstrumentPositionCollection<TBaseCollection>
		: DelayedSortActiveCollectionBase<IRealtimeInstrumentPosition, string>,
		WeakEventListenerManager<bool>.IEventListener
		where TBaseCollection : IEnumerable<IRealtimeInstrumentPosition>
	{
		private readonly WeakEventListenerManager<bool> _dataCompleteWeakEvent;
		private readonly RealtimeInstrumentPositionCollection<IActiveCollection<IRealtimeInstrumentPosition>> _sourceActiveCollection;
		private readonly bool _isInitialCollectionCompleted = false;

		public RealtimeInstrumentPositionCollection(IFilter<IRealtimeInstrumentPosition> filters,
			ISort<IRealtimeInstrumentPosition> sorts, TBaseCollection sourceCollection,
			WeakEventListenerManager<IRealtimeInstrumentPosition> eventListenerManager)
			: base(filters, sorts, sourceCollection)
		{
			registerListener(eventListenerManager);
			// Created before DataComplete is set below, because the overridden setter sends
			// through it.
			_dataCompleteWeakEvent = new WeakEventListenerManager<bool>();

			// The as-cast matches only that exact closed type, so collections built over other
			// source types fall into the else branch.
			_sourceActiveCollection = sourceCollection as
				RealtimeInstrumentPositionCollection<IActiveCollection<IRealtimeInstrumentPosition>>;
			if (_sourceActiveCollection != null)
			{
				_sourceActiveCollection._dataCompleteWeakEvent.AddListener(this);
				DataComplete = _sourceActiveCollection.DataComplete;
			}
			else 
			{
				_isInitialCollectionCompleted = sourceCollection != null;
				DataComplete = _isInitialCollectionCompleted;
			}
		}

		public override void Resort()
		{
			// Each position refreshes its delayed-sorting fields so the sort compares current
			// values.
			foreach (IRealtimeInstrumentPosition realtimeInstrumentPosition in GetData())
				realtimeInstrumentPosition.RefreshFieldsForDelayedSorting();

			base.Resort();
		}

		public override void RetrieveDataFromGateway()
		{
			DataComplete = _sourceActiveCollection != null ? _sourceActiveCollection.DataComplete : _isInitialCollectionCompleted;
		}

		public override bool DataComplete
		{
			get { return base.DataComplete; }

			set
			{
				// Listeners are told only when the reported value changes, so repeated sets do not
				// echo down a chain of collections.
				bool valueChanged = base.DataComplete != value;
				base.DataComplete = value;

				if (valueChanged)
					_dataCompleteWeakEvent.SendEvent(value);
			}
		}

		#region Helpers

		private void registerListener(
			WeakEventListenerManager<IRealtimeInstrumentPosition> eventListenerManager)
		{
			if (eventListenerManager != null)
				eventListenerManager.AddListener(this);
		}

		#endregion

		#region Implementation of IEventListener

		void WeakEventListenerManager<bool>.IEventListener.OnEvent(bool value)
		{
			DataComplete = value;
		}

		#endregion
	}
}
