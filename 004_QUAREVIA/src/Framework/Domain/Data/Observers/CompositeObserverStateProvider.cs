/*
 * Combines several observer state providers into one. It listens to each provider's StateChanged
 * event and asks an aggregator for the combined state whenever any of them changes. The combined
 * state is kept under a lock and read through GetState. It is announced through its own
 * StateChanged event only when the combined status differs from the stored one. Instances must be
 * built with Create, which subscribes and computes the initial state; Release unsubscribes and
 * makes later GetState calls throw.
 */
using System;
using System.Collections.Generic;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.DataContract.Observers;

namespace QUAREVIA.Framework.Domain.Data.Observers
{
  public sealed class CompositeObserverStateProvider : IObserverStateProvider, IReleasable
  {
    private readonly Object _syncRoot = new Object();
    private bool _released;
    private ObserverState _state;
    private readonly IEnumerable<IObserverStateProvider> _stateProviders;
    private readonly IStateAggregator _stateAggregator;

    /// <summary>
    /// Private, so every instance passes through Create and is subscribed before anyone can use it.
    /// </summary>
    private CompositeObserverStateProvider(IEnumerable<IObserverStateProvider> stateProviders, IStateAggregator stateAggregator)
    {
      _stateProviders = QUAREVIAUtils.EnsureArgumentNotNull(stateProviders, "stateProviders");
      _stateAggregator = QUAREVIAUtils.EnsureArgumentNotNull(stateAggregator, "stateAggregator");
    }

    /// <exception cref="ArgumentNullException"><paramref name="stateProviders"/> or <paramref name="stateAggregator"/> is null</exception>
    public static CompositeObserverStateProvider Create(IEnumerable<IObserverStateProvider> stateProviders, IStateAggregator stateAggregator)
    {
      var cosp = new CompositeObserverStateProvider(stateProviders, stateAggregator);
      cosp.subscribeForStateProviders();
      return cosp;
    }

    /// <exception cref="InvalidOperationException">If released.</exception>
    public ObserverState GetState()
    {
      lock (_syncRoot)
      {
        throwIfReleased();
        return _state;
      }
    }

    public event DataEventHandler<ObserverState> StateChanged;

    public void Release()
    {
      lock(_syncRoot)
      {
        if(!_released)
        {
          // Release can be called more than once; only the first call unsubscribes.
          unsubscribeFromStateProviders();
          _released = true;
        }
      }
    }

    public override string ToString()
    {
      var sb = new ToStringUtility(typeof (CompositeObserverStateProvider));
      lock(_syncRoot)
      {
        sb.Append("_released", _released);
        sb.Append("_state", _state);
        sb.Append("_stateProviders", _stateProviders);
      }
      return sb.ToString();
    }

    private void subscribeForStateProviders()
    {
      lock(_syncRoot)
      {
        foreach(var provider in _stateProviders)
        {
          provider.StateChanged += onObserverStateChanged;
        }

        // The initial state is computed while the lock is held, so a change event that arrives
        // meanwhile waits and then computes the state again.
        _state = _stateAggregator.GetCompositeState(_stateProviders);
      }
    }

    private void unsubscribeFromStateProviders()
    {
      foreach(var provider in _stateProviders)
      {
        provider.StateChanged -= onObserverStateChanged;
      }
    }

    private void onObserverStateChanged(Object sender, DataEventArgs<ObserverState> e)
    {
      ObserverState newState;
      bool changed = false;
      lock (_syncRoot)
      {
        // Change events that arrive after Release has set the flag are ignored.
        if (_released)
        {
          return;
        }

        Log.Debug("[CompositeObserverStateProvider.onObserverStateChanged] A some Observer changed its state. Corresponded state provider '{0}'", sender);
        newState = _stateAggregator.GetCompositeState(_stateProviders);

        // Only the status is compared, so a new combined state with the same status is thrown away
        // and no event is raised.
        if(newState.Status != _state.Status)
        {
          _state = newState;
          changed = true;
        }
      }

      // The event is raised after the lock has been released, so handlers run without holding
      // _syncRoot.
      if(changed)
      {
        onStateChanged();
        Log.Debug("[CompositeObserverStateProvider.onObserverStateChanged] The composite state changed. New state is '{0}'", newState);
      }
    }

    private void onStateChanged()
    {
      var handler = StateChanged;
      if(handler != null)
      {
        // Handlers receive the stored state as it is read at the moment the event is raised.
        handler(this, new DataEventArgs<ObserverState>(_state));
      }
    }

    /// <exception cref="InvalidOperationException">If released.</exception>
    private void throwIfReleased()
    {
      if (_released)
      {
        throw new InvalidOperationException("CompositeObserverStateProvider is released.");
      }
    }
  }
}
