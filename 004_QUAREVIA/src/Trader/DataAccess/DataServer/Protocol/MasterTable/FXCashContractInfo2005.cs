/*
 * Describes one contract record with a fixed byte layout, so a block of mapped memory can be
 * copied straight into it. CastStructure overwrites every field from a pointer, and StructureSize
 * tells the caller how many bytes one record spans, which lets a caller step from one record to
 * the next. The read-only properties then expose the embedded BATE, the last bid, ask and trade,
 * and the session limit from that copy.
 */
using System.Runtime.InteropServices;
using QUAREVIA.Trader.Core.MemoryMapping;

namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol.MasterTable {
    /// <summary>
    /// Pack = 1 removes all padding, so the field order and the field sizes are the byte layout
    /// itself. Reordering, adding or resizing a field shifts every later field and changes
    /// StructureSize.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)] 
    [System.Diagnostics.DebuggerStepThrough]
    public struct FXCashContractInfo2005 : IConcreteContractInfo, IMappableStructure {
        /// <summary> For FXCashContractInfo only: commodity number for associated commodity. </summary>           
        public ushort CommodityNumber;
        
        /// <summary>
        /// Readonly fields get their values only through the whole-struct assignment in
        /// CastStructure. No constructor or setter writes them.
        /// </summary>
        readonly ushort _maxSessions;
        /// <summary> Forward pointer to real mapping (to BATEs).</summary>           
        public uint ContractForwardPointer;
        public byte ClientSideControlFlags;
        /// <summary>BATE data.</summary>           
        readonly BATE _bate;
        /// <summary> last bid, ask and trade values for this contract instance.</summary>           
        readonly LastBidAskTrade _lastBidAskTrade;
        /// <summary> Allows to increment without synchronization.</summary>           
        public ushort UpTicks;
        /// <summary> Allows to decrement without synchronization.</summary>           
        public ushort DownTicks;
        
        /// <summary>Offset to the Action structure.</summary>           
        public uint ActionPointer;
        #region Implementation of IConcreteContractInfo
        
        public int LastBid {
            get { return _lastBidAskTrade.Bid; }
        }
        public int LastAsk {
            get { return _lastBidAskTrade.Ask; }
        }
        public int LastTrade {
            get { return _lastBidAskTrade.Trade; }
        }
        public BATE Bate {
            get { return _bate; }
        }
        /// <summary>
        /// The stored ushort is widened to int, so the result always lies between 0 and 65535.
        /// </summary>
        public int MaxSessions {
            get { return _maxSessions; }
        }
        #endregion


        #region Implementation of IMappableStructure
        /// <summary>
        /// Returns size of this structure in memory.
        /// </summary>
        public unsafe int StructureSize {
            // sizeof counts the nested BATE and LastBidAskTrade too, and with Pack = 1 it equals
            // the plain sum of all the field sizes.
            get { return sizeof(FXCashContractInfo2005); }
        }

        /// <summary>
        /// Casts bytes from the specified array (beginning from the specified index) to
        /// the current structure's fields
        /// </summary>
        /// <param name="pointer">Index of byte at which to start casting.</param>
        public unsafe void CastStructure(byte* pointer) {
            // Copies StructureSize bytes from the pointer with no bounds check, so the caller must
            // supply at least that many readable bytes.
            this = *(FXCashContractInfo2005*) pointer;
        }
        #endregion
    }
}
