using System;
using System.Collections.Generic;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Events;
using QUAREVIA.Trader.DataAccess.DataServer.Protocol;
using QUAREVIA.Trader.DataAccess.SessionManager.Session;

namespace QUAREVIA.Trader.DataAccess.DataServer
{
    /// <summary>
    /// The session with the data server: its data server channel (requests and their responses)
    /// and its security buffer channel (quotes), connected and logged on together.
    /// </summary>
    [ComponentName("DataServerSession")]
    public interface IDataServerSession : ILogicalSession
    {
        event EventHandler<ClientResponseEventArgs<IDataServerData[]>> DataServerMessage;

        event EventHandler<ClientResponseEventArgs<LinkedList<object>>> SecBufMessage;

        event EventHandler<QUAREVIAEventArgs<DateTime>> FirstTimeStampReceived;

        /// <summary>The security buffer was logged on again: subscriptions have to be made again.</summary>
        event EventHandler NeedResubscribe;

        /// <summary>Subscribes to or unsubscribes from the book of the instrument; returns the request token.</summary>
        uint SendDomRequest(bool subscribe, int invariantId);

        uint SendRealTimeDataFilteringRequest(uint contractNumber, bool switchOn);

        uint SendFilterListRequest(uint contractNumber, bool subscribe);

        uint SendFilterListRequestForUnsubscribe(uint[] contractNumbers);
    }
}
