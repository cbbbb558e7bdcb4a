/*
 * Exception for an unavailable network; its three constructors pass the message and inner
 * exception to the base class.
 */
using QUAREVIA.Trader.Core.Exceptions;

namespace QUAREVIA.Trader.DataAccess.SessionManager.Session
{
    public sealed class NetworkUnavailableException : QUAREVIAException
    {
        public NetworkUnavailableException() 
        {
        }

        public NetworkUnavailableException(string message) : base(message)
        {
        }

        public NetworkUnavailableException(string message, System.Exception innerException) : base(message, innerException)
        {
        }
    }
}
