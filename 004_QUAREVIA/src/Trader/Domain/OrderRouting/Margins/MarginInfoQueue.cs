/*
 * Requests collateral reports from the gateway per account and passes the parsed amounts to the
 * margin data listener. StartDataUpdate marks an account pending and starts a short throttle
 * timer. When that timer fires, the request goes out if fewer commands than the parallel limit are
 * active; otherwise it waits in a FIFO queue, which releases one account each time an active
 * command ends. A failed report, a request timeout or a disconnected session puts the account on a
 * retry timer whose delay triples with each consecutive failure, up to a cap. Stop drops every
 * piece of state held for an account.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Config;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;

namespace QUAREVIA.Trader.Domain.OrderRouting.Margins
{
    internal sealed class MarginInfoQueue
    {
        /// <summary>
        /// Base of the per-failure growth of delays in getTimeoutForAccount.
        /// </summary>
        private const int TIMEOUT_MULTIPLIER = 3;
        private readonly IGatewaySession _gatewaySession;
        private readonly ILogger _logger;
        private readonly int _timeoutMaxValue;
        private readonly IMarginDataListener _marginDataListener;
        private readonly ISharedTimer<int> _sharedTimer;

        /// <summary>
        /// In seconds; the first constructor overwrites this default from configuration.
        /// </summary>
        private readonly double _timeoutValue = 10.0;
        private readonly TimeSpan _initialDelayValue = TimeSpan.FromMilliseconds(500);
        /// <summary>
        /// Accounts with an update asked for but not yet sent. An account can sit here while its
        /// previous command is still in flight, and the report handler then restarts the throttle.
        /// </summary>
        private readonly HashSet<int> _pendingAccounts = new HashSet<int>();
        /// <summary>
        /// Accounts waiting for a free slot once the parallel limit is reached.
        /// </summary>
        private readonly LinkedList<int> _collateralInquiriesQueue = new LinkedList<int>();
        /// <summary>
        /// At most one in-flight command per account. Its count is what gets checked against the
        /// parallel limit.
        /// </summary>
        private readonly Dictionary<int, CollateralsCommand> _activeCollateralsCommands =
            new Dictionary<int, CollateralsCommand>();
        /// <summary>
        /// Consecutive failure count per account, cleared by a successful report or by Stop.
        /// </summary>
        private readonly Dictionary<int, int> _delayCounter = new Dictionary<int, int>();
        /// <summary>
        /// Accounts waiting on a retry timer; StartDataUpdate ignores them until that timer fires.
        /// </summary>
        private readonly HashSet<int> _failedRequests = new HashSet<int>();
        private readonly int _maxParallelRequests = 10;

        public MarginInfoQueue(
            IGatewaySession gatewaySession,
            ILogger logger,
            IMarginDataListener marginDataListener)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(gatewaySession, "gatewaySession");
            QUAREVIAUtils.VerifyArgumentNotNull(logger, "logger");
            QUAREVIAUtils.VerifyArgumentNotNull(marginDataListener, "marginDataListener");

            _gatewaySession = gatewaySession;
            _logger = logger;
            _marginDataListener = marginDataListener;
            // Every timer here uses the account id as its key, so stopTimer for an account targets
            // whichever throttle, timeout or retry timer is registered for it.
            _sharedTimer = new SharedTimer<int>(Synchronizer.Context);
            _timeoutValue = Configuration.CollateralInquiryRequestTimeout;
            _timeoutMaxValue = Configuration.CollateralInquiryMaxRequestTimeout;
            _maxParallelRequests = Configuration.CollateralInquiryParallelRequestCount;
        }

        public MarginInfoQueue(
            IGatewaySession gatewaySession,
            ILogger logger,
            IMarginDataListener marginDataListener,
            int initialDelay,
            int timeout,
            int maxTimeout,
            ISharedTimer<int> timer,
            int maxParallelRequests)
            : this(gatewaySession, logger, marginDataListener)
        {
            // This runs after the configuration-reading constructor, so these arguments replace
            // the configured values and the timer it created.
            _initialDelayValue = TimeSpan.FromMilliseconds(initialDelay);
            // Milliseconds become seconds. The timeout keeps fractions (1500 gives 1.5), while
            // maxTimeout uses integer division (2500 gives 2).
            _timeoutValue = timeout/1000.0;
            _timeoutMaxValue = maxTimeout/1000;
            _sharedTimer = timer;
            _maxParallelRequests = maxParallelRequests;
        }

        public void StartDataUpdate(int accountId)
        {
            // An account that is already pending, waiting to retry or queued will get a request
            // anyway, so repeat calls are ignored.
            if (_pendingAccounts.Contains(accountId) ||
                _failedRequests.Contains(accountId) ||
                _collateralInquiriesQueue.Contains(accountId))
            {
                return;
            }
            _pendingAccounts.Add(accountId);
            // With a command in flight, no timer starts here; the report handler sees the pending
            // entry and starts the throttle at that point.
            if (_activeCollateralsCommands.ContainsKey(accountId))
            {
                return;
            }
            startTimer(accountId, processPendingAccountThrottlingCompleted, _initialDelayValue);
        }

        private void processPendingAccountThrottlingCompleted(int accountId)
        {
            // Remove returns false if Stop or a failure cleared the account during the delay, and
            // then nothing is sent.
            if (_pendingAccounts.Remove(accountId))
            {
                trySendMessage(accountId);
            }
        }

        private void trySendMessage(int accountId)
        {
            if (_activeCollateralsCommands.Count >= _maxParallelRequests)
            {
                _collateralInquiriesQueue.Enqueue(accountId);
                return;
            }
            sendMessage(accountId);
        }

        private void pumpTheQueue()
        {
            // Sends at most one queued account. Every path that removes an active command calls
            // this, so each freed slot releases one waiting account.
            if (_collateralInquiriesQueue.Count > 0 && _activeCollateralsCommands.Count < _maxParallelRequests)
            {
                sendMessage(_collateralInquiriesQueue.Dequeue());
            }
        }

        private void sendMessage(int accountId)
        {
            // A disconnected session counts as a failure, so the account is retried later rather
            // than dropped.
            if (!_gatewaySession.IsConnected)
            {
                addToFailedRequests(accountId, "Session is disconnected.");
                return;
            }
            var collateralsCommand = new CollateralsCommand(accountId, processCollateralCompleteInGwProcessingThread);
            _activeCollateralsCommands.Add(accountId, collateralsCommand);
            // This timeout grows with the failure count, the same way the retry delay does.
            startTimer(accountId, processRequestTimeout, getTimeoutForAccount(accountId));
            _gatewaySession.ExecuteCommand(collateralsCommand);
        }

        private void processCollateralCompleteInGwProcessingThread(
            GatewayCollateralReport gatewayCollateralReport)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(gatewayCollateralReport, "gatewayCollateralReport");
            // The callback arrives on the gateway thread. Posting to Synchronizer.Context keeps
            // every state change on one thread, since these collections are not synchronized.
            Synchronizer.Context.Post(
                delegate(object state)
                    {
                        processCollateralCompleteInUIThread((GatewayCollateralReport) state);
                    },
                gatewayCollateralReport);
        }

        private void processCollateralCompleteInUIThread(
            GatewayCollateralReport gatewayCollateralReport)
        {
            int accountId;
            // A report whose AccountId does not parse is matched to its command by InquiryId. If
            // neither works, it is logged under Int32.MinValue and dropped.
            if (!Int32.TryParse(gatewayCollateralReport.AccountId, out accountId))
            {
                var command = _activeCollateralsCommands.Values.FirstOrDefault(
                    item => item.InquiryId == gatewayCollateralReport.InquiryId);
                if (command == null)
                {
                    logErrormessage(Int32.MinValue, "Broken Collateral Report was received");
                    return;
                }
                accountId = command.AccountId;
            }

            if (_activeCollateralsCommands.ContainsKey(accountId))
            {
                // Stops the request-timeout timer, so processRequestTimeout does not fire for a
                // command that has already been answered.
                stopTimer(accountId);
                _activeCollateralsCommands.Remove(accountId);
            }
            else
            {
                // Reports for cancelled or timed-out commands end up here and are dropped, leaving
                // the account's retry or throttle timer running.
                logErrormessage(accountId, "Collateral report was received for the not-requested account.");
                return;
            }
            // The slot is freed before success is checked, so a failed report still lets the next
            // queued account go out.
            pumpTheQueue();
            if (!gatewayCollateralReport.Success.ToBoolean())
            {
                addToFailedRequests(accountId, gatewayCollateralReport.Message.Text);
                return;
            }
            // The account was asked for again while this request was in flight, so a new throttled
            // request is scheduled.
            if (_pendingAccounts.Contains(accountId))
            {
                startTimer(accountId, processPendingAccountThrottlingCompleted, _initialDelayValue);
            }
            // A success resets the failure count, so the next timeout is back to the base value.
            clearFailedInfo(accountId);
            // Amounts that fail to parse reach the listener as null.
            _marginDataListener.ProcessMarginDataResponse(accountId,
                                                          castToNulableDecimal(gatewayCollateralReport.TotalMargin),
                                                          castToNulableDecimal(
                                                              gatewayCollateralReport.PurchasingPower),
                                                          castToNulableDecimal(
                                                              gatewayCollateralReport
                                                                  .OffsetProfitLoss),
                                                          gatewayCollateralReport.Currency);
        }

        private void processRequestTimeout(int accountId)
        {
            CollateralsCommand collateralsCommand;
            // If no command is active, the report has already arrived or Stop has run, so a late
            // timer does nothing.
            if (!_activeCollateralsCommands.TryGetValue(accountId, out collateralsCommand))
            {
                return;
            }
            collateralsCommand.Cancel();
            _activeCollateralsCommands.Remove(accountId);
            pumpTheQueue();
            addToFailedRequests(accountId, "Margin info throttle timeout was occurred.");
        }

        private void addToFailedRequests(int accountId, string message)
        {
            _failedRequests.Add(accountId);
            _pendingAccounts.Remove(accountId);
            // The delay is computed before updateFailCounter runs, so it uses the previous count.
            // With a 10-second base, successive failures give retry delays of 10, 30 and 90
            // seconds, each capped at the maximum.
            startTimer(accountId, processFailedQueryTick, getTimeoutForAccount(accountId));
            updateFailCounter(accountId);
            logErrormessage(accountId, message);
        }

        private void processFailedQueryTick(int accountId)
        {
            // This goes straight to trySendMessage without the throttle delay, and the account is
            // not put back into pending.
            _failedRequests.Remove(accountId);
            trySendMessage(accountId);
        }

        public void Stop(int accountId)
        {
            // Removes whichever timer is registered under this account: throttle, timeout or
            // retry.
            stopTimer(accountId);
            _failedRequests.Remove(accountId);
            _collateralInquiriesQueue.Remove(accountId);
            _pendingAccounts.Remove(accountId);
            CollateralsCommand collateralsCommand;
            if (_activeCollateralsCommands.TryGetValue(accountId, out collateralsCommand))
            {
                collateralsCommand.Cancel();
                _activeCollateralsCommands.Remove(accountId);
                pumpTheQueue();
            }
            clearFailedInfo(accountId);
        }

        private void clearFailedInfo(int accountId)
        {
            if (_delayCounter.ContainsKey(accountId))
            {
                _delayCounter.Remove(accountId);
            }
        }

        private void updateFailCounter(int accountId)
        {
            if (_delayCounter.ContainsKey(accountId))
            {
                _delayCounter[accountId]++;
            }
            else
            {
                _delayCounter.Add(accountId, 1);
            }
        }

        private TimeSpan getTimeoutForAccount(int accountId)
        {
            int fails;
            if (_delayCounter.TryGetValue(accountId, out fails))
            {
                // Example: a base of 10, a maximum of 60 and 2 failures give min(60, 10·3²) = 60
                // seconds.
                return TimeSpan.FromSeconds(Math.Min(
                    _timeoutMaxValue,
                    _timeoutValue*Math.Pow(TIMEOUT_MULTIPLIER, fails)));
            }
            return TimeSpan.FromSeconds(_timeoutValue);
        }

        private void logErrormessage(int accountId, string message)
        {
            _logger.Error(String.Format(
                "{0}: Account Id: {1}, Message: {2}", typeof (MarginInfoQueue).Name, accountId, message));
        }

        private void startTimer(int accountId, Action<int> callback, TimeSpan timeout)
        {
            _sharedTimer.AddCallback(
                accountId,
                delegate(object state) { callback((int) state); },
                accountId,
                timeout);
        }

        private void stopTimer(int accountId)
        {
            _sharedTimer.Remove(accountId);
        }

        private static decimal? castToNulableDecimal(string value)
        {
            decimal decimalValue;
            // The currency style with invariant culture accepts thousands separators and
            // parentheses, so "(1,200.50)" gives -1200.50. Null or unparsable text gives null.
            if (!Decimal.TryParse(value, NumberStyles.Currency, CultureInfo.InvariantCulture, out decimalValue))
            {
                return null;
            }
            return decimalValue;
        }
    }
}
