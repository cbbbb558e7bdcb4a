using System;
using QUAREVIA.Framework.Domain.Data.Communication;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.AuthServiceWebReference;

namespace QUAREVIA.Trader.DataAccess.SessionManager
{
	/// <summary>
	/// Extension methods for helper purpose(serialization msg handling etc.)
	/// </summary>
	internal static class SessionManagerExtensions
	{
		private const int SYSTEM_TYPE = 14;

		/// <summary>
		/// Make request message.
		/// </summary>
		/// <typeparam name="TRequestData">Requset data type</typeparam>
		/// <param name="sessionManager">Session manager.</param>
		/// <param name="requestData">Request data.</param>
		/// <returns>An instance of <see cref="Request{T}"/>.</returns>
		public static Request<TRequestData> MakeRequestMessage<TRequestData>(this ISessionManager sessionManager, TRequestData requestData)
			where TRequestData : ISerializable
		{
			QUAREVIAUtils.VerifyArgumentNotNull(sessionManager, "sessionManager");
			QUAREVIAUtils.VerifyArgumentNotNull(requestData, "requestData");

			// Sender and response route both use this token's client number, so replies are routed
			// back to this client.
			SecurityToken token = sessionManager.AuthResult.Token;
			// The uint client number is cast to int and wraps to negative above int.MaxValue in an
			// unchecked build. The Guid constructor throws if SessionInfo is not a valid GUID.
			Request<TRequestData> request =
				new Request<TRequestData>(SYSTEM_TYPE, (int)token.ClientRomNumber, new Guid(token.SessionInfo), requestData);

			request.AddResponseRoute((int)token.ClientRomNumber);

			return request;
		}
	}
}
