/*
 * Builds the "orderenablements" query, which asks for the fcmid, instrument and enablement
 * columns. An instance, sent through CreateDoc, filters on any of the FCMs given to its
 * constructor. The static GetQueryForFcm returns a bare query filtered to a single numeric FCM id.
 * Both start from a fresh query from getRawMessage and then set only the filter.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using QUAREVIA.Trader.Core.Utility;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements
{
    /// <summary>
    /// The query to ask server for allowed trading operation for specified market, account, fcm
    /// </summary>
    public sealed class OrderEnablementsQuery : C2SQueryMessage
    {
        private readonly string[] _fcms;

        public OrderEnablementsQuery(string[] fcms)
        {
            // A null or empty FCM array is rejected here, so CreateDoc always has at least one
            // filter term.
            QUAREVIAUtils.Verify(!EnumerableUtility.IsNullOrEmpty(fcms), "fcms");
            _fcms = fcms;
        }

        /// <summary>
        /// Gets the collection of FCMs. Never null
        /// </summary>
        public string[] FCMs
        {
            get { return _fcms; }
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Pre-existing, covered by unittests")]
        protected override GatewayXmlRoot CreateDoc()
        {
            var dataRequest = getRawMessage();

            // One equality leaf per FCM, joined under a single OR node; for fcms {"1","2"} the
            // filter reads fcmid = 1 OR fcmid = 2.
            var fcmExpressions = _fcms.Select(fcm => createExpressionWithLeaf("fcmid", fcm, QFLTLEAFTypeLeafop.EQ)).ToArray();

            dataRequest.QLISTFLT = new QLISTFLTType { QFLTEXPR = new QFLTEXPRType { Item = new QFLTNODEType { nodeop = QFLTNODETypeNodeop.OR, QFLTEXPR = fcmExpressions } } };
            _rawMessage = dataRequest;

            return base.CreateDoc();
        }

        public static QLISTType GetQueryForFcm(int fcmId)
        {
            var dataRequest = getRawMessage();
            // Here the filter is a single leaf with no OR node, and the id is formatted with the
            // invariant culture.
            dataRequest.QLISTFLT = new QLISTFLTType { QFLTEXPR = new QFLTEXPRType { Item = createLeaf("fcmid", fcmId.ToString(CultureInfo.InvariantCulture), QFLTLEAFTypeLeafop.EQ) } };
            return dataRequest;
        }

        /// <summary>
        /// Returns a new query object on every call, so a filter set by one caller does not carry
        /// over to another.
        /// </summary>
        private static QLISTType getRawMessage()
        {
            var q = new QLISTType
            {
                qtype = "orderenablements",
                ACCTID = null,
                QLISTSORT = null,
                QCOLUMN = new QCOLUMNType[3],
            };
            q.QCOLUMN[0] = createColumn("fcmid");
            q.QCOLUMN[1] = createColumn("instrument");
            q.QCOLUMN[2] = createColumn("enablement");
            return q;
        }
    }
}
