/*
 * Moves through the address list once, in order, for login connections. Each call to
 * GetNextAddressIndex steps the index forward. Once it would pass the last address, reconnection
 * is switched off and the last index keeps coming back. For example, with 3 addresses the calls
 * return 1, then 2, then 2 with reconnection off.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Net.Sockets;


namespace QUAREVIA.Trader.DataAccess.Network.Unicaster.FailoverStrategy
{
    internal sealed class LoginFailoverStrategy : BaseFailoverStrategy
    {
        #region Constructors

        public LoginFailoverStrategy(
			int addressListCount, 
			string channelName, 
			Action<NextAddressEventArgs> callback)
			: base(addressListCount, channelName, false, callback)
        {
        }
		
        #endregion

        #region BaseFailoverStrategy Members
		
        protected override int GetNextAddressIndex()
        {
            int nextIndex = _currentAddressIndex + 1;
            
            if (nextIndex < AddressListCount)
            {
                _currentAddressIndex = nextIndex;
            }
            else
            {
                _allowReconnection = false;
            }

            return _currentAddressIndex;
        }

		[DebuggerStepThrough]
		protected override bool GetAllowReconnection()
		{
			return _allowReconnection;
		}

        #endregion
        
        #region Fields

        private int _currentAddressIndex;
        private bool _allowReconnection = true;

        #endregion
    }
}
