/*
 * Requests the legs of a native strategy from the gateway and reports them, each with a display
 * name filled in, through one callback. Execute sends a NativeStrategiesQuery and registers a
 * timeout in PendingCalls under the query id. The response and error handlers go on only if
 * removing that pending entry succeeds. Each returned leg gets a ResolutionHelper that takes its
 * display name from the metadata cache or from a subscription resolution request.
 * processResolutionHelperCallback collects the legs and invokes the callback once all have
 * arrived. The callback gets null on timeout or error, and a list, possibly empty, on success.
 */
using System;
using System.Collections.Generic;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;

namespace QUAREVIA.Trader.Domain.Instruments.Data
{
    /// <summary>
    /// Helper class used to encapsulate logic for request/response of strategy legs
    /// </summary>
    internal sealed class NativeStrategiesLegsProcessingCommand
    {
        /// <summary>
        /// Timeout passed to PendingCalls.Add; its unit is the one PendingCalls uses.
        /// </summary>
        private const int REQUEST_TIMEOUT = 10;
        /// <summary>
        /// Shared by every helper of this command; the same list instance is handed to the
        /// completion callback.
        /// </summary>
        private readonly List<StrategyLegInfo> _legs = new List<StrategyLegInfo>();

        private readonly string _fullGatewayName;
        private readonly Action<List<StrategyLegInfo>> _commandCompletedCallback;

        /// <summary>
        /// Expected leg count, compared against _legs.Count to detect completion.
        /// </summary>
        private int _legsNumber;
        private NativeStrategiesQuery _command;

        public NativeStrategiesLegsProcessingCommand(string fullGatewayName, Action<List<StrategyLegInfo>> commandCompletedCallback)
        {
            _fullGatewayName = fullGatewayName;
            _commandCompletedCallback = commandCompletedCallback;
        }

        /// <summary>
        /// With no configured gateway session nothing is sent and the completion callback is never
        /// invoked.
        /// </summary>
        public void Execute()
        {
            // ignore requests if Session isn't configured
            if (!ComponentHome<IGatewaySession>.IsComponentConfigured())
            {
                return;
            }

            _command = new NativeStrategiesQuery(_fullGatewayName, processNativeStrategiesQueryResponse, processNativeStrategiesQueryError);
            ComponentHome<IGatewaySession>.GetComponent().ExecuteCommand(_command);
            // The timeout handler is scheduled on Synchronizer.Context.
            PendingCalls.Add(_command.QueryId, processNativeStrategiesQueryTimeout, Synchronizer.Context, new object[0], REQUEST_TIMEOUT);
        }

        private void processNativeStrategiesQueryResponse(IEnumerable<StrategyLegInfo> rows)
        {
            // A null result means the entry is no longer pending, so this response is ignored.
            if (PendingCalls.Remove(_command.QueryId) == null)
                return;

            var rowsQueue = new Queue<ResolutionHelper>();

            foreach (var legInfo in rows)
            {
                var helper = new ResolutionHelper(legInfo, processResolutionHelperCallback);
                rowsQueue.Enqueue(helper);
            }

            // The count is set before any helper runs, because a helper whose leg is in the cache
            // calls back synchronously; with the count still 0 the completion check would never
            // match.
            _legsNumber = rowsQueue.Count;

            // A strategy with no legs completes at once with the empty list.
            if (_legsNumber == 0)
            {
                _commandCompletedCallback.Invoke(_legs);
                return;
            }

            while (rowsQueue.Count > 0)
            {
                var helper = rowsQueue.Dequeue();
                helper.Execute();
            }
        }

        /// <summary>
        /// Cancels the query, logs the gateway name and reports failure with null.
        /// </summary>
        private void processNativeStrategiesQueryTimeout()
        {
            _command.Cancel();
            ComponentHome<ILogger>.GetComponent().Error("Timeout during requesting instrument legs occur. Instrument name: " + _fullGatewayName);
            _commandCompletedCallback.Invoke(null);
        }

        private void processNativeStrategiesQueryError(string errorMessage)
        {
            // Same pending-entry check as the response handler, so an error on a query no longer
            // pending is ignored.
            if (PendingCalls.Remove(_command.QueryId) == null)
                return;

            ComponentHome<ILogger>.GetComponent().Error("Exception during requesting instrument legs. Exception message:" + errorMessage);
            _commandCompletedCallback.Invoke(null);
        }

        /// <summary>
        /// Legs are added in the order their resolutions finish, which can differ from response
        /// order when some legs need a resolution request. The callback fires when the count
        /// reaches the total.
        /// </summary>
        private void processResolutionHelperCallback(StrategyLegInfo row)
        {
            _legs.Add(row);

            if (_legs.Count == _legsNumber)
            {
                _commandCompletedCallback.Invoke(_legs);
            }
        }

        /// <summary>
        /// Helper class used to encapsulate logic of "Leg Front Month symbol resolution" for Native strategy legs
        /// </summary>
        private sealed class ResolutionHelper
        {
            private readonly StrategyLegInfo _responseRow;
            private readonly Action<StrategyLegInfo> _resolutionCompleteCallback;

            public ResolutionHelper(StrategyLegInfo responseRow, Action<StrategyLegInfo> resolutionCompleteCallback)
            {
                _responseRow = responseRow;
                _resolutionCompleteCallback = resolutionCompleteCallback;
            }

            public void Execute()
            {
                // The metadata cache is checked first; a hit completes synchronously without any
                // request.
                var symbolsCache = ComponentHome<IMetadataAccess>.GetComponent();
                InstrumentMetadata instrument = symbolsCache.GetInstrumentMetadataByFullGatewayName(_responseRow.FullGatewayName);

                if (instrument != null)
                {
                    updateResponseRowAndInvokeCallback(instrument.DisplayName);
                    return;
                }

                // On a cache miss the gateway name is resolved asynchronously and the result
                // arrives in processInstrumentResolutionResponse.
                ComponentHome<Subscription.ISubscriptionManager>.GetComponent().ProcessInstrumentResolutionRequest(
                    _responseRow.FullGatewayName
                    , processInstrumentResolutionResponse
                    , Subscription.SymbolNameFormat.Gateway);
            }

            private void processInstrumentResolutionResponse(Subscription.InstrumentResolutionResponseEventArgs args)
            {
                // A failed resolution still completes the leg, using its gateway name as display
                // name, so the count reaches the total and the command finishes.
                if (args.HasException)
                {
                    ComponentHome<ILogger>.GetComponent().Error("Strategy leg symbol resolution has failed. " +
                        "Gateway Name will be set as a Display Name of the leg. Symbol:" + _responseRow.FullGatewayName);
                    updateResponseRowAndInvokeCallback(_responseRow.FullGatewayName);
                    return;
                }
                updateResponseRowAndInvokeCallback(args.Instrument.DisplayName);
            }

            /// <summary>
            /// Sets the name on the leg object itself, so the list passed out holds the same
            /// objects returned by the query.
            /// </summary>
            private void updateResponseRowAndInvokeCallback(string displayName)
            {
                _responseRow.DisplayName = displayName;
                _resolutionCompleteCallback.Invoke(_responseRow);
            }
        }
    }
}
