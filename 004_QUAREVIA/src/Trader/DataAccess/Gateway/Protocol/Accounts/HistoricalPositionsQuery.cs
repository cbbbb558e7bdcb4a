/*
 * Builds a getpreviousclosepositions list query that asks for ten fixed columns per position,
 * either for a given set of accounts or, with a null account array, for all accounts. The private
 * constructor leaves the static factories as the only way to create the query. CreateDoc rebuilds
 * the list each time it runs, adds a sort on gwacctid, and hands the list to the base class
 * through _rawMessage before the base class builds the document.
 */
using QUAREVIA.Trader.Core.Utility;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.Accounts
{
    public sealed class HistoricalPositionsQuery : C2SQueryMessage
    {                            
        private  readonly int[] _accountIds;

        private HistoricalPositionsQuery(int[] accountIds)
        {
            _accountIds = accountIds;
        }

        public static C2SQueryMessage CreateQueryForAccounts(int[] accountIds)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(accountIds, "accountIds");
            return new HistoricalPositionsQuery(accountIds);
        }

        public static C2SQueryMessage CreateQueryForAllAccounts()
        {
            return new HistoricalPositionsQuery(null);
        }

        /// <summary>
        /// Returns the bare list for one account, without the sort column that CreateDoc adds.
        /// </summary>
        public static QLISTType CreateQueryList(int accountId)
        {
            return getRawMessage(new []{accountId});
        }

        protected override GatewayXmlRoot CreateDoc()
        {
            QLISTType rawMessage = getRawMessage(_accountIds);
            rawMessage.QLISTSORT = new[] { createSortColumn("gwacctid", QSORTCOLTypeDir.A) };

            // _rawMessage must be set before base.CreateDoc runs, because the base class builds
            // the document from it.
            _rawMessage = rawMessage;
            return base.CreateDoc();
        }

        private static QLISTType getRawMessage(int[] accounts)
        {
            // QCOLUMN is sized for exactly ten entries, so adding a column means growing this
            // length and filling the new index.
            QLISTType rawMessage = new QLISTType {qtype = "getpreviousclosepositions", QCOLUMN = new QCOLUMNType[10], QLISTFLT = null};
            rawMessage.AddAccountList(accounts);
            rawMessage.QCOLUMN[0] = createColumn("gwacctid");
            rawMessage.QCOLUMN[1] = createColumn("stmtdate");
            rawMessage.QCOLUMN[2] = createColumn("contract");
            rawMessage.QCOLUMN[3] = createColumn("ctype");
            rawMessage.QCOLUMN[4] = createColumn("currency");
            rawMessage.QCOLUMN[5] = createColumn("qty");
            rawMessage.QCOLUMN[6] = createColumn("side");
            rawMessage.QCOLUMN[7] = createColumn("tradedate");
            rawMessage.QCOLUMN[8] = createColumn("price");
            rawMessage.QCOLUMN[9] = createColumn("dprice");
	        return rawMessage;
        }
    }
}
