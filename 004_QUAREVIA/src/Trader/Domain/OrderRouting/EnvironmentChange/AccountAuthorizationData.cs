using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;

namespace QUAREVIA.Trader.Domain.OrderRouting.EnvironmentChange
{
	/// <summary>
	/// Accounts of an account_authorization environment change, split into those the trader was
	/// given and those taken away. The additional data list has one row per account: its
	/// gateway id (gwacctid) and whether it is now authorized (authorized, 1 or 0); an account
	/// without a row counts as authorized.
	/// </summary>
	public sealed class AccountAuthorizationData
	{
		private const string ACCOUNT_ID_COLUMN = "gwacctid";
		private const string AUTHORIZED_COLUMN = "authorized";

		public AccountAuthorizationData(IEnumerable<AccountData> accounts, GatewayDataList additionalData)
		{
			AuthorizedAcccounts = new List<AccountData>();
			RemovedAcccounts = new List<AccountData>();

			var removedIds = getRemovedAccountIds(additionalData);
			foreach (var account in accounts ?? Enumerable.Empty<AccountData>())
			{
				if (removedIds.Contains(account.AccountID))
					RemovedAcccounts.Add(account);
				else
					AuthorizedAcccounts.Add(account);
			}
		}

		public List<AccountData> AuthorizedAcccounts { get; private set; }

		public List<AccountData> RemovedAcccounts { get; private set; }

		private static HashSet<int> getRemovedAccountIds(GatewayDataList list)
		{
			var result = new HashSet<int>();
			if (list == null)
				return result;

			int accountIdIndex = -1;
			int authorizedIndex = -1;
			int index = 0;
			foreach (var column in list.Columns)
			{
				if (column.name == ACCOUNT_ID_COLUMN)
					accountIdIndex = index;
				else if (column.name == AUTHORIZED_COLUMN)
					authorizedIndex = index;
				index++;
			}
			if (accountIdIndex < 0 || authorizedIndex < 0)
				return result;

			foreach (var row in list.GetData())
			{
				var items = row.ToArray();
				string authorized = items[authorizedIndex];
				if (authorized == "0" || string.Equals(authorized, "false", StringComparison.OrdinalIgnoreCase))
					result.Add(int.Parse(items[accountIdIndex], CultureInfo.InvariantCulture));
			}
			return result;
		}
	}
}
