// Stand-in for the QUAREVIA data server, which can't be had: a NETS listener on 127.0.0.1 taking both sessions
// a client opens to the address it is balanced to, the data line and the security buffer, speaking the formats of the library's own request
// writers (ClientRequestFactory, SecBufRequestFactory) and response readers (DataServerParser, the framed
// serialization of the security buffer). It answers the line time with its clock, takes filter list
// subscriptions (answered with the master table record of each contract: its last bid, ask and trade and
// three sessions at its price), real time filtering requests and book requests (answered with five levels a side)
// for the contracts of the instruments it is given, and
// streams best bid/ask and trades for each subscribed contract: the last price walks by whole ticks from
// the instrument's price, the bid and ask stand a tick either side.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Market.Domain.Data.Basic;
using QUAREVIA.Market.Domain.Data.Quote;
using QUAREVIA.Trader.DataAccess.DataServer.MasterTable.Data.Session;
using QUAREVIA.Trader.DataAccess.DataServer.Protocol.MasterTable;

namespace QuareviaServers
{
    /// <summary>An instrument the data and metadata server stand-ins serve.</summary>
    public sealed class DataServerInstrument
    {
        public DataServerInstrument(string symbol, int instrumentId, int contractNumber, double tickSize, double tickValue, double price)
        {
            Symbol = symbol;
            InstrumentId = instrumentId;
            ContractNumber = contractNumber;
            TickSize = tickSize;
            TickValue = tickValue;
            Price = price;
        }

        public string Symbol { get; private set; }
        public int InstrumentId { get; private set; }
        public int ContractNumber { get; private set; }
        public double TickSize { get; private set; }
        public double TickValue { get; private set; }

        /// <summary>The last price; the data server moves it.</summary>
        public double Price { get; set; }
    }

    public sealed class DataServer : IDisposable
    {
        // Request types of ClientDataRequestType and SecBufRequestFactory, response types of DataServerParser.
        private const byte TIME_LINE = 1, ENABLE_DATA_FILTERING = 2, SECBUF_LOGIN = 3, DOM_BOOK_INFO = 3, FILTER_LIST = 5;
        private const byte LINE_TIME_RESPONSE = 1, DOM_BOOK_INFO_RESPONSE = 4, REAL_TIME_FILTERING_RESPONSE = 5, MASTER_TABLE_DATA = 6, MASTER_TABLE_COMPLETE = 7;
        private const uint SUBSCRIBE = 1;
        private const int QUOTE_DATA = 1, LEGACY_PACKET = 0;
        private const byte SERIALIZATION_VERSION = 1;
        private const int DOM_LEVELS = 5;
        private static readonly DateTime ATIME_BASE_CST = new DateTime(1900, 1, 1, 6, 0, 0, DateTimeKind.Utc);

        private readonly Dictionary<int, DataServerInstrument> _byContract;
        private readonly DataServerNetsListener _listener;
        // By the client's security id (the token of its line time request and its security buffer login):
        // its sessions and subscribed contracts; the client of each session.
        private readonly Dictionary<uint, uint> _clients = new Dictionary<uint, uint>();
        private readonly Dictionary<uint, uint> _dataSessions = new Dictionary<uint, uint>();
        private readonly Dictionary<uint, uint> _secBufSessions = new Dictionary<uint, uint>();
        private readonly Dictionary<uint, HashSet<int>> _subscriptions = new Dictionary<uint, HashSet<int>>();
        private readonly Random _random = new Random();
        private readonly Timer _quotes;

        public DataServer(IEnumerable<DataServerInstrument> instruments, int quoteIntervalMilliseconds = 200)
        {
            _byContract = instruments.ToDictionary(i => i.ContractNumber);
            _listener = new DataServerNetsListener("DataServer", process);
            _quotes = new Timer(state => publishQuotes(), null, quoteIntervalMilliseconds, quoteIntervalMilliseconds);
        }

        /// <summary>The port both sessions connect to.</summary>
        public int Port
        {
            get { return _listener.Port; }
        }

        /// <summary>The contracts a client (by security id) is subscribed to now.</summary>
        public int[] Subscribed(uint securityId)
        {
            lock (_subscriptions)
            {
                HashSet<int> contracts;
                return _subscriptions.TryGetValue(securityId, out contracts) ? contracts.ToArray() : new int[0];
            }
        }

        public void Dispose()
        {
            _quotes.Dispose();
            _listener.Dispose();
        }

        /// <summary>
        /// The line time and filter list requests come on the data line, the real time filtering,
        /// book and login requests on the security buffer. The line time request and the login name the
        /// client by their token, its security id; the others have a token of their own, echoed in the answer.
        /// </summary>
        private void process(uint session, int type, byte[] request)
        {
            if (type != LEGACY_PACKET)
            {
                return;
            }
            var reader = new BinaryReader(new MemoryStream(request));
            uint token = reader.ReadUInt32();
            byte requestType = reader.ReadByte();
            uint client;
            lock (_subscriptions)
            {
                // The login shares its type with the book request: its body (after the length and
                // the client's version) repeats the security id.
                bool login = requestType == SECBUF_LOGIN && request.Length >= 19 && BitConverter.ToUInt32(request, 15) == token;
                if (requestType == TIME_LINE || login)
                {
                    _clients[session] = token;
                    (requestType == TIME_LINE ? _dataSessions : _secBufSessions)[token] = session;
                    if (login)
                    {
                        return; // the login gets no answer: the session is known as the client's from now on
                    }
                }
                if (!_clients.TryGetValue(session, out client))
                {
                    return;
                }
            }
            if (requestType == TIME_LINE || requestType == FILTER_LIST)
            {
                processDataLine(session, client, token, requestType, reader);
            }
            else
            {
                processSecBuf(client, token, requestType, reader);
            }
        }

        private void processDataLine(uint session, uint client, uint token, byte requestType, BinaryReader reader)
        {
            reader.ReadBytes(2); // sub type, return directly
            switch (requestType)
            {
                case TIME_LINE:
                    // ATime: minutes since 1900-01-01 in Central Standard Time.
                    send(session, token, LINE_TIME_RESPONSE, BitConverter.GetBytes((uint)(DateTime.UtcNow - ATIME_BASE_CST).TotalMinutes));
                    break;
                case FILTER_LIST:
                    reader.ReadUInt32(); // length
                    uint lists = reader.ReadUInt32();
                    uint count = reader.ReadUInt32();
                    var contracts = new List<int>();
                    for (uint i = 0; i < count; i++)
                    {
                        contracts.Add((int)reader.ReadUInt32());
                        filter(client, contracts[contracts.Count - 1], lists == SUBSCRIBE);
                    }
                    if (lists == SUBSCRIBE)
                    {
                        var payload = new MemoryStream();
                        write(payload, token, MASTER_TABLE_DATA, masterTable(contracts.Where(_byContract.ContainsKey)));
                        write(payload, token, MASTER_TABLE_COMPLETE, new byte[0]);
                        _listener.Send(session, QUOTE_DATA, payload.ToArray());
                    }
                    break;
            }
        }

        private void processSecBuf(uint client, uint token, byte requestType, BinaryReader reader)
        {
            if (requestType == DOM_BOOK_INFO)
            {
                reader.ReadBytes(4); // sub type, return directly, length
                DataServerInstrument instrument = _byContract.Values.FirstOrDefault(i => i.InstrumentId == reader.ReadUInt32());
                uint domSession;
                lock (_subscriptions)
                {
                    if (!reader.ReadBoolean() || instrument == null || !_dataSessions.TryGetValue(client, out domSession))
                    {
                        return;
                    }
                }
                send(domSession, token, DOM_BOOK_INFO_RESPONSE, book(instrument));
            }
            else if (requestType == ENABLE_DATA_FILTERING && reader.ReadByte() == 1)
            {
                reader.ReadBytes(3); // return directly, length
                reader.ReadByte(); // sub type again
                uint contractNumber = reader.ReadUInt32();
                bool switchOn = reader.ReadBoolean();
                uint dataSession;
                lock (_subscriptions)
                {
                    if (!_dataSessions.TryGetValue(client, out dataSession))
                    {
                        return;
                    }
                }
                var body = new byte[5];
                BitConverter.GetBytes(contractNumber).CopyTo(body, 0);
                body[4] = (byte)(switchOn && _byContract.ContainsKey((int)contractNumber) ? 1 : 0);
                send(dataSession, token, REAL_TIME_FILTERING_RESPONSE, body);
            }
        }

        private void filter(uint client, int contractNumber, bool subscribe)
        {
            lock (_subscriptions)
            {
                HashSet<int> contracts;
                if (!_subscriptions.TryGetValue(client, out contracts))
                {
                    _subscriptions[client] = contracts = new HashSet<int>();
                }
                if (subscribe && _byContract.ContainsKey(contractNumber))
                {
                    contracts.Add(contractNumber);
                }
                else
                {
                    contracts.Remove(contractNumber);
                }
            }
        }

        private void publishQuotes()
        {
            var targets = new List<KeyValuePair<uint, int[]>>();
            lock (_subscriptions)
            {
                foreach (var subscription in _subscriptions)
                {
                    uint session;
                    if (subscription.Value.Count > 0 && _secBufSessions.TryGetValue(subscription.Key, out session))
                    {
                        targets.Add(new KeyValuePair<uint, int[]>(session, subscription.Value.ToArray()));
                    }
                }
            }
            foreach (var target in targets)
            {
                var packet = new MemoryStream();
                foreach (int contractNumber in target.Value)
                {
                    DataServerInstrument instrument = _byContract[contractNumber];
                    double last;
                    lock (instrument)
                    {
                        last = Math.Round((instrument.Price + _random.Next(-1, 2) * instrument.TickSize) / instrument.TickSize) * instrument.TickSize;
                        if (last > 0)
                        {
                            instrument.Price = last;
                        }
                        last = instrument.Price;
                    }
                    DateTime now = DateTime.UtcNow;
                    frame(packet, new Trade(now, instrument.InstrumentId, last, (ulong)_random.Next(1, 10)));
                    frame(packet, new BestBidAsk(now, instrument.InstrumentId,
                        new PriceVolumePair(last - instrument.TickSize, (ulong)_random.Next(1, 50)),
                        new PriceVolumePair(last + instrument.TickSize, (ulong)_random.Next(1, 50))));
                }
                _listener.Send(target.Key, LEGACY_PACKET, packet.ToArray());
            }
        }

        /// <summary>
        /// The book of an instrument (DoMBookInfoResponse): its line time, done with no parsed messages
        /// pending, and DOM_LEVELS bids and asks a tick apart either side of its last price.
        /// </summary>
        private byte[] book(DataServerInstrument instrument)
        {
            var body = new MemoryStream();
            var writer = new BinaryWriter(body);
            TimeSpan time = DateTime.UtcNow - ATIME_BASE_CST;
            writer.Write((uint)time.TotalMinutes);
            writer.Write((byte)time.Seconds);
            writer.Write((ushort)time.Milliseconds);
            writer.Write((byte)1); // done
            writer.Write(0u); // index
            writer.Write((ushort)(2 * DOM_LEVELS));
            double last;
            lock (instrument)
            {
                last = instrument.Price;
            }
            for (int level = 1; level <= DOM_LEVELS; level++)
            {
                foreach (byte side in new byte[] { 0, 1 }) // bid, ask
                {
                    writer.Write(side);
                    writer.Write((uint)raw(instrument, last + (side == 0 ? -level : level) * instrument.TickSize));
                    writer.Write((uint)_random.Next(1, 50));
                }
            }
            writer.Write((ushort)0); // parsed prices
            return body.ToArray();
        }

        /// <summary>
        /// The master table buffer of the contracts (MTBufferParser): the header (CRC and length of
        /// the elements, their number), then each contract element.
        /// </summary>
        private byte[] masterTable(IEnumerable<int> contractNumbers)
        {
            var elements = new MemoryStream();
            int count = 0;
            foreach (int contractNumber in contractNumbers)
            {
                byte[] element = contract(_byContract[contractNumber]);
                elements.Write(element, 0, element.Length);
                count++;
            }
            byte[] body = elements.ToArray();
            var buffer = new MemoryStream();
            var writer = new BinaryWriter(buffer);
            writer.Write(crc16(body, 0, body.Length));
            writer.Write((uint)body.Length);
            writer.Write((uint)count);
            writer.Write(body);
            return buffer.ToArray();
        }

        /// <summary>
        /// A future contract element: its size, entity header, common and 2005 contract records (the
        /// feed version the SmartClient stand-in hands out is 0), volumes, three sessions, and the
        /// CRC of all that. Prices are 32-bit integers of the price's decimal places.
        /// </summary>
        private static byte[] contract(DataServerInstrument instrument)
        {
            int price;
            lock (instrument)
            {
                price = raw(instrument, instrument.Price);
            }
            int tick = raw(instrument, instrument.TickSize);
            var common = record(typeof(CommonContractInfo));
            put(common, typeof(CommonContractInfo), "_contractNumber", instrument.ContractNumber);
            put(common, typeof(CommonContractInfo), "_invariantId", instrument.InstrumentId);
            common[(int)Marshal.OffsetOf(typeof(CommonContractInfo), "_flags")] = 1; // 32-bit prices
            var info = record(typeof(FutureContractInfo2005));
            BitConverter.GetBytes((ushort)3).CopyTo(info, (int)Marshal.OffsetOf(typeof(FutureContractInfo2005), "_maxSessions"));
            int prices = (int)Marshal.OffsetOf(typeof(FutureContractInfo2005), "_lastBidAskTrade");
            BitConverter.GetBytes(price - tick).CopyTo(info, prices + (int)Marshal.OffsetOf(typeof(LastBidAskTrade), "Bid"));
            BitConverter.GetBytes(price + tick).CopyTo(info, prices + (int)Marshal.OffsetOf(typeof(LastBidAskTrade), "Ask"));
            BitConverter.GetBytes(price).CopyTo(info, prices + (int)Marshal.OffsetOf(typeof(LastBidAskTrade), "Trade"));
            var volumes = record(typeof(ContractVolumes));
            var element = new MemoryStream();
            var writer = new BinaryWriter(element);
            writer.Write(0); // size, set below
            writer.Write((byte)1); // MTDataType.MT_CONTRACT
            writer.Write((byte)1); // ContractType.Future
            writer.Write(common);
            writer.Write(info);
            writer.Write(volumes);
            for (int day = 0; day < 3; day++)
            {
                var session = record(typeof(FutureContractSessionInfo));
                foreach (string field in new[] { "SesHi", "SesLo", "SesOpen", "SesClose" })
                {
                    put(session, typeof(FutureContractSessionInfo), field, price);
                }
                BitConverter.GetBytes((ushort)(DateTime.UtcNow.Date.AddDays(-day) - new DateTime(1900, 1, 1)).TotalDays)
                    .CopyTo(session, (int)Marshal.OffsetOf(typeof(FutureContractSessionInfo), "_tradeDate"));
                writer.Write(session);
                writer.Write(record(typeof(ContractSessionDataEx)));
                writer.Write(price); // settlement
            }
            writer.Write((ushort)0); // CRC, set below
            byte[] bytes = element.ToArray();
            BitConverter.GetBytes(bytes.Length).CopyTo(bytes, 0);
            BitConverter.GetBytes(crc16(bytes, 0, bytes.Length - 2)).CopyTo(bytes, bytes.Length - 2);
            return bytes;
        }

        private static int raw(DataServerInstrument instrument, double price)
        {
            double places = 0;
            while (places < 6 && Math.Abs(instrument.TickSize * Math.Pow(10, places) - Math.Round(instrument.TickSize * Math.Pow(10, places))) > 1e-9)
            {
                places++;
            }
            return (int)Math.Round(price * Math.Pow(10, places));
        }

        private static byte[] record(Type structure)
        {
            return new byte[Marshal.SizeOf(structure)];
        }

        private static void put(byte[] record, Type structure, string field, int value)
        {
            BitConverter.GetBytes(value).CopyTo(record, (int)Marshal.OffsetOf(structure, field));
        }

        /// <summary>CRC-16 of the master table: polynomial 0x8005 reflected, initial value 0.</summary>
        private static ushort crc16(byte[] buffer, int offset, int length)
        {
            ushort crc = 0;
            for (int i = offset; i < offset + length; i++)
            {
                crc ^= buffer[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            return crc;
        }

        /// <summary>A security buffer message: UInt16 length, then the serialized object.</summary>
        private static void frame(MemoryStream packet, QUAREVIA.Framework.Domain.DataContract.ISerializable message)
        {
            var writer = SerializationFactory.SerializeObject(SERIALIZATION_VERSION, SerializationFactory.NewSerializationObject(message));
            packet.Write(BitConverter.GetBytes((ushort)writer.BytesWritten), 0, 2);
            packet.Write(writer.Bytes, 0, writer.BytesWritten);
        }

        private void send(uint session, uint token, byte responseType, byte[] body)
        {
            var payload = new MemoryStream();
            write(payload, token, responseType, body);
            _listener.Send(session, QUOTE_DATA, payload.ToArray());
        }

        /// <summary>A data line response: UInt32 token, Byte type, UInt32 body length, body.</summary>
        private static void write(MemoryStream payload, uint token, byte responseType, byte[] body)
        {
            payload.Write(BitConverter.GetBytes(token), 0, 4);
            payload.WriteByte(responseType);
            payload.Write(BitConverter.GetBytes((uint)body.Length), 0, 4);
            payload.Write(body, 0, body.Length);
        }
    }
}
