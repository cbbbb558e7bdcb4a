namespace QUAREVIA.Trader.Domain.OrderRouting.Account
{
	/// <summary>
	/// Told by the account manager how the authorization of the trader's accounts goes.
	/// </summary>
	public interface IAccountAuthorizationNotifier
	{
		void ProcessAccountAthorizationFinished(IAccount account);

		void ProcessAccountRemovalFinished(IAccount account);

		void ProcessNoEnablementsForOrderPlacementInterfaces(bool noDomTrader, bool noOrderTicket);

		void ProcessForcedLogoff();

		void ProcessActionCannotBePerformed(IAccount account);
	}
}
