/*
 * Maps a fixed binary bond contract record onto a struct by casting raw bytes, then exposes its
 * session count, BATE value and last bid, ask and trade prices as read-only properties. The struct
 * has no padding, so the field order and sizes must match the source bytes exactly. StructureSize
 * tells the caller how many bytes one record takes. The caller must then pass a pointer to that
 * many readable bytes to CastStructure before reading any property.
 */
using System.Runtime.InteropServices;
using QUAREVIA.Trader.Core.MemoryMapping;

namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol.MasterTable
{
    /// <summary>
    /// Pack = 1 removes all padding, so each field starts right after the previous one; reordering,
    /// adding or resizing a field shifts every later field.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    [System.Diagnostics.DebuggerStepThrough]
    internal struct BondContractInfo2005 : IConcreteContractInfo, IMappableStructure
    {
        private readonly ushort _commodityNumber; //(WORD) Commodity Number.
        private readonly ushort _maxSessions; // (WORD) Number of trading sessions for this contract
        private readonly uint _contractForwardPointer; // (DWORD) Forward pointer for this linked list
        private readonly byte _clientSideControlFlags; // (BYTE) Cliet side control flags
        private readonly float _coupon;
        private readonly ushort _maturityDate;
        private readonly ushort _firstCouponDate;
        private readonly ushort _callDate;
        private readonly BATE _bate;
        private readonly LastBidAskTrade _lastBidAskTrade;
        private readonly ushort _upTicks;
        private readonly ushort _downTicks;

        public int LastBid
        {
            get { return _lastBidAskTrade.Bid; }
        }

        public int LastAsk
        {
            get { return _lastBidAskTrade.Ask; }
        }

        public int LastTrade
        {
            get { return _lastBidAskTrade.Trade; }
        }
        
        public BATE Bate
        {
            get { return _bate; }
        }

        public int MaxSessions
        {
            get { return _maxSessions; }
        }

        public unsafe int StructureSize
        {
            // The size includes the embedded BATE and LastBidAskTrade structures, so it changes
            // whenever either of them changes.
            get { return sizeof(BondContractInfo2005); }
        }

        public unsafe void CastStructure(byte* pointer)
        {
            // Dereferencing the pointer copies StructureSize bytes into this instance, so all
            // fields are replaced at once and later changes to the buffer are not seen.
            this = *(BondContractInfo2005*)pointer;
        }
    }
}
