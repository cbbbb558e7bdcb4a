namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements
{
    /// <summary>
    /// Sends the request that will ask server for the list of the functions enabled for the trading application.
    /// </summary>
    public sealed class TraderFeatureEnablements : C2SQueryMessage
    {
        protected override GatewayXmlRoot CreateDoc()
        {
            var query = new QLISTType
            {
                qtype = "traderfeatureenablements",
                QCOLUMN = new QCOLUMNType[1],
            };
            // Only the enablement id column is requested, with no filter and no sort.
            query.QCOLUMN[0] = createColumn("enablementid");
            query.QLISTFLT = null;
            query.QLISTSORT = null;
            _rawMessage = query;

            return base.CreateDoc();
        }
    }
}
