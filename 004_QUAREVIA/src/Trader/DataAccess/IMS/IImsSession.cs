using System;
using QUAREVIA.Framework.Domain.Data.Communication;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.SessionManager.Session;

namespace QUAREVIA.Trader.DataAccess.IMS
{
	/// <summary>
	/// Provides to send requests and receive responses
	/// </summary>
	[ComponentName("ImsSession")]
	public interface IImsSession : ILogicalSession
	{
		/// <summary>
		/// Register ims message handler
		/// </summary>
		void RegisterImsMessageHandler(System.Type messageType, Action<ISerializable> handler);
		
		/// <summary>
		/// Unregister ims message handler
		/// </summary>
		void UnregisterImsMessageHandler(System.Type messageType, Action<ISerializable> handler);

		/// <summary>
		/// Send request
		/// </summary>
		void SendRequest<TRequestData>(Request<TRequestData> request) where TRequestData : ISerializable;

		/// <summary>
		/// Relogon occurs
		/// </summary>
		event Action Relogon;
	}
}
