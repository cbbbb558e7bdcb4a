/*
 * Subscribes to valuation summaries filtered by account and symbol, and reads those two keys back
 * from a token's path. Subscribe passes DefaultSubscriptionType, which is Realtime unless changed,
 * to the base client together with the subscribe channel and both keys. GetKey and GetKey2 read
 * path segments 1 and 2.
 */
using Modal.OMS.Models;
using System;
using System.Threading.Tasks;
using V.DB;
using V.DB.PubSub;

namespace Modal.API.Commands.TypedClients
{
    public class VValuationClient<T>
       : VTypedClient,
       IVValueSubscriberClient<T,int,string>,
       IVValueSubPubClient<T, int, string> where T : ValuationSummary
    {
        public VValuationClient(VHubType type, IVClient baseClient, string publishChannel = null, string subscribeChannel = null) 
            : base(baseClient, publishChannel, subscribeChannel)
        {
            Type = type;
            DefaultSubscriptionType = VTypes.Realtime;
        }

        public override VHubType Type { get; }

        public VTypes DefaultSubscriptionType { get; set; }

        public Task<IVSubscription<T>> Subscribe(Func<Token<T>,Task> dataHandler, int account,string symbol = "*")
        {
            return BaseClient.Subscribe.ToAsyncValue<T>(DefaultSubscriptionType, dataHandler, SubscribeChannel, account.ToKey("*"), symbol.ToKey("*"));
        }

        public int GetKey(Token<T> model)
        {
            // int.Parse throws when path segment 1 is not an integer.
            return int.Parse(model.Path[1]);
        }

        public string GetKey2(Token<T> model)
        {
            return model.Path[2];
        }
    }
}
