/*
 * Reduces a set of state providers to one ObserverState using one of two priority rules, fixed at
 * creation. The strong rule returns DataUnavailable if any provider is unavailable, then
 * DataRequestInProgress if any is in progress, and otherwise DataAvailable. The weak rule returns
 * DataAvailable if any provider is available, then in progress, and otherwise unavailable. For
 * states {Available, InProgress}, strong gives InProgress and weak gives Available. With no
 * providers, strong gives DataAvailable and weak gives DataUnavailable. Messages are the fixed
 * constants below.
 */
using System.Collections.Generic;
using QUAREVIA.Framework.Core.Utility;
using System;
using QUAREVIA.Framework.Domain.DataContract.Observers;

namespace QUAREVIA.Framework.Domain.Data.Observers
{
    /// <summary>Aggregates composite observer state from components, which are represented by state providers.</summary>
    public sealed class StateAggregator : IStateAggregator
    {
        private const string DATA_AVAILABLE = "Data is available.";
        private const string DATA_UNAVAILABLE = "Data is unavailable.";
        private const string DATA_REQUEST_IN_PROGRESS = "Data is being requested.";

        private readonly Func<IEnumerable<IObserverStateProvider>, ObserverState> _findoutCompositeStateDelegate;

        private StateAggregator(Func<IEnumerable<IObserverStateProvider>, ObserverState> findoutCompositeStateDelegate)
        {
            _findoutCompositeStateDelegate =
                QUAREVIAUtils.EnsureArgumentNotNull(findoutCompositeStateDelegate, "findoutCompositeStateDelegate");
        }

        public static StateAggregator CreateStrongAggregator()
        {
            return new StateAggregator(strongStateFinder);
        }

        public static StateAggregator CreateWeakAggregator()
        {
            return new StateAggregator(weakStateFinder);
        }

        /// <summary>Calculates the composite state based on given states</summary>
        /// <param name="stateProviders">States with what need to be aggregated.</param>
        /// <returns>Calculated state. <see cref="ObserverState.Subject" /> will be set to null.</returns>
        public ObserverState GetCompositeState(IEnumerable<IObserverStateProvider> stateProviders)
        {
            return _findoutCompositeStateDelegate(stateProviders);
        }

        private static ObserverState strongStateFinder(IEnumerable<IObserverStateProvider> stateProviders)
        {
            // The order of the checks sets the priority: unavailable outranks in-progress, which
            // outranks available.
            if (isStateProvidersContainStatus(stateProviders, ObserverStatus.DataUnavailable))
            {
                return new ObserverState(ObserverStatus.DataUnavailable, DATA_UNAVAILABLE);
            }
            if (isStateProvidersContainStatus(stateProviders, ObserverStatus.DataRequestInProgress))
            {
                return new ObserverState(ObserverStatus.DataRequestInProgress, DATA_REQUEST_IN_PROGRESS);
            }
            return new ObserverState(ObserverStatus.DataAvailable, DATA_AVAILABLE);
        }

        private static ObserverState weakStateFinder(IEnumerable<IObserverStateProvider> stateProviders)
        {
            // The same order is reversed here, so a single available provider is enough for the
            // whole set.
            if (isStateProvidersContainStatus(stateProviders, ObserverStatus.DataAvailable))
            {
                return new ObserverState(ObserverStatus.DataAvailable, DATA_AVAILABLE);
            }
            if (isStateProvidersContainStatus(stateProviders, ObserverStatus.DataRequestInProgress))
            {
                return new ObserverState(ObserverStatus.DataRequestInProgress, DATA_REQUEST_IN_PROGRESS);
            }
            return new ObserverState(ObserverStatus.DataUnavailable, DATA_UNAVAILABLE);
        }

        private static bool isStateProvidersContainStatus(IEnumerable<IObserverStateProvider> stateProviders, ObserverStatus status)
        {
            // Each check enumerates the sequence again and calls GetState again, so the finders
            // may make two passes, and a provider whose state changes between passes can be seen
            // twice with different values.
            foreach (var stateProvider in stateProviders)
            {
                if (stateProvider.GetState().Status == status)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
