/*
 * Wraps one gateway query for an account and delivers its response to a callback on the
 * synchronizer's context. The gateway side takes the query from GetRequestMessage and offers
 * responses to DispatchResponse. DispatchResponse lets the response match itself against this
 * query and call processResponse. Cancel may be called at any point to stop delivery. Instances
 * come only from the static factories, which build the query from the account's id or FCM id, or
 * take a query that is already built.
 */
using System;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using Protocol = QUAREVIA.Trader.DataAccess.Gateway.Protocol;

namespace QUAREVIA.Trader.Domain.OrderRouting.Account
{
    public sealed partial class GatewayQueryCommand : IGatewayCommand
    {
        #region Fields
        private readonly Action<IAccount, S2CQueryResponse> _callback;
        private readonly GatewayQuery _request;
        /// <summary>
        /// Read both on the response path and inside the posted delegate, so a Cancel made after a
        /// response arrives is still seen before the callback runs.
        /// </summary>
        private ThreadSafeBoolean _canceled;
        #endregion

        #region Constructors
        private GatewayQueryCommand( IAccount account, GatewayQuery query, Action<IAccount, S2CQueryResponse> callback )
        {
            QUAREVIA.Framework.Core.Utility.QUAREVIAUtils.VerifyArgumentNotNull(account, "account");
            QUAREVIA.Framework.Core.Utility.QUAREVIAUtils.VerifyArgumentNotNull(callback, "completed");

            Account = account;
            _callback = callback;
            _request = query;
            _canceled = default(ThreadSafeBoolean);
            _canceled.SetValue( false );
        }
        #endregion

        #region Properties
        public IAccount Account { get; private set; }
        #endregion

        #region Methods
        #region IGatewayCommand Members
        public IGatewayRequest GetRequestMessage()
        {
            return _request;
        }

        public bool DispatchResponse( IGatewayResponse response )
        {
            // The cast throws InvalidCastException for a response that does not implement this
            // match interface; otherwise the return value is whatever Match reports.
            return ((IGatewayMatch<GatewayQuery, GatewayQueryResponse>)response).Match(_request, processResponse);
        }

        public void Cancel()
        {
            _canceled.SetValue( true );
        }

        private void processResponse( GatewayQueryResponse response )
        {
            if( _canceled.GetValue() )
                return;

            // Cancel is checked again inside the posted delegate because it may happen after the
            // post but before the context runs it. The first check only avoids posting at all.
            Synchronizer.Context.Post( o =>
                        {
                            if( !_canceled.GetValue() )
                                _callback( Account, new S2CQueryResponse( response ) );
                        }, null);
        }
        #endregion

        #endregion
    }
    public sealed partial class GatewayQueryCommand
    {
        #region Methods
        public static GatewayQueryCommand ForInstrumentEnablements( IAccount account, Action<IAccount, S2CQueryResponse> callback )
        {
            return new GatewayQueryCommand( account,
                new GatewayQuery( Protocol.Enablements.AccountInstrumentsQuery.GetQueryForAccount( account.AccountId ) ), callback );
        }

        public static GatewayQueryCommand ForOrderEnablements( IAccount account, Action<IAccount, S2CQueryResponse> callback )
        {
            return new GatewayQueryCommand( account,
                new GatewayQuery( Protocol.Enablements.OrderEnablementsQuery.GetQueryForFcm(account.FcmId) ), callback );
        }

        internal static GatewayQueryCommand ForParticularQuery( IAccount account, Action<IAccount, S2CQueryResponse> callback, GatewayQuery query )
        {
            return new GatewayQueryCommand( account,query,callback );
        }
        #endregion
    }
}
