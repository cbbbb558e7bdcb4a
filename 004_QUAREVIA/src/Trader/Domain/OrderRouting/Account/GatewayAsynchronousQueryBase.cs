using System;
using System.Collections.Generic;
using System.Linq;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;

namespace QUAREVIA.Trader.Domain.OrderRouting.Account
{
	/// <summary>
	/// A gateway query about accounts (balances, fills, positions), run for all accounts or a
	/// list of them, at once or after a delay. The response is split by account id and each
	/// chunk is handed to its account through OnDataReceived on the synchronization context.
	/// </summary>
	internal abstract class GatewayAsynchronousQueryBase
	{
		private readonly IGatewaySession _gatewaySession;
		private readonly string _queryName;
		private readonly IFrameworkLifecycle _frameworkLifecycle;
		private readonly ILogger _logger;
		private readonly SharedTimer<int> _delayTimer;

		/// <summary>
		/// The accounts whose data is awaited, by id; a chunk for any other account is dropped.
		/// </summary>
		private readonly Dictionary<int, IAccountInternal> _requestedAccounts = new Dictionary<int, IAccountInternal>();
		private readonly List<AsyncDataListParser> _parsers = new List<AsyncDataListParser>();

		/// <summary>
		/// Key of the delayed request for several accounts; single accounts use their id.
		/// </summary>
		private const int ALL_ACCOUNTS_DELAY_KEY = int.MinValue;

		protected GatewayAsynchronousQueryBase(IGatewaySession gatewaySession, string queryName, IFrameworkLifecycle frameworkLifecycle, ILogger logger)
		{
			QUAREVIAUtils.VerifyArgumentNotNull(gatewaySession, "gatewaySession");
			QUAREVIAUtils.VerifyArgumentNotNull(frameworkLifecycle, "frameworkLifecycle");
			QUAREVIAUtils.VerifyArgumentNotNull(logger, "logger");

			_gatewaySession = gatewaySession;
			_queryName = queryName;
			_frameworkLifecycle = frameworkLifecycle;
			_logger = logger;
			_delayTimer = new SharedTimer<int>(Synchronizer.Context);
		}

		protected abstract C2SQueryMessage CreateQuery();

		protected abstract C2SQueryMessage CreateQuery(int[] accountIdList);

		protected abstract QLISTType CreateQueryForOneAccount(int account);

		protected abstract void OnDataReceived(IAccountInternal account, ParsedGatewayDataList dListType, bool isComplete, bool isFirst);

		/// <summary>
		/// Asks for the data of the accounts; with forAllAccounts the query names no account.
		/// </summary>
		public void Execute(IEnumerable<IAccountInternal> accounts, bool forAllAccounts)
		{
			var accountList = accounts.ToList();
			if (accountList.Count == 0)
				return;

			foreach (var account in accountList)
				_requestedAccounts[account.AccountId] = account;

			var ids = accountList.Select(account => account.AccountId).ToArray();
			send(forAllAccounts ? CreateQuery() : CreateQuery(ids), ids);
		}

		public void ExecuteDelayed(IEnumerable<IAccountInternal> accounts, bool forAllAccounts, TimeSpan delay)
		{
			var accountList = accounts.ToList();
			_delayTimer.AddCallback(ALL_ACCOUNTS_DELAY_KEY, state => Execute(accountList, forAllAccounts), null, delay);
		}

		public void RequestOneAccountData(IAccountInternal account)
		{
			Execute(new[] { account }, false);
		}

		public void RequestOneAccountDataDelayed(IAccountInternal account, TimeSpan delay)
		{
			_delayTimer.AddCallback(account.AccountId, state => RequestOneAccountData(account), null, delay);
		}

		/// <summary>
		/// Drops a pending or running request for the account; data arriving later is ignored.
		/// </summary>
		public void CancelOneAccountDataRequest(int accountId)
		{
			_delayTimer.Remove(accountId);
			_requestedAccounts.Remove(accountId);
		}

		/// <summary>
		/// Drops every pending and running request.
		/// </summary>
		public void Cancel()
		{
			_delayTimer.Clear();
			_requestedAccounts.Clear();
			foreach (var parser in _parsers)
				parser.Close();
			_parsers.Clear();
		}

		private void send(C2SQueryMessage query, int[] accountIds)
		{
			AsyncDataListParser parser = null;
			parser = new AsyncDataListParser(_queryName, accountIds, processData, () => _parsers.Remove(parser), _frameworkLifecycle, _logger);
			_parsers.Add(parser);
			_gatewaySession.Query(query, parser.OnServerResponse);
		}

		private void processData(int accountId, ParsedGatewayDataList dList, bool isComplete, bool isFirst)
		{
			IAccountInternal account;
			if (!_requestedAccounts.TryGetValue(accountId, out account))
			{
				_logger.Debug(string.Format("{0}: data for account {1}, which is not awaited, ignored", _queryName, accountId));
				return;
			}

			if (isComplete)
				_requestedAccounts.Remove(accountId);

			OnDataReceived(account, dList, isComplete, isFirst);
		}
	}
}
