/*
 * Gives access to the margin provider through ComponentHome. The private constructor means the
 * class cannot be created from outside.
 */
using Microsoft.Practices.Unity;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Domain.OrderRouting.Account;
using QUAREVIA.Trader.Domain.OrderRouting.Currency;

namespace QUAREVIA.Trader.Domain.OrderRouting.Margins
{
    public sealed class MarginProviderHome : ComponentHome<IMarginProvider>
    {
        private MarginProviderHome()
        {
        }
    }
}
