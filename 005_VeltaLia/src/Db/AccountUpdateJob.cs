/*
 * Saves an account as an update: Run registers it with the mapper engine as changed, then persists
 * it in the transaction.
 */
using Wilson.ORMapper;
using VeltaLia.Cbi;

namespace VeltaLia.Db
{
	internal class AccountUpdateJob : IJob
	{
		internal Account account;
	
		public AccountUpdateJob(Account account)
		{
			this.account		= account;
		}

		#region IJob>>>
		public void Run(Transaction transaction)
		{
			Globals.Engine.StartTracking(account, InitialState.Changed);
			transaction.PersistChanges(account);
		}
		#endregion
	}	
}
