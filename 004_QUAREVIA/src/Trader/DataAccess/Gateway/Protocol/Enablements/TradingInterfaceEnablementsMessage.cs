/*
 * Builds a gateway query listing trading interface element ids for a set of FCM ids; two columns
 * are requested, and the filter is an OR of one equality test per id.
 */
using System;
using System.Globalization;
using QUAREVIA.Trader.Core.Utility;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements
{
	public sealed class TradingInterfaceEnablementsMessage : C2SQueryMessage
	{
		private readonly int[] _fcmIds;

		/// <summary>
		/// Null or empty input throws. The array is kept by reference, so later changes to it show
		/// up when the document is built.
		/// </summary>
		public TradingInterfaceEnablementsMessage(int[] fcmIds)
		{
			if (fcmIds.IsNullOrEmpty())
			{
				throw new ArgumentException("There should be at least one FCM ID in the array.", "fcmIds");
			}

			_fcmIds = fcmIds;
		}

		protected override GatewayXmlRoot CreateDoc()
		{
			QLISTType qList = new QLISTType();
			qList.qtype = Constants.RequestName;
			qList.ACCTID = null;

			qList.QCOLUMN = new QCOLUMNType[2];
			qList.QCOLUMN[0] = createColumn(Constants.ColumnNames.FcmId);
			qList.QCOLUMN[1] = createColumn(Constants.ColumnNames.TradingInterfaceElementID);

			qList.QLISTFLT = new QLISTFLTType();
			qList.QLISTFLT.QFLTEXPR = new QFLTEXPRType();
			QFLTNODEType node = new QFLTNODEType();
			node.nodeop = QFLTNODETypeNodeop.OR;
			QFLTEXPRType[] expressions = new QFLTEXPRType[_fcmIds.Length];

			// Ids are written with the invariant culture, so ids 12 and 40 give the filter FcmId =
			// 12 OR FcmId = 40.
			for (int i = 0; i < _fcmIds.Length; i++)
			{
				expressions[i] = createExpressionWithLeaf(Constants.ColumnNames.FcmId,
					_fcmIds[i].ToString(CultureInfo.InvariantCulture),
					QFLTLEAFTypeLeafop.EQ);
			}
			node.QFLTEXPR = expressions;
			qList.QLISTFLT.QFLTEXPR.Item = node;
			qList.QLISTSORT = null;
			_rawMessage = qList;
			return base.CreateDoc();
		}
	}
}
