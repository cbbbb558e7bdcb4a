using System;
using QUAREVIA.Trader.Core.Exceptions;

namespace QUAREVIA.Trader.DataAccess.DataServer.Price
{
    /// <summary>A price text or value that cannot be converted to the price scale.</summary>
    [Serializable]
    public sealed class InvalidPriceInputException : QUAREVIAException
    {
        public InvalidPriceInputException(string message)
            : base(message)
        {
        }
    }
}
