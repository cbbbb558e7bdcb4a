using System;
using System.Collections;
using System.Collections.Generic;
using QUAREVIA.Trader.Core;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.DataServer.Protocol;
using QUAREVIA.Trader.DataAccess.Network;
using QUAREVIA.Trader.DataAccess.Network.Unicaster;
using QUAREVIA.Trader.DataAccess.SessionManager;
using QUAREVIA.Trader.DataAccess.SessionManager.Session.LoginModule;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Trader.DataAccess.DataServer
{
	/// <summary>
	/// The SecBuf session.
	/// </summary>
	/// <threadsafety static="true" instance="true"/>
	sealed class SecBufSubSession : BaseDataServerSubSession
	{
		const string SYSTEM_NAME_RESOURCE_ID = "LoginModule.SecBufSystemName";

		private readonly ISerializationFactory _serializationFactory;
		private readonly DataServerSubSession _dataServerSubSession;

		/// <summary>
		/// Static, so setting it makes every SecBuf session in the process also send the
		/// fake-client login.
		/// </summary>
		internal static bool IsFakeClient = false;
		internal EventHandler NeedResubscribe;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="SecBufSubSession"/>.
		/// </summary>
		/// <param name="dataServerSubSession">Equals to null if this secbuf is for master table</param>
		public SecBufSubSession(DataServerSubSession dataServerSubSession) : 
				base(SYSTEM_NAME_RESOURCE_ID)
		{
			// Null when this session serves the master table; the DataServerSubSession property
			// then returns null as well.
			_dataServerSubSession = dataServerSubSession;
			_serializationFactory = ComponentHome<IDataLineParserFactory>.GetComponent().GetSerializationFactory();
		}

		internal DataServerSubSession DataServerSubSession
		{
			get { return _dataServerSubSession; }
		}

		/// <summary>
		/// Gets the channel name for data server secondary stream.
		/// </summary>
		/// <value>The name of the channel.</value>
		protected override UnicasterChannels ChannelName
		{
			get { return UnicasterChannels.SecBuf; }
		}

		/// <summary>
		/// Gets the data server's subsystem as specified in the DataServer protocol.
		/// </summary>
		/// <value>
		/// The SecBuf sub-system.
		/// </value>
		protected override int Subsystem
		{
			get { return 1; }
		}

		/// <summary>
		/// Gets the payload types handled by the secondary stream.
		/// </summary>
		protected override PayloadDataType[] PayloadTypes
		{
			// One element holding the enum's default value, not an empty array.
			get { return new PayloadDataType[1]; }
		}

		#region Added Part For LoginModule

		/// <summary>
		/// Perform data server secondary stream login.
		/// </summary>
		internal override BaseLoginModule CreateLoginModule()
		{
			return new SecBufLoginModule(this);
		}

		#endregion Added Part For LoginModule

		/// <summary>
		/// Processes messages from the server.
		/// </summary>
		/// <param name="data">data raw data</param>
		protected override void ProcessMessageInternal(byte[] data)
		{
			// Process all messages in the secondary steam
			ArrayList deserialized = _serializationFactory.Deserialize(data) as ArrayList;

			// Payloads are split by type, keeping arrival order within each group.
			List<IDataServerData> resultServerData = new List<IDataServerData>();
			LinkedList<object> resultOtherData = new LinkedList<object>();
			// If Deserialize returns anything other than an ArrayList, deserialized is null and
			// this loop throws NullReferenceException.
			foreach (object messagePayload in deserialized)
			{
				if (messagePayload is IDataServerData)
				{
					resultServerData.Add(messagePayload as IDataServerData);
				}
				else
				{
					resultOtherData.AddLast(messagePayload);
				}
			}

			// Data-server payloads are raised even while disconnected, the rest only while
			// connected; within one message data-server payloads are always raised first.
			if(resultServerData.Count > 0)
			{
				OnDataServerMessageReceived(resultServerData.ToArray(), false);
			}

			if (IsConnected && resultOtherData.Count > 0)
			{
				OnSecBufMessageReceived(resultOtherData);
			}
		}

		#region New API handling

		/// <summary>
		/// Sends a login request to the server.
		/// </summary>
		/// <returns>Tag number of command.</returns>
		internal uint SendLoginRequest()
		{
			// In fake-client mode the marker login goes out first and the normal login still
			// follows; only the normal login's tag is returned.
			if (IsFakeClient)
			{
				DataServerRequest<SecBufRequestData> fakeLoginRequest = SecBufRequestFactory
						.CreateFakeClientLoginRequest(ComponentHome<ISessionManager>.GetComponent().AuthResult.Token.ClientRomNumber);
				SendRequest(fakeLoginRequest);
			}

			DataServerRequest<SecBufRequestData> loginRequest = SecBufRequestFactory
					.CreateLoginRequest(ComponentHome<ISessionManager>.GetComponent().AuthResult.Token.ClientRomNumber);
			return SendRequest(loginRequest);
		}

		#endregion

		public void NotifyNeedResubscribe()
		{
			// Copying the delegate first stops a handler removed on another thread between the
			// check and the call from causing a null call. Event args are null.
			EventHandler handler = NeedResubscribe;
			if (handler != null)
			{
				handler(this, null);
			}
		}
	}
}
