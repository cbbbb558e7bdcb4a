/*
 * Typed client for the partners hub that reads or subscribes to partner managed account state,
 * addressed by partner, product code and account. Both members build a three-part path in that
 * order; PeekManagedAccount maps zeros to the wildcard itself, while Subscribe passes each part
 * through Extensions.ToKey with "*" as its second argument.
 */
using Modal.OMS.Models;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using V.DB;
using V.DB.Execution;
using V.DB.PubSub;

namespace Modal.API.Commands.TypedClients
{
    public class VPartnersClient : VTypedClient
    {
        public const string AccountConfig = "AccountConfig";

        public const string ActionRequest = "ActionRequest";
        public const string RiskPosition = "RiskPosition";
        public const string ActionLog = "ActionLog";


        public VPartnersClient(IVClient baseClient, string publishChannel = null, string subscribeChannel = null) : base(baseClient, publishChannel, subscribeChannel)
        {
        }

        public override VHubType Type => VHubType.Partners;

        public async Task<PartnerManagedAccount> PeekManagedAccount(string partner, int productCode = 0, int account = 0)
        {
            var partnerPath = new string[] { partner, productCode == 0 ? "*" : productCode.ToString(), account == 0 ? "*" : account.ToString() };
            return await BaseClient.PeekState<PartnerManagedAccount>(partnerPath);
        }

        /// <summary>
        /// The product code is a string here rather than an int as in PeekManagedAccount, and the
        /// path keeps the same partner/product/account order.
        /// </summary>
        public Task<IVSubscription<PartnerManagedAccount>> Subscribe(Func<Token<PartnerManagedAccount>, Task> dataHandler, string partner = null, string productCode = null, int account = 0)
          => BaseClient.Subscribe.ToAsyncValue<PartnerManagedAccount>(VTypes.Partners, dataHandler, new string[] { Extensions.ToKey(partner, "*"), Extensions.ToKey(productCode, "*"), Extensions.ToKey(account, "*") });
    }
}
