using System;
using System.Collections.Generic;
using QUAREVIA.Trader.Core.MemoryMapping;
using QUAREVIA.Trader.DataAccess.DataServer.DoM;
using QUAREVIA.Trader.DataAccess.DataServer.MasterTable;

namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol
{
    /// <summary>A visitor that ignores every kind of message it does not override.</summary>
    public abstract class BaseDataServerDataVisitor : IDataServerDataVisitor
    {
        public virtual void VisitMasterTableNotAvailableResponse(MasterTableNotAvailableResponse response) { }
        public virtual void VisitMasterTableDataResponse(MasterTableDataResponse response) { }
        public virtual void VisitMasterTableCompleteResponse(MasterTableDataCompleteResponse response) { }
        public virtual void VisitLineTimeUpdateResponse(LineTimeUpdateResponse response) { }
        public virtual void VisitServerPingRequest(ServerPingRequest request) { }
        public virtual void VisitDoMBookInfoResponse(DoMBookInfoResponse response) { }
        public virtual void VisitRealTimeDataFilteringResponse(RealTimeDataFilteringResponse response) { }
    }

    /// <summary>
    /// The book of an instrument: the line time (UInt32 minutes, Byte seconds, UInt16
    /// milliseconds), the Byte done flag and UInt32 index of the parsed messages, the UInt16 count
    /// of levels and each level (Byte side, UInt32 price, UInt32 size), then the UInt16 count of
    /// parsed prices and each price (UInt32 price, UInt32 size, Byte state, Byte bid flag).
    /// </summary>
    public sealed class DoMBookInfoResponse : BaseClientResponse<DoMBookInfoResponse.DoMBookInfoResponseFactory>, IDataServerData
    {
        public DoMBookInfoResponse(uint token, DoMBookRawData book)
            : base(token)
        {
            DoMBookRawData = book;
        }

        public DoMBookRawData DoMBookRawData { get; private set; }

        public bool IsFinalizingResponse
        {
            get { return true; }
        }

        public void AcceptDataServerDataVisitor(IDataServerDataVisitor visitor)
        {
            visitor.VisitDoMBookInfoResponse(this);
        }

        public sealed class DoMBookInfoResponseFactory : IDataServerDataFactory
        {
            public IDataServerData[] CreateDataServerData(uint token, MemoryBinaryReader reader)
            {
                var header = new DoMBookHeader(reader.ReadUInt32(), reader.ReadByte(), reader.ReadUInt16());
                bool done = reader.ReadByte() != 0;
                uint index = reader.ReadUInt32();

                var entries = new List<DoMBookEntry>();
                for (int i = reader.ReadUInt16(); i > 0; i--)
                    entries.Add(new DoMBookEntry((DoMBookEntryType)reader.ReadByte(), reader.ReadUInt32(), reader.ReadUInt32()));

                var prices = new List<DoMPriceRawData>();
                for (int i = reader.ReadUInt16(); i > 0; i--)
                    prices.Add(new DoMPriceRawData(reader.ReadUInt32(), reader.ReadUInt32(), reader.ReadByte(), reader.ReadByte() != 0));

                return new IDataServerData[]
                {
                    new DoMBookInfoResponse(token, new DoMBookRawData(header, entries, new DoMParsedMessage(index, done, prices)))
                };
            }
        }
    }

    /// <summary>The data server switched the real time data of a contract on or off (UInt32 contract number, Byte state).</summary>
    public sealed class RealTimeDataFilteringResponse : BaseClientResponse<RealTimeDataFilteringResponse.RealTimeDataFilteringResponseFactory>, IDataServerData
    {
        public RealTimeDataFilteringResponse(uint token, uint contractNumber, bool switchedOn)
            : base(token)
        {
            ContractNumber = contractNumber;
            SwitchedOn = switchedOn;
        }

        public uint ContractNumber { get; private set; }

        public bool SwitchedOn { get; private set; }

        public bool IsFinalizingResponse
        {
            get { return true; }
        }

        public void AcceptDataServerDataVisitor(IDataServerDataVisitor visitor)
        {
            visitor.VisitRealTimeDataFilteringResponse(this);
        }

        public sealed class RealTimeDataFilteringResponseFactory : IDataServerDataFactory
        {
            public IDataServerData[] CreateDataServerData(uint token, MemoryBinaryReader reader)
            {
                return new IDataServerData[] { new RealTimeDataFilteringResponse(token, reader.ReadUInt32(), reader.ReadByte() != 0) };
            }
        }
    }
}
