using System.Collections;
using System.Collections.Generic;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using System.Threading;
using System.Linq;

namespace QUAREVIA.Trader.Domain.OrderRouting.Account
{
	/// <summary>
	/// Parses responses from queries that return single DList and adds generetate and additional commands to itself per account to order them in separate calls (clients).
	/// </summary>
	internal sealed class AsyncDataListParser
	{
		private const string GW_ACCOUNT_ID_COLUMN_NAME = "gwacctid";

		private readonly IFrameworkLifecycle _frameworkLifecycle;
		private readonly ILogger _logger;
		private readonly string _queryName;
		private readonly DataAvailableForAccountHandler _dataForAccountCallback;
		/// <summary>
		/// Called once after all accounts get their final data.
		/// </summary>
		private readonly System.Action _completedCallback;

		private Thread _executionThread;

		/// <summary>
		/// Value true means no data has yet been sent for that account; the entry is removed once
		/// its final data is sent.
		/// </summary>
		private readonly Dictionary<int, bool> _accountIdResponses = new Dictionary<int, bool>();

		private readonly Queue _responses = Queue.Synchronized(new Queue());
		private readonly AutoResetEvent _exitEvent = new AutoResetEvent(false);
		private readonly AutoResetEvent _newData = new AutoResetEvent(false);
		private readonly object _syncObject = new object();

		/// <summary>
		/// Set by the parsing thread after it closes both events, so Close does not Set a closed
		/// handle.
		/// </summary>
		private volatile bool _closedFromParsingThread;
		private ThreadSafeBoolean _closed;

		/// <summary>
		/// Initializes a new instance of the <see cref="AsyncDataListParser"/> class.
		/// </summary>
		/// <param name="queryName">Name of the query - some supplementary data.</param>
		/// <param name="accountIds">List of account Ids involved in the query.</param>
		/// <param name="dataForAccountCallback">The callback called when data for account is available.</param>
		/// <param name="completedCallback">The callback called when query is complete. No more callbacks will be called after.</param>
		/// <param name="frameworkLifecycle">Object that determines working state of ComponentFramework. Never null.</param>
		/// <param name="logger">Logger. Never null.</param>
		public AsyncDataListParser(string queryName, IEnumerable<int> accountIds,
			DataAvailableForAccountHandler dataForAccountCallback, System.Action completedCallback,
			IFrameworkLifecycle frameworkLifecycle, ILogger logger)
		{
			QUAREVIAUtils.VerifyArgumentNotNull(dataForAccountCallback, "dataForAccountCallback");
			QUAREVIAUtils.VerifyArgumentNotNull(completedCallback, "completedHandler");
			QUAREVIAUtils.VerifyArgumentNotNull(frameworkLifecycle, "frameworkLifecycle");
			QUAREVIAUtils.VerifyArgumentNotNull(logger, "logger");

			_frameworkLifecycle = frameworkLifecycle;
			_logger = logger;
			_queryName = queryName;

			_closed.SetValue(false);

			// Per account storage (RetrieveBalances request, for example)
			foreach (int accountId in accountIds)
			{
				// A duplicate id just overwrites the same entry.
				_accountIdResponses[accountId] = true;
			}
			_dataForAccountCallback = dataForAccountCallback;
			_completedCallback = completedCallback;

			// One dedicated background thread per parser; it ends when the last chunk is processed
			// or the parser is closed.
			_executionThread = new Thread(parsingThread);
			_executionThread.Name = "AsyncDataListParser thread for " + _queryName;
			_executionThread.Priority = ThreadPriority.BelowNormal;
			_executionThread.IsBackground = true;
			_executionThread.Start();
		}

		/// <summary>
		/// Called when server responds to query.
		/// </summary>
		/// <param name="queryResponseMessage">The message contains the item.</param>
		public void OnServerResponse(S2CQueryResponse queryResponseMessage)
		{
			// Responses after Close are dropped.
			if (_closed.GetValue())
			{
				return;
			}

			// If user closed Session.
			if (queryResponseMessage.IsQueryManagerBroken)
			{
				Close();
				return;
			}

			// Queued for the parsing thread; _newData wakes it.
			_responses.Enqueue(queryResponseMessage);
			_newData.Set();
		}

		public void Close()
		{
			// Only the first call to SetValue(true) passes, so the exit signal is sent at most
			// once.
			if (_closed.SetValue(true))
			{
				lock (_syncObject)
				{
					// Make sure that parsing thread will exit its event handling loop
					if (!_closedFromParsingThread)
					{
						_exitEvent.Set();
					}

					_executionThread = null;
				}
			}
		}

		/// <summary>
		/// Returns index of the account id column, or -1 if there is none.
		/// </summary>
		private static int findAccountIdColumnIndex(QCOLUMNType[] columns)
		{
			// An empty or null column array throws, not returns -1.
			QUAREVIAUtils.VerifyArgumentNotNull(columns, "columns");
			QUAREVIAUtils.VerifyArgument(columns.Length > 0, "Columns array is empty");

			for (int columnIndex = 0; columnIndex < columns.Length; ++columnIndex)
				if (columns[columnIndex].name.Equals(GW_ACCOUNT_ID_COLUMN_NAME))
					return columnIndex;
			return -1;
		}

		#region Send results helpers

		/// <summary>
		/// Sends ParseResults to the account.
		/// </summary>
		/// <param name="accountId"> current account id.</param>
		/// <param name="parsedRows"> Parsed rows of <c>DataList</c> maybe null.</param>
		/// <param name="originalDataList">Copy of <see cref="GatewayDataList"/> whithout values. Cannot be null if <paramref name="parsedRows"/> is not null.</param>
		/// <param name="isComplete"> Is last results for current account.</param>
		/// <returns> True if query has terminated by user , false if query is in progress</returns>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031", Justification = "Can't change this since it might cause major errors.")]
		private bool sendDataListToAccount(int accountId,
			System.Collections.Generic.IList<System.Collections.Generic.IList<string>> parsedRows,
			GatewayDataList originalDataList,
			bool isComplete)
		{
			bool isFirst;
			// Accounts not listed for the query, or already completed, are skipped without
			// stopping parsing.
			if (!_accountIdResponses.TryGetValue(accountId, out isFirst))
			{
				return false;
			}

			// Framework can quit working any time here.
			if (!_frameworkLifecycle.IsWorking || _closed.GetValue())
			{
				return true;
			}

			var dataListToPost = originalDataList == null ? null : new ParsedGatewayDataList()
			{
				ListType = originalDataList.ListType,
				Columns = originalDataList.Columns,
				Rows = parsedRows ?? new List<IList<string>>(0)
			};
			// Posted to the synchronization context so handlers run there; isFirst is captured
			// before the map is updated.
			Synchronizer.Context.Post(
				arg => sendDataForAccountSafe(accountId, dataListToPost, isComplete, isFirst),
				null);

			if (isComplete)
			{
				_accountIdResponses.Remove(accountId);
			}
			else
			{
				_accountIdResponses[accountId] = false;
			}

			// Wait for framework response, maybe user decided to stop query.
			// Main thread calls "Close()", then it calls Set on the _exitEvent.
			return _exitEvent.WaitOne(20, true);
		}

		private void queryCompletedSafe()
		{
			if (!_closed.GetValue())
			{
				_completedCallback();
			}
		}

		private void sendDataForAccountSafe(int accountId, ParsedGatewayDataList parsedData, bool isComplete, bool isFirst)
		{
			if (!_closed.GetValue())
			{
				_dataForAccountCallback(accountId, parsedData, isComplete, isFirst);
			}
		}

		#endregion

		#region Parsing thread

		private void parsingThread()
		{
			parsingLoop();
			lock (_syncObject)
			{
				// Done under _syncObject so Close cannot Set an event after it is closed.
				_exitEvent.Close();
				_newData.Close();
				_closedFromParsingThread = true;
			}
		}

		private void parsingLoop()
		{
			var handles = new WaitHandle[] { _exitEvent, _newData };
			// Index 0 is _exitEvent, so a Close signal ends the loop.
			while (WaitHandle.WaitAny(handles) != 0 && _frameworkLifecycle.IsWorking)
			{
				while (_responses.Count > 0 && _frameworkLifecycle.IsWorking)
				{
					// Exit loop if the parser has already been closed.
					if (_closed.GetValue())
					{
						return;
					}

					try
					{
						if (parseResponseChunk(_responses.Dequeue() as S2CQueryResponse))
						{
							return;
						}
					}
					catch (System.Exception ex)
					{
						// A bad chunk is logged and skipped; later chunks are still parsed.
						_logger.Error("Parsing response error", ex);
					}
				}
			}
		}

		private bool parseResponseChunk(S2CQueryResponse queryResponseMessage)
		{
			var dataList = queryResponseMessage.DList;
			if (dataList != null)
			{
				int accountIdColumnIndex = findAccountIdColumnIndex(dataList.Columns);
				if (accountIdColumnIndex < 0)
				{
					throw new System.ApplicationException(string.Format("Wrong response to query {0}. There is no 'gwacctid' column.", _queryName));
				}

				var accountRecords = new List<IList<string>>();

				string currentAccount = null;
				// Rows are assumed grouped by account; when the id changes, the previous account's
				// rows are sent as complete.
				foreach (var dataRecord in dataList.GetData())
				{
					if (_closed.GetValue())
					{
						return true;
					}

					var row = dataRecord.ToList();
					string account = row[accountIdColumnIndex];
					// Ids are compared as strings, so "07" and "7" count as different accounts.
					currentAccount = currentAccount ?? account;
					if (account.Equals(currentAccount))
					{
						accountRecords.Add(row);
						continue;
					}

					// Edge case when account Id is changed
					if (sendDataListToAccount(System.Convert.ToInt32(currentAccount), accountRecords, dataList, true))
					{
						return true;
					}
					accountRecords = new List<IList<string>>();
					currentAccount = account;
					accountRecords.Add(row);
				}

				if (currentAccount != null &&
					sendDataListToAccount(System.Convert.ToInt32(currentAccount), accountRecords, dataList, queryResponseMessage.IsLastChunk()))
				{
					return true;
				}
			}

			// If last dList is processed - send QueryCompleted to clients
			if (queryResponseMessage.IsLastChunk())
			{
				// Accounts that got no rows still get one complete call, with no rows or a null
				// list.
				foreach (var accountId in _accountIdResponses.Keys.ToArray())
				{
					if (sendDataListToAccount(accountId, null, dataList, true))
					{
						return true;
					}
				}

				// Send, not Post, so completion comes after the posted account callbacks; true
				// ends the parsing thread.
				Synchronizer.Context.Send(state => queryCompletedSafe(), null);
				return true;
			}

			return false;
		}

		#endregion

		#region Declarations

		public delegate void DataAvailableForAccountHandler(int accountId, ParsedGatewayDataList parsedData, bool isComplete, bool isFirst);

		#endregion
	}
}
