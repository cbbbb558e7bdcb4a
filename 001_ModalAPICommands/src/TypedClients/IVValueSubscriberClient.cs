/*
 * Subscription contracts taking zero, one or two keys. Each takes an async handler that receives a
 * Token and returns the resulting subscription. Any key left out defaults to its type's default
 * value.
 */
using System;
using System.Threading.Tasks;
using System.Linq.Expressions;
using V.DB;
using V.DB.PubSub;

namespace Modal.API.Commands.TypedClients
{
    public interface IVValueSubscriberClient<T>
    {
        Task<IVSubscription<T>> Subscribe(Func<Token<T>, Task> dataHandler);
    }
    public interface IVValueSubscriberClient<TToken,TKey>
    {
        Task<IVSubscription<TToken>> Subscribe(Func<Token<TToken>, Task> dataHandler, TKey key = default(TKey));
    }

    public interface IVValueSubscriberClient<TToken, TKey1, TKey2>
    {
        Task<IVSubscription<TToken>> Subscribe(Func<Token<TToken>, Task> dataHandler, TKey1 key1 = default, TKey2 key2 = default);
    }
}
