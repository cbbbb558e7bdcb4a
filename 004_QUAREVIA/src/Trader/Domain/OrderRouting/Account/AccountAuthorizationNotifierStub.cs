/*
 * Implements the account authorization notifier with methods that do nothing, so callers can
 * report finished authorization or removal, missing enablements, a forced logoff or a refused
 * action without any effect.
 */
namespace QUAREVIA.Trader.Domain.OrderRouting.Account
{
    internal sealed class AccountAuthorizationNotifierStub : IAccountAuthorizationNotifier
    {
        public void ProcessAccountAthorizationFinished(IAccount account)
        {
        }

        public void ProcessAccountRemovalFinished(IAccount account)
        {
        }

        public void ProcessNoEnablementsForOrderPlacementInterfaces(bool noDomTrader, bool noOrderTicket)
        {
        }

        public void ProcessForcedLogoff()
        {
        }

        public void ProcessActionCannotBePerformed(IAccount account)
        {
        }
    }
}
