/*
 * Builds a getcurrentcurrencyrates list query that asks for the currency, rate, master currency
 * and FCM id columns, filtered to rows whose fcmid equals any of the given ids.
 */
using System.Collections.Generic;
using System.Linq;
using QUAREVIA.Trader.Core.Utility;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
    /// <summary>
    /// Class to make a request to getcurrentcurrencyrates for the current rates of a currency.
    /// </summary>
    public class CurrencyQuery : C2SQueryMessage
    {
        #region Fields

        private readonly int[] _fcmIds;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new CurrencyQuery.
        /// </summary>
        /// <param name="fcmIds">Required. A list of the FCMIDs we want currency data from.</param>
        public CurrencyQuery(IEnumerable<int> fcmIds)
        {
            // ToArray takes a snapshot, so later changes to the caller's collection do not alter
            // the query; a null argument throws ArgumentNullException here.
            _fcmIds = fcmIds.ToArray();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the fcm ids.
        /// </summary>
        /// <value>The fcm ids.</value>
        public int[] FCMIDs
        {
            get
            {
                return _fcmIds;
            }
        }

        #endregion

        #region C2SQueryMessage overrides

        protected override GatewayXmlRoot CreateDoc()
        {
            QLISTType rawMessage = new QLISTType();

            rawMessage.qtype = "getcurrentcurrencyrates";
            rawMessage.QCOLUMN = new QCOLUMNType[4];

            rawMessage.QCOLUMN[0] = createColumn("currency");
            rawMessage.QCOLUMN[1] = createColumn("rate");
            rawMessage.QCOLUMN[2] = createColumn("mastercurrency");
            rawMessage.QCOLUMN[3] = createColumn("fcmid");

            rawMessage.QLISTFLT = new QLISTFLTType();
            rawMessage.QLISTFLT.QFLTEXPR = new QFLTEXPRType();

            QFLTNODEType orNode = new QFLTNODEType();
            orNode.nodeop = QFLTNODETypeNodeop.or;
            // There is one OR branch per id. For example, ids {3, 7} give or(fcmid eq "3", fcmid
            // eq "7"), and an empty id list gives an OR node with no branches.
            orNode.QFLTEXPR = new QFLTEXPRType[_fcmIds.Length];
            rawMessage.QLISTFLT.QFLTEXPR.Item = orNode;

            for (int i = 0; i < _fcmIds.Length; i++)
            {
                QFLTLEAFType leafNode = new QFLTLEAFType();
                orNode.QFLTEXPR[i] = new QFLTEXPRType();
                orNode.QFLTEXPR[i].Item = leafNode;

                leafNode.colname = ("fcmid");
                leafNode.leafop = QFLTLEAFTypeLeafop.eq;
                leafNode.value = _fcmIds[i].ToString();
            }

            rawMessage.QLISTSORT = null;
            // The list is stored in the inherited _rawMessage field before the base CreateDoc
            // runs. FCMIDs exposes this same array, so changing its elements before this call
            // changes the filter.
            _rawMessage = rawMessage;

            return base.CreateDoc();
        }

        #endregion
    }
}
