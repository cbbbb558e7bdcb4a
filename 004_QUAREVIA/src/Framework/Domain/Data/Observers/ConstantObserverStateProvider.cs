/*
 * Supplies one fixed, non-null state given at construction; this class never raises its
 * StateChanged event, so subscribers are never notified.
 */
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.DataContract.Observers;

namespace QUAREVIA.Framework.Domain.Data.Observers
{
  public sealed class ConstantObserverStateProvider : IObserverStateProvider
  {
    private readonly ObserverState _state;

    public ConstantObserverStateProvider(ObserverState state)
    {
      _state = QUAREVIAUtils.EnsureArgumentNotNull(state, "state");
    }

    public ObserverState GetState()
    {
      return _state;
    }

    public event DataEventHandler<ObserverState> StateChanged;
  }
}
