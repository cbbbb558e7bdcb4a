using QUAREVIA.Trader.Core.Exceptions;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction
{
    /// <summary>The order is in a state that does not allow the change.</summary>
    public sealed class ChangeOrderException : QUAREVIAException
    {
        public ChangeOrderException(string message)
            : base(message)
        { }
    }

    /// <summary>The modification asked for changes nothing of the order.</summary>
    public sealed class NotModifiedOrderException : QUAREVIAException
    {
        public NotModifiedOrderException()
            : base("The modification does not change the order.")
        { }
    }
}
