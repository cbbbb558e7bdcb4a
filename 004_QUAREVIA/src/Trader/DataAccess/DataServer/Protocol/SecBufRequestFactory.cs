using System;
using System.Net;
using System.Text;

namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol
{
	/// <summary>
	/// Fabric class for creating dataserver requests.
	/// </summary>
	public static class SecBufRequestFactory
	{
		private struct ClientVersion
		{
			private static ulong FullVersion
			{
				get { return 34432483328UL; }
			}

			public static byte[] FullVersionBytes
			{
				get
				{
					byte[] data = new byte[6];
					// Writes the low 48 bits of FullVersion, most significant byte first; any
					// higher bits are dropped.
					for (int i = 5; i >= 0; i--)
					{
						data[5 - i] = (byte) (FullVersion >> (i*8));
					}

					return data;
				}
			}
		}

		private const int FAKE_CLIENT_MARKER = 0xFF;

		/// <summary>
		/// Creates the login request.
		/// </summary>
		/// <param name="sessionSecurityId">The session security id.</param>
		/// <returns></returns>
		public static DataServerRequest<SecBufRequestData> CreateLoginRequest(uint sessionSecurityId)
		{
			byte[] version = ClientVersion.FullVersionBytes;
			string clientName = Dns.GetHostEntry(Dns.GetHostName()).HostName;
			// ASCII gives one byte per character, so the copy fills every byte except the trailing
			// zero.
			byte[] hostNameBytes = new byte[clientName.Length + 1]; // an extra zero for safety
			Array.Copy(Encoding.ASCII.GetBytes(clientName), hostNameBytes, clientName.Length);

			// Counts version (6), security id (4) and the name characters; the trailing zero
			// written after the name is not counted. Host "ab": length 12, 13 payload bytes
			// written.
			int length = version.Length + 4 // sizeof(clientSoftVersion) + sizeof(sessionSecurityId)
			             + clientName.Length;
			SecBufRequestData data = new SecBufRequestData(sessionSecurityId, 3, length);
			return new DataServerRequest<SecBufRequestData>(data, false,
				                                                writer =>
					                                                {
						                                                writer.Write(version);
						                                                writer.Write(sessionSecurityId);
						                                                writer.Write(hostNameBytes);
					                                                });
		}

		/// <summary>
		/// Creates fake client login request.
		/// </summary>
		/// <param name="sessionSecurityId">The session security id.</param>
		/// <returns>Login request for sec buffer connection.</returns>
		public static DataServerRequest<SecBufRequestData> CreateFakeClientLoginRequest(uint sessionSecurityId)
		{
			// The marker takes the place of the command code used by the normal login, with a
			// declared length of 1.
			SecBufRequestData data = new SecBufRequestData(sessionSecurityId, 
			                                               FAKE_CLIENT_MARKER,
			                                               1);
			return new DataServerRequest<SecBufRequestData>(data, false,
			                                                writer =>
				                                                {
					                                                writer.Write(0);
				                                                });
		}

		/// <summary>
		/// Creates the ping response.
		/// </summary>
		/// <param name="sessionSecurityId">The session security id.</param>
		/// <param name="data">Ping data which will be sent back.
		/// The same ping data that was recived in ping request. The same bytes.
		/// Byte arrays are equal.
		/// </param>
		/// <returns>Ping response.</returns>
		public static DataServerRequest<SecBufRequestData> CreatePingResponse(uint sessionSecurityId, byte[] data)
		{
			// Ping bytes are echoed unchanged and length equals data.Length; a null data throws
			// before any request is built.
			SecBufRequestData request = new SecBufRequestData(sessionSecurityId, 4, data.Length);
			return new DataServerRequest<SecBufRequestData>(request, false,
			                                                writer => writer.Write(data));
		}
	}
}
