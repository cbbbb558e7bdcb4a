using System.Collections.Generic;

namespace QUAREVIA.Trader.Domain.OrderRouting.EnvironmentChange
{
	/// <summary>
	/// A component that the environment change mediator hands the gateway's environment changes
	/// to; every registered implementation is resolved from the container.
	/// </summary>
	public interface IEnvironmentChangeProcessor
	{
		/// <summary>
		/// Balance, position or statement changes merged over the aggregation window, for the
		/// accounts that share the same mask.
		/// </summary>
		void ProcessAggregatedEnvironmentChangeEvent(EnvironmentChangeMask environmentChangeMask, List<int> accountIdentifiersList);

		/// <summary>
		/// A statement was made for an account; orders holds the gateway ids of the orders it
		/// leaves out.
		/// </summary>
		void ProcessStatementEvent(StatementExData data, HashSet<string> orders);

		void ProcessCurrentDayCurrencyEvent(int fcm);

		void ProcessAccountAuthorization(AccountAuthorizationData accountAuthData);
	}
}
