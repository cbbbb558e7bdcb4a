/*
 * Carries messages the gateway sends to the client. ClientMessageData holds one message's id,
 * severity, send and expiration times, sender, subject, body and error code, and CMessageMessage
 * wraps it as a response message. A factory nested in CMessageMessage is added to the shared
 * type-to-factory dictionary by RegisterFactory. It turns each incoming GatewayClientMessage into
 * a CMessageMessage by passing the raw fields through the converting constructor.
 */
using System;
using System.Collections.Generic;
using QUAREVIA.Trader.Core;
using QUAREVIA.Trader.DataAccess.Gateway;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
	#region Arg Class

	public struct ClientMessageData
	{
		public int Id;
		public MessageSeverity Severity;
		public DateTime SendTime;
		public DateTime ExpirationTime;
		public string Source;
		public string Subject;
		public string Body;
		public int ErrorCode;

		public ClientMessageData(int id, MessageSeverity severity, DateTime sendTime, DateTime expirationTime,
								string source, string subject, string body, int errorCode)
		{
			Id = id;
			Severity = severity;
			SendTime = sendTime;
			ExpirationTime = expirationTime;
			Source = source;
			Subject = subject;
			Body = body;
			ErrorCode = errorCode;
		}

		/// <summary>
		/// An id or error code that converts to int.MinValue is stored as 0, and a severity outside
		/// the four known values throws ArgumentException.
		/// </summary>
		public ClientMessageData(string xmlId, GatewayMessageSeverity xmlSeverity, string xmlWhen, string xmlExpiration,
								 string xmlSource, string xmlSubject, string xmlText, string xmlErrorCode) {
			Id = GatewayUtilities.ConvertIntFromGWFormatOptional(xmlId);
			if (Id == int.MinValue) {
				Id = 0;
			}
			switch (xmlSeverity) {
				case GatewayMessageSeverity.Error:
					Severity = MessageSeverity.Error;
					break;

				case GatewayMessageSeverity.Warning:
					Severity = MessageSeverity.Warning;
					break;

				case GatewayMessageSeverity.Info:
					Severity = MessageSeverity.Info;
					break;

				case GatewayMessageSeverity.Log:
					Severity = MessageSeverity.Log;
					break;

				default:
					throw new ArgumentException("Unknown Client Message severity");
			}
			SendTime = GatewayUtilities.ConvertDateTimeFromGWFormat(xmlWhen);
			ExpirationTime = xmlExpiration.ToGatewayDateTime();
			Source = xmlSource;
			Subject = xmlSubject;
			Body = xmlText;
			ErrorCode = GatewayUtilities.ConvertIntFromGWFormatOptional(xmlErrorCode);
			if (ErrorCode == int.MinValue) {
				ErrorCode = 0;
			}
		}
	}
	#endregion //Arg Class

	public sealed class CMessageMessage : GatewayResponseMessage
	{
		private class MessageFactory : GatewayResponseMessageFactoryBase<GatewayClientMessage>
		{
			protected override GatewayResponseMessage GetMessage(GatewayClientMessage data)
			{
				return new CMessageMessage(data);
			}
		}

		internal static void RegisterFactory(IDictionary<Type, IGatewayResponseMessageFactory> factories)
		{
			new MessageFactory().Register(factories);
		}

		private readonly ClientMessageData _data;

		/// <summary>
		/// The body is obtained by casting the Message element to string, and its severity goes
		/// through the converting constructor.
		/// </summary>
		private CMessageMessage(GatewayClientMessage data)
		{
			_data = new ClientMessageData(data.Id, data.Message.Severity, data.When, data.Expiration,
										 data.From, data.Subject, (string)data.Message, data.ErrorCode);
		}

		/// <summary>
		/// Builds a message from data that is already converted, tagged with the given session id.
		/// </summary>
		internal CMessageMessage(int sessionID, ClientMessageData messageData)
		{
			_data = messageData;

			SessionId = sessionID;
		}

		public ClientMessageData MessageData
		{
			get { return _data; }
		}
	}
}
