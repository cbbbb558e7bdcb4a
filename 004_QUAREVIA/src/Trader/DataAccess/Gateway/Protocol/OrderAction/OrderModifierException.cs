using QUAREVIA.Trader.Core.Exceptions;


namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction
{
    /// <summary>
    /// The OrderModifierException class for the situations when Gateway orders modification failed.
    /// </summary>
    public sealed class OrderModifierException : QUAREVIAException
    {
        /// <summary>
        /// Carries only a message text.
        /// </summary>
        public OrderModifierException(string message)
            : base(message)
        { }
    }
}
