using System;
using System.IO;
using System.Runtime.InteropServices;
using QUAREVIA.Trader.Core.MemoryMapping;
using QUAREVIA.Trader.DataAccess.DataServer.MasterTable.Data.Session;
using QUAREVIA.Trader.DataAccess.DataServer.Enums;

namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol.MasterTable
{
    // The master table buffer of a data server response:
    //   MTBufferHeader, then Elements elements; each element is its Int32 size (the size, the
    //   InfoEntityHeader, the body and the UInt16 CRC of all that precedes it), the InfoEntityHeader
    //   and the body of its type:
    //   MT_CONTRACT  - CommonContractInfo, then the contract record of its type and its sessions;
    //   MT_COMMODITY - CommonCommodityInfo;
    //   MT_OPTIONLD  - OptionLeadInfo2013.

    /// <summary>The header of a master table buffer: CRC and length of the elements, and their number.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MTBufferHeader : IMappableStructure, IValidatedStructure
    {
        public readonly ushort Crc;
        public readonly uint Bytes;
        public readonly uint Elements;

        public unsafe int StructureSize
        {
            get { return sizeof(MTBufferHeader); }
        }

        public unsafe void CastStructure(byte* pointer)
        {
            this = *(MTBufferHeader*)pointer;
        }

        public void Validate(byte[] array)
        {
            if (array == null || Bytes > array.Length)
                throw new DataServerResponseFormatException("MTBuffer header gives more bytes than the response holds", null);
        }
    }

    /// <summary>The header of a master table element: its type and, for contracts, the contract type.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct InfoEntityHeader : IMappableStructure
    {
        public readonly MTDataType Type;
        public readonly byte SubType;

        public unsafe int StructureSize
        {
            get { return sizeof(InfoEntityHeader); }
        }

        public unsafe void CastStructure(byte* pointer)
        {
            this = *(InfoEntityHeader*)pointer;
        }
    }

    /// <summary>Builds the master table data of one element type from its body.</summary>
    public interface IMasterTableElementFactory
    {
        IMasterTableData CreateElement(InfoEntityHeader header, MemoryBinaryReader reader);
    }

    /// <summary>Handles each kind of master table data.</summary>
    public interface IMasterTableDataVisitor
    {
        void VisitContractData(IContractData contractData);

        void VisitCommodityData(ICommodityData commodityData);
    }

    /// <summary>The fields every contract of the master table has.</summary>
    public interface ICommonContractInfo
    {
        uint ContractNumber { get; }
        int InvariantId { get; }
        int CommodityIndex { get; }
        string SymbolSuffix { get; }
    }

    /// <summary>The fields every contract of the master table has, as the buffer holds them.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CommonContractInfo : ICommonContractInfo, IMappableStructure
    {
        private const byte FLAG_32_BIT_PRICES = 0x01;

        private readonly uint _contractNumber;
        private readonly int _invariantId;
        private readonly ushort _commodityIndex;
        private readonly byte _flags;
        private SymbolSuffix _symbolSuffix;

        public uint ContractNumber { get { return _contractNumber; } }
        public int InvariantId { get { return _invariantId; } }
        public int CommodityIndex { get { return _commodityIndex; } }
        public string SymbolSuffix { get { return _symbolSuffix.Value; } }

        /// <summary>Prices of the contract are 32-bit values rather than 24-bit ones.</summary>
        public bool Is32BitPrices { get { return (_flags & FLAG_32_BIT_PRICES) != 0; } }

        public unsafe int StructureSize
        {
            get { return sizeof(CommonContractInfo); }
        }

        public unsafe void CastStructure(byte* pointer)
        {
            this = *(CommonContractInfo*)pointer;
        }
    }

    /// <summary>A contract of the master table: its last prices and volumes and its last three sessions.</summary>
    public interface IContractData : IMasterTableData
    {
        ICommonContractInfo CommonContractInfo { get; }
        bool Is32BitPrices { get; }
        int LastBid { get; }
        int LastAsk { get; }
        int LastTrade { get; }
        int LastBidVolume { get; }
        int LastAskVolume { get; }
        int LastTradeOrSettlementVolume { get; }
        BATE Bate { get; }
        ISessionData TodaySession { get; }
        ISessionData YesterdaySession { get; }
        ISessionData DayBeforeYesterdaySession { get; }
        bool IndicativeOpenIsValid { get; }
        int IndicativeOpenPrice { get; }
        int IndicativeOpenVolume { get; }

        /// <summary>The times of the last bid, ask and trade of an option; null for other contracts.</summary>
        OptionBatTime OptionBatTime { get; }
    }

    /// <summary>The volumes and indicative open that follow the record of every contract.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ContractVolumes : IMappableStructure
    {
        public readonly int LastBidVolume;
        public readonly int LastAskVolume;
        public readonly int LastTradeOrSettlementVolume;
        public readonly byte IndicativeOpenIsValid;
        public readonly int IndicativeOpenPrice;
        public readonly int IndicativeOpenVolume;

        public unsafe int StructureSize
        {
            get { return sizeof(ContractVolumes); }
        }

        public unsafe void CastStructure(byte* pointer)
        {
            this = *(ContractVolumes*)pointer;
        }
    }

    public sealed class ContractData : IContractData
    {
        private readonly CommonContractInfo _commonInfo;
        private readonly IConcreteContractInfo _concreteInfo;
        private readonly ContractVolumes _volumes;
        private readonly ISessionData[] _sessions;

        public ContractData(CommonContractInfo commonInfo, IConcreteContractInfo concreteInfo, ContractVolumes volumes, ISessionData[] sessions)
        {
            _commonInfo = commonInfo;
            _concreteInfo = concreteInfo;
            _volumes = volumes;
            _sessions = sessions ?? new ISessionData[0];
        }

        public ICommonContractInfo CommonContractInfo { get { return _commonInfo; } }
        public bool Is32BitPrices { get { return _commonInfo.Is32BitPrices; } }
        public int LastBid { get { return _concreteInfo.LastBid; } }
        public int LastAsk { get { return _concreteInfo.LastAsk; } }
        public int LastTrade { get { return _concreteInfo.LastTrade; } }
        public int LastBidVolume { get { return _volumes.LastBidVolume; } }
        public int LastAskVolume { get { return _volumes.LastAskVolume; } }
        public int LastTradeOrSettlementVolume { get { return _volumes.LastTradeOrSettlementVolume; } }
        public BATE Bate { get { return _concreteInfo.Bate; } }
        public ISessionData TodaySession { get { return session(0); } }
        public ISessionData YesterdaySession { get { return session(1); } }
        public ISessionData DayBeforeYesterdaySession { get { return session(2); } }
        public bool IndicativeOpenIsValid { get { return _volumes.IndicativeOpenIsValid != 0; } }
        public int IndicativeOpenPrice { get { return _volumes.IndicativeOpenPrice; } }
        public int IndicativeOpenVolume { get { return _volumes.IndicativeOpenVolume; } }

        public OptionBatTime OptionBatTime
        {
            get
            {
                var option = _concreteInfo as IOptionContractInfo;
                return option == null ? null : option.OptionBatTime;
            }
        }

        public void AcceptMasterTableDataVisitor(IMasterTableDataVisitor visitor)
        {
            visitor.VisitContractData(this);
        }

        private ISessionData session(int index)
        {
            return index < _sessions.Length ? _sessions[index] : null;
        }
    }

    /// <summary>The fields of a commodity of the master table.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CommonCommodityInfo : IMappableStructure
    {
        public readonly ushort CommodityNumber;
        public readonly byte ClientSideControlFlags;

        public unsafe int StructureSize
        {
            get { return sizeof(CommonCommodityInfo); }
        }

        public unsafe void CastStructure(byte* pointer)
        {
            this = *(CommonCommodityInfo*)pointer;
        }
    }

    /// <summary>A commodity of the master table.</summary>
    public interface ICommodityData : IMasterTableData
    {
        CommonCommodityInfo CommonCommodityInfo { get; }
    }

    public sealed class CommodityData : ICommodityData
    {
        public CommodityData(CommonCommodityInfo info)
        {
            CommonCommodityInfo = info;
        }

        public CommonCommodityInfo CommonCommodityInfo { get; private set; }

        public void AcceptMasterTableDataVisitor(IMasterTableDataVisitor visitor)
        {
            visitor.VisitCommodityData(this);
        }
    }
}
