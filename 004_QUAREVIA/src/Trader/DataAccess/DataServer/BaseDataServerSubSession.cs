/*
 * Sends binary requests to the data server through the session's channel and passes decoded
 * replies on to subscribers. A request that waits for responses is first registered in
 * PendingCalls under "ClientRequest" plus its token. Replies whose token is pending are passed on,
 * and a finalizing reply removes the entry. An entry left past the configured timeout is reported
 * through DataServerMessageReceived as a ClientRequestTimeoutException. Incoming payloads go to
 * the derived ProcessMessageInternal, and the reply events are posted to Synchronizer.Context only
 * while the framework lifecycle is working.
 */
namespace QUAREVIA.Trader.DataAccess.DataServer
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using QUAREVIA.Trader.Core.ComponentFramework;
    using QUAREVIA.Trader.Core.Utility;
    using QUAREVIA.Trader.DataAccess.AuthServiceWebReference;
    using QUAREVIA.Trader.DataAccess.DataServer.Protocol;
    using QUAREVIA.Trader.DataAccess.Network;
    using QUAREVIA.Trader.DataAccess.Network.Unicaster.FailoverStrategy;
    using QUAREVIA.Trader.DataAccess.SessionManager.Session;

    /// <summary>
    /// Base for data server sessions: the derived class only decodes payload bytes, while this
    /// class keeps request bookkeeping, events and failover strategy selection.
    /// </summary>
    abstract class BaseDataServerSubSession : BaseLogicalSession
    {
        /// <summary>
        /// The configured timeout is truncated to whole seconds, so 30.9 seconds becomes 30.
        /// </summary>
        private static readonly Int32 REQUEST_TIMEOUT_SECONDS = (Int32)QUAREVIA.Trader.Core.Config.Configuration.DataServerRequestsTimeout.TotalSeconds;

        private EventHandler _connectionQualityUpdated;
        /// <summary>
        /// Raised both for real replies and for request timeouts, which come through with an
        /// exception and no data.
        /// </summary>
        private EventHandler<ClientResponseEventArgs<IDataServerData[]>> _dataServerMessageReceived;
        private EventHandler<ClientResponseEventArgs<LinkedList<Object>>> _secBufMessageReceived;
        private EventHandler<BalancingRequiredEventArgs> _reconfigurationRequired;

        /// <summary>
        /// Reports the failure both to the session and to the global exception processor, passing
        /// along the raw payload bytes that could not be processed.
        /// </summary>
        private void reportProcessingError(Exception ex, PayloadBase payload)
        {
            ReportProcessingError(ex);
            ExceptionProcessor.Instance.ExceptionOccurred(ex, payload.Data);
        }
        /// <summary>
        /// Runs when a pending request times out and raises DataServerMessageReceived carrying the
        /// timeout exception and the original request data, posted to the synchronization context
        /// current on the calling thread.
        /// </summary>
        private void requestTimeoutHandler(object sender, ClientResponseEventArgs args)
        {
            var handler = _dataServerMessageReceived;
            if (handler != null)
            {
                var context = SynchronizationContext.Current;
                context.Post(state => handler(this, new ClientResponseEventArgs<IDataServerData[]>(args.Exception, args.RequestData)), null);
            }
        }

        /// <summary>
        /// Static, so every sub-session draws from one counter and the request ids in PendingCalls
        /// stay distinct across instances.
        /// </summary>
        private static Int32 _lastToken;

        /// <summary>The token of a new request: a serial number, so that the responses to each request are told apart.</summary>
        internal static UInt32 NextToken()
        {
            // The first token is 1. Interlocked.Increment wraps at Int32.MaxValue, and the cast
            // keeps numbering on in the upper UInt32 range, so the token after 2147483647 is
            // 2147483648.
            return (UInt32)Interlocked.Increment(ref _lastToken);
        }

        /// <summary>
        /// Token 5 gives "ClientRequest5"; the same id is used to add, look up and remove the
        /// pending entry.
        /// </summary>
        private static String composeRequestId(UInt32 token)
        {
            return "ClientRequest" + token;
        }

        /// <summary>
        /// Decodes one payload; any exception it throws is caught and reported by ProcessMessage.
        /// </summary>
        protected abstract void ProcessMessageInternal(Byte[] data);

        protected BaseDataServerSubSession(String systemNameResourceId)
            : base(systemNameResourceId)
        {
            SetPortFromConfig();
        }

        internal event EventHandler ConnectionQualityUpdated
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _connectionQualityUpdated += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _connectionQualityUpdated -= value;
            }
        }

        internal event EventHandler<ClientResponseEventArgs<IDataServerData[]>> DataServerMessageReceived
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _dataServerMessageReceived += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _dataServerMessageReceived -= value;
            }
        }

        internal event EventHandler<ClientResponseEventArgs<LinkedList<Object>>> SecBufMessageReceived
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _secBufMessageReceived += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _secBufMessageReceived -= value;
            }
        }

        /// <summary>
        /// Returns the token carried in the request data whether or not the send succeeded, so
        /// callers can match later replies or a timeout to it.
        /// </summary>
        internal UInt32 SendRequest(IDataServerRequestData dataServerRequestData, Byte[] binaryRequestData, Boolean waitForResponses)
        {
            if (waitForResponses)
            {
                // Registered before sending, so a reply that arrives at once still finds its
                // pending entry and is not filtered out.
                addPendingRequest(dataServerRequestData);
            }
            Boolean isSent = SendToChannel(PayloadDataType.LegacyPacket, binaryRequestData);
            if (!isSent)
            {
                if (waitForResponses)
                {
                    // A request that never left has its entry removed, so no timeout is reported
                    // for it.
                    CancelPendingRequest(dataServerRequestData.Token);
                }
            }

            // The debug line is skipped only for a token of zero that was sent successfully.
            Boolean isFailure = dataServerRequestData.Token == 0 && isSent;
            if (!isFailure && ComponentHome<QUAREVIA.Trader.Core.Logger.ILogger>.GetComponent().IsDebugEnabled)
            {
                ComponentHome<QUAREVIA.Trader.Core.Logger.ILogger>.GetComponent().Debug("ST: " + (isSent ? "Sent" : "Could not send") + " message to DataServer with Token=" + dataServerRequestData.Token);
            }
            return dataServerRequestData.Token;
        }

        internal UInt32 SendRequest<TRequestDataType>(DataServerRequest<TRequestDataType> request) where TRequestDataType : struct, IDataServerRequestData
        {
            return SendRequest(request.RequestData, request.BinaryRequestData, request.WaitForResponses);
        }

        /// <summary>
        /// The argument array matches requestTimeoutHandler's sender and event args, built in
        /// advance with a ClientRequestTimeoutException for the case where no finalizing reply
        /// arrives within REQUEST_TIMEOUT_SECONDS.
        /// </summary>
        protected void addPendingRequest(IDataServerRequestData requestData)
        {
            PendingCalls.Add(composeRequestId(requestData.Token), requestTimeoutHandler, Synchronizer.Context, new Object[] { this, new ClientResponseEventArgs(new ClientRequestTimeoutException(), requestData) }, REQUEST_TIMEOUT_SECONDS);
        }

        /// <summary>
        /// Static because PendingCalls ids are built from the token alone, so any instance can
        /// cancel any request.
        /// </summary>
        internal static void CancelPendingRequest(UInt32 requestToken)
        {
            PendingCalls.Remove(composeRequestId(requestToken));
        }

        protected override void ProcessMessage(PayloadBase payload)
        {
            try
            {
                ProcessMessageInternal(payload.Data);
            }
            catch (ThreadAbortException)
            {
                // Let through so that thread aborts are not swallowed by the general handler
                // below.
                throw;
            }
            catch (Exception ex)
            {
                // Swallowed after reporting, so one bad payload does not stop later messages from
                // being processed.
                reportProcessingError(ex, payload);
            }
        }

        protected override void OnConnectionQualityUpdated()
        {
            var handler = _connectionQualityUpdated;
			if(handler != null)
			{
				handler(this, EventArgs.Empty);
			}
        }

        /// <summary>
        /// With checkToken, only items whose token is pending are raised; without it, the whole
        /// array is raised. For tokens 5 (pending) and 7 (not pending), checkToken gives [5] and no
        /// check gives [5, 7]. Either way a finalizing item removes its pending entry.
        /// </summary>
        protected void OnDataServerMessageReceived(IDataServerData[] data, Boolean checkToken)
        {
            if(data == null)
            {
                return;
            }
            var filteredData = new List<IDataServerData>();
            var completedRequests = new List<String>();

            foreach(IDataServerData messageData in data)
            {
                String requestId = composeRequestId(messageData.Token);
                if(PendingCalls.Contains(requestId))
                {
                    if(checkToken)
                    {
                        filteredData.Add(messageData);
                    }
                    if(messageData.IsFinalizingResponse)
                    {
                        completedRequests.Add(requestId);
                    }
                }
            }

            // Entries are removed only after the loop, so several items in one batch for the same
            // request all pass the pending check.
            foreach(String requestId in completedRequests)
            {
                PendingCalls.Remove(requestId);
            }

            IDataServerData[] messageDataForRise = checkToken ? filteredData.ToArray() : data;
            // An empty result, including an empty input array, raises nothing.
            if (messageDataForRise.Length > 0)
            {
                var handler = _dataServerMessageReceived;
                // Posted to Synchronizer.Context so subscribers run there rather than on the
                // network thread, and skipped once the framework lifecycle has stopped working.
                if (handler != null && ComponentHome<IFrameworkLifecycle>.GetComponent().IsWorking)
                {
                    var context = Synchronizer.Context;
                    context.Post(obj => handler(this, new ClientResponseEventArgs<IDataServerData[]>(messageDataForRise)), null);
                }
            }
        }

        protected void OnSecBufMessageReceived(LinkedList<Object> data)
        {
            var handler = _secBufMessageReceived;
            if (handler != null && ComponentHome<IFrameworkLifecycle>.GetComponent().IsWorking)
            {
                var context = Synchronizer.Context;
                // The list is passed as received, without filtering by token.
                context.Post(obj => handler(this, new ClientResponseEventArgs<LinkedList<Object>>(data)), null);
            }
        }

        public event EventHandler<BalancingRequiredEventArgs> ReconfigurationRequired
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _reconfigurationRequired += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _reconfigurationRequired -= value;
            }
        }

        /// <summary>
        /// Asks subscribers to rebalance the DataServer connection, passing ChangeLocation with the
        /// request.
        /// </summary>
        protected override void ProcessChannelRequiresReconfiguration()
        {
            var handler = _reconfigurationRequired;
            if (handler != null)
            {
                handler(this, new BalancingRequiredEventArgs(ServiceTypes.DataServer, ChangeLocation));
            }
        }

        internal void ProcessReloginFailed()
        {
            // A failed relogin is handled the same way as a channel that asks for reconfiguration.
            ProcessChannelRequiresReconfiguration();
        }

        protected override IFailoverStrategyFactory CreateLoginFailoverStrategyFactory()
        {
            // With the data server override set, the base login strategy is used; otherwise login
            // failover also balances between servers.
            return QUAREVIA.Trader.Core.Config.Configuration.DataServerOverride ?
                base.CreateLoginFailoverStrategyFactory() :
                new LoginFailoverStrategyWithBalancingFactory();
        }

        protected override IFailoverStrategyFactory CreateReloginFailoverStrategyFactory()
        {
            // Balancing on relogin is turned on exactly when the override is off.
            return new ReloginFailoverStrategyFactory(!QUAREVIA.Trader.Core.Config.Configuration.DataServerOverride);
        }
    }
}
