/*
 * Names a client's subscription channel and extracts a key from a token.
 */
using V.DB;

namespace Modal.API.Commands.TypedClients
{
    public interface IVValueFactory<TModel,TKey>
    {
        string SubscribeChannel { get; }

        TKey GetKey(Token<TModel> token);
    }
}
