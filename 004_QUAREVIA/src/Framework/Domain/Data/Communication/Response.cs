/*
 * Carries the answer to a request message: it stores the originating system id and message id
 * together with an inner result of type TData, and it can write itself to a bit stream and rebuild
 * itself from one. Serialize writes the base dialogue fields, then both ids at fixed widths, then
 * the result's bytes. The reader constructor and Deserialize read in the same order and create
 * TData by reflection through its (byte, IBitReader) constructor. GetKey combines the two ids so
 * that a response can be matched to its request.
 */
using System;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Framework.Domain.DataContract.Communication;

namespace QUAREVIA.Framework.Domain.Data.Communication
{
  public sealed class Response<TData> : DialogueBase, IResponseMessage where TData : ISerializable
  {
    private TData _responseResult;
    private uint _requestMessageId;
    private int _requestSystemId;
	
		/// <summary>
		/// Both ids are taken from the request here; the result is not checked for null, unlike in
		/// the ResponseResult setter.
		/// </summary>
		public Response(IRequestMessage originalRequest, TData responseData) : base(originalRequest)
		{
      _requestMessageId = originalRequest.MessageId;
      _requestSystemId = originalRequest.OriginatorSystemId;
			_responseResult = responseData;
		}

		/// <exception cref="InvalidOperationException">If specified message type doesn't have valid constructor (byte, IBitReader).</exception>
    public Response(byte serializationVersion, IBitReader reader) : base(serializationVersion, reader)
		{
			deserialize(serializationVersion, reader);
		}
	
		/// <summary>
		/// The key has the form "system.message"; for system id 7 and message id 42 it is "7.42".
		/// </summary>
		public override object GetKey()
		{
			return string.Format("{0}.{1}", _requestSystemId, _requestMessageId);
		}

    public uint RequestMessageId
    {
      get { return _requestMessageId; }
    }
    
    public int RequestSystemId
    {
      get { return _requestSystemId; }
    }

    public TData ResponseResult
    {
			set
			{
				QUAREVIAUtils.VerifyArgumentNotNull(value, "value (ResponseResult)");
				_responseResult = value;
			}
			get { return _responseResult; }
		}
		
		/// <summary>
		/// Base fields must be read first because Serialize writes them before this type's own
		/// fields.
		/// </summary>
		public override void Deserialize(byte serializationVersion, IBitReader reader)
    {
      base.Deserialize(serializationVersion, reader);
      deserialize(serializationVersion, reader);
    }

		public override IBitWriter Serialize(byte serializationVersion)
    {
      IBitWriter writer = base.Serialize(serializationVersion);
			// The signed system id is written as unsigned and cast back to int when read.
			writer.WriteUInt((uint)_requestSystemId, CommunicationWidths.ORIGINATOR_SYSTEM_ID);
			writer.WriteUInt(_requestMessageId, CommunicationWidths.ORIGINATOR_MESSAGE_ID);
			// The result is serialized on its own and its bytes are appended after the two ids.
			IBitWriter resWriter = _responseResult.Serialize(serializationVersion);
			writer.WriteByteArray(resWriter.Bytes);
			
			return writer;
		}

		/// <summary>
		/// Equality needs base equality and equal results; the two request ids are not compared
		/// here.
		/// </summary>
		public override Boolean Equals(Object obj)
		{
			if (!base.Equals(obj))
			{
				return false;
			}
			Response<TData> response = obj as Response<TData>;
			if (response == null)
			{
				return false;
			}
			if (!Object.Equals(_responseResult, response._responseResult))
			{
				return false;
			}
			return true;
		}
		
		public override String ToString()
		{
			return new ToStringUtility(typeof(Response<TData>))
			.AppendBase(base.ToString())
			.Append("RequestSystemId", _requestSystemId)
			.Append("RequestMessageId", _requestMessageId)
			.Append("InnerData", _responseResult)
			.ToString();
		}
		
		/// <summary>
		/// Reads the ids in the order Serialize wrote them, then passes the same reader to TData's
		/// constructor so that it continues from the position after the ids.
		/// </summary>
		private void deserialize(byte serializationVersion, IBitReader reader)
		{
			_requestSystemId = (int)reader.ReadUInt(CommunicationWidths.ORIGINATOR_SYSTEM_ID);
			_requestMessageId = reader.ReadUInt(CommunicationWidths.ORIGINATOR_MESSAGE_ID);
        System.Reflection.ConstructorInfo constructorInfo = typeof(TData).GetConstructor(new System.Type[] { typeof(byte), typeof(IBitReader) });
			if (constructorInfo == null)
			{
				throw new InvalidOperationException(
					string.Format("Specified message {0} does not have a valid constructor (byte, IBitReader).", typeof(TData)));
			}
			try
			{
				// Failures from the constructor are logged with the type name and rethrown;
				// reflection wraps exceptions thrown inside the constructor in
				// TargetInvocationException.
				_responseResult = (TData)constructorInfo.Invoke(new System.Object[] { serializationVersion, reader });
			}
			catch (Exception e)
			{
				Log.Error(e, "Error occurred during deserializing message type {0}.", typeof(TData));
				throw;
			}
		}
	}
}
