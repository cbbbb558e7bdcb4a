/*
 * Reads one contract from the master table stream in a fixed order. First comes the type-specific
 * record, in the layout the configured data feed version selects, then the volumes record. Then,
 * for each session, it reads a session record, an extended session record and a 32-bit settlement.
 * Concrete factories name the record types through the generic parameters and turn each session
 * record into an ISessionData in CreateSessionData, and the base wraps everything in ContractData.
 * The 2013 records begin with the whole 2005 record and append the open interest, so their getters
 * delegate to it, and the session data classes adapt the mapped records to SessionData.
 */
using System;
using QUAREVIA.Trader.Core.MemoryMapping;
using QUAREVIA.Trader.DataAccess.DataServer.MasterTable.Data.Session;

namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol.MasterTable
{
    /// <summary>
    /// Reads the contract of one contract type: its record (in the 2005 or the 2013 layout, as the
    /// data feed version gives), its volumes, then for each of its sessions (at most three, the
    /// newest first) the session record, the extended session values and the settlement.
    /// </summary>
    internal abstract class ContractFactoryBase<TInfo2005, TInfo2013, TSessionInfo>
        where TInfo2005 : struct, IConcreteContractInfo, IMappableStructure
        where TInfo2013 : struct, IConcreteContractInfo, IMappableStructure
        where TSessionInfo : struct, IMappableStructure
    {
        private const int MAX_SESSIONS = 3;

        public IContractData CreateContractData(CommonContractInfo commonInfo, MemoryBinaryReader reader)
        {
            // MapStructure chooses between TInfo2005 and TInfo2013 from the configured data feed
            // version and the 2013 archive version. Either way, the result is used only through
            // IConcreteContractInfo.
            IConcreteContractInfo info = reader.MapStructure<IConcreteContractInfo, TInfo2005, TInfo2013>(
                QUAREVIA.Trader.Core.Config.Configuration.DataFeedVersion, DataServerConstants.ARCHIVE_VERSION_2013);
            // The reads must follow the stream order exactly, since each one advances the reader
            // by the size of what it maps.
            ContractVolumes volumes = reader.MapStructure<ContractVolumes>();

            // The count is clamped to 0..3. MaxSessions 5 reads three sessions, and 0 reads none
            // and leaves an empty array.
            var sessions = new ISessionData[Math.Min(Math.Max(info.MaxSessions, 0), MAX_SESSIONS)];
            for (int i = 0; i < sessions.Length; i++)
            {
                TSessionInfo sessionInfo = reader.MapStructure<TSessionInfo>();
                ContractSessionDataEx sessionEx = reader.MapStructure<ContractSessionDataEx>();
                int settlement = reader.ReadInt32();
                // An all-default OptionVolume is passed because this path reads no option volumes
                // from the stream.
                sessions[i] = CreateSessionData(commonInfo.ContractNumber, sessionInfo, sessionEx, settlement, default(OptionVolume));
            }

            // The sessions keep stream order in the array.
            return new ContractData(commonInfo, info, volumes, sessions);
        }

        /// <summary>
        /// Each contract type builds its own SessionData subclass from its session record here.
        /// </summary>
        protected abstract ISessionData CreateSessionData(uint contractNumber, TSessionInfo concreteSessionInfo,
            ContractSessionDataEx contractSessionEx, int settlement, OptionVolume optionVolume);
    }

    /// <summary>The record of a futures contract (both layouts carry the same fields).</summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
    public struct FutureContractInfo2005 : IConcreteContractInfo, IMappableStructure
    {
        public readonly ushort CommodityNumber;
        private readonly ushort _maxSessions;
        private readonly BATE _bate;
        private readonly LastBidAskTrade _lastBidAskTrade;
        public readonly ushort UpTicks;
        public readonly ushort DownTicks;

        public int LastBid { get { return _lastBidAskTrade.Bid; } }
        public int LastAsk { get { return _lastBidAskTrade.Ask; } }
        public int LastTrade { get { return _lastBidAskTrade.Trade; } }
        public BATE Bate { get { return _bate; } }
        /// <summary>
        /// The UInt16 field is widened to int, so it is never negative for this record.
        /// </summary>
        public int MaxSessions { get { return _maxSessions; } }

        /// <summary>
        /// Pack = 1 leaves no padding, so this size must equal the record's length in the stream.
        /// </summary>
        public unsafe int StructureSize { get { return sizeof(FutureContractInfo2005); } }

        public unsafe void CastStructure(byte* pointer)
        {
            this = *(FutureContractInfo2005*)pointer;
        }
    }

    /// <summary>The 2013 record of a futures contract: the 2005 fields and the open interest.</summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
    public struct FutureContractInfo2013 : IConcreteContractInfo, IMappableStructure
    {
        /// <summary>
        /// This must stay the first field so the 2005 fields sit at the same offsets as in the
        /// older layout, with OpenInterest after them.
        /// </summary>
        private readonly FutureContractInfo2005 _info2005;
        public readonly uint OpenInterest;

        public int LastBid { get { return _info2005.LastBid; } }
        public int LastAsk { get { return _info2005.LastAsk; } }
        public int LastTrade { get { return _info2005.LastTrade; } }
        public BATE Bate { get { return _info2005.Bate; } }
        public int MaxSessions { get { return _info2005.MaxSessions; } }

        public unsafe int StructureSize { get { return sizeof(FutureContractInfo2013); } }

        public unsafe void CastStructure(byte* pointer)
        {
            this = *(FutureContractInfo2013*)pointer;
        }
    }

    /// <summary>The 2013 record of an FX cash contract: the 2005 fields and the open interest.</summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
    public struct FXCashContractInfo2013 : IConcreteContractInfo, IMappableStructure
    {
        /// <summary>
        /// The same layout rule as the futures record applies: the 2005 record first, then
        /// OpenInterest.
        /// </summary>
        private readonly FXCashContractInfo2005 _info2005;
        public readonly uint OpenInterest;

        public int LastBid { get { return _info2005.LastBid; } }
        public int LastAsk { get { return _info2005.LastAsk; } }
        public int LastTrade { get { return _info2005.LastTrade; } }
        public BATE Bate { get { return _info2005.Bate; } }
        public int MaxSessions { get { return _info2005.MaxSessions; } }

        public unsafe int StructureSize { get { return sizeof(FXCashContractInfo2013); } }

        public unsafe void CastStructure(byte* pointer)
        {
            this = *(FXCashContractInfo2013*)pointer;
        }
    }

    /// <summary>A session of a futures contract.</summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
    public struct FutureContractSessionInfo : IMappableStructure
    {
        public readonly int SesHi;
        public readonly int SesLo;
        public readonly int SesOpen;
        public readonly int SesClose;
        private readonly ushort _tradeDate;
        public readonly uint Volume;

        /// <summary>
        /// Converted from the raw UInt16 by ATime.GetDateSince1900Utc each time it is read.
        /// </summary>
        public DateTime TradeDateUtc { get { return ATime.GetDateSince1900Utc(_tradeDate); } }

        public unsafe int StructureSize { get { return sizeof(FutureContractSessionInfo); } }

        public unsafe void CastStructure(byte* pointer)
        {
            this = *(FutureContractSessionInfo*)pointer;
        }
    }

    /// <summary>
    /// For a futures session, the prices, volume and trade date come straight from the mapped
    /// record, and the settlement and its time come from the base.
    /// </summary>
    internal sealed class FutureContractSessionData : SessionData
    {
        private readonly FutureContractSessionInfo _info;

        public FutureContractSessionData(uint contractNumber, FutureContractSessionInfo info, ContractSessionDataEx contractSessionEx, int settlement)
            : base(contractNumber, contractSessionEx, settlement)
        {
            _info = info;
        }

        public override int SessionHiPrice { get { return _info.SesHi; } }
        public override int SessionLowPrice { get { return _info.SesLo; } }
        public override int SessionOpenPrice { get { return _info.SesOpen; } }
        public override int SessionClosePrice { get { return _info.SesClose; } }
        public override uint Volume { get { return _info.Volume; } }
        public override DateTime TradeDateUtc { get { return _info.TradeDateUtc; } }
    }

    /// <summary>
    /// A volume FX cash session, mapped the same way from its own record type.
    /// </summary>
    internal sealed class VolumeFXCashContractSessionData : SessionData
    {
        private readonly VolumeFXCashContractSessionInfo _info;

        public VolumeFXCashContractSessionData(uint contractNumber, VolumeFXCashContractSessionInfo info, ContractSessionDataEx contractSessionEx, int settlement)
            : base(contractNumber, contractSessionEx, settlement)
        {
            _info = info;
        }

        public override int SessionHiPrice { get { return _info.SessionHiPrice; } }
        public override int SessionLowPrice { get { return _info.SessionLowPrice; } }
        public override int SessionOpenPrice { get { return _info.SessionOpenPrice; } }
        public override int SessionClosePrice { get { return _info.SessionClosePrice; } }
        public override uint Volume { get { return _info.Volume; } }
        public override DateTime TradeDateUtc { get { return _info.TradeDateUtc; } }
    }
}
