/*
 * Builds the "allowedinstruments" query with the acctid, instrument and displaypricescale columns.
 * Sent as a message through CreateDoc, it carries no account, while GetQueryForAccount returns the
 * same bare query limited to one account and not wrapped in a document.
 */
using System.Globalization;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements
{
    public sealed class AccountInstrumentsQuery : C2SQueryMessage
    {
        protected override GatewayXmlRoot CreateDoc()
        {
            _rawMessage = getRawMessage(null);
            return base.CreateDoc();
        }

        public static QLISTType GetQueryForAccount(int accountId)
        {
            // The id is formatted with the invariant culture so the number has no culture-specific
            // characters.
            return getRawMessage(new GatewayAccountId[] { new GatewayAccountId { Value = accountId.ToString(CultureInfo.InvariantCulture) } });
        }

        private static QLISTType getRawMessage(GatewayAccountId[] accounts)
        {
            var query = new QLISTType
            {
                qtype = "allowedinstruments",
                QCOLUMN = new QCOLUMNType[3],
                ACCTID = accounts,
                QLISTFLT = null,
                QLISTSORT = null,
            };
            query.QCOLUMN[0] = createColumn("acctid");
            query.QCOLUMN[1] = createColumn("instrument");
            query.QCOLUMN[2] = createColumn("displaypricescale");
            return query;
        }
    }
}
