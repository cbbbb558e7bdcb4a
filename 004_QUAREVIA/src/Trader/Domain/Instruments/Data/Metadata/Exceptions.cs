using System.Resources;
using QUAREVIA.Trader.Core.Exceptions;

namespace QUAREVIA.Trader.Domain.Instruments.Data.Metadata
{
    /// <summary>
    /// An exception that can occur as part of resolving an instrument.
    /// </summary>
    /// This is a base class for InstrumentResolutionException that can be
    /// show on presentation level.
    public class InstrumentResolutionException : QUAREVIALocalizableException
    {
        /// <summary>
        /// Protected so only the subclasses below can pick a message id; each passes a resource key
        /// and the symbol text to insert into the localized message.
        /// </summary>
        protected InstrumentResolutionException(string messageId, ResourceManager rm, params string[] strings)
            : base(messageId, rm, strings)
        {
        }
    }

    /// <summary>
    /// An exception indicating that the provided symbol cannot refer to an instrument.
    /// </summary>
    /// This can happen when the symbol refers to an option without strike, an unexpiring
    /// calendar spread, etc...
    public sealed class InvalidSymbolException : InstrumentResolutionException
    {
        /// <summary>
        /// Private so instances come only from the named factory, which fixes the message id.
        /// </summary>
        private InvalidSymbolException(string messageId, params string[] strings)
            : base(messageId, Resources.ResourceUtility.CommonResourceManager, strings)
        {
        }

        /// <summary>
        /// Builds the exception for a symbol that cannot name any instrument; the symbol is the
        /// only message argument.
        /// </summary>
        public static InvalidSymbolException CreateInstanceForProposedSymbol(
            string proposedSymbol)
        {
            // The message id is a key into the common resource manager, so it must exist there for
            // the text to localize.
            return new InvalidSymbolException("InvalidSymbolException.Error.Msg",
                proposedSymbol);
        }
    }

    /// <summary>
    /// An exception thrown when instrument resolution requires the underlying instrument
    /// to be trading but it is not.
    /// </summary>
    public sealed class UnderlyingIsNotTradingException : InstrumentResolutionException
    {
        /// <summary>
        /// Creates an instance of UnderlyingIsNotTradingException.
        /// </summary>
        /// <param name="proposedSymbol">The symbol of the option being resolved.</param>
        public UnderlyingIsNotTradingException(string proposedSymbol)
            : base("UnderlyingIsNotTradingException.Error.Msg",
                   Resources.ResourceUtility.CommonResourceManager,
                   proposedSymbol)
        {
        }
    }

    /// <summary>
    /// An exception thrown when instrument resolution requires the underlying instrument
    /// to be tradable but the price of the underlying instrument is not valid.
    /// </summary>
    public sealed class UnderlyingPriceIsNotValidException : InstrumentResolutionException
    {
        /// <summary>
        /// Creates an instance of UnderlyingPriceIsNotValidException.
        /// </summary>
        /// <param name="proposedSymbol">The symbol of the instrument being resolved.</param>
        public UnderlyingPriceIsNotValidException(string proposedSymbol)
            : base("UnderlyingPriceIsNotValidException.Error.Msg",
                   Resources.ResourceUtility.CommonResourceManager,
                   proposedSymbol)
        {
        }
    }

    /// <summary>
    /// An exception that can occur as part of resolving an instrument.
    /// </summary>
    public sealed class UnexpectedResolveException : InstrumentResolutionException
    {
        /// <summary>
        /// Creates an instance of UnexpectedResolveException.
        /// </summary>
        /// <param name="proposedSymbol">The symbol of the instrument being resolved.</param>
        public UnexpectedResolveException(string proposedSymbol)
            : base("UnexpectedResolveException.Error.Msg",
                   Resources.ResourceUtility.CommonResourceManager,
                   proposedSymbol)
        {
        }
    }

    /// <summary>
    /// An exception that can occur as part of resolving an instrument:
    /// the instrument exists, but it is not enabled for the operator.
    /// </summary>
    public class NotEnabledForInstrumentException : InstrumentResolutionException
    {
        /// <summary>Constructor to inject the message to the base exception</summary>
        /// <param name="messageId">exception message id</param>
        /// <param name="rm">Resource manager to use with the exception</param>
        /// <param name="strings">strings to insert in the message</param>
        protected NotEnabledForInstrumentException(string messageId, ResourceManager rm, params string[] strings)
            : base(messageId, rm, strings)
        { }

        /// <summary>Instrument is not enabled</summary>
        /// <param name="proposedSymbol">proposedSymbol</param>
        public static NotEnabledForInstrumentException InstrumentIsNotEnabled(string proposedSymbol)
        {
            // The constructor is protected, so subclasses can supply their own message id, while
            // this factory always uses the Error1 text with the symbol inserted.
            return new NotEnabledForInstrumentException(
                "NotEnabledForInstrumentException.Error1.Msg",
                Resources.ResourceUtility.CommonResourceManager,
                proposedSymbol);
        }
    }
}
