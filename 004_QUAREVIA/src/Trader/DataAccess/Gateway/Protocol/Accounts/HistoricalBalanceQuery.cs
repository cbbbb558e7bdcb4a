/*
 * Builds a "getpreviousbalances" gateway query that asks for twelve balance and margin columns per
 * account. Instances come only from the two factories: one takes a non-null array of account IDs,
 * and the other passes null to mean all accounts. CreateQueryList returns the bare list for a
 * single account. When the document is requested, CreateDoc rebuilds the list, adds an ascending
 * sort on gwacctid and stores it in _rawMessage, which C2SQueryMessage.CreateDoc then wraps with
 * the message Guid and session id.
 */
using System;
using QUAREVIA.Trader.Core.Utility;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.Accounts
{
	/// <summary>
	/// Represents a client request to get a historical account balance.
	/// </summary>
	public sealed class HistoricalBalanceQuery : C2SQueryMessage
	{
		private readonly Int32[] _accountIds;

		private HistoricalBalanceQuery(Int32[] accountIds)
		{
			_accountIds = accountIds;
		}

		/// <summary>
		/// Returns query for account IDs.
		/// </summary>
		public static C2SQueryMessage CreateQueryForAccounts(Int32[] accountIds)
		{
			// Null is rejected here, so only CreateQueryForAllAccounts can produce a null account
			// array.
			QUAREVIAUtils.VerifyArgumentNotNull(accountIds, "accountIds");
            return new HistoricalBalanceQuery(accountIds);
		}

        /// <summary>
        /// Returns query for all accounts.
        /// </summary>
		public static C2SQueryMessage CreateQueryForAllAccounts()
		{
            return new HistoricalBalanceQuery(null);
		}

        /// <summary>
        /// Creates query date parameters for specified account.
        /// </summary>
        public static QLISTType CreateQueryList(Int32 accountId)
        {
            // Unlike the list built in CreateDoc, this one carries no sort column and is not
            // wrapped in a gateway document.
            return getRawMessage(new[] { accountId });
        }

        protected override GatewayXmlRoot CreateDoc()
        {
            QLISTType qLIST = getRawMessage(_accountIds);
            qLIST.QLISTSORT = new QSORTCOLType[1];
            qLIST.QLISTSORT[0] = createSortColumn("gwacctid", QSORTCOLTypeDir.ASCENDING);

            // This must be assigned before base.CreateDoc runs, because that method copies
            // _rawMessage into the GatewayQuery item.
            _rawMessage = qLIST;

            return base.CreateDoc();
        }

        private static QLISTType getRawMessage(int[] accounts)
        {
            // The QCOLUMN array is sized for exactly the twelve columns filled below, so adding a
            // column means enlarging the array too.
            QLISTType qLIST = new QLISTType()
                                  {
                                      qtype = "getpreviousbalances", 
                                      QLISTFLT = null, 
                                      QCOLUMN = new QCOLUMNType[12]
                                  };

            qLIST.AddAccountList(accounts);

            qLIST.QCOLUMN[0] = createColumn("gwacctid");
            qLIST.QCOLUMN[1] = createColumn("stmtdate");
            qLIST.QCOLUMN[2] = createColumn("currency");
            qLIST.QCOLUMN[3] = createColumn("balance");
            qLIST.QCOLUMN[4] = createColumn("totalvalue");
            qLIST.QCOLUMN[5] = createColumn("ote");
            qLIST.QCOLUMN[6] = createColumn("upl");
            qLIST.QCOLUMN[7] = createColumn("mvo");
            qLIST.QCOLUMN[8] = createColumn("cashexcess");
            qLIST.QCOLUMN[9] = createColumn("collaterals");
            qLIST.QCOLUMN[10] = createColumn("initmargin");
            qLIST.QCOLUMN[11] = createColumn("maintmargin");
            return qLIST;
        }
	}
}
