/*
 * Carries one byte of clear flags for an instrument on top of the shared update fields. Each flag
 * is reported through a property that tests its bits. The flags stay Unknown until SetClearFlags
 * is called, and Equals adds them to the base comparison.
 */
using System;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;

namespace QUAREVIA.Market.Domain.QPAdapter.Data
{
    /// <summary>
    /// Update telling which parts of the stored instrument data are cleared.
    /// </summary>
    public sealed class ClearData : MTUpdateBase
    {
        private ClearObjectType _clearFlags;

        public ClearData(int instrumentId, DateTime utcDateTime)
            : base(instrumentId, utcDateTime)
        {
        }

        public ClearData(int instrumentId, DateTime utcDateTime, DayOffsetType dot)
            : base(instrumentId, utcDateTime, dot)
        {
        }

        public ClearData(ClearData copy)
            : base(copy)
        {
            _clearFlags = copy._clearFlags;
        }

        public override string ToString()
        {
            ToStringUtility builder = new ToStringUtility(typeof(ClearData))
                .AppendBase(base.ToString())
                .Append("ClearFlags", _clearFlags);
            return builder.ToString();
        }

        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
            {
                return false;
            }
            ClearData other = obj as ClearData;
            return other != null && _clearFlags == other._clearFlags;
        }

        /// <summary>
        /// The byte is cast straight to the enum, so every bit is kept even if it names no member;
        /// 128 sets only ClearVIO.
        /// </summary>
        public void SetClearFlags(byte cf)
        {
            _clearFlags = (ClearObjectType)cf;
        }

        public bool TradeCleared
        {
            get { return (_clearFlags & ClearObjectType.Trade) == ClearObjectType.Trade; }
        }

        public bool OpenCleared
        {
            get { return (_clearFlags & ClearObjectType.Open) == ClearObjectType.Open; }
        }

        public bool CloseCleared
        {
            get { return (_clearFlags & ClearObjectType.Close) == ClearObjectType.Close; }
        }

        /// <summary>
        /// True only when every bit of 71 is set, that is 64, 4, 2 and 1 together, so Trade, Open
        /// and Close alone leave it false. A value of 71 makes Trade, Open, Close and this property
        /// all true.
        /// </summary>
        public bool DataCleared
        {
            get { return (_clearFlags & ClearObjectType.ClearData) == ClearObjectType.ClearData; }
        }

        public bool VIOCleared
        {
            get { return (_clearFlags & ClearObjectType.ClearVIO) == ClearObjectType.ClearVIO; }
        }

        [Flags]
        public enum ClearObjectType : int
        {
            Unknown = 0,
            Close = 1,
            Open = 2,
            Trade = 4,
            ClearData = 71,
            ClearVIO = 128,
        }
    }
}
