/*
 * Component home for IAccountManager; the private constructor stops anyone creating instances.
 */
using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.Domain.OrderRouting.Account
{
    public sealed class AccountManagerHome : ComponentHome<IAccountManager>
    {
        private AccountManagerHome()
        {
        }
    }
}
