/*
 * Base type for decoded server messages, holding the session id and the raw bytes. The nested
 * factory base ties one payload type to one message type. It registers itself under that payload
 * type in a shared dictionary. When asked for a message, it builds one only for a payload of that
 * exact type and stamps the session id on it.
 */
using System;
using System.Collections.Generic;
using QUAREVIA.Trader.DataAccess.Resources;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
    /// <summary>
    /// One of messages (responses) we receive from the server.
    /// You must listen to these message if you have subscribed for "GatewayResponse" even.
    /// </summary>
    public abstract class GatewayResponseMessage
    {
        public int SessionId;

        public byte[] RawData { get; set; }

        protected GatewayResponseMessage()
        {
        }

        protected abstract class GatewayResponseMessageFactoryBase<T> : IGatewayResponseMessageFactory
            where T : class
        {
            protected abstract GatewayResponseMessage GetMessage(T data);

            public void Register(IDictionary<Type, IGatewayResponseMessageFactory> factoryList)
            {
                // Dictionary.Add throws if the payload type is already registered, so each payload
                // type can have only one factory.
                factoryList.Add(typeof(T), this);
            }

            GatewayResponseMessage IGatewayResponseMessageFactory.GetMessage(object payload, int sessionId)
            {
                // A payload of another type gives null instead of an exception, leaving the caller
                // to treat it as unhandled.
                var typedPayload = payload as T;
                if (null == typedPayload)
                {
                    return null;
                }
                var res = GetMessage(typedPayload);
                if (null != res)
                {
                    // The session id is set here, after the subclass builds the message, so
                    // subclasses need not handle it.
                    res.SessionId = sessionId;
                }
                return res;
            }
        }

        public interface IGatewayResponseMessageFactory
        {
            void Register(IDictionary<Type, IGatewayResponseMessageFactory> factoryList);
            GatewayResponseMessage GetMessage(object payload, int sessionId);
        }
    }
}
