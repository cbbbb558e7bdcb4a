/*
 * Handles the DataServer unicaster channel for quote data. Each message handed to
 * ProcessMessageInternal goes through a data server parser, and the parsed result is raised
 * through the base class. Outgoing requests are built with ClientRequestFactory. The parser is
 * fetched once from the component registry in the constructor, and the login module this class
 * creates is bound to this instance. Callers that learn of the first time stamp report it through
 * NotifyFirstTimeStamp, which raises FirstTimeStampReceived.
 */
using System;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Events;
using QUAREVIA.Trader.DataAccess.DataServer.Enums;
using QUAREVIA.Trader.DataAccess.DataServer.Protocol;
using QUAREVIA.Trader.DataAccess.Network;
using QUAREVIA.Trader.DataAccess.Network.Unicaster;
using QUAREVIA.Trader.DataAccess.SessionManager;
using QUAREVIA.Trader.DataAccess.SessionManager.Session.LoginModule;

namespace QUAREVIA.Trader.DataAccess.DataServer
{
    /// <summary>
    /// Data server subsession that receives quote data and sends requests: the line time request of
    /// the logon tagged with the client ROM number of the current session, the others with their own token.
    /// </summary>
    internal sealed class DataServerSubSession : BaseDataServerSubSession
    {
        private const string SYSTEM_NAME_RESOURCE_ID = "LoginModule.DataServerSystemName";
        private readonly IDataServerParser _parser;

        internal event EventHandler<QUAREVIAEventArgs<DateTime>> FirstTimeStampReceived;

        //Constructors
        public DataServerSubSession()
            : base(SYSTEM_NAME_RESOURCE_ID)
        {
            // An IDataLineParserFactory must be registered with ComponentHome before construction,
            // and the parser obtained here is kept for the life of the session.
            _parser = ComponentHome<IDataLineParserFactory>.GetComponent().GetDataServerParser();
        }

        #region BaseSubSession implementation

        protected override UnicasterChannels ChannelName
        {
            get { return UnicasterChannels.DataServer; }
        }

        protected override PayloadDataType[] PayloadTypes
        {
            get
            {
                // A new one-element array is built on every get, so changing a returned array does
                // not affect later reads.
                return new []
                       {
                           PayloadDataType.QuoteData
                       };
            }
        }

        protected override int Subsystem
        {
            get { return 2; }
        }

        internal override BaseLoginModule CreateLoginModule()
        {
            return new DataServerLoginModule(this);
        }

        protected override void ProcessMessageInternal(byte[] data)
        {
            var parsedData = _parser.ParseData(data);
            // A null parse result is dropped silently, so only payloads the parser recognises
            // reach OnDataServerMessageReceived.
            if (parsedData != null)
            {
                OnDataServerMessageReceived(parsedData, true);
            }
        }

        #endregion

        #region Internal Methods

        internal uint SendLineTimeUpdateRequest()
        {
            // The token is read at call time, so the session manager must already hold an
            // AuthResult with a token, or this line throws.
            return SendRequest(
                ClientRequestFactory.CreateLineTimeUpdateRequest(ComponentHome<ISessionManager>.GetComponent().AuthResult.Token.ClientRomNumber)
                                );
        }

        internal uint SendRealTimeDataFilteringRequest()
        {
            return SendRequest(ClientRequestFactory.CreateRealTimeDataFilteringRequest(NextToken()));
        }

        internal uint SendFilterListRequest(FilterListTypes filter, uint[] itemNumbers)
        {
            return SendRequest(ClientRequestFactory.CreateFilterListRequest(NextToken(), filter, itemNumbers));
        }

        internal void NotifyFirstTimeStamp(DateTime stamp)
        {
            // The delegate is copied first, so a handler removed between the null check and the
            // call cannot cause a NullReferenceException.
            var handler = FirstTimeStampReceived;
            if (handler != null)
            {
                handler(this, new QUAREVIAEventArgs<DateTime>(stamp));
            }
        }

        #endregion
    }
}
