/*
 * Builds the binary requests a client sends to the DataServer, with one factory method per request
 * kind. Each method fills a ClientRequestData or LongClientRequestData header with the session
 * security id, request type, subtype, a direct-return flag and a payload length. It then wraps the
 * header in a DataServerRequest, whose optional callback writes the payload. The length given to
 * the header matches the bytes that callback writes. Methods that carry contract data also log the
 * request token and payload at debug level.
 */
using System;
using System.Linq;
using System.Text;

using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.MemoryMapping;

using QUAREVIA.Trader.DataAccess.DataServer.Enums;

namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol
{
	public static class ClientRequestFactory
	{
		#region Private constants
		/// <summary>
		/// Subtype 0 is used where a request type has no variants.
		/// </summary>
		const byte UNDEFINED_REQUEST_SUBTYPE = (byte)0;
		const bool RESPONSE_RETURN_DIRECTLY = true;
		const bool RESPONSE_RETURN_INDIRECTLY = false;
		#endregion

		#region Public methods
		/// <summary>
		/// The time-line request is a header only, with no payload writer.
		/// </summary>
		public static DataServerRequest<ClientRequestData> CreateLineTimeUpdateRequest(uint sessionSecurityId)
		{
			var cd = new ClientRequestData(sessionSecurityId, ClientDataRequestType.TimeLine, UNDEFINED_REQUEST_SUBTYPE, RESPONSE_RETURN_DIRECTLY);
			return new DataServerRequest<ClientRequestData>(cd, RESPONSE_RETURN_DIRECTLY);
		}

		public static DataServerRequest<ClientRequestData> CreateRealTimeDataFilteringRequest(uint sessionSecurityId)
		{
			// 2. Real-time data filtering state request [no params]
			var cd = new ClientRequestData(
				sessionSecurityId,
				ClientDataRequestType.EnableDataFiltering,
				UNDEFINED_REQUEST_SUBTYPE,
				RESPONSE_RETURN_DIRECTLY,
				(ushort)2);
			// The two-byte payload is a zero byte followed by a one byte, matching the length 2
			// given to the header.
			var req = new DataServerRequest<ClientRequestData>(cd, RESPONSE_RETURN_INDIRECTLY, writer =>
			{
				writer.Write((byte)0);
				writer.Write((byte)1);
			});
			return req;
		}


		public static DataServerRequest<ClientRequestData> CreateDOMBookInfoRequest(uint sessionSecurityId, uint invariantId, bool subscribe)
		{
			var cd = new ClientRequestData(
				sessionSecurityId,
				ClientDataRequestType.DOMBookInfo,
				UNDEFINED_REQUEST_SUBTYPE,
				!RESPONSE_RETURN_DIRECTLY,
				(ushort)5);

			// The payload is invariantId then the subscribe flag, so the length 5 counts four
			// bytes for the uint and one for the flag.
			var req = new DataServerRequest<ClientRequestData>(cd, RESPONSE_RETURN_DIRECTLY,
				 writer =>
				 {
					 writer.Write(invariantId);
					 writer.Write(subscribe);
				 });
			// The debug level is checked first, so the message is only formatted when it will be
			// written.
			if (ComponentHome<ILogger>.GetComponent().IsDebugEnabled)
			{
				string msg = string.Format("ST: Request to DataServer/SecBuff is amended [Token={0}, Data: InvariantId {1}, TurnOn {2}]", cd.Token, invariantId, subscribe);
				ComponentHome<ILogger>.GetComponent().Debug(msg);
			}
			return req;
		}

		public static DataServerRequest<ClientRequestData> CreateRealTimeDataFilteringRequest(uint sessionSecurityId, uint contractNumber, bool switchOn)
		{
			// generic contracts switching
			var cd = new ClientRequestData(
				sessionSecurityId,
				ClientDataRequestType.EnableDataFiltering,
				(byte)1,
				RESPONSE_RETURN_DIRECTLY,
				(ushort)6);
			// The leading byte 1 repeats the subtype given to the header. With contractNumber and
			// switchOn, the payload is 1 + 4 + 1 = 6 bytes.
			var req = new DataServerRequest<ClientRequestData>(cd, RESPONSE_RETURN_DIRECTLY,
				 writer =>
				 {
					 writer.Write((byte)1);
					 writer.Write(contractNumber);
					 writer.Write(switchOn);
				 });
			if (ComponentHome<ILogger>.GetComponent().IsDebugEnabled)
			{
				string msg = string.Format("ST: Request to DataServer/SecBuff is amended [Token={0}, Data: CNum {1}, TurnOn {2}]", cd.Token, contractNumber, switchOn);
				ComponentHome<ILogger>.GetComponent().Debug(msg);
			}
			return req;
		}

		public static DataServerRequest<ClientRequestData> CreateMasterTableDataRequest(uint sessionSecurityId, uint contractNumber)
		{
			// MasterTable data request [a single contract]
			var cd = new ClientRequestData(
				sessionSecurityId,
				ClientDataRequestType.MasterTableDataRequest1,
				(byte)1,
				!RESPONSE_RETURN_DIRECTLY,
				(ushort)4);
			// The payload is just the four-byte contract number, matching length 4.
			var req = new DataServerRequest<ClientRequestData>(cd, RESPONSE_RETURN_DIRECTLY,
				 writer => writer.Write(contractNumber));
			if (ComponentHome<ILogger>.GetComponent().IsDebugEnabled)
			{
				string msg = string.Format("ST: Request to DataServer/SecBuff is amended [Token={0}, Data: CNum {1}]", cd.Token, contractNumber);
				ComponentHome<ILogger>.GetComponent().Debug(msg);
			}
			return req;
		}

		// 4. Filter-list subscription requests [sets of contracts by contract number]
		public static DataServerRequest<LongClientRequestData> CreateFilterListRequest(uint sessionSecurityId, FilterListTypes filterListTypes, uint[] itemNumbers)
		{
			// A null array counts as empty, so the header, the payload writer and the log all see
			// zero contract numbers.
			int numberOfCNums = itemNumbers == null ? 0 : itemNumbers.Length;

			MTRequestContractListData mtRequestContractListData = new MTRequestContractListData(filterListTypes, (uint)numberOfCNums);
			// The length is the list header structure plus four bytes per contract; for three
			// contracts it is StructureSize + 12.
			var cd = new LongClientRequestData(
				sessionSecurityId,
				ClientDataRequestType.FilterListRequest3,
				UNDEFINED_REQUEST_SUBTYPE,
				!RESPONSE_RETURN_DIRECTLY,
				(uint)(mtRequestContractListData.StructureSize + 4 * numberOfCNums));

			// The second argument is true only when at least one contract number is sent.
			var req = new DataServerRequest<LongClientRequestData>(cd, numberOfCNums != 0,
				writer =>
				{
					writer.WriteStructure(mtRequestContractListData);
					foreach (uint cNum in itemNumbers ?? Enumerable.Empty<uint>())
						writer.Write(cNum);
				});
			if (ComponentHome<ILogger>.GetComponent().IsDebugEnabled)
			{
				// The capacity allows about eight characters per contract for the " #"-prefixed
				// numbers.
				StringBuilder sb = new StringBuilder(8 * numberOfCNums);
				foreach (uint cNum in itemNumbers ?? Enumerable.Empty<uint>())
				{
					sb.Append(" #");
					sb.Append(cNum);
				}
				string msg = string.Format("ST: Request to DataServer/SecBuff is amended [Token={0}, Data: Flags {1}, CNum(s){2}]", cd.Token, filterListTypes, sb);
				ComponentHome<ILogger>.GetComponent().Debug(msg);
			}
			return req;
		}
		#endregion
	}
}
