/*
 * Immutable value carrying the index of the next address to try and whether reconnecting is
 * allowed; a default instance holds index 0 and false.
 */
namespace QUAREVIA.Trader.DataAccess.Network.Unicaster.FailoverStrategy
{
    public struct NextAddressEventArgs
    {
        private readonly int _addressIndex;
        private readonly bool _allowReconnection;

        public NextAddressEventArgs(int addressIndex, bool allowReconnection)
        {
            _addressIndex = addressIndex;
            _allowReconnection = allowReconnection;
        }

        public int AddressIndex
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return _addressIndex;
            }
        }

        public bool AllowReconnection
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return _allowReconnection;
            }
        }

    }
}
