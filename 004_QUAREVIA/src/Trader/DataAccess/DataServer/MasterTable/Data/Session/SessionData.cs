/*
 * Exposes the prices, volume, trade date and settlement of a contract's session. SessionData
 * stores the contract number and settlement its caller supplies and leaves the prices, volume and
 * trade date to subclasses. Its settlement time is worked out on each read from the mapped
 * extended record and the subclass's trade date. The two structs are packed records filled by
 * copying bytes straight from a pointer into mapped memory, and each reports its byte size through
 * sizeof.
 */
using System;
using System.Runtime.InteropServices;
using QUAREVIA.Trader.Core.MemoryMapping;
using QUAREVIA.Trader.DataAccess.DataServer.Protocol;

namespace QUAREVIA.Trader.DataAccess.DataServer.MasterTable.Data.Session
{
    /// <summary>The values of a trading session of a contract.</summary>
    public interface ISessionData
    {
        uint ContractNumber { get; }
        int SessionHiPrice { get; }
        int SessionLowPrice { get; }
        int SessionOpenPrice { get; }
        int SessionClosePrice { get; }
        int Settlement { get; }
        DateTime? SettlementTime { get; }
        uint Volume { get; }
        DateTime TradeDateUtc { get; }
    }

    /// <summary>Base of the session data of the contract types; the settlement and its time are common to all.</summary>
    public abstract class SessionData : ISessionData
    {
        /// <summary>
        /// Kept whole so SettlementTime can pair its minute count with TradeDateUtc, which only the
        /// subclass supplies.
        /// </summary>
        private readonly ContractSessionDataEx _contractSessionEx;

        protected SessionData(uint contractNumber, ContractSessionDataEx contractSessionEx, int settlement)
        {
            ContractNumber = contractNumber;
            _contractSessionEx = contractSessionEx;
            Settlement = settlement;
        }

        public uint ContractNumber { get; private set; }

        public int Settlement { get; private set; }

        public DateTime? SettlementTime
        {
            // Recomputed on every read, so it always follows the current TradeDateUtc.
            get { return _contractSessionEx.GetSettlementTimeUtc(TradeDateUtc); }
        }

        public abstract int SessionHiPrice { get; }
        public abstract int SessionLowPrice { get; }
        public abstract int SessionOpenPrice { get; }
        public abstract int SessionClosePrice { get; }
        public abstract uint Volume { get; }
        public abstract DateTime TradeDateUtc { get; }
    }

    /// <summary>Extended session values: the minute of the line day the settlement was made (0 for none).</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ContractSessionDataEx : IMappableStructure
    {
        private readonly ushort _settlementMinutes;

        public DateTime? GetSettlementTimeUtc(DateTime tradeDateUtc)
        {
            // A count of 0 gives null. Any other count goes with the trade date to
            // ATime.ConstructFromCST, and the UTC time of the result is returned.
            return _settlementMinutes == 0 ? (DateTime?)null : ATime.ConstructFromCST(tradeDateUtc, _settlementMinutes).TimeUtc;
        }

        public unsafe int StructureSize
        {
            get { return sizeof(ContractSessionDataEx); }
        }

        public unsafe void CastStructure(byte* pointer)
        {
            // Copies StructureSize bytes from the pointer over this instance, so the pointer must
            // address at least that many readable bytes, in the order the fields are declared.
            this = *(ContractSessionDataEx*)pointer;
        }
    }

    /// <summary>Volumes of an option session: today's, yesterday's and the open interest.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct OptionVolume : IMappableStructure
    {
        /// <summary>
        /// With Pack = 1, the three UInt32 fields make a 12-byte record.
        /// </summary>
        public readonly uint DayVolume;
        public readonly uint YesterdayVolume;
        public readonly uint OpenInterest;

        public unsafe int StructureSize
        {
            get { return sizeof(OptionVolume); }
        }

        public unsafe void CastStructure(byte* pointer)
        {
            this = *(OptionVolume*)pointer;
        }
    }
}
