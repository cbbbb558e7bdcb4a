/*
 * Wire codes and the registration contract for message parsing. QUAREVIA2005MsgType and
 * QUAREVIA2005MsgSubType list byte codes, followed by alias names that reuse those codes.
 * IQPAdapter registers parser delegates for a message type, or for a type and subtype pair. Each
 * parser receives an IParseMessageArgs that bundles the packet header, a message reader, the
 * ParsedObjectList, and the message type, subtype and length.
 */
namespace QUAREVIA.Market.Service.QPAdapterContract
{
    using QUAREVIA.Market.Domain.Data;
    using QUAREVIA.Market.Service.QPAdapterContract.Messages;
    using System.Runtime.CompilerServices;
    using QUAREVIA.Trader.Core.Logger;
    using QUAREVIA.Market.Service.QPAdapterContract.InstrumentConfiguration;
    using System.Collections;

    /// <summary>
    /// The codes run contiguously from 0x30 to 0x48; the values written in decimal, 50, 60 and 70,
    /// are 0x32, 0x3c and 0x46.
    /// </summary>
    public enum QUAREVIA2005MsgSubType : byte
    {
        MTClrMsg2005 = 0x30,
        MTInvMsg2005 = 0x31,
        LdOptMsg2005 = 50,
        MT24BitOptMsg2005 = 0x33,
        NWayMoveMsg2005 = 0x34,
        MTDcmMsg2005 = 0x35,
        MT24BitFutMsg2005 = 0x36,
        MT24BitCashMsg2005 = 0x37,
        MT24BitVolCashMsg2005 = 0x38,
        MT24BitStudyMsg2005 = 0x39,
        MT24BitBondObjMsg2005 = 0x3a,
        MT24BitEquityMsg2005 = 0x3b,
        MT24BitSesFutMsg2005 = 60,
        MT24BitSesCashMsg2005 = 0x3d,
        MT24BitSesVolCashMsg2005 = 0x3e,
        MT24BitSesBondMsg2005 = 0x3f,
        MT24BitSesEquityMsg2005 = 0x40,
        MT24BitSesOptMsg2005 = 0x41,
        MT24BitSettleFutMsg2005 = 0x42,
        MT24BitSettleCashMsg2005 = 0x43,
        MT24BitSettleVolCashMsg2005 = 0x44,
        MT24BitSettleBondMsg2005 = 0x45,
        MT24BitSettleEquityMsg2005 = 70,
        MT24BitSettleOptMsg2005 = 0x47,
        MTIndicativeOpen = 0x48,

        // The names the parsers register under, for the codes above.
        ClearContract = MTClrMsg2005,
        /// <summary>
        /// Each alias shares its value with a member above. Enum.GetName and ToString may therefore
        /// return either name for that value, and a switch cannot use both names as case labels.
        /// </summary>
        UpdateOption = MT24BitOptMsg2005,
        UpdateFuture = MT24BitFutMsg2005,
        UpdateCashStock = MT24BitCashMsg2005,
        UpdateIOPV = MT24BitVolCashMsg2005,
        UpdateStudy = MT24BitStudyMsg2005,
        UpdateBond = MT24BitBondObjMsg2005,
        UpdateEquities = MT24BitEquityMsg2005,
        UpdateCompositeFutures = MT24BitSesFutMsg2005,
        UpdateCompositeCashStock = MT24BitSesCashMsg2005,
        UpdateCompositeContinuousDay = MT24BitSesVolCashMsg2005,
        UpdateCompositeNearby = MT24BitSesBondMsg2005,
        UpdateCompositeEquities = MT24BitSesEquityMsg2005,
        UpdateCompositeStudy = MT24BitSesOptMsg2005,
        Settle = MT24BitSettleFutMsg2005,
        SettleRef = MT24BitSettleCashMsg2005,
        IndexSettle = MT24BitSettleVolCashMsg2005,
        SynthSettle = MT24BitSettleBondMsg2005,
        IndexSynthSettle = MT24BitSettleEquityMsg2005,
        SynthIndexSettle = MT24BitSettleOptMsg2005,
        IndicativeOpen = MTIndicativeOpen
    }

    public enum QUAREVIA2005MsgType : byte
    {
        /// <summary>
        /// Members are not in numeric order, and some are written in decimal: 20, 30, 120, 140 and
        /// 250 are 0x14, 0x1e, 0x78, 0x8c and 0xfa.
        /// </summary>
        CurrentTime = 1,
        CustSes = 0x10,
        CustMTField = 0x11,
        CustSesOP = 0x12,
        CustClrField = 0x13,
        CustTrade = 20,
        CustTradeOP = 0x15,
        CustBA = 0x16,
        CustBAOP = 0x17,
        CustBACID = 0x18,
        CustQuoteOP = 0x19,
        CustQuoteCID = 0x1a,
        CustTradeVol = 0x1b,
        CustTradeVolOP = 0x1c,
        CustBAVol = 0x1d,
        CustBAVolOP = 30,
        CustQTVol = 0x1f,
        CustCorrect = 0x20,
        CustCorrectOP = 0x21,
        CustBACorrect = 0x22,
        CustBACorrectOP = 0x23,
        CustQuote = 0x24,
        CustMTField2005 = 0x25,
        CustClearField2005 = 0x26,
        CustMTFieldPair2005 = 0x27,
        CustMTField2005Opt = 140,
        DOMUpdate = 0x60,
        Workup = 0x61,
        DOMImpliedUpdate = 0x62,
        _2013 = 0x63,
        FullQuote = 0x77,
        FullBA = 120,
        FullQuoteOP = 0x79,
        FullBAOP = 0x7a,
        FullCorrect = 0x7b,
        FullBACorrect = 0x7c,
        FullCorrectOP = 0x7d,
        FullBACorrectOP = 0x7e,
        BVTDisableAlarm = 0x7f,
        SlowMT = 0xd0,
        FastMT = 0xd1,
        IndicativeOpen = 0xd6,
        UEPrivate = 0x70,
        FullQuote2005 = 0x71,
        FullBA2005 = 0x72,
        FullCorrect2005 = 0x73,
        FullBACorrect2005 = 0x74,
        OutMTUpdate = 0xdd,
        CustMTField32 = 0xd7,
        CustMTFieldPair32 = 0xd8,
        Header = 0x31,
        DOM_Header = 0x33,
        HeadEndVersion = 0xd5,
        Sys1PPEnablements = 0xf7,
        ExMemoryImageTransmission2005 = 250,

        // The names the parsers register under, for the codes above.
        CustTrade2 = CustTradeVol,
        /// <summary>
        /// As in the subtype enum, these aliases share values with codes above; DomTrade equals
        /// DOMUpdate (0x60), for example, so ToString on a parsed code may give either name.
        /// </summary>
        CustBAVol2 = CustBA,
        CustQuoteTvol = CustQTVol,
        CustQuoteTVol = CustQTVol,
        SpecialTradeWorkup = Workup,
        DomTrade = DOMUpdate,
        DomQuote = DOMImpliedUpdate,
        MTFieldUpdate = CustMTField,
        MTFieldUpdate2 = CustMTField2005,
        MTClearField = CustClearField2005,
        MTFieldPairUpdate2 = CustMTFieldPair2005,
        MTRealTimeData = FastMT,
        QUAREVIA_2005_GV_FULL_CORRECTION = FullCorrect2005,
        QUAREVIA_2005_GV_FULL_BIDASK_CORRECTION = FullBACorrect2005,
        QUAREVIA_2005_V_SINGLE_PRICE_CORRECTION = CustCorrect,
        QUAREVIA_2005_V_BIDASK_CUSTOMIZED_CORRECTION = CustBACorrect
    }

    public enum DataSource
    {
        DataLine,
        SecBuf
    }

    public interface IParseMessageArgs
    {
        IPacketHeader PacketHeader { get; }
        IMessageReader MessageReader { get; }
        /// <summary>
        /// This is a non-generic ArrayList, so its entries are object and must be cast when read.
        /// </summary>
        ArrayList ParsedObjectList { get; }
        QUAREVIA2005MsgType MessageType { get; }
        /// <summary>
        /// MessageType is typed as the enum but MsgSubType is a plain int, so comparing it with
        /// QUAREVIA2005MsgSubType needs a cast.
        /// </summary>
        int MsgSubType { get; }
        int MessageLength { get; }
    }

    /// <summary>
    /// Parsers are registered per message type, or per type and subtype pair through the second
    /// overload. UnregisterParseMessage takes an owner object rather than a code, and injected
    /// packets have their own register call with an unregister that takes no argument.
    /// </summary>
    public interface IQPAdapter
    {
        void RegisterParseMessage(QUAREVIA2005MsgType messageType, ParseMessageByType messageParser);
        void RegisterParseMessage(QUAREVIA2005MsgType messageType, QUAREVIA2005MsgSubType messageSubType, ParseMessageBySubType messageParser);
        void UnregisterParseMessage(object owner);
        void RegisterParseInjectedPacket(ParseMessageByType messageParser);
        void UnregisterParseInjectedPacket();
    }

    /// <summary>
    /// The two delegate types have the same signature but are distinct types. A method group
    /// converts to either one, while an instance of one must be wrapped to pass as the other.
    /// </summary>
    public delegate void ParseMessageBySubType(IParseMessageArgs parseMessageArgs);

    public delegate void ParseMessageByType(IParseMessageArgs parseMessageArgs);
}
