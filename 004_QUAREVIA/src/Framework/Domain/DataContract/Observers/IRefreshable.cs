/*
 * Something that can be invalidated, refreshed and told to notify its listeners.
 */
namespace QUAREVIA.Framework.Domain.DataContract.Observers
{
    using System;

    public interface IRefreshable
    {
        event EventHandler Invalidated;

        bool IsInvalidated { get; }
        void NotifyListeners();
        void Refresh();
    }
}
