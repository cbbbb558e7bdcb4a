using System;
using QUAREVIA.Trader.Core.MemoryMapping;

namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol
{
	/// <summary>
	/// Generic class for request description.
	/// </summary>
	/// <typeparam name="RequestDataType">
	/// Type of the request.
	/// </typeparam>
	public sealed class DataServerRequest<RequestDataType> where RequestDataType : struct, IDataServerRequestData
	{
		private readonly RequestDataType _requestData;
		private readonly bool _waitForResponses;
		private readonly byte[] _binaryRequestData;

		/// <summary>
		/// Initializes a new instance of the <see cref="DataServerRequest&lt;RequestDataType&gt;"/> class.
		/// </summary>
		/// <param name="requestData">Request data</param>
		/// <param name="waitForResponses">Flag that says if application waits for responses</param>
		/// <param name="writeData">Custom data writer performed in the end of other write operations</param>
		public DataServerRequest(RequestDataType requestData, bool waitForResponses, Action<MemoryBinaryWriter> writeData)
		{
			_requestData = requestData;
			_waitForResponses = waitForResponses;

			// Initial capacity is the header size; the payload grows the stream.
			using (MemoryBinaryWriter writer = new MemoryBinaryWriter(requestData.StructureSize))
			{
				// TRADE-14586
				// The first two bytes of source query - quantity of packages in this message.
				// We need to write command header before invocation 'writeData' delegate, because this delegate can
				// have writes that will count length of header.
				writer.WriteStructure(requestData);
				// The header is always written before writeData runs, so payload bytes follow it
				// and may count its length.
				if (writeData != null)
				{
					writeData(writer);
				}
				// The bytes are built once here; the stored RequestData is a copy and is not
				// re-serialized later.
				_binaryRequestData = writer.MemoryStream.ToArray();
			}
		}

		/// <summary>
		/// With no writer the bytes are the header alone.
		/// </summary>
		public DataServerRequest(RequestDataType requestData, bool waitForResponses)
			: this(requestData, waitForResponses, null)
		{
		}

		/// <summary>
		/// Gets value that represents Request data.
		/// </summary>
		public RequestDataType RequestData
		{
			get { return _requestData; }
		}

		/// <summary>
		/// Gets flag that shows if we need to wait for response.
		/// </summary>
		public bool WaitForResponses
		{
			get { return _waitForResponses; }
		}

		/// <summary>
		/// Gets raw data to be sended.
		/// </summary>
		public byte[] BinaryRequestData
		{
			get { return _binaryRequestData; }
		}
	}
}
