/*
 * Fixed binary layout of an FX cash session record that carries a traded volume, read directly
 * from a memory buffer. Pack = 1 keeps the fields byte-adjacent in declaration order, so the
 * struct matches the raw bytes; StructureSize tells the mapper how many bytes to consume and
 * CastStructure copies those bytes into this value.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;

using QUAREVIA.Trader.Core.MemoryMapping;


namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol.MasterTable
{
    /// <summary>
    /// VolumeFXCashContractSessionInfo variant.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    [DebuggerStepThrough]
    public unsafe struct VolumeFXCashContractSessionInfo : IMappableStructure, IValidatedStructure
    {
        #region IMappableStructure Members

        public int StructureSize
        {
            [DebuggerStepThrough]
            get
            {
                return sizeof(VolumeFXCashContractSessionInfo);
            }
        }

        [DebuggerStepThrough]
        public void CastStructure(byte* pointer)
        {
            // Overwrites every field with the bytes at pointer; the caller must make sure at least
            // StructureSize bytes are readable there.
            this = *(VolumeFXCashContractSessionInfo*)pointer;
        }

        #endregion


        #region IValidatedStructure Members

        /// <summary>
        /// Empty, so any byte content is accepted.
        /// </summary>
        public void Validate(byte[] array)
        {
            //no special validation operation
        }

        #endregion

        #region Public properties

        public DateTime TradeDateUtc
        {
            [DebuggerStepThrough]
            get
            {
                // The stored 16-bit value is turned into a UTC date by ATime.GetDateSince1900Utc
                // on each read.
                return ATime.GetDateSince1900Utc(_tradeDate);
            }
        }
        #endregion


        #region Local Data

        /// <summary>
        /// Field order and types define the binary layout; reordering or resizing any field shifts
        /// every field after it.
        /// </summary>
        public readonly int SessionHiPrice;
        public readonly int SessionLowPrice;
        public readonly int SessionOpenPrice;
        public readonly int SessionClosePrice;

        /// <summary>
        /// With Pack = 1 there is no padding, so Volume starts directly after these two bytes.
        /// </summary>
        private readonly UInt16 _tradeDate;
        public readonly uint Volume;

        #endregion
    }
}
