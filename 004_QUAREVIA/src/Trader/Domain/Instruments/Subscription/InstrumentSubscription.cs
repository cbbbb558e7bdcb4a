/*
 * Handles subscription level changes for one instrument one task at a time. A caller asks for a
 * level, and the request waits in a single slot until no SubscriptionTask is running. Each task
 * sends a stack of instructions one by one: every instruction sent raises RequestSent with its
 * token, and the response handlers (master table, DOM book info, data filtering) call back in to
 * send the next one. When the task reports its last instruction, the level is written to the
 * contract status, the instrument gets a success response and any queued request starts. Errors
 * and timeouts clear the task and report the exception instead. Unsubscribe from DOM only steps
 * down to ticks; from any other level it only marks the instrument pending until
 * CompletePendingUnsubscribeOperation queues the real unsubscribe, and a new request in the
 * meantime cancels it.
 */
using System;
using System.Collections.Generic;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.DataServer.Protocol.MasterTable;
using QUAREVIA.Trader.Domain.Instruments.Data;
using QUAREVIA.Trader.Domain.Instruments.Data.Communication;
using QUAREVIA.Trader.Domain.Instruments.Resources;

namespace QUAREVIA.Trader.Domain.Instruments.Subscription
{
    /// <summary>
    /// Controls instrument subscription process.
    /// </summary>
    internal sealed class InstrumentSubscription
    {
        /// <summary>
        /// Guards the request slots and the task; nested calls on the same thread take it again,
        /// which a Monitor lock allows.
        /// </summary>
        private readonly object _syncRoot = new object();

        /// <summary>
        /// Receives subscription responses, master table data and DOM data, and exposes the
        /// ContractStatus whose level and in-progress flag this class keeps up to date.
        /// </summary>
        private readonly ISubscriptionEventsReceiver _instrument;

        /// <summary>
        /// Read once at construction, so a later change of the logger's debug level has no effect
        /// on this instance.
        /// </summary>
        private readonly bool _isDebugEnabled = ComponentHome<ILogger>.GetComponent().IsDebugEnabled;

        /// <summary>
        /// Task being run; while it is non-null, processNextRequest starts nothing else.
        /// </summary>
        private SubscriptionTask _currentSubscriptionTask;

        /// <summary>
        /// Level of the task being run, Unknown when idle; HandleException sends an error response
        /// to the instrument only when this is not Unknown.
        /// </summary>
        private InstrumentSubscriptionLevel _currentRequestLevel;

        /// <summary>
        /// Single pending slot: a newer request overwrites an older one that has not started yet,
        /// except that a pending Resubscribe is kept.
        /// </summary>
        private InstrumentSubscriptionLevel _nextRequestLevel;
        
		/// <summary>
        /// Stores value to resubscribe request. Needed after wrapping instrument into ersatz instrument
        /// </summary>
        private InstrumentSubscriptionLevel _levelForResubscription;

        /// <summary>
        /// Set when the task's last instruction is processed and reset when a new task is created;
        /// Expire does nothing while it is true.
        /// </summary>
        private bool _completed;

        /// <summary>
        /// Built only in EnqueueSubscriptionRequest and only with debug logging enabled; log lines
        /// written before that show an empty instrument description.
        /// </summary>
        private string _logMessageInstrumentInfo;
        /// <summary>
        /// Handlers receive the token of each instruction the task has just sent, together with
        /// this subscription, so responses can be routed back to it.
        /// </summary>
        public delegate void RequestSentHandler(uint token, InstrumentSubscription instrumentSubscription);

        public event RequestSentHandler RequestSent;

        /// <summary>
        /// Read from the contract status on every access, not cached here.
        /// </summary>
        public uint ContractNumber
        {
            get
            {
                return _instrument.ContractStatus.ContractNumber;
            }
        }

        /// <summary>
        /// Gets a value indicating whether that pending for unsubscribe request.
        /// </summary>
        public bool PendingForUnsubscription { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="InstrumentSubscription"/> class.
        /// </summary>
        /// <param name="instrument">The instrument which need be subscriber / unsubscribed.</param>
        public InstrumentSubscription(IInstrument instrument)
        {
            // The receiver comes from IInstrumentInternal, so an IInstrument that does not
            // implement it fails verification here.
            QUAREVIAUtils.VerifyArgumentNotNull(instrument, "instrument");
            QUAREVIAUtils.Verify(instrument is IInstrumentInternal, "Object that implements IInstrument doesn't provide service interface IInstrumentService");
            _instrument = ((IInstrumentInternal)instrument).SubscriptionEventsReceiver;
        }

        /// <summary>
        /// Enqueues the subscription request.
        /// </summary>
        /// <param name="subscriptionLevel">The subscription level.</param>
        public void EnqueueSubscriptionRequest(InstrumentSubscriptionLevel subscriptionLevel)
        {
            // Unknown is the idle value of both request slots, so it is never accepted as a
            // request.
            if (subscriptionLevel == InstrumentSubscriptionLevel.Unknown)
            {
                return;
            }

            if (_isDebugEnabled)
            {
                _logMessageInstrumentInfo = string.Format(
                    "Instrument[FullName='{0}' ContractNumber='{1}' InvariantID='{2}']",
                    _instrument.GetMetadata().FullNameInGatewayFormat,
                    _instrument.GetMetadata().ContractNumber,
                    _instrument.GetMetadata().InvariantID);

                // While the contract reports a subscription in progress, _currentRequestLevel
                // holds the level of the task being run.
                var subscriptionInProgressDetails = _instrument.ContractStatus.IsSubscriptionInProgress ? string.Format("; subscription to {0} in progress.", _currentRequestLevel) : "; no subscriptions in progress.";
                ComponentHome<ILogger>.GetComponent().Debug(
                    string.Format(
                        "ST: New request for {0} Requested Level={1}; Current Level={2}{3}",
                        _logMessageInstrumentInfo,
                        subscriptionLevel,
                        _instrument.ContractStatus.CurrentSubscriptionLevel,
                        subscriptionInProgressDetails));
            }

            lock (_syncRoot)
            {
                // Example: at RealTimeDOM the first Unsubscribe queues RealTimeTicks as an
                // ordinary request; a second Unsubscribe, once ticks are active, only marks the
                // instrument pending.
                if (subscriptionLevel == InstrumentSubscriptionLevel.Unsubscribe)
                {
                    if (_instrument.ContractStatus.CurrentSubscriptionLevel == InstrumentSubscriptionLevel.RealTimeDOM)
                    {
                        _nextRequestLevel = InstrumentSubscriptionLevel.RealTimeTicks;
                        processNextRequest();
                    }
                    else
                    {
                        markAsPendingForUnsubscription();
                    }

                    return;
                }

                // Resubscribe rebuilds the remembered level; it is dropped while an unsubscribe is
                // pending, and an instrument that is not subscribed is answered at once with
                // MasterTableOnly, with no task built.
                if (subscriptionLevel == InstrumentSubscriptionLevel.Resubscribe)
                {
                    if (PendingForUnsubscription)
                    {
                        return;
                    }

                    if (!_instrument.ContractStatus.IsSubscribed)
                    {
                        _instrument.ProcessSubscriptionResponse(new SubscriptionResponseEventArgs(InstrumentSubscriptionLevel.MasterTableOnly));
                        return;
                    }
                }
                else
                {
                    // Remembers the last real level so a later Resubscribe knows what to rebuild.
                    _levelForResubscription = subscriptionLevel;
                }

                // Any subscribe or resubscribe request that gets this far cancels a pending
                // unsubscribe.
                resurrectFromUnsubscription();

                // A queued Resubscribe stays in the slot, and because _levelForResubscription was
                // just updated it still rebuilds at the new level. Example: Resubscribe queued,
                // then RealTimeDOM requested; buildSubscriptionTask turns the Resubscribe into
                // RealTimeDOM with the status level reset to Unknown.
                if (_nextRequestLevel != InstrumentSubscriptionLevel.Resubscribe)
                {
                    _nextRequestLevel = subscriptionLevel;
                }

                // Starts the request now only if no task is running; otherwise complete, abort or
                // HandleException picks it up later.
                processNextRequest();
            }
        }

        /// <summary>
        /// Ignored when no task is running, so a late response after a timeout starts nothing.
        /// </summary>
        public void ProcessMasterTableCompleteResponse()
        {
            lock (_syncRoot)
            {
                if (_currentSubscriptionTask == null)
                {
                    return;
                }

                logResponse("MasterTableCompleteResponse");
                processNextInstruction();
            }
        }

        /// <summary>
        /// Returns false when no task is running so the caller knows the data was not applied;
        /// otherwise hands it to the instrument without advancing the task.
        /// </summary>
        public bool ApplyMasterTableData(IContractData contractData)
        {
            lock (_syncRoot)
            {
                if (_currentSubscriptionTask == null)
                {
                    logResponse("MasterTableDataResponseByContract - Error: No current subscription task");
                    return false;
                }

                logResponse("MasterTableDataResponseByContract");
                _instrument.ApplyMasterTableData(contractData);
            }

            return true;
        }

        /// <summary>
        /// Applies the DOM book data before asking the task for its next instruction; with no task
        /// running, processNextInstruction starts the queued request instead.
        /// </summary>
        public void ProcessDOMBookInfoResponse(DataAccess.DataServer.Protocol.DoMBookInfoResponse response)
        {
            logResponse("DOMBookInfoResponse");
            _instrument.ApplyDoMBookRawData(response.DoMBookRawData);
            processNextInstruction();
        }

        /// <summary>
        /// Carries no data to apply; it only acknowledges the instruction sent so the task can move
        /// on.
        /// </summary>
        public void ProcessRealTimeDataFilteringResponse(DataAccess.DataServer.Protocol.RealTimeDataFilteringResponse response)
        {
            logResponse("RealTimeDataFilteringResponse");
            processNextInstruction();
        }

        /// <summary>
        /// Handles the exception.
        /// </summary>
        /// <param name="exception">The exception.</param>
        public void HandleException(Exception exception)
        {
            if (_isDebugEnabled)
            {
                ComponentHome<ILogger>.GetComponent().Debug("ST: Handle exception for " + _logMessageInstrumentInfo, exception);
            }

            lock (_syncRoot)
            {
                // Only a running request gets an error response; the in-progress flag and the
                // status notification are reset in every case, then any queued request is started.
                if (_currentRequestLevel != InstrumentSubscriptionLevel.Unknown)
                {
                    clearActiveRequestAndTask();
                    _instrument.ProcessSubscriptionResponse(new SubscriptionResponseEventArgs(exception));
                }

                _instrument.ContractStatus.IsSubscriptionInProgress = false;
                _instrument.ContractStatus.OnExceptionOccurred();

                processNextRequest();
            }
        }

        /// <summary>
        /// Expires this instance.
        /// </summary>
        public void Expire()
        {
            // A task that has already finished cannot expire; otherwise expiry is handled as a
            // client request timeout.
            if (_completed)
            {
                return;
            }

            var logger = ComponentHome<ILogger>.GetComponent();
            if (logger.IsWarnEnabled)
            {
                logger.Warn(string.Format("ST: Subscription for {0} is expired.", _logMessageInstrumentInfo));
            }

            HandleException(new DataAccess.DataServer.Protocol.ClientRequestTimeoutException());
        }

        private void complete()
        {
            lock (_syncRoot)
            {
                if (_isDebugEnabled)
                {
                    ComponentHome<ILogger>.GetComponent().Debug(string.Format("ST: Task for {0} Level={1} is completed.", _logMessageInstrumentInfo, _currentRequestLevel));
                }

                // The level is stored before the response is sent, so listeners reading
                // ContractStatus already see the new level.
                _instrument.ContractStatus.CurrentSubscriptionLevel = _currentRequestLevel;
                _instrument.ContractStatus.IsSubscriptionInProgress = false;
                _instrument.ProcessSubscriptionResponse(new SubscriptionResponseEventArgs(_currentRequestLevel));

                // Must run before processNextRequest, which does nothing while
                // _currentSubscriptionTask is set.
                clearActiveRequestAndTask();

                processNextRequest();
            }
        }

        /// <summary>
        /// Returns the current slots to idle; _nextRequestLevel is left alone so queued work
        /// survives.
        /// </summary>
        private void clearActiveRequestAndTask()
        {
            _currentSubscriptionTask = null;
            _currentRequestLevel = InstrumentSubscriptionLevel.Unknown;
        }

        /// <summary>
        /// Drops the task without sending a response to the instrument, then moves on to any queued
        /// request.
        /// </summary>
        private void abort()
        {
            if (_isDebugEnabled)
            {
                ComponentHome<ILogger>.GetComponent().Debug("ST: Abort subscription task for " + _logMessageInstrumentInfo);
            }

            clearActiveRequestAndTask();
            processNextRequest();
        }

        private void processNextRequest()
        {
            lock (_syncRoot)
            {
                // Returns while a task is running or nothing is queued, so only one task runs at a
                // time.
                if (_currentSubscriptionTask != null || _nextRequestLevel == InstrumentSubscriptionLevel.Unknown)
                {
                    return;
                }

                _instrument.ContractStatus.IsSubscriptionInProgress = true;
                // Moves the queued level into the current slot and empties the queue slot, so
                // requests arriving during the task queue up again.
                _currentRequestLevel = _nextRequestLevel;
                _nextRequestLevel = InstrumentSubscriptionLevel.Unknown;

                // Null comes back only for a level that cannot be built, after the error has been
                // reported to the instrument; the slots are then cleared.
                _currentSubscriptionTask = buildSubscriptionTask();
                if (_currentSubscriptionTask != null)
                {
                    if (_isDebugEnabled)
                    {
                        ComponentHome<ILogger>.GetComponent().Debug(string.Format("ST: Task for {0} Level={1} is created.", _logMessageInstrumentInfo, _currentRequestLevel));
                    }

                    _completed = false;
                    // Sends the first instruction at once; the rest follow as responses arrive.
                    processNextInstructionForCurrentTask();
                }
                else
                {
                    clearActiveRequestAndTask();
                }
            }
        }

        private void processNextInstruction()
        {
            lock (_syncRoot)
            {
                // With no task running, a response is used to start the queued request instead.
                if (_currentSubscriptionTask == null)
                {
                    processNextRequest();
                    return;
                }

                processNextInstructionForCurrentTask();
            }
        }

        /// <summary>
        /// Needs a non-null task and the lock held by the caller. Last commits the level through
        /// complete; Success means an instruction went out and the next step waits for its
        /// response; Error or any other status aborts the task.
        /// </summary>
        private void processNextInstructionForCurrentTask()
        {
            var result = _currentSubscriptionTask.ProcessInstruction();

            switch (result.Status)
            {
                case SubscriptionTaskInstructionResult.ResultStatus.Last:
                    _completed = true;
                    complete();
                    break;
                case SubscriptionTaskInstructionResult.ResultStatus.Success:
                    // Copied to a local so a handler removed between the null check and the call
                    // cannot cause a null dereference.
                    var handler = RequestSent;
                    if (handler != null)
                    {
                        handler(result.Token, this);
                    }

                    break;
                case SubscriptionTaskInstructionResult.ResultStatus.Error:
                    abort();
                    break;
                default:
                    abort();
                    break;
            }
        }

        /// <summary>
        /// Calling it again while already pending neither logs nor changes anything.
        /// </summary>
        private void markAsPendingForUnsubscription()
        {
            if (PendingForUnsubscription)
            {
                return;
            }

            if (_isDebugEnabled)
            {
                ComponentHome<ILogger>.GetComponent().Debug(string.Format("ST: {0} is not referenced and ready for unsubscription.", _logMessageInstrumentInfo));
            }

            PendingForUnsubscription = true;
        }

        private void resurrectFromUnsubscription()
        {
            if (_isDebugEnabled && PendingForUnsubscription)
            {
                ComponentHome<ILogger>.GetComponent().Debug(string.Format("ST: {0} is resurrected from unsubscription.", _logMessageInstrumentInfo));
            }

            PendingForUnsubscription = false;
        }

        /// <summary>
        /// Does nothing unless an unsubscribe is pending; otherwise Unsubscribe replaces anything
        /// queued and starts if no task is running.
        /// </summary>
        public void CompletePendingUnsubscribeOperation()
        {
            lock (_syncRoot)
            {
                if (!PendingForUnsubscription)
                {
                    return;
                }

                _nextRequestLevel = InstrumentSubscriptionLevel.Unsubscribe;
                PendingForUnsubscription = false;
                processNextRequest();
            }
        }

        /// <summary>
        /// Builds the instructions for _currentRequestLevel from the contract's current level. On a
        /// Stack the last instruction pushed is the first taken off, so each builder pushes its
        /// steps in reverse.
        /// </summary>
        private SubscriptionTask buildSubscriptionTask()
        {
            var instructions = new Stack<SubscriptionInstruction>();
            // Resubscribe becomes the remembered level, and the contract level is reset to Unknown
            // so the builders produce the full sequence from master tables on. Example: a
            // remembered RealTimeTicks gives master tables, then ticks and volume quotes.
            if (_currentRequestLevel == InstrumentSubscriptionLevel.Resubscribe)
            {
                _currentRequestLevel = _levelForResubscription;
                _instrument.ContractStatus.CurrentSubscriptionLevel = InstrumentSubscriptionLevel.Unknown;
            }

            switch (_currentRequestLevel)
            {
                case InstrumentSubscriptionLevel.RealTimeTicks:
                    buildInstructionsForSubscribeToRealTimeDataWithoutFlat(instructions);
                    break;
                case InstrumentSubscriptionLevel.RealTimeBestBidAskWithVolume:
                    buildInstructionsForSubscribeToRealTimeDataWithFlat(instructions);
                    break;
                case InstrumentSubscriptionLevel.RealTimeDOM:
                    buildInstructionsForSubscribeToRealTimeDoMData(instructions);
                    break;
                case InstrumentSubscriptionLevel.Unsubscribe:
                    buildInstructionForUnsubscribe(instructions);
                    break;
                // Also reached when Resubscribe resolves to a level that was never set, which is
                // Unknown.
                default:
                    _instrument.ProcessSubscriptionResponse(new SubscriptionResponseEventArgs(new UnknownInstrumentSubscriptionLevelException(_currentRequestLevel)));
                    return null;
            }

            return new SubscriptionTask(_instrument, instructions);
        }

        /// <summary>
        /// Taken off in this order: DOM unsubscribe, ticks and volume quotes, then master table
        /// unsubscribe.
        /// </summary>
        private static void buildInstructionForUnsubscribe(Stack<SubscriptionInstruction> instructions)
        {
            // unsubscribe through Master Tables
            instructions.Push(SubscriptionInstruction.UnsubscribeFromMasterTables);

            // Tick subscription
            instructions.Push(SubscriptionInstruction.SubscribeForRealTimeQuotesWithTicksAndVolume);

            // DOM unsubscription
            instructions.Push(SubscriptionInstruction.UnsubscribeFromRealTimeDOM);
        }

        private void buildInstructionsForSubscribeToRealTimeDoMData(Stack<SubscriptionInstruction> instructions)
        {
            // Already at DOM: the stack is left empty.
            if (_instrument.ContractStatus.CurrentSubscriptionLevel == InstrumentSubscriptionLevel.RealTimeDOM)
            {
                return;
            }

            // DOM updates are requested only when InvariantID is not int.MinValue; otherwise the
            // task ends after flat quotes.
            if (_instrument.GetMetadata().InvariantID != int.MinValue)
            {
                instructions.Push(SubscriptionInstruction.SubscribeForDOMUpdates);
            }

            // Taken off as master tables, flat quotes, then DOM updates if pushed.
            instructions.Push(SubscriptionInstruction.SubscribeForRealTimeQuotesWithFlat);
            instructions.Push(SubscriptionInstruction.SubscribeForContractByMasterTables);
        }

        /// <summary>
        /// Builds the instuctions for subscribe to real time data without flat.
        /// </summary>
        /// <param name="instructions">The instructions.</param>
        private void buildInstructionsForSubscribeToRealTimeDataWithoutFlat(Stack<SubscriptionInstruction> instructions)
        {
            // Example: from RealTimeDOM the stack yields ticks and volume quotes, then DOM
            // unsubscribe; from best bid/ask only the quote request; from Unknown, Unsubscribe or
            // any other level, master tables come first.
            switch (_instrument.ContractStatus.CurrentSubscriptionLevel)
            {
                case InstrumentSubscriptionLevel.RealTimeDOM:
                    instructions.Push(SubscriptionInstruction.UnsubscribeFromRealTimeDOM);
                    instructions.Push(SubscriptionInstruction.SubscribeForRealTimeQuotesWithTicksAndVolume);
                    break;
                case InstrumentSubscriptionLevel.RealTimeBestBidAskWithVolume:
                    instructions.Push(SubscriptionInstruction.SubscribeForRealTimeQuotesWithTicksAndVolume);
                    break;
                case InstrumentSubscriptionLevel.Unknown:
                case InstrumentSubscriptionLevel.Unsubscribe:
                    instructions.Push(SubscriptionInstruction.SubscribeForRealTimeQuotesWithTicksAndVolume);
                    instructions.Push(SubscriptionInstruction.SubscribeForContractByMasterTables);
                    break;
                // Already at this level: no instructions.
                case InstrumentSubscriptionLevel.RealTimeTicks:
                    break;
                default:
                    instructions.Push(SubscriptionInstruction.SubscribeForRealTimeQuotesWithTicksAndVolume);
                    instructions.Push(SubscriptionInstruction.SubscribeForContractByMasterTables);
                    break;
            }
        }

        /// <summary>
        /// Builds the instuctions for subscribe to real time data with flat.
        /// </summary>
        /// <param name="instructions">The instructions.</param>
        private void buildInstructionsForSubscribeToRealTimeDataWithFlat(Stack<SubscriptionInstruction> instructions)
        {
            // Same scheme for flat quotes: from RealTimeTicks master tables are requested again
            // before flat quotes, while from RealTimeDOM only flat quotes and the DOM unsubscribe
            // are sent.
            switch (_instrument.ContractStatus.CurrentSubscriptionLevel)
            {
                case InstrumentSubscriptionLevel.RealTimeDOM:
                    instructions.Push(SubscriptionInstruction.UnsubscribeFromRealTimeDOM);
                    instructions.Push(SubscriptionInstruction.SubscribeForRealTimeQuotesWithFlat);
                    break;
                case InstrumentSubscriptionLevel.RealTimeTicks:
                    instructions.Push(SubscriptionInstruction.SubscribeForRealTimeQuotesWithFlat);
                    instructions.Push(SubscriptionInstruction.SubscribeForContractByMasterTables);
                    break;
                case InstrumentSubscriptionLevel.Unknown:
                case InstrumentSubscriptionLevel.Unsubscribe:
                    instructions.Push(SubscriptionInstruction.SubscribeForRealTimeQuotesWithFlat);
                    instructions.Push(SubscriptionInstruction.SubscribeForContractByMasterTables);
                    break;
                // Already at this level: no instructions.
                case InstrumentSubscriptionLevel.RealTimeBestBidAskWithVolume:
                    break;
                default:
                    instructions.Push(SubscriptionInstruction.SubscribeForRealTimeQuotesWithFlat);
                    instructions.Push(SubscriptionInstruction.SubscribeForContractByMasterTables);
                    break;
            }
        }

        /// <summary>
        /// Debug-only trace of each response handled.
        /// </summary>
        private void logResponse(string responseName)
        {
            if (_isDebugEnabled)
            {
                ComponentHome<ILogger>.GetComponent().Debug(string.Format("ST: Process [{0}] for {1}", responseName, _logMessageInstrumentInfo));
            }
        }
    }
}
