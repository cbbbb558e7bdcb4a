using QUAREVIA.Trader.Core.Exceptions;
using QUAREVIA.Trader.Domain.Instruments.Data.Communication;

namespace QUAREVIA.Trader.Domain.Instruments.Subscription
{
    /// <summary>
    /// Exception indicates that server return MasterTableNotAvailable in response to market maker request.
    /// </summary>
    internal sealed class MasterTableNotAvailableException : QUAREVIAException
    {
        /// <summary>
        /// Thrown when the server answers a market maker request with MasterTableNotAvailable; the
        /// message is fixed.
        /// </summary>
        public MasterTableNotAvailableException()
            : base("MasterTableNotAvailable response is received")
        {
        }
    }

    /// <summary>
    /// Exception indicates that server sends an unexpected subscription instruction.
    /// </summary>
    internal sealed class UnexpectedSubscriptionInstructionException : QUAREVIAException
    {
        public UnexpectedSubscriptionInstructionException()
            : base("Unexpected subscription instruction")
        {
        }
    }

    /// <summary>
    /// Exception indicates when Unknown subscription level was passed.
    /// </summary>
    internal sealed class UnknownInstrumentSubscriptionLevelException : QUAREVIAException
    {
        /// <summary>
        /// The unrecognized level value is placed in the message to help diagnose it.
        /// </summary>
        public UnknownInstrumentSubscriptionLevelException(InstrumentSubscriptionLevel instrumentSubscriptionLevel)
            : base(string.Format("Unknown InstrumentSubscriptionLevel=[{0}]", instrumentSubscriptionLevel))
        {
        }
    }

    /// <summary>
    /// Exception indicates that user must not send to server a command if instrument is not subscribed.
    /// </summary>
    internal sealed class InstrumentMustBeResolvedException : QUAREVIAException
    {
        /// <summary>
        /// Raised when a command is attempted for an instrument that has not been resolved before
        /// subscribing.
        /// </summary>
        public InstrumentMustBeResolvedException()
            : base("Instrument must be resolved before subscribing")
        {
        }
    }
}
