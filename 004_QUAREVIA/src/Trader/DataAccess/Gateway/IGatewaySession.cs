/*
 * Declares the contract of the gateway session. It has events raised as connection, logon,
 * account, order, reject, message and environment traffic arrives. Its methods send commands,
 * typed messages, raw XML and queries, most of them taking a callback for the reply. Per
 * NotifyAccountsDataIsReady, a logon only completes or fails once that method is called with the
 * outcome of setting up the accounts.
 */
using System;
using QUAREVIA.Trader.Core.Exceptions;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.DataAccess.SessionManager.Session;

namespace QUAREVIA.Trader.DataAccess.Gateway
{
    /// <summary>The session with the order gateway (GatewaySessionImpl).</summary>
    [QUAREVIA.Trader.Core.ComponentFramework.ComponentName("GatewaySession")]
    public interface IGatewaySession : ILogicalSession
    {
        int SessionId { get; }

        int TraderId { get; }

        event Action ConnectStarted;

        event Action ReLoginStarted;

        event Action<AccountData[]> AccountsReceived;

        event Action<QUAREVIALocalizableException> ForcedLogoffEvent;

        event Action<GatewayOrderStatus[], GatewayTrailingPrice[]> OrderEvent;

        event Action<Byte[]> OrderEventMessageReceived;

        event Action<CMessageMessage> CMessageEvent;

        event Action<RejectMessage> RejectMessage;

        event Action<EnvironmentChangeMessage> EnvironmentEventReceived;

        /// <summary>
        /// The command supplies its own request through GetRequestMessage and picks out its own
        /// responses through DispatchResponse, as CollateralsCommand does.
        /// </summary>
        void ExecuteCommand(IGatewayCommand gatewayCommand);

        void SendMessageToGateway(GatewayRequestMessage message);

        void SendRawXmlMessage(String xmlGatewayMessage);

        void SendRawXmlMessageWithCallback(Guid messageId, String xmlGatewayMessage, Action<S2CQueryResponse> callback);

        void SendChangePasswordMessage(string oldPassword, string newPassword, Action<GatewayResponseMessage> callback);

        void SendLogonMessage(LogonMessage message, Action<GatewayResponseMessage> callback);

        void SendLogoffMessage(Action<GatewayResponseMessage> callback);

        void Query(C2SQueryMessage queryMessage, Action<S2CQueryResponse> callback);

        /// <summary>Tells the session whether the accounts of the logon could be set up; the logon completes or fails with it.</summary>
        void NotifyAccountsDataIsReady(bool isSussessfull);
    }
}
