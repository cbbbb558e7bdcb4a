/*
 * Gives the data server line a shared response parser and a length-framed serializer.
 * DataServerParser walks a payload header by header and turns ping bodies into ServerPingRequest
 * objects. It hands every other body of a known type to the factory from its static table and
 * skips the rest. FramedSerializationFactory splits a packet into messages with UInt16 length
 * prefixes, and it prefixes an outgoing serialized message with its length. Neither helper keeps
 * per-call fields, so the single instances created here are returned on every call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Framework.Domain.DataContract.Communication;
using QUAREVIA.Trader.Core.MemoryMapping;
using QUAREVIA.Trader.DataAccess.DataServer.MasterTable;
using QUAREVIA.Trader.DataAccess.DataServer.Protocol.MasterTable;

namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol
{
    /// <summary>The parsers of the data server channels; one instance of each serves all sessions.</summary>
    internal sealed class DataLineParserFactoryImpl : IDataLineParserFactory
    {
        private readonly IDataServerParser _dataServerParser = new DataServerParser();
        private readonly ISerializationFactory _serializationFactory = new FramedSerializationFactory();

        public IDataServerParser GetDataServerParser()
        {
            return _dataServerParser;
        }

        public ISerializationFactory GetSerializationFactory()
        {
            return _serializationFactory;
        }
    }

    /// <summary>
    /// Parses the data server's responses. A payload holds responses one after the other, each the
    /// UInt32 token of its request, the Byte response type, the UInt32 length of its body and the
    /// body, which the factory of the response type reads.
    /// </summary>
    internal sealed class DataServerParser : IDataServerParser
    {
        /// <summary>
        /// These are the byte values of the type field. ServerPing has no factory entry because
        /// ParseData builds it directly.
        /// </summary>
        public enum ResponseType : byte
        {
            LineTimeUpdate = 1,
            MasterTableNotAvailable = 2,
            ServerPing = 3,
            DoMBookInfo = 4,
            RealTimeDataFiltering = 5,
            MasterTableData = 6,
            MasterTableDataComplete = 7
        }

        private static readonly Dictionary<ResponseType, IDataServerDataFactory> _factories =
            new Dictionary<ResponseType, IDataServerDataFactory>
            {
                { ResponseType.LineTimeUpdate, LineTimeUpdateResponse.Factory },
                { ResponseType.MasterTableNotAvailable, MasterTableNotAvailableResponse.Factory },
                { ResponseType.DoMBookInfo, DoMBookInfoResponse.Factory },
                { ResponseType.RealTimeDataFiltering, RealTimeDataFilteringResponse.Factory },
                { ResponseType.MasterTableData, MasterTableDataResponse.Factory },
                { ResponseType.MasterTableDataComplete, MasterTableDataCompleteResponse.Factory }
            };

        public IDataServerData[] ParseData(byte[] data)
        {
            var result = new List<IDataServerData>();
            using (var reader = new MemoryBinaryReader(data))
            {
                // A header is 9 bytes (4 + 1 + 4). When fewer remain, the loop ends and the
                // trailing bytes are ignored.
                while (reader.CanRead(sizeof(uint) + sizeof(byte) + sizeof(uint)))
                {
                    uint token = reader.ReadUInt32();
                    var type = (ResponseType)reader.ReadByte();
                    int length = (int)reader.ReadUInt32();
                    // The check comes before the read, so a body cut short by the end of the
                    // payload raises a format exception that carries the stream.
                    if (!reader.CanRead(length))
                        throw new DataServerResponseFormatException("Response body is longer than the payload", reader.MemoryStream);

                    // The body is consumed even for skipped types, so the next header starts in
                    // the right place.
                    var body = reader.ReadBytes(length);
                    IDataServerDataFactory factory;
                    if (type == ResponseType.ServerPing)
                    {
                        result.Add(new ServerPingRequest(body));
                    }
                    else if (_factories.TryGetValue(type, out factory))
                    {
                        // A reader over just the body keeps a factory from reading into the next
                        // response.
                        using (var bodyReader = new MemoryBinaryReader(body))
                        {
                            result.AddRange(factory.CreateDataServerData(token, bodyReader));
                        }
                    }
                }
            }
            // Returns null rather than an empty array when nothing was recognized. For example, a
            // payload holding only a 9-byte header of type 9 with length 0 adds nothing and
            // returns null.
            return result.Count == 0 ? null : result.ToArray();
        }
    }

    /// <summary>
    /// The serialization of the security buffer messages: a packet holds messages one after the
    /// other, each the UInt16 length of the serialized message followed by it.
    /// </summary>
    internal sealed class FramedSerializationFactory : ISerializationFactory
    {
        public Type BaseObjectType
        {
            get { return typeof(ISerializable); }
        }

        public PayloadDataType PayloadDataType
        {
            get { return PayloadDataType.LegacyPacket; }
        }

        /// <summary>The messages of the packet, in an ArrayList.</summary>
        public object Deserialize(byte[] packet)
        {
            var result = new ArrayList();
            int offset = 0;
            // Two bytes are needed for a length prefix, so a single trailing byte ends the loop
            // unread.
            while (offset + sizeof(ushort) <= packet.Length)
            {
                // BitConverter reads in the machine's byte order. Example: on a little-endian
                // machine, the bytes 03 00 x y z 02 00 u v give messages of 3 and 2 bytes, with
                // offset going 0, 2, 5, 7, 9.
                int length = BitConverter.ToUInt16(packet, offset);
                offset += sizeof(ushort);
                if (offset + length > packet.Length)
                    throw new InvalidDataException("Message is longer than the packet");

                // The BitReader covers only this message's bytes, and the SerializationData of the
                // result is what gets added.
                result.Add(SerializationFactory.DeserializeObject(new BitReader(packet, offset, length)).SerializationData);
                offset += length;
            }
            return result;
        }

        public byte[] Serialize(byte serializationVersion, object message)
        {
            var writer = SerializationFactory.SerializeObject(serializationVersion,
                SerializationFactory.NewSerializationObject((ISerializable)message));
            var framed = new byte[sizeof(ushort) + writer.BytesWritten];
            // Deserialize reads back this UInt16 prefix, so the serialized length must fit in 16
            // bits.
            BitConverter.GetBytes((ushort)writer.BytesWritten).CopyTo(framed, 0);
            // Exactly BytesWritten bytes are copied from the writer's buffer, directly after the
            // prefix.
            Array.Copy(writer.Bytes, 0, framed, sizeof(ushort), writer.BytesWritten);
            return framed;
        }
    }
}
