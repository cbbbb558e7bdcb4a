using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;

using QUAREVIA.Trader.DataAccess.DataServer;

using QUAREVIA.Trader.Domain.Instruments.Data;
using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;

namespace QUAREVIA.Trader.Domain.Instruments.Subscription
{   
    /// <summary>
    /// Represents instruction to a task with the <paramref name = "instrument"/> to execute.
    /// Actual task execution is determined by the queue of Instructions.
    /// Connection state latches instructions queue until connection is restored.
    /// </summary>  
    internal sealed class SubscriptionTask
    {
        #region Private methods

        #region Init

        /// <param name="instrument">Instrument the task is created for. Must not be <c>null</c>.</param>
        /// <param name="instructions">Subscription events to process.</param>
        public SubscriptionTask(ISubscriptionEventsReceiver instrument, Stack<SubscriptionInstruction> instructions)
        {
            // Both arguments are required; null throws here instead of failing later.
            QUAREVIAUtils.VerifyArgumentNotNull(instrument, "instrument");
            QUAREVIAUtils.VerifyArgumentNotNull(instructions, "instructions");

            _instructions = instructions;
            _instrument = instrument;

            // The info string is built only when debug logging is on at construction; otherwise it
            // stays null in later log lines.
            if (ComponentHome<ILogger>.GetComponent().IsDebugEnabled)
            {
                _logMessageInstrumentInfo = string.Format(" Instrument[FullName='{0}' ContractNumber='{1}' InvariantID='{2}']",
                    _instrument.GetMetadata().FullNameInGatewayFormat, _instrument.ContractStatus.ContractNumber,
                    _instrument.GetMetadata().InvariantID);
            }
        }

        #endregion

        #endregion  
      
        #region Public properties & methods

        #region Data manipulation

        /// <summary>
        /// Executes outstanding task instruction, exiting if executed one has an influence on the connection state 
        /// (e.g. cannot complete connection-related instruction in unloaded context).
        /// If execution successfully + queue getting empty completes. If executed with influence on connection–required request id.
        /// If executed without influence + queue isn't empty executes next instruction.
        /// </summary>
        /// <returns><see cref="SubscriptionTaskInstructionResult"/></returns>
        public SubscriptionTaskInstructionResult ProcessInstruction()
        {
            // The instructions are a stack, so the most recently pushed instruction runs first.
            while (_instructions.Count > 0)
            {
                SubscriptionInstruction instruction = _instructions.Pop();
                if (ComponentHome<ILogger>.GetComponent().IsDebugEnabled)
                {
                    ComponentHome<ILogger>.GetComponent().Debug(string.Format(
                        "ST: Execute Instruction[{0}] for {1}", instruction, _logMessageInstrumentInfo));
                }

                switch (instruction)
                {
                    case SubscriptionInstruction.FilterListSubscribe:
                        // Subscribe-type instructions send a request and return its ID, leaving
                        // the rest of the stack until the response arrives.
                        return SubscriptionTaskInstructionResult.CreateSuccessResult(doFilterListRequest(true));
                        
                    case SubscriptionInstruction.FilterListUnsubscribe:
                        // Unsubscribe-type instructions do not wait for a response; the loop goes
                        // straight on to the next instruction.
                        doFilterListRequest(false);
                        break;

                    case SubscriptionInstruction.SubscribeDOMData:
                        return SubscriptionTaskInstructionResult.CreateSuccessResult(doReqestDom(true));
             
                    case SubscriptionInstruction.UnsubscribeDOMData:
                        doReqestDom(false);
                        break;

                    case SubscriptionInstruction.TurnOffFlatQuotes:
                        return SubscriptionTaskInstructionResult.CreateSuccessResult(doFlatFilterRequestOff());

                    case SubscriptionInstruction.TurnOnFlatQuotes:
                        return SubscriptionTaskInstructionResult.CreateSuccessResult(doFlatFilterRequestOn());

                    default:
                        string message = string.Format("Unknown SubscriptionInstruction=[{0}]", instruction);
                        ComponentHome<ILogger>.GetComponent().Error(message);
                        // An unknown value stops processing and leaves the remaining instructions
                        // on the stack.
                        return SubscriptionTaskInstructionResult.CreateFailedResult();                        
                }
            }

            // Reached when the stack is empty, including when it was empty at the start.
            return SubscriptionTaskInstructionResult.CreateCompleteResult();
        }
        
        #endregion
        
        #region Events

        #region Manipulations with request info

        #region Do request sends

        /// <summary>
        /// Sends quotes requests with specified parameters to the server if not have performed yet.
        /// Expects a response to the request to complete instruction processing.
        /// </summary>
        /// <returns>generated request identifier</returns>
        /// <param name="subscribe">Indicates whether quotes being requested.</param>
        private uint doReqestDom(bool subscribe)
        {
            return ComponentHome<IDataServerSession>.GetComponent().SendDomRequest(subscribe, _instrument.GetMetadata().InvariantID);
        }

        private uint doFlatFilterRequestOn()
        {
            return ComponentHome<IDataServerSession>.GetComponent().SendRealTimeDataFilteringRequest(_instrument.ContractStatus.ContractNumber, true);
        }

        private uint doFlatFilterRequestOff()
        {
            return ComponentHome<IDataServerSession>.GetComponent().SendRealTimeDataFilteringRequest(_instrument.ContractStatus.ContractNumber, false);
        }

        private uint doFilterListRequest(bool subscribe)
        {
            return ComponentHome<IDataServerSession>.GetComponent().SendFilterListRequest(_instrument.ContractStatus.ContractNumber, subscribe);
        }

        #endregion

        #endregion

        #endregion

        #region Private Properties

        /// <summary>
        /// Always replaced by the constructor argument, so the stack is shared with the caller.
        /// </summary>
        private readonly Stack<SubscriptionInstruction> _instructions = new Stack<SubscriptionInstruction>();
        private readonly ISubscriptionEventsReceiver _instrument;
        private readonly string _logMessageInstrumentInfo;
    

        #endregion

        #endregion
    }
}
