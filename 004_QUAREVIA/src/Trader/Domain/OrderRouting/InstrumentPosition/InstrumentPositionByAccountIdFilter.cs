/*
 * Filter that keeps only the realtime instrument positions belonging to one account.
 */
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Position;

namespace QUAREVIA.Trader.Domain.OrderRouting.InstrumentPosition
{
	public sealed class InstrumentPositionByAccountIdFilter : FilterBase<IRealtimeInstrumentPosition>
	{
		private readonly int _accountId;

		public InstrumentPositionByAccountIdFilter(int accountId)
		{
			// Zero is accepted; only negative ids are rejected.
			QUAREVIAUtils.VerifyArgument(accountId >= 0, "accountId");
			_accountId = accountId;
		}

        public override bool Matches(IRealtimeInstrumentPosition realtimeInstrumentPosition)
		{
			// Reads through Position and Account, so both must be non-null for every object
			// checked.
			return realtimeInstrumentPosition.Position.Account.AccountId == _accountId;
		}
	}
}
