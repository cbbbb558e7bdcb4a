/*
 * Typed clients for position-summary flows. The two concrete classes fix the hub type and a Source
 * label, either committed or projected. The generic base does the work. It subscribes to summaries
 * by the path channel, account and symbol. It recovers the account and symbol from the incoming
 * token path. Subscriptions use snapshot mode by default. Callers may change that mode before
 * subscribing.
 */
using System.Threading.Tasks;
using V.DB;
using V.DB.PubSub;
using Modal.OMS.Models;
using Modal.API.Commands.Util;

namespace Modal.API.Commands.TypedClients
{
    public class FlowChange
    {
        public int Account { get; set; }
        public string Channel { get; set; }
        public ulong Version { get; set; }
    }

    public class VCommittedFlowClient : VFlowClient<CommittedPositionSummary>
    {
        public VCommittedFlowClient(
            IVClient baseClient,
            string publishChannel = null,
            string subscribeChannel = null
        ) : base(VHubType.CommittedFlow, baseClient, publishChannel, subscribeChannel)
        {
        }

        public override string Source => "Committed";
    }

    public class VProjectedFlowClient : VFlowClient<ProjectedPositionSummary>
    {
        public VProjectedFlowClient(
            IVClient baseClient,
            string publishChannel = null,
            string subscribeChannel = null
        ) : base(VHubType.ProjectedFlow, baseClient, publishChannel, subscribeChannel)
        {
        }

        public override string Source => "Projected";
    }

    public abstract class VFlowClient<T> : VTypedClient, IVValueSubPubClient<T, int, string>
        where T : PositionSummary
    {
        public abstract string Source { get; }

        public VFlowClient(
            VHubType type,
            IVClient baseClient,
            string publishChannel = null,
            string subscribeChannel = null
        ) : base(baseClient, publishChannel, subscribeChannel)
        {
            Type = type;
            // The property is settable, so a later Subscribe call picks up any mode assigned after
            // construction.
            DefaultSubscriptionType = VTypes.Snapshot;
        }

        public override VHubType Type { get; }



        public VTypes DefaultSubscriptionType { get; set; }

        public int GetKey(Token<T> model)
        {
            // Index 1 is expected to be the account segment of the channel/account/symbol path
            // that Subscribe builds. int.Parse throws if that segment is not numeric, for example
            // when it is "*".
            return int.Parse(model.Path[1]);
        }

        public string GetKey2(Token<T> model)
        {
            // Index 2 is expected to be the symbol segment of the same channel/account/symbol
            // path.
            return model.Path[2];
        }

        public Task<IVSubscription<T>> Subscribe(
            System.Func<Token<T>, Task> dataHandler,
            int account,
            string symbol = "*"
        )
        {
            // An account of 0 becomes "*" and so matches every account. A null or empty symbol
            // also becomes "*".
            return BaseClient.Subscribe.ToAsyncValue(
                DefaultSubscriptionType, dataHandler,
                SubscribeChannel,
                account.ToKey(),
                symbol.ToKey()
            );
        }
    }
}
