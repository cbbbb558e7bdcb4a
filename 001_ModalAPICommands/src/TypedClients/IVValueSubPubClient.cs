/*
 * Combines key extraction with subscription; the three-type form adds a second key, which GetKey2
 * reads.
 */
using V.DB;
using V.DB.PubSub;

namespace Modal.API.Commands.TypedClients
{
    public interface IVValueSubPubClient<TModel,TKey>: IVValueFactory<TModel,TKey>, IVValueSubscriberClient<TModel, TKey>
    {
    }

    public interface IVValueSubPubClient<TModel,TKey1,TKey2>: IVValueFactory<TModel,TKey1>, IVValueSubscriberClient<TModel, TKey1, TKey2>
    {
        TKey2 GetKey2(Token<TModel> token);
    }
}
