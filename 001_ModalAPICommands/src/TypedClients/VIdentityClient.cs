/*
 * Reads and writes identity data. A user's managed accounts are subscribed to or read once under
 * User/ManagedAccounts/<upper-cased user>. Trader records are subscribed to and published under
 * Trader/<channel>/<account>.
 */
using System.Threading.Tasks;
using V.DB;
using V.DB.PubSub;
using Modal.OMS.Models;

namespace Modal.API.Commands.TypedClients
{
    public class VIdentityClient : VTypedClient
        , IVValueSubscriberClient<Trader, int>
        , IVValueSubPubClient<Trader, int>
    {

        public VIdentityClient(
            IVClient baseClient,
            string publishChannel = null,
            string subscribeChannel = null
        ) : base(baseClient, publishChannel, subscribeChannel)
        {
        }

        public override VHubType Type => VHubType.Identity;

        public Task<IVSubscription<UserManagedAccounts>> Subscribe(System.Func<Token<UserManagedAccounts>, Task> dataHandler, string user)
        {
            // The user is upper-cased so that callers with different casing reach one key. A null
            // user throws before any call is made.
            return BaseClient.Subscribe.ToAsyncValue(VTypes.Snapshot, dataHandler, 
                "User", 
                "ManagedAccounts", 
                user.ToUpper());
        }

        public Task<UserManagedAccounts> PeekAccounts(string user)
        {
            return BaseClient.PeekState<UserManagedAccounts>("User", "ManagedAccounts", user.ToUpper());
        }

        public Task<IVSubscription<Trader>> Subscribe(System.Func<Token<Trader>, Task> dataHandler, int account)
        {
            // An account of 0 turns into "*" through ToKey, which subscribes to traders for every
            // account.
            return BaseClient.Subscribe.ToAsyncValue(VTypes.Snapshot, dataHandler, nameof(Trader), SubscribeChannel, account.ToKey());
        }

        public void Send(int account, Trader trader)
        {
            // This uses ToString, not ToKey, so account 0 is published under "0" and not under the
            // wildcard.
            BaseClient.State(trader, nameof(Trader), PublishChannel, account.ToString());
        }

        public int GetKey(Token<Trader> data)
        {
            // Index 2 is the account segment of the Trader/channel/account path.
            return int.Parse(data.Path[2]);
        }
    }
}
