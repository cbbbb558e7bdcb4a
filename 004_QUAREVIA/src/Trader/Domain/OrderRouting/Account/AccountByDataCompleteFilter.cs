/*
 * A single shared filter that accepts an account exactly when its account summary data is
 * complete, for use wherever an IFilter of accounts is expected, such as by active collections.
 */
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;


namespace QUAREVIA.Trader.Domain.OrderRouting.Account
{
	public sealed class AccountByDataCompleteFilter : FilterBase<IAccount>
	{
		private static readonly IFilter<IAccount> _instance = new AccountByDataCompleteFilter();

	    #region Private Constructors
		private AccountByDataCompleteFilter()
		{
		}
		#endregion
    
		public static IFilter<IAccount> Instance
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return _instance; }
		}

		public override bool Matches(IAccount account)
		{
			return account.IsAccountSummaryDataComplete;
		}
	}
}
