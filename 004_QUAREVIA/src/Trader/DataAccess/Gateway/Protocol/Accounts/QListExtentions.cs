/*
 * Fills a QLIST's ACCTID array from integer account ids, each formatted with the invariant
 * culture.
 */
using System.Globalization;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.Accounts
{
	internal static class QListExtentions
	{
		public static void AddAccountList(this QLISTType qlist, int[] accountIds)
		{
			// Null or empty input sets ACCTID to null instead of an empty array.
			if(accountIds == null ||
			   accountIds.Length == 0)
			{
				qlist.ACCTID = null;
				return;
			}

			qlist.ACCTID = new GatewayAccountId[accountIds.Length];
			for (int i = 0; i < accountIds.Length; ++i)
			{
				qlist.ACCTID[i] = new GatewayAccountId { Value = accountIds[i].ToString(CultureInfo.InvariantCulture) };
			}
		}
	}
}
