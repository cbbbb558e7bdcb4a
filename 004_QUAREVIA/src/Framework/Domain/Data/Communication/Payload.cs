/*
 * Builds and splits message payloads. A Payload collects messages in a bit writer, each one
 * preceded by its length as a variable-length count. The static GetMessages turns received bytes
 * back into a list of messages, using the payload data type to decide how. For PackedBinary it
 * reads counted byte arrays until no bits remain, while LegacyPacket and String carry one message
 * made of the whole given range. An instance can be reused after Reset, which keeps the writer but
 * clears the type and the message count.
 */
using System;
using System.Collections.Generic;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Framework.Domain.DataContract.Communication;
using QUAREVIA.Framework.Domain.DataContract.Exceptions;

namespace QUAREVIA.Framework.Domain.Data.Communication
{
  public sealed class Payload
  {
    private int _messageCount;
    private IBitWriter _payloadData;

    /// <summary>
    /// Splits the whole array; a null array throws when its Length is read, before the range
    /// overload runs.
    /// </summary>
    public static IList<Byte[]> GetMessages(PayloadDataType payloadDataType, Byte[] payloadBytes)
    {
      return GetMessages(payloadDataType, payloadBytes, 0, payloadBytes.Length);
    }

    /// <exception cref="ArgumentOutOfRangeException"><paramref name="offset"/> + <paramref name="length"/> is greater than <paramref name="payloadBytes"/> length
    /// or <paramref name="offset"/> or <paramref name="length"/> is negative.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="payloadBytes"/> is null.</exception>
    public static IList<byte[]> GetMessages(PayloadDataType payloadDataType, byte[] payloadBytes, int offset, int length)
    {
      IList<Byte[]> messages = null;
      switch (payloadDataType)
      {
        case PayloadDataType.PackedBinary:
          messages = new List<Byte[]>();
          // If reading fails, the exception is logged and the messages read before the failure are
          // still returned, so a caller can get a partial list instead of an exception.
          try
          {
            IBitReader reader = new BitReader(payloadBytes, offset, length);
            while (reader.AvailableBits > 0)
            {
              messages.Add(reader.ReadCountedByteArray());
            }
          }
          catch (ArgumentException e)
          {
            Log.Error(e, "Message is not long enough to parse.");
          }
          catch (QUAREVIAException e)
          {
            Log.Error(e, "Message is not long enough to parse.");
          }
          break;
        case PayloadDataType.LegacyPacket :
        case PayloadDataType.String :
          messages = new List<byte[]>();
          messages.Add(ArrayUtil.Slice(payloadBytes, offset, length));
          break;
      }
      // Any other data type, such as Undefined, matches no case, so null is returned.
      return messages;
    }

    public int MessageCount
    {
      get { return _messageCount; }
    }

    private PayloadDataType _payloadDataType = PayloadDataType.Undefined;

    public PayloadDataType PayloadDataType
    {
      get { return _payloadDataType; }
      set { _payloadDataType = value; }
    }

    public Byte[] Data
    {
      get { return _payloadData.Bytes; }
    }

    public int Size
    {
      get { return _payloadData.BytesWritten; }
    }

    public Payload(PayloadDataType payloadDataType) : this(payloadDataType, 0)
    {
    }

    public Payload(PayloadDataType payloadDataType, int capacity)
    {
      _payloadDataType = payloadDataType;
      _payloadData = new BitWriter(capacity);
    }

    public Payload(PayloadDataType payloadDataType, byte[] payloadBytes)
    {
      _payloadDataType = payloadDataType;
      _payloadData = new BitWriter(payloadBytes.Length);
      // The raw bytes are copied in unchanged, so MessageCount stays zero even if they hold packed
      // messages.
      _payloadData.WriteByteArray(payloadBytes);
    }

    public void AddMessage(byte[] message)
    {
      // Each message is written as a variable-length count followed by its bytes; a 3-byte message
      // adds the count 3 and then the three bytes.
      _payloadData.WriteVarByteULong((ulong)message.Length);
      _payloadData.WriteByteArray(message);
      _messageCount++;
    }

    /// <summary>
    /// Reuses the existing writer when there is one, then sets the type back to Undefined and the
    /// count to zero.
    /// </summary>
    public void Reset()
    {
      if (_payloadData == null)
      {
        _payloadData = new BitWriter();
      }
      else
      {
        _payloadData.Reset();
      }
      _payloadDataType = PayloadDataType.Undefined;
      _messageCount = 0;
    }
  }
}
