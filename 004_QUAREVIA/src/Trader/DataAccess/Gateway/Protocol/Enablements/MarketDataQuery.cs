/*
 * Asks the gateway for "getalloweddata" with the instrument and displaypricescale columns and no
 * filter or sort. The query is stored in _rawMessage before base.CreateDoc builds the document
 * from it.
 */
namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements
{
    public sealed class MarketDataQuery : C2SQueryMessage
    {
        protected override GatewayXmlRoot CreateDoc()
        {
            var query = new QLISTType
            {
                qtype = "getalloweddata",
                QCOLUMN = new QCOLUMNType[2],
            };
            query.QCOLUMN[0] = createColumn("instrument");
            query.QCOLUMN[1] = createColumn("displaypricescale");
            query.QLISTFLT = null;
            query.QLISTSORT = null;
            _rawMessage = query;

            return base.CreateDoc();
        }
    }
}
