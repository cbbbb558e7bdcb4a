using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using QUAREVIA.Trader.Core.MemoryMapping;
using QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Data;

namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol.MasterTable
{
    /// <summary>An element of a master table response (a contract, a commodity, an option lead).</summary>
    public interface IMasterTableData
    {
        void AcceptMasterTableDataVisitor(IMasterTableDataVisitor visitor);
    }

    /// <summary>The fields every contract record of the master table has, whatever its type.</summary>
    public interface IConcreteContractInfo
    {
        int LastBid { get; }
        int LastAsk { get; }
        int LastTrade { get; }
        BATE Bate { get; }
        int MaxSessions { get; }
    }

    /// <summary>A contract record of an option, with the times of its last bid, ask and trade.</summary>
    public interface IOptionContractInfo : IConcreteContractInfo
    {
        OptionBatTime OptionBatTime { get; }
    }

    /// <summary>
    /// The BATE byte of a contract: bits 0-1 the type of the last price, bits 2-3 the direction of
    /// the last change.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BATE
    {
        private const byte TYPE_MASK = 0x03;
        private const byte DIRECTION_MASK = 0x0c;
        private const int DIRECTION_SHIFT = 2;

        private byte _raw;

        public BATE(byte raw)
        {
            _raw = raw;
        }

        public byte RawBate
        {
            get { return _raw; }
        }

        public LastPriceType LastPriceType
        {
            get { return (LastPriceType)(_raw & TYPE_MASK); }
        }

        public PriceDirection PriceDirection
        {
            get { return (PriceDirection)((_raw & DIRECTION_MASK) >> DIRECTION_SHIFT); }
        }

        public bool IsSettlement
        {
            get { return LastPriceType == LastPriceType.Settlement; }
        }

        public void SetLast(LastPriceType type)
        {
            _raw = (byte)((_raw & ~TYPE_MASK) | ((int)type & TYPE_MASK));
        }

        public void SetUpTick()
        {
            setDirection(PriceDirection.Up);
        }

        public void SetDownTick()
        {
            setDirection(PriceDirection.Down);
        }

        public void SetFlatTick()
        {
            setDirection(PriceDirection.Flat);
        }

        private void setDirection(PriceDirection direction)
        {
            _raw = (byte)((_raw & ~DIRECTION_MASK) | ((int)direction << DIRECTION_SHIFT));
        }
    }

    /// <summary>The last bid, ask and trade prices of a contract record.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct LastBidAskTrade
    {
        public readonly int Bid;
        public readonly int Ask;
        public readonly int Trade;
    }

    /// <summary>
    /// Three bytes of line-time minutes: the trade time is Part0 and bits 0-2 of Part1, the bid/ask
    /// time bits 3-7 of Part1 and bits 0-5 of Part2.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BatTime
    {
        public byte Part0;
        public byte Part1;
        public byte Part2;
    }

    /// <summary>The times of the last trade, bid and ask of an option, read from its BatTime and flags.</summary>
    public sealed class OptionBatTime
    {
        /// <summary>The sides the bid/ask time is for (bits 0-1 of the flags).</summary>
        public enum BidAskType
        {
            None = 0,
            Bid = 1,
            Ask = 2,
            Both = 3
        }

        private const int TIME_MASK = 0x7ff;
        private const byte EARLY_ASK_FLAG = 0x04;

        private readonly BatTime _batTime;
        private readonly byte _flags;
        private readonly ushort _earlyBATime;

        public OptionBatTime(BatTime batTime, byte flags, ushort earlyBATime)
        {
            _batTime = batTime;
            _flags = flags;
            _earlyBATime = earlyBATime;
        }

        public int ReplyTradeTime()
        {
            return _batTime.Part0 | ((_batTime.Part1 & 0x07) << 8);
        }

        public int ReplyBidAskTime()
        {
            return ((_batTime.Part1 >> 3) | ((_batTime.Part2 & 0x3f) << 5)) & TIME_MASK;
        }

        public int ReplyEarlyBidAskTime()
        {
            return _earlyBATime & TIME_MASK;
        }

        public BidAskType ReplyBidAskFlag()
        {
            return (BidAskType)(_flags & 0x03);
        }

        /// <summary>When both sides have a time: true when the recent one (the bid/ask time) is the ask.</summary>
        public bool ReplyRecentAskFlag()
        {
            return (_flags & EARLY_ASK_FLAG) == 0;
        }
    }

    /// <summary>The symbol suffix of an option lead: eight ASCII characters, zero padded.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct SymbolSuffix
    {
        private const int LENGTH = 8;

        private fixed byte _chars[LENGTH];

        public string Value
        {
            get
            {
                var bytes = new byte[LENGTH];
                fixed (byte* chars = _chars)
                {
                    Marshal.Copy((IntPtr)chars, bytes, 0, LENGTH);
                }
                int length = Array.IndexOf(bytes, (byte)0);
                return Encoding.ASCII.GetString(bytes, 0, length < 0 ? LENGTH : length);
            }
            set
            {
                var bytes = Encoding.ASCII.GetBytes(value ?? string.Empty);
                fixed (byte* chars = _chars)
                {
                    for (int i = 0; i < LENGTH; i++)
                        chars[i] = i < bytes.Length ? bytes[i] : (byte)0;
                }
            }
        }
    }

    /// <summary>Session values of an FX cash contract.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FXCashContractSessionInfo : IMappableStructure
    {
        public readonly int SesHi;
        public readonly int SesLo;
        public readonly int SesOpen;
        public readonly int SesClose;
        private readonly ushort _tradeDate;

        public DateTime TradeDateUtc
        {
            get { return ATime.GetDateSince1900Utc(_tradeDate); }
        }

        public unsafe int StructureSize
        {
            get { return sizeof(FXCashContractSessionInfo); }
        }

        public unsafe void CastStructure(byte* pointer)
        {
            this = *(FXCashContractSessionInfo*)pointer;
        }
    }

    /// <summary>A response of the data server that does not have the format of its type.</summary>
    [Serializable]
    public sealed class DataServerResponseFormatException : QUAREVIA.Trader.Core.Exceptions.QUAREVIAException
    {
        public DataServerResponseFormatException(string message, MemoryStream response)
            : base(message + (response == null ? string.Empty : " (at byte " + response.Position + " of " + response.Length + ")"))
        {
        }
    }
}
