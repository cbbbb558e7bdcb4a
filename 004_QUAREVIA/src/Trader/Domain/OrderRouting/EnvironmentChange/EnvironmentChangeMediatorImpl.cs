/*
 * Collects environment-change events from the gateway session and passes them to every
 * IEnvironmentChangeProcessor resolved from the container. Start builds the processor list and
 * subscribes to the session only when at least one processor exists, and Stop relies on that list.
 * Position, balance and statement events are merged per account into a bitmask and handed over as
 * one batch when a shared timer fires. statement_event_ex chunks are held by message id until the
 * last one arrives, while currency and authorization events are forwarded at once. A re-login
 * clears both buffers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using Microsoft.Practices.Unity;

namespace QUAREVIA.Trader.Domain.OrderRouting.EnvironmentChange
{
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1812", Justification = "Instantiated by Unity Container")]
	internal sealed class EnvironmentChangeMediatorImpl : IEnvironmentChangeMediator
	{
		private const int DEFAULT_AGGREGATE_TIMEOUT_VALUE = 30 * 1000;  // 30 seconds

		/// <summary>
		/// Key for this instance's single entry in the shared timer, so AddCallback and Remove
		/// touch only this mediator's callback.
		/// </summary>
		private readonly Guid _sharedTimerKey = Guid.NewGuid();

		private readonly IGatewaySession _gatewaySession;
		private readonly ILogger _logger;
		private readonly SharedTimer<Guid> _sharedTimer;

		/// <summary>
		/// Pending changes per account id; the SortedList keeps ids in ascending order, and each
		/// value is the OR of all masks received since the current batch began.
		/// </summary>
		private readonly IDictionary<int, EnvironmentChangeMask> _pendingChanges = new SortedList<int, EnvironmentChangeMask>();
		/// <summary>
		/// Partial statement_event_ex messages grouped by MessageId until the chunk marked
		/// IsLastChunk arrives.
		/// </summary>
		private readonly IDictionary<string, List<EnvironmentChangeMessage>> _statementChunks = new Dictionary<string, List<EnvironmentChangeMessage>>();
		private List<IEnvironmentChangeProcessor> _processors;

		[Microsoft.Practices.Unity.InjectionConstructor]
		public EnvironmentChangeMediatorImpl([Microsoft.Practices.Unity.Dependency("GatewaySession")] IGatewaySession gatewaySession,
			[Microsoft.Practices.Unity.Dependency("Logger")] ILogger logger)
		{
			QUAREVIAUtils.VerifyArgumentNotNull(gatewaySession, "gatewaySession");
			QUAREVIAUtils.VerifyArgumentNotNull(logger, "logger");

			_gatewaySession = gatewaySession;
			_logger = logger;

			// Hands the constructing thread's SynchronizationContext, if any, to the timer.
			_sharedTimer = new SharedTimer<Guid>(SynchronizationContext.Current);

			AggregateTimeout = DEFAULT_AGGREGATE_TIMEOUT_VALUE;
		}

		/// <summary>
		/// Batch window in milliseconds; it is read only when a batch starts, so a change takes
		/// effect from the next batch.
		/// </summary>
		public int AggregateTimeout { get; set; }

		public void Start()
		{
			_processors = ComponentManager.Container
				.ResolveAll<IEnvironmentChangeProcessor>().ToList();

			// Subscribes only when processors exist; with none, no events are received or
			// buffered.
			if (_processors.Count > 0)
			{
				// Drops any batch or chunks left over from an earlier Start/Stop cycle.
				cancelActiveCommandAndClearPendingQueue();

				_gatewaySession.EnvironmentEventReceived += processEnvironmentChangeMessage;
				// A re-login discards pending batches and partial statements.
				_gatewaySession.ReLoginStarted += cancelActiveCommandAndClearPendingQueue;
			}
		}

		public void Stop()
		{
			if (_processors.Count > 0)
			{
				_gatewaySession.ReLoginStarted -= cancelActiveCommandAndClearPendingQueue;
				_gatewaySession.EnvironmentEventReceived -= processEnvironmentChangeMessage;

				cancelActiveCommandAndClearPendingQueue();
			}

			_processors = null;
		}

		private void processEnvironmentChangeMessage(EnvironmentChangeMessage message)
		{
			switch (message.EnvChangeType)
			{
				// Plain STATEMENT_EVENT is dropped; statement data is taken from
				// STATEMENT_EVENT_EX.
				case DataAccess.Gateway.Protocol.EventArgs.EnvironmentChangeType.STATEMENT_EVENT:
					break;  // Ignore
				case DataAccess.Gateway.Protocol.EventArgs.EnvironmentChangeType.STATEMENT_EVENT_EX:
					onStatementEventEx(message);
					break;
				case DataAccess.Gateway.Protocol.EventArgs.EnvironmentChangeType.CURRENT_DAY_CURRENCY:
					onCurrentDayCurrency(message);
					break;
				case DataAccess.Gateway.Protocol.EventArgs.EnvironmentChangeType.CURRENT_DAY_STATEMENT:
				case DataAccess.Gateway.Protocol.EventArgs.EnvironmentChangeType.CURRENT_DAY_POSITION:
				case DataAccess.Gateway.Protocol.EventArgs.EnvironmentChangeType.CURRENT_DAY_BALANCE:
					onAggregatedEvent(message);
					break;
				case DataAccess.Gateway.Protocol.EventArgs.EnvironmentChangeType.ACCOUNT_AUTHORIZATION:
					onAccountAuthorization(message);
					break;
				default:
					_logger.Warn(string.Format("ECMediator. Unsupported environment change type. Type={0}, ID={1}",
						message.EnvChangeType, message.MessageId));
					break;
			}
		}

		private void onAggregatedEvent(EnvironmentChangeMessage message)
		{
			// Only the three CURRENT_DAY aggregated types reach this method, so the mask is always
			// Position, Balance or Statement.
			var changeMask = getEnvironmentChangeMask(message.EnvChangeType);
			var ids = message.AccountIds.ToList();
			if (ids.Count == 0)
			{
				_logger.Info(string.Format("ECMediator. Unknown environment change Account Id. Type={0}, ID={1}",
					message.EnvChangeType, message.MessageId));
				return;
			}

			lock (_pendingChanges)
			{
				// The timer is armed only by the first change of a batch, so the batch is flushed
				// AggregateTimeout after its first event, and later events join it.
				if (_pendingChanges.Count == 0)
				{
					_sharedTimer.AddCallback(_sharedTimerKey, processTimerCallback, null,
						TimeSpan.FromMilliseconds(AggregateTimeout));
				}

				foreach (var accountId in ids)
				{
					EnvironmentChangeMask currentMask;
					_pendingChanges.TryGetValue(accountId, out currentMask);
					// For a new account TryGetValue leaves the enum default. Example: account 7
					// gets BALANCE then POSITION in one window, and the entry becomes Balance |
					// Position.
					_pendingChanges[accountId] = currentMask | changeMask;
				}
			}
		}

		private void onStatementEventEx(EnvironmentChangeMessage message)
		{
			List<EnvironmentChangeMessage> chunks;
			if (!_statementChunks.TryGetValue(message.MessageId, out chunks))
			{
				chunks = new List<EnvironmentChangeMessage>();
				_statementChunks.Add(message.MessageId, chunks);
			}
			chunks.Add(message);

			if (!message.IsLastChunk)
			{
				return;
			}
			// The entry is removed before parsing, so a parse failure does not leave stale chunks.
			_statementChunks.Remove(message.MessageId);

			StatementExData statementData;
			HashSet<string /*gworderid*/> orders;

			try
			{
				// Account, dates and state come from the first chunk only. Orders from every chunk
				// go into one set, so an order id repeated across chunks counts once.
				statementData = getStatementDataFrom(chunks[0]);
				orders = new HashSet<string>();
				foreach (var chunk in chunks)
				{
					parseOrdersFrom(chunk, orders);
				}
			}
			catch (InvalidDataException ex)
			{
				// A missing list or column drops the whole statement, and no processor is called
				// for it.
				_logger.Error(string.Format("Error while parsing 'statement_event_ex' message. MessageId={0}, Error: {1}",
					message.MessageId, ex.Message));
				return;
			}

			foreach (var processor in _processors)
			{
				processor.ProcessStatementEvent(statementData, orders);
			}
		}

		private void onCurrentDayCurrency(EnvironmentChangeMessage message)
		{
			// The currency id is the first field of the first record in the first additional data
			// list, parsed with invariant culture.
			var additionalData = message.AdditionalData[0];

			IEnumerable<string> dataRecord = additionalData.GetData().First();
			int currencyId = int.Parse(dataRecord.First(), CultureInfo.InvariantCulture);

			foreach (var processor in _processors)
			{
				processor.ProcessCurrentDayCurrencyEvent(currencyId);
			}
		}

		private void onAccountAuthorization(EnvironmentChangeMessage message)
		{
			var additionalData = message.AdditionalData[0];

			var changeData = new AccountAuthorizationData(message.Accounts, additionalData);

			foreach (var processor in _processors)
			{
				processor.ProcessAccountAuthorization(changeData);
			}
		}

		private void parseOrdersFrom(EnvironmentChangeMessage message, HashSet<string> orders)
		{
			const string list_type = "orders";
			// The list type is matched ignoring case, but column names are matched exactly.
			var dList = message.AdditionalData.FirstOrDefault(list =>
				string.Compare(list.ListType, list_type, StringComparison.OrdinalIgnoreCase) == 0);
			if (dList == null)
			{
				throw new InvalidDataException("Message does not contain \"orders\" data list.");
			}

			int gwOrderIdIndex = -1;
			int index = 0;
			foreach (var column in dList.Columns)
			{
				if (column.name == "gworderid")
				{
					gwOrderIdIndex = index;
					break;
				}
				index++;
			}
			if (gwOrderIdIndex < 0)
			{
				throw new InvalidDataException("DList is missing one or more expected columns.");
			}

			foreach (var row in dList.GetData())
			{
				var items = row.ToArray();
				orders.Add(items[gwOrderIdIndex]);
			}
		}

		private static StatementExData getStatementDataFrom(EnvironmentChangeMessage message)
		{
			const string list_type = "date";

			var dList = message.AdditionalData.FirstOrDefault(list =>
				string.Compare(list.ListType, list_type, StringComparison.OrdinalIgnoreCase) == 0);
			if (dList == null)
			{
				throw new InvalidDataException("EnvironmentChangeMessage does not contain \"date\" data list.");
			}

			// Only the first row of the "date" list is read.
			var row = dList.GetData().First().ToArray();

			int accountIdIndex = -1;
			int dateIndex = -1;
			int timestampIndex = -1;
			int reconcilFlagIndex = -1;
			int cutoffTimestampIndex = -1;
			int index = 0;
			foreach (var column in dList.Columns)
			{
				switch (column.name)
				{
					case "gwacctid":
						accountIdIndex = index;
						break;
					case "date":
						dateIndex = index;
						break;
					case "timestamp":
						timestampIndex = index;
						break;
					case "reconflag":
						reconcilFlagIndex = index;
						break;
					case "cutofftimestamp":
						cutoffTimestampIndex = index;
						break;
				}
				index++;
			}
			// All five columns are required; a missing one throws InvalidDataException, which
			// onStatementEventEx catches.
			if (accountIdIndex < 0 || dateIndex < 0 || timestampIndex < 0 ||
				reconcilFlagIndex < 0 || cutoffTimestampIndex < 0)
			{
				throw new InvalidDataException("DList is missing one or more expected columns.");
			}

			var statementData = new StatementExData
			{
				AccountId = int.Parse(row[accountIdIndex], CultureInfo.InvariantCulture),
				StatementDate = row[dateIndex].ToGatewayDateTime(),
				Timestamp = row[timestampIndex].ToGatewayDateTime(),
				State = byte.Parse(row[reconcilFlagIndex], CultureInfo.InvariantCulture),
				CutoffTimestamp = row[cutoffTimestampIndex].ToGatewayDateTime()
			};

			return statementData;
		}

		private static EnvironmentChangeMask getEnvironmentChangeMask(DataAccess.Gateway.Protocol.EventArgs.EnvironmentChangeType type)
		{
			switch (type)
			{
				case DataAccess.Gateway.Protocol.EventArgs.EnvironmentChangeType.CURRENT_DAY_POSITION:
					return EnvironmentChangeMask.Position;
				case DataAccess.Gateway.Protocol.EventArgs.EnvironmentChangeType.CURRENT_DAY_BALANCE:
					return EnvironmentChangeMask.Balance;
				case DataAccess.Gateway.Protocol.EventArgs.EnvironmentChangeType.CURRENT_DAY_STATEMENT:
					return EnvironmentChangeMask.Statement;
				default:
					return EnvironmentChangeMask.None;
			}
		}

		private void cancelActiveCommandAndClearPendingQueue()
		{
			lock (_pendingChanges)
			{
				// Runs under the same lock as onAggregatedEvent, so a batch that is being
				// collected cannot be half-cleared.
				_sharedTimer.Remove(_sharedTimerKey);

				_pendingChanges.Clear();
				_statementChunks.Clear();
			}
		}

		private void processTimerCallback(object state)
		{
			Dictionary<EnvironmentChangeMask, List<int>> groupedPendingChanges;
			lock (_pendingChanges)
			{
				// The batch may already have been cleared, for example by a re-login, before the
				// timer fires.
				if (_pendingChanges.Count == 0)
				{
					return;
				}

				// Make grouped dictionary.
				// 'Key' is EnvironmentChangeMask
				// 'Value' is list of Account Ids
				groupedPendingChanges = _pendingChanges
					.GroupBy(pair => pair.Value)
					.ToDictionary(item => item.Key, item => item.Select(pair => pair.Key).ToList());

				// Clearing inside the lock means the next event starts a new batch and re-arms the
				// timer.
				_pendingChanges.Clear();
			}

			// Processors run outside the lock, so new events can be buffered meanwhile. Each
			// processor gets one call per distinct mask.
			foreach (var byType in groupedPendingChanges)
			{
				foreach (var processor in _processors)
				{
					processor.ProcessAggregatedEnvironmentChangeEvent(byType.Key, byType.Value);
				}
			}
		}
	}
}
