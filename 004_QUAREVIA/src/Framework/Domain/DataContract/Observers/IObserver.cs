/*
 * Observes data of type T: the last value and the state, by call or by event, and Release to let
 * go of it.
 */
namespace QUAREVIA.Framework.Domain.DataContract.Observers
{
    using System;

    /// <summary>
    /// Within this namespace this interface is found ahead of System.IObserver&lt;T&gt;, despite
    /// using System, because the enclosing namespace is searched first.
    /// </summary>
    public interface IObserver<T> : IReleasable
    {
        T GetLast();
        ObserverState GetState();
        event DataEventHandler<T> LastChanged;
        event DataEventHandler<ObserverState> StateChanged;
    }
}
