/*
 * Folds the states of many providers into one composite observer state.
 */
namespace QUAREVIA.Framework.Domain.DataContract.Observers
{
    using System.Collections.Generic;

    public interface IStateAggregator
    {
        ObserverState GetCompositeState(IEnumerable<IObserverStateProvider> providers);
    }
}
