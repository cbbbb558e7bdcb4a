using System;
using System.Threading.Tasks;
using V.DB.PubSub;

namespace V.DB
{
    /// <summary>
    /// A connection to one hub of the store. Every path is relative to that hub.
    /// </summary>
    public interface IVClient : IDisposable
    {
        string User { get; }
        IVSubscriptionManager Subscribe { get; }

        Task<T> PeekState<T>(params string[] path);

        void State<T>(T data, params string[] path);
        void Pulse<T>(T data, params string[] path);
        void Request<T>(T data, params string[] path);

        void DeleteState(params string[] path);
        void Dequeue(int count, params string[] path);
    }
}
