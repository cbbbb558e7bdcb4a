/*
 * XmlSerializer classes for gateway documents. The root O element holds either C2S, a client
 * request with a session id and one request element, or S2C, one server message. Where a property
 * carries several XmlElement attributes, the element name follows the runtime type of the value.
 * Most values travel as strings and are converted by callers, while enums map to wire tokens
 * through XmlEnum or their member names. A server message is tied to a pending query only through
 * ResponseBase.Match, which only the query response overrides. A DLIST packs a whole table into
 * one splitter-terminated string, and GetData splits it back into rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
    // XML serialization classes of the gateway order protocol (document type "O", order4_7.dtd).
    // Element and attribute names are those of the DTD, as the structure checks in
    // GatewayUtilities name them (OS.PO.SRC, TS.transid, TRADE.gwtradeid...).

    #region Simple types

    /// <summary>Gateway boolean ("Y"/"N").</summary>
    public enum GatewayBoolean
    {
        /// <summary>
        /// With no Specified member, a GatewayBoolean attribute is always written; when unset it
        /// holds False, the default, and so goes out as "N".
        /// </summary>
        [XmlEnum("N")] False,
        [XmlEnum("Y")] True
    }

    public enum GatewayDurationType
    {
        DAY, GTC, GTD, FAK, FOK, OPG, CLO, GTT,
        /// <summary>
        /// The long names are aliases with the same values as the short tokens, so code may use
        /// either and they compare equal.
        /// </summary>
        Day = DAY, GoodTillCancelled = GTC, GoodTilCancelled = GTC, GoodTillDate = GTD,
        FillAndKill = FAK, FillOrKill = FOK, AtTheOpen = OPG, AtTheClose = CLO, GoodTillTime = GTT
    }

    public enum GatewayOrderSide
    {
        [XmlEnum("B")] Buy,
        [XmlEnum("S")] Sell
    }

    public enum GatewayOrderSideFilter
    {
        /// <summary>
        /// No XmlEnum here, so the wire tokens are the member names as written.
        /// </summary>
        SIDEALL, SIDEBUY, SIDESELL
    }

    public enum GatewayOrderType
    {
        MKT, LMT, STP, STPLMT
    }

    public enum GatewayAlgorithmIdType
    {
        /// <summary>
        /// The lower-case member names are the wire tokens.
        /// </summary>
        quarevia, vendor
    }

    public enum GatewayCompoundOrderType
    {
        OBYO, OBYX, SPREAD, BATCH,
        OrderPlacesOrder = OBYO, OrderCancelsOrder = OBYX, SpreadCompound = SPREAD, BatchCompound = BATCH
    }

    /// <summary>Order status ("ostat") of an OS element.</summary>
    public enum GatewayOrderState
    {
        /// <summary>
        /// Parsed by member name, case-sensitively; XmlSerializer throws on an ostat value that is
        /// not listed, which fails the whole document.
        /// </summary>
        InTransit, RejT, RejF, Placed, InTransitTimeout, Expired, InCancel, InModify, Cancelled,
        FilledOCO, Parked, LiffeDisconnect, Contingent, Busted, Activeat
    }

    /// <summary>Order state filter of a current day order query.</summary>
    public enum GatewayOrderStatusSimpleFilter
    {
        /// <summary>
        /// Live goes on the wire as "LIVE"; the other two are written as their names, underscore
        /// included.
        /// </summary>
        [XmlEnum("LIVE")] Live,
        FINAL,
        NOT_FINAL
    }

    public enum GatewayMessageSeverity
    {
        Error, Warning, Info, Log
    }

    /// <summary>Transaction state ("tstat") of a TS element.</summary>
    public enum TSTypeTstat
    {
        /// <summary>
        /// Any tstat value not listed here makes deserialization of the document throw.
        /// </summary>
        INTRANSIT, RejT, Placed, INTRANSITTIMEOUT, RejF, EXPIRED, INCANCEL, INMODIFY, AMOD, ACAN, FILL,
        MODREJ, CANREJ, FILLED, OCOCHANGE, FILLMODIFY, DISCONNECTEDLIFFEDISCONNECT, FILLCANCELED,
        FILLBUSTED, AACT, SYNTH, OCORej, NOPS, SPEC, MODTIMEOUT, CANTIMEOUT, SYNTHFAIL, SYNTHHANG,
        SYNTHOVERFILL, SETUSRATTR, CHANGED, INFORM
    }

    /// <summary>Order action type of a REJECT element.</summary>
    public enum OATYPE
    {
        PLACE, MOD, CANCEL, CANCELALL, ACTIVATE, ACTIVATEALL, MODCO, SETUSRATTR
    }

    public enum ORDERSPECTypeWhich
    {
        ALL, UNTRIGGERED
    }

    public enum QSORTCOLTypeDir
    {
        ASCENDING, DESCENDING,
        A = ASCENDING, D = DESCENDING
    }

    public enum QFLTLEAFTypeLeafop
    {
        EQ, NE, LT, LE, GT, GE,
        eq = EQ, ne = NE, lt = LT, le = LE, gt = GT, ge = GE
    }

    public enum QFLTNODETypeNodeop
    {
        AND, OR, NOT,
        and = AND, or = OR, not = NOT
    }

    public enum GatewayFcmType
    {
        /// <summary>
        /// An empty attribute reads as None, which is also the default value, so an unset type is
        /// written as an empty attribute.
        /// </summary>
        [XmlEnum("")] None,
        Futures,
        Forex,
        Securities
    }

    public enum GatewayFcmClass
    {
        /// <summary>
        /// Same mapping as GatewayFcmType: empty text is the default member.
        /// </summary>
        [XmlEnum("")] FcmClassNone,
        Broker,
        Clearing
    }

    #endregion

    #region Document

    /// <summary>
    /// The document element is O.
    /// </summary>
    [XmlRoot("O")]
    public sealed class GatewayXmlRoot
    {
        public GatewayXmlRoot()
        {
        }

        public GatewayXmlRoot(object item)
        {
            Item = item;
        }

        /// <summary>
        /// The runtime type of Item picks C2S or S2C; a value of any other type cannot be
        /// serialized.
        /// </summary>
        [XmlElement("C2S", typeof(GatewayClientToServer))]
        [XmlElement("S2C", typeof(GatewayServerToClient))]
        public object Item { get; set; }
    }

    public sealed class GatewayClientToServer
    {
        /// <summary>Base of every client request that a C2S element carries.</summary>
        public abstract class RequestBase : IGatewayRequest
        {
        }

        public GatewayClientToServer()
        {
        }

        public GatewayClientToServer(int sessionId, IGatewayRequest request)
        {
            // The session id is written as an invariant-culture integer, e.g. 42 as "42".
            SessionId = sessionId.ToString(System.Globalization.CultureInfo.InvariantCulture);
            // Throws InvalidCastException for a request that implements IGatewayRequest without
            // deriving from RequestBase.
            Item = (RequestBase)request;
        }

        [XmlAttribute("sessionid")]
        public string SessionId { get; set; }

        /// <summary>
        /// One request element per C2S, named after the runtime type of Item.
        /// </summary>
        [XmlElement("LOGON", typeof(GatewayLogOn))]
        [XmlElement("LOGOFF", typeof(GatewayLogOff))]
        [XmlElement("PWDCHANGE", typeof(GatewayPasswordChange))]
        [XmlElement("COLLINQ", typeof(GatewayCollateralInquiry))]
        [XmlElement("QUERY", typeof(GatewayQuery))]
        [XmlElement("OA", typeof(GatewayOrderAction))]
        public RequestBase Item { get; set; }
    }

    public sealed class GatewayServerToClient
    {
        /// <summary>
        /// Base of every server message that an S2C element carries. Only a query response matches a
        /// query; every other message matches no pending command.
        /// </summary>
        public abstract class ResponseBase : IGatewayResponse, IGatewayMatch<GatewayQuery, GatewayQueryResponse>
        {
            public virtual bool Match(GatewayQuery request, Action<GatewayQueryResponse> onMatch)
            {
                // The base never calls onMatch.
                return false;
            }
        }

        [XmlAttribute("sessionid")]
        public string SessionId { get; set; }

        /// <summary>
        /// On reading, an S2C child not listed here is skipped as an unknown element, leaving Item
        /// null.
        /// </summary>
        [XmlElement("LOGONACK", typeof(GatewayLogOnAck))]
        [XmlElement("LOGOFFACK", typeof(GatewayLogOffAck))]
        [XmlElement("FORCEDLOGOFF", typeof(GatewayForcedLogOff))]
        [XmlElement("PWDCHANGEACK", typeof(GatewayPasswordChangeResponse))]
        [XmlElement("QUERYRESPONSE", typeof(GatewayQueryResponse))]
        [XmlElement("ORDEREVENT", typeof(GatewayOrderEvent))]
        [XmlElement("CMESSAGE", typeof(GatewayClientMessage))]
        [XmlElement("ENVCHANGE", typeof(GatewayEnvironmentChange))]
        [XmlElement("COLLREPORT", typeof(GatewayCollateralReport))]
        public ResponseBase Item { get; set; }
    }

    #endregion

    #region Common elements

    /// <summary>
    /// The account id travels as text; CollateralsCommand fills it with the invariant-culture form
    /// of an integer.
    /// </summary>
    public sealed class GatewayAccountId
    {
        [XmlAttribute("gwacctid")]
        public string Value { get; set; }
    }

    /// <summary>
    /// Each attribute name on the wire is the argument of its XmlAttribute, not the property name.
    /// </summary>
    public sealed class SRCType
    {
        [XmlAttribute("cqgid")]
        public string QuareviaId { get; set; }

        [XmlAttribute("username")]
        public string UserName { get; set; }

        [XmlAttribute("clientid")]
        public string ClientId { get; set; }
    }

    /// <summary>
    /// Type is always written, as DAY when unset; GoodTill is omitted when null.
    /// </summary>
    public sealed class GatewayDuration
    {
        [XmlAttribute("type")]
        public GatewayDurationType Type { get; set; }

        [XmlAttribute("goodtill")]
        public string GoodTill { get; set; }
    }

    /// <summary>Text of a message with its severity; converts to its text.</summary>
    public sealed class GatewayMessage
    {
        [XmlAttribute("severity")]
        public GatewayMessageSeverity Severity { get; set; }

        /// <summary>
        /// The message text is the element content, with the severity as an attribute.
        /// </summary>
        [XmlText]
        public string Text { get; set; }

        public static explicit operator string(GatewayMessage message)
        {
            // A null message converts to a null string, so callers can read the text without a
            // null check.
            return message == null ? null : message.Text;
        }

        public static implicit operator GatewayMessage(string text)
        {
            // A string converts with Info severity; null stays null, and a null MSG property
            // writes no MSG element.
            return text == null ? null : new GatewayMessage { Severity = GatewayMessageSeverity.Info, Text = text };
        }
    }

    public sealed class GatewayExecutionInstructions
    {
        [XmlAttribute("type")]
        public string Type { get; set; }
    }

    /// <summary>The execution instructions (EXECINST elements) of an order.</summary>
    public sealed class GatewayExecutionInstructionsList : List<GatewayExecutionInstructions>
    {
        public GatewayExecutionInstructionsList()
        {
        }

        public GatewayExecutionInstructionsList(IEnumerable<string> types)
        {
            // One EXECINST element per type string, in the order given;
            // OrderModifier.ExecutionInstructionsAttribute builds its list here.
            AddRange(types.Select(type => new GatewayExecutionInstructions { Type = type }));
        }

        public static explicit operator OrderModifier(GatewayExecutionInstructionsList instructions)
        {
            // Lets a list read from XML convert to flags; a null list gives OrderModifier.None.
            return OrderModifier.FromExecutionInstructions(instructions);
        }
    }

    public sealed class GatewayUserAttribute
    {
        /// <summary>
        /// The user attribute name under which an order comment is kept.
        /// </summary>
        public const string OrderCommentAttributeName = "ordercomment";

        public GatewayUserAttribute()
        {
        }

        public GatewayUserAttribute(string name, string value)
        {
            Name = name;
            Value = value;
        }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("value")]
        public string Value { get; set; }
    }

    public sealed class GatewayUserAttributes
    {
        /// <summary>
        /// Never null: the setter swaps a null list for an empty one, so the indexer can always
        /// search it.
        /// </summary>
        private List<GatewayUserAttribute> _list = new List<GatewayUserAttribute>();

        [XmlElement("USERATTR")]
        public List<GatewayUserAttribute> UserAttributesList
        {
            get { return _list; }
            set { _list = value ?? new List<GatewayUserAttribute>(); }
        }

        public string this[string name]
        {
            get
            {
                // Returns the value of the first attribute with the name, or null when there is
                // none.
                var attribute = _list.FirstOrDefault(a => a.Name == name);
                return attribute == null ? null : attribute.Value;
            }
            set
            {
                // Removing every entry of the name first keeps names unique. E.g. setting
                // "ordercomment" to "x" and then to "y" leaves the single entry "y". A null value
                // only removes.
                _list.RemoveAll(a => a.Name == name);
                if (value != null)
                    _list.Add(new GatewayUserAttribute(name, value));
            }
        }
    }

    public sealed class GatewayBusinessDaysRange
    {
        /// <summary>
        /// Both ends of the business day range are kept as the raw attribute text.
        /// </summary>
        [XmlAttribute("bd_from")]
        public string From { get; set; }

        [XmlAttribute("bd_till")]
        public string Till { get; set; }
    }

    #endregion

    #region Orders

    public abstract class GatewayOrderItem
    {
        /// <summary>
        /// Side and Aggressive are value types with no Specified member, so they are always
        /// written; Aggressive goes out as "N" when unset.
        /// </summary>
        [XmlAttribute("side")]
        public GatewayOrderSide Side { get; set; }

        /// <summary>
        /// Sizes are kept as text, as are the prices of the derived order kinds.
        /// </summary>
        [XmlAttribute("sz")]
        public string Size { get; set; }

        [XmlAttribute("visible_sz")]
        public string VisibleSize { get; set; }

        [XmlAttribute("aggressive")]
        public GatewayBoolean Aggressive { get; set; }
    }

    public sealed class GatewayMarketOrder : GatewayOrderItem
    {
    }

    public sealed class GatewayLimitOrder : GatewayOrderItem
    {
        /// <summary>
        /// Peg of a trailing limit price; the three set values map to the BESTBID, BESTASK and
        /// LASTTRADE tokens.
        /// </summary>
        public enum TrailPeg
        {
            Undefined,
            [XmlEnum("BESTBID")] LastBestBid,
            [XmlEnum("BESTASK")] LastBestAsk,
            [XmlEnum("LASTTRADE")] LastTrade
        }

        /// <summary>
        /// The limit price is kept as the attribute text.
        /// </summary>
        [XmlAttribute("limitprice")]
        public string LimitPrice { get; set; }

        [XmlAttribute("trailoffset")]
        public string TrailOffset { get; set; }

        [XmlAttribute("traillmtpeg")]
        public TrailPeg TrailLimitPeg { get; set; }

        [XmlAttribute("lasttrailupdate")]
        public string LastTrailUpdateTime { get; set; }
    }

    public sealed class GatewayStopOrder : GatewayOrderItem
    {
        /// <summary>
        /// Stop prices, trigger quantity and trail values are kept as text.
        /// </summary>
        [XmlAttribute("stopprice")]
        public string StopPrice { get; set; }

        [XmlAttribute("trailoffset")]
        public string TrailOffset { get; set; }

        [XmlAttribute("triggerqty")]
        public string TriggerQuantity { get; set; }

        [XmlAttribute("lasttrailstpprice")]
        public string LastTrailStopPrice { get; set; }

        [XmlAttribute("lasttrailupdate")]
        public string LastTrailUpdateTime { get; set; }
    }

    public sealed class GatewayStopLimitOrder : GatewayOrderItem
    {
        /// <summary>
        /// A stop-limit order carries both prices, plus separate last trailed stop and limit
        /// prices.
        /// </summary>
        [XmlAttribute("stopprice")]
        public string StopPrice { get; set; }

        [XmlAttribute("limitprice")]
        public string LimitPrice { get; set; }

        [XmlAttribute("trailoffset")]
        public string TrailOffset { get; set; }

        [XmlAttribute("triggerqty")]
        public string TriggerQuantity { get; set; }

        [XmlAttribute("lasttrailstpprice")]
        public string LastTrailStopPrice { get; set; }

        [XmlAttribute("lasttraillmtprice")]
        public string LastTrailLimitPrice { get; set; }

        [XmlAttribute("lasttrailupdate")]
        public string LastTrailUpdateTime { get; set; }
    }

    /// <summary>PO: a single order to place.</summary>
    public sealed class GatewayPlaceOrder
    {
        /// <summary>
        /// Undefined maps to the empty token, so an order with no direction set writes pcdir="".
        /// </summary>
        public enum GatewayPositionChangeDirection
        {
            [XmlEnum("")] Undefined,
            [XmlEnum("NETLONG")] NetLong,
            [XmlEnum("NETSHORT")] NetShort
        }

        /// <summary>
        /// Created up front, so the indexer works on a new order and on a deserialized order that
        /// had no USERATTRS element.
        /// </summary>
        private GatewayUserAttributes _userAttributes = new GatewayUserAttributes();

        [XmlAttribute("poguid")]
        public string PlaceOrderGuid { get; set; }

        [XmlAttribute("ue_name")]
        public string UserName { get; set; }

        [XmlAttribute("sym")]
        public string FullGatewayName { get; set; }

        [XmlAttribute("when")]
        public string When { get; set; }

        [XmlAttribute("manual")]
        public GatewayBoolean ManualOrder { get; set; }

        [XmlAttribute("parked")]
        public GatewayBoolean Parked { get; set; }

        [XmlAttribute("synthetic")]
        public GatewayBoolean Synthetic { get; set; }

        [XmlAttribute("syntheticleg")]
        public GatewayBoolean SyntheticLeg { get; set; }

        [XmlAttribute("tradingexpr")]
        public string TradingExpression { get; set; }

        [XmlAttribute("pcdir")]
        public GatewayPositionChangeDirection PositionChangeDirection { get; set; }

        [XmlElement("ACCTID")]
        public GatewayAccountId AccountId { get; set; }

        [XmlElement("SRC")]
        public SRCType Source { get; set; }

        [XmlElement("DURATION")]
        public GatewayDuration Duration { get; set; }

        /// <summary>
        /// A List with XmlElement writes its EXECINST elements directly under PO, with no wrapper;
        /// a null list writes none.
        /// </summary>
        [XmlElement("EXECINST")]
        public GatewayExecutionInstructionsList ExecutionInstructions { get; set; }

        /// <summary>
        /// The order kind is chosen by the runtime type of OrderItem; the four element names are
        /// mutually exclusive.
        /// </summary>
        [XmlElement("MKTORDER", typeof(GatewayMarketOrder))]
        [XmlElement("LIMITORDER", typeof(GatewayLimitOrder))]
        [XmlElement("STOPORDER", typeof(GatewayStopOrder))]
        [XmlElement("STOPLIMITORDER", typeof(GatewayStopLimitOrder))]
        public GatewayOrderItem OrderItem { get; set; }

        [XmlElement("USERATTRS")]
        public GatewayUserAttributes UserAttributes
        {
            get { return _userAttributes; }
            // A null assignment, including from XML, becomes an empty set, so UserAttributes is
            // never null.
            set { _userAttributes = value ?? new GatewayUserAttributes(); }
        }

        /// <summary>The value of a user attribute, null when the order has none of that name.</summary>
        public string this[string attributeName]
        {
            // Reads and writes through the attribute set, so a missing name reads as null and
            // assigning null removes it.
            get { return _userAttributes[attributeName]; }
            set { _userAttributes[attributeName] = value; }
        }

        /// <summary>
        /// Computed from the synthetic attribute and not serialized itself.
        /// </summary>
        [XmlIgnore]
        public bool IsSyntheticOrder
        {
            get { return Synthetic == GatewayBoolean.True; }
        }

        [XmlIgnore]
        public bool IsLegOfSyntheticOrder
        {
            // Computed from the synthetic leg attribute and not serialized itself.
            get { return SyntheticLeg == GatewayBoolean.True; }
        }
    }

    public sealed class GatewayModifyOrder
    {
        [XmlAttribute("when")]
        public string TimeStamp { get; set; }

        [XmlAttribute("orderid")]
        public string OrderId { get; set; }

        [XmlAttribute("modguid")]
        public string ModificationGuid { get; set; }

        /// <summary>
        /// Current, filled and new sizes are all kept as text.
        /// </summary>
        [XmlAttribute("cursz")]
        public string CurrentSize { get; set; }

        [XmlAttribute("fillsz")]
        public string FilledSize { get; set; }

        [XmlAttribute("newsz")]
        public string ModifiedSize { get; set; }

        [XmlAttribute("newvisible_sz")]
        public string ModifiedVisibleSize { get; set; }

        /// <summary>
        /// Price and trail fields left null are omitted from the MOD element.
        /// </summary>
        [XmlAttribute("limitprice")]
        public string LimitPrice { get; set; }

        [XmlAttribute("stopprice")]
        public string StopPrice { get; set; }

        [XmlAttribute("trailoffset")]
        public string TrailOffset { get; set; }

        [XmlElement("ACCTID")]
        public GatewayAccountId AccountId { get; set; }

        /// <summary>
        /// The DURATION element is omitted when null.
        /// </summary>
        [XmlElement("DURATION")]
        public GatewayDuration Duration { get; set; }
    }

    public sealed class GatewayCancelOrder
    {
        [XmlAttribute("when")]
        public string TimeStamp { get; set; }

        /// <summary>
        /// The order is named by its order id, with its own cancel guid.
        /// </summary>
        [XmlAttribute("orderid")]
        public string OrderId { get; set; }

        [XmlAttribute("cxlguid")]
        public string CancelGuid { get; set; }

        [XmlElement("ACCTID")]
        public GatewayAccountId AccountId { get; set; }
    }

    public sealed class ACTIVATEORDERType
    {
        /// <summary>
        /// With no name given to XmlAttribute, the lower-case property names are the wire names,
        /// and ACCTID is an element named after its property.
        /// </summary>
        [XmlAttribute]
        public string when { get; set; }

        [XmlAttribute]
        public string actguid { get; set; }

        [XmlAttribute]
        public string orderid { get; set; }

        public GatewayAccountId ACCTID { get; set; }
    }

    public sealed class ORDERSPECType
    {
        /// <summary>
        /// Parked, Side, which and curdayonly are always written, as N, SIDEALL, ALL and N when
        /// unset.
        /// </summary>
        [XmlAttribute("parked")]
        public GatewayBoolean Parked { get; set; }

        [XmlAttribute("side")]
        public GatewayOrderSideFilter Side { get; set; }

        [XmlAttribute]
        public string sym { get; set; }

        [XmlAttribute]
        public ORDERSPECTypeWhich which { get; set; }

        [XmlAttribute("curdayonly")]
        public GatewayBoolean CurrentDayOnly { get; set; }

        /// <summary>
        /// The account of the spec, written as an ACCTID element.
        /// </summary>
        public GatewayAccountId ACCTID { get; set; }
    }

    public sealed class CANCELALLORDERSType
    {
        [XmlAttribute]
        public string when { get; set; }

        [XmlAttribute]
        public string cxlguid { get; set; }

        /// <summary>
        /// Repeated ORDERSPEC elements with no wrapper; an order matching any one of them is
        /// cancelled.
        /// </summary>
        [XmlElement("ORDERSPEC")]
        public ORDERSPECType[] ORDERSPEC { get; set; }
    }

    /// <summary>ACTIVATEALLORDERS: activates every order matching any ORDERSPEC.</summary>
    public sealed class ACTIVATEALLORDERSType
    {
        [XmlAttribute]
        public string when { get; set; }

        [XmlAttribute]
        public string actguid { get; set; }

        /// <summary>
        /// Repeated ORDERSPEC elements with no wrapper, as in CANCELALLORDERS.
        /// </summary>
        [XmlElement("ORDERSPEC")]
        public ORDERSPECType[] ORDERSPEC { get; set; }
    }

    public sealed class GatewaySetUserAttributes
    {
        /// <summary>
        /// The order whose user attributes are set, named by its order id and account, with its own
        /// request guid.
        /// </summary>
        [XmlAttribute("orderid")]
        public string OrderId { get; set; }

        [XmlAttribute("reqguid")]
        public string RequestGuid { get; set; }

        [XmlElement("ACCTID")]
        public GatewayAccountId AccountId { get; set; }

        /// <summary>
        /// Written as one USERATTRS element holding the USERATTR entries.
        /// </summary>
        [XmlElement("USERATTRS")]
        public GatewayUserAttributes UserAttributes { get; set; }
    }

    /// <summary>CORDER: one item of a compound order, an order or a nested compound order.</summary>
    public sealed class CORDERType
    {
        /// <summary>
        /// The position of the item in the compound order, kept as text.
        /// </summary>
        [XmlAttribute]
        public string pos { get; set; }

        /// <summary>
        /// The item kind follows the runtime type: a new order, a new compound order, or a working
        /// order or compound order used by id.
        /// </summary>
        [XmlElement("PO", typeof(GatewayPlaceOrder))]
        [XmlElement("PCO", typeof(GatewayPlaceCompoundOrder))]
        [XmlElement("UWO", typeof(UWOType))]
        [XmlElement("UWCO", typeof(UWCOType))]
        public object Item { get; set; }
    }

    /// <summary>ADDORDER: an item added to a working compound order.</summary>
    public sealed class ADDORDERType
    {
        /// <summary>
        /// Same four kinds as a CORDER item.
        /// </summary>
        [XmlElement("PO", typeof(GatewayPlaceOrder))]
        [XmlElement("PCO", typeof(GatewayPlaceCompoundOrder))]
        [XmlElement("UWO", typeof(UWOType))]
        [XmlElement("UWCO", typeof(UWCOType))]
        public object Item { get; set; }
    }

    /// <summary>UWO: use a working order in a compound order.</summary>
    public sealed class UWOType
    {
        /// <summary>
        /// The working order can be named by its order id, its place guid, or both.
        /// </summary>
        [XmlAttribute]
        public string orderid { get; set; }

        [XmlAttribute]
        public string poguid { get; set; }

        public GatewayAccountId ACCTID { get; set; }
    }

    /// <summary>UWCO: use a working compound order in a compound order.</summary>
    public sealed class UWCOType
    {
        /// <summary>
        /// The working compound order can be named by its id, its place guid, or both.
        /// </summary>
        [XmlAttribute]
        public string corderid { get; set; }

        [XmlAttribute]
        public string pcoguid { get; set; }
    }

    /// <summary>PCO: a compound order to place.</summary>
    public sealed class GatewayPlaceCompoundOrder
    {
        [XmlAttribute("pcoguid")]
        public string PlaceCompoundOrderGuid { get; set; }

        /// <summary>
        /// cotype and execonpartial are always written, as OBYO and N when unset.
        /// </summary>
        [XmlAttribute("cotype")]
        public GatewayCompoundOrderType CompoundOrderType { get; set; }

        [XmlAttribute("corderid")]
        public string CompoundOrderId { get; set; }

        [XmlAttribute("execonpartial")]
        public GatewayBoolean ExecuteOnPartialFill { get; set; }

        /// <summary>
        /// Repeated CORDER elements, one per item.
        /// </summary>
        [XmlElement("CORDER")]
        public CORDERType[] CompoundOrders { get; set; }
    }

    /// <summary>Reference to a compound order by its place guid.</summary>
    public sealed class GatewayCompoundOrderGuid
    {
        [XmlAttribute("pcoguid")]
        public string PlaceOrderGuid { get; set; }
    }

    /// <summary>MODCORDER: adds items to a working compound order.</summary>
    public sealed class MODCORDERType
    {
        [XmlAttribute]
        public string modcguid { get; set; }

        [XmlAttribute]
        public string corderid { get; set; }

        /// <summary>
        /// cotype is always written, as OBYO when unset.
        /// </summary>
        [XmlAttribute]
        public GatewayCompoundOrderType cotype { get; set; }

        public GatewayAccountId ACCTID { get; set; }

        /// <summary>
        /// Repeated ADDORDER elements, one per item added.
        /// </summary>
        [XmlElement("ADDORDER")]
        public ADDORDERType[] AddOrders { get; set; }
    }

    /// <summary>OA: an order action.</summary>
    public sealed class GatewayOrderAction : GatewayClientToServer.RequestBase
    {
        /// <summary>
        /// The time to live is kept as the attribute text.
        /// </summary>
        [XmlAttribute("ttl")]
        public string TimeToLive { get; set; }

        [XmlAttribute("algoidtype")]
        public GatewayAlgorithmIdType AlgorithmIdType { get; set; }

        /// <summary>
        /// By the XmlSerializer Specified convention, algoidtype is written only while this is
        /// true, so by default it is omitted. On reading, this flag tells whether the attribute was
        /// present.
        /// </summary>
        [XmlIgnore]
        public bool AlgorithmIdTypeSpecified { get; set; }

        [XmlAttribute("algoid")]
        public string AlgorithmId { get; set; }

        [XmlAttribute("algodesc")]
        public string AlgorithmDescription { get; set; }

        /// <summary>
        /// One action per OA element, chosen by the runtime type of Item.
        /// </summary>
        [XmlElement("PO", typeof(GatewayPlaceOrder))]
        [XmlElement("MOD", typeof(GatewayModifyOrder))]
        [XmlElement("CANCEL", typeof(GatewayCancelOrder))]
        [XmlElement("ACTIVATEORDER", typeof(ACTIVATEORDERType))]
        [XmlElement("CANCELALLORDERS", typeof(CANCELALLORDERSType))]
        [XmlElement("ACTIVATEALLORDERS", typeof(ACTIVATEALLORDERSType))]
        [XmlElement("PCO", typeof(GatewayPlaceCompoundOrder))]
        [XmlElement("MODCORDER", typeof(MODCORDERType))]
        [XmlElement("SETUSRATTR", typeof(GatewaySetUserAttributes))]
        public object Item { get; set; }
    }

    #endregion

    #region Order status

    public sealed class GatewayTransactionTrade
    {
        /// <summary>
        /// Every trade value is kept as text, except the side, which must be B or S on reading.
        /// </summary>
        [XmlAttribute("gwtradeid")]
        public string TradeId { get; set; }

        [XmlAttribute("stmtdate")]
        public string StatementDate { get; set; }

        [XmlAttribute("tradedate")]
        public string TradeDate { get; set; }

        [XmlAttribute("ctype")]
        public string ContractType { get; set; }

        [XmlAttribute("currency")]
        public string Currency { get; set; }

        [XmlAttribute("dispprice")]
        public string DisplayPrice { get; set; }

        [XmlAttribute("price")]
        public string DoublePrice { get; set; }

        /// <summary>
        /// A missing side reads as Buy, the default value.
        /// </summary>
        [XmlAttribute("side")]
        public GatewayOrderSide Side { get; set; }

        [XmlAttribute("sz")]
        public string Size { get; set; }

        [XmlAttribute("legnum")]
        public string LegNumber { get; set; }

        [XmlAttribute("sym")]
        public string FullSymbol { get; set; }

        [XmlAttribute("when")]
        public string TimeStamp { get; set; }
    }

    /// <summary>TS: a transaction of an order.</summary>
    public sealed class GatewayTransactionState
    {
        [XmlAttribute("when")]
        public string TimeStamp { get; set; }

        /// <summary>
        /// transid and reftransid are kept as text.
        /// </summary>
        [XmlAttribute("transid")]
        public string TransactionId { get; set; }

        [XmlAttribute("reftransid")]
        public string ReferenceTransactionId { get; set; }

        /// <summary>
        /// A TS without tstat reads as INTRANSIT, the default value.
        /// </summary>
        [XmlAttribute("tstat")]
        public TSTypeTstat TransactionState { get; set; }

        [XmlAttribute("fillsz")]
        public string FillSize { get; set; }

        [XmlAttribute("fillprice")]
        public string FillPrice { get; set; }

        [XmlAttribute("oldfillsz")]
        public string OldFillSize { get; set; }

        [XmlAttribute("oldfillprice")]
        public string OldFillPrice { get; set; }

        [XmlAttribute("oldordertype")]
        public GatewayOrderType OldOrderType { get; set; }

        /// <summary>
        /// Specified convention: oldordertype is written only while this is true, and after reading
        /// it tells whether the attribute was present.
        /// </summary>
        [XmlIgnore]
        public bool OldOrderTypeSpecified { get; set; }

        [XmlAttribute("newordertype")]
        public GatewayOrderType NewOrderType { get; set; }

        /// <summary>
        /// Same convention for newordertype.
        /// </summary>
        [XmlIgnore]
        public bool NewOrderTypeSpecified { get; set; }

        [XmlAttribute("oldsz")]
        public string OldOrderSize { get; set; }

        [XmlAttribute("newsz")]
        public string NewOrderSize { get; set; }

        [XmlAttribute("oldstpprice")]
        public string OldStopPrice { get; set; }

        [XmlAttribute("newstpprice")]
        public string NewStopPrice { get; set; }

        [XmlAttribute("oldlmtprice")]
        public string OldLimitPrice { get; set; }

        [XmlAttribute("newlmtprice")]
        public string NewLimitPrice { get; set; }

        [XmlAttribute("oldtrailoffset")]
        public string OldTrailOffset { get; set; }

        [XmlAttribute("newtrailoffset")]
        public string NewTrailOffset { get; set; }

        /// <summary>
        /// The reject code is kept as the attribute text.
        /// </summary>
        [XmlAttribute("rejectcode")]
        public string RejectCode { get; set; }

        [XmlAttribute("algoid")]
        public string AlgorithmId { get; set; }

        [XmlAttribute("algodesc")]
        public string AlgorithmDescription { get; set; }

        /// <summary>
        /// OLDDURATION and NEWDURATION are present only when the transaction carries them, which is
        /// what the two getters below test.
        /// </summary>
        [XmlElement("OLDDURATION")]
        public GatewayDuration OldDuration { get; set; }

        [XmlElement("NEWDURATION")]
        public GatewayDuration NewDuration { get; set; }

        [XmlElement("MSG")]
        public GatewayMessage Message { get; set; }

        /// <summary>
        /// TRADE and STRATEGYLEGFILL elements repeat directly under TS and share one element class.
        /// </summary>
        [XmlElement("TRADE")]
        public GatewayTransactionTrade[] Trades { get; set; }

        [XmlElement("STRATEGYLEGFILL")]
        public GatewayTransactionTrade[] StrategyLegs { get; set; }

        /// <summary>The duration before a modification; null when the transaction does not change it.</summary>
        public GatewayDurationType? GetOldOrderDuration()
        {
            // Gives the type from OLDDURATION, or null when that element is absent.
            return OldDuration == null ? (GatewayDurationType?)null : OldDuration.Type;
        }

        /// <summary>The duration after a modification; null when the transaction does not change it.</summary>
        public GatewayDurationType? GetNewOrderDuration()
        {
            // Gives the type from NEWDURATION, or null when that element is absent.
            return NewDuration == null ? (GatewayDurationType?)null : NewDuration.Type;
        }
    }

    /// <summary>OS: the status of an order.</summary>
    public sealed class GatewayOrderStatusMessage
    {
        [XmlAttribute("orderid")]
        public string OrderId { get; set; }

        /// <summary>
        /// A second order id, neworderid, is carried next to orderid.
        /// </summary>
        [XmlAttribute("neworderid")]
        public string NewOrderId { get; set; }

        [XmlAttribute("confnum")]
        public string ConfirmationNumber { get; set; }

        /// <summary>
        /// A missing ostat reads as InTransit, the default value.
        /// </summary>
        [XmlAttribute("ostat")]
        public GatewayOrderState OrderStatus { get; set; }

        [XmlAttribute("timefirst")]
        public string TimeFirst { get; set; }

        [XmlAttribute("timelast")]
        public string TimeLast { get; set; }

        [XmlAttribute("timeactiveat")]
        public string TimeActiveAt { get; set; }

        [XmlAttribute("fillsz")]
        public string FillSize { get; set; }

        /// <summary>
        /// Fill size, fill count and average fill price are kept as text.
        /// </summary>
        [XmlAttribute("fillcnt")]
        public string FillsCount { get; set; }

        [XmlAttribute("avfillprice")]
        public string AverageFillPrice { get; set; }

        /// <summary>
        /// Always written, as "N" when unset.
        /// </summary>
        [XmlAttribute("error")]
        public GatewayBoolean Error { get; set; }

        /// <summary>
        /// An OS may carry the placed order, the placed compound order, or both elements.
        /// </summary>
        [XmlElement("PO")]
        public GatewayPlaceOrder PlaceOrder { get; set; }

        [XmlElement("PCO")]
        public GatewayPlaceCompoundOrder PlaceCompoundOrder { get; set; }

        [XmlElement("BDRANGE")]
        public GatewayBusinessDaysRange BusinessDayRange { get; set; }

        /// <summary>
        /// Repeated TS elements, one per transaction.
        /// </summary>
        [XmlElement("TS")]
        public GatewayTransactionState[] Transactions { get; set; }
    }

    /// <summary>LWORDERMOD: a trailing price update of a working order.</summary>
    public sealed class LWORDERMODType
    {
        /// <summary>
        /// All values are attributes named after the properties, kept as text.
        /// </summary>
        [XmlAttribute] public string poguid { get; set; }
        [XmlAttribute] public string orderid { get; set; }
        [XmlAttribute] public string gwacctid { get; set; }
        [XmlAttribute] public string when { get; set; }
        [XmlAttribute] public string newstpprice { get; set; }
        [XmlAttribute] public string newlmtprice { get; set; }
    }

    /// <summary>REJECT: the rejection of an order action.</summary>
    public sealed class GatewayReject
    {
        /// <summary>
        /// The reject code is kept as the attribute text.
        /// </summary>
        [XmlAttribute("rejectcode")]
        public string RejectCode { get; set; }

        [XmlAttribute("oa_guid")]
        public string OrderActionGuid { get; set; }

        /// <summary>
        /// A missing oatype reads as PLACE, the default value.
        /// </summary>
        [XmlAttribute("oatype")]
        public OATYPE OrderActionType { get; set; }

        [XmlAttribute("oa_orderid")]
        public string OrderActonOrderId { get; set; }

        [XmlAttribute("clordid")]
        public string ClientOrderId { get; set; }

        [XmlAttribute("origclordid")]
        public string OriginalClientOrderId { get; set; }

        [XmlAttribute("when")]
        public string When { get; set; }

        /// <summary>
        /// Here MSG is read as plain text, so a severity attribute on it is not kept.
        /// </summary>
        [XmlElement("MSG")]
        public string Message { get; set; }
    }

    public sealed class GatewayOrderEvent : GatewayServerToClient.ResponseBase
    {
        /// <summary>
        /// An order event may carry several OS and LWORDERMOD elements but only one REJECT
        /// property.
        /// </summary>
        [XmlElement("OS")]
        public GatewayOrderStatusMessage[] OS { get; set; }

        [XmlElement("LWORDERMOD")]
        public LWORDERMODType[] LWORDERMOD { get; set; }

        [XmlElement("REJECT")]
        public GatewayReject REJECT { get; set; }
    }

    #endregion

    #region Logon, logoff, messages

    public sealed class GatewayEnvSubscribeType
    {
        /// <summary>
        /// The change type is kept as the attribute text.
        /// </summary>
        [XmlAttribute("type")]
        public string ChangeType { get; set; }
    }

    public sealed class GatewayLogOn : GatewayClientToServer.RequestBase
    {
        /// <summary>
        /// The member names are the clienttype tokens; the default is the first member.
        /// </summary>
        public enum ClientTypes
        {
            CQGT,
            API
        }

        /// <summary>
        /// The passwords go out as plain attribute text of the LOGON element.
        /// </summary>
        [XmlAttribute("password")]
        public string Password { get; set; }

        [XmlAttribute("otp")]
        public string OneTimePassword { get; set; }

        [XmlAttribute("clienttype")]
        public ClientTypes ClientType { get; set; }

        [XmlAttribute("clientver")]
        public string ClientVersion { get; set; }

        [XmlAttribute("privatelabel")]
        public string PrivateLabelName { get; set; }

        /// <summary>
        /// Always written, as "N" when unset.
        /// </summary>
        [XmlAttribute("autosubscribe")]
        public GatewayBoolean AutoSubscribe { get; set; }

        [XmlElement("SRC")]
        public SRCType Source { get; set; }

        /// <summary>
        /// Repeated ENVSUBSCRIBE elements, one per change type asked for.
        /// </summary>
        [XmlElement("ENVSUBSCRIBE")]
        public GatewayEnvSubscribeType[] GatewayEnvSubscribeTypes { get; set; }
    }

    public sealed class GatewayAccount
    {
        /// <summary>
        /// The FCM account id, name and previous close date are kept as text; the gateway id is the
        /// nested ACCTID element.
        /// </summary>
        [XmlAttribute("fcmacctid")]
        public string FcmAccountId { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("prevclosedate")]
        public string PreviousCloseDate { get; set; }

        [XmlElement("ACCTID")]
        public GatewayAccountId AccountId { get; set; }
    }

    public sealed class GatewayFcm
    {
        /// <summary>
        /// fcmtype and fcmclass read an empty value as the default member.
        /// </summary>
        [XmlAttribute("fcmid")]
        public string FcmId { get; set; }

        [XmlAttribute("fcmname")]
        public string FcmName { get; set; }

        [XmlAttribute("fcmtype")]
        public GatewayFcmType FcmType { get; set; }

        [XmlAttribute("fcmclass")]
        public GatewayFcmClass FcmClass { get; set; }

        /// <summary>
        /// Repeated ACCT elements under each FCM.
        /// </summary>
        [XmlElement("ACCT")]
        public GatewayAccount[] Accounts { get; set; }
    }

    public sealed class GatewayLogOnAck : GatewayServerToClient.ResponseBase
    {
        /// <summary>
        /// A missing success attribute reads as False.
        /// </summary>
        [XmlAttribute("success")]
        public GatewayBoolean Success { get; set; }

        [XmlAttribute("traderid")]
        public string TraderId { get; set; }

        /// <summary>
        /// A missing lastchunk attribute reads as False.
        /// </summary>
        [XmlAttribute("lastchunk")]
        public GatewayBoolean IsLastChunk { get; set; }

        [XmlAttribute("msgid")]
        public string LocalizableMessageId { get; set; }

        /// <summary>
        /// MSG is read with its severity here.
        /// </summary>
        [XmlElement("MSG")]
        public GatewayMessage Message { get; set; }

        /// <summary>
        /// Repeated FCM elements, each holding its accounts.
        /// </summary>
        [XmlElement("FCM")]
        public GatewayFcm[] FCMs { get; set; }
    }

    public sealed class GatewayLogOff : GatewayClientToServer.RequestBase
    {
    }

    public sealed class GatewayLogOffAck : GatewayServerToClient.ResponseBase
    {
        /// <summary>
        /// A missing success attribute reads as False; newfqdn is kept as text.
        /// </summary>
        [XmlAttribute("success")]
        public GatewayBoolean Success { get; set; }

        [XmlAttribute("newfqdn")]
        public string NewFullyQualifiedDomainName { get; set; }

        [XmlElement("MSG")]
        public string Message { get; set; }
    }

    public sealed class GatewayForcedLogOff : GatewayServerToClient.ResponseBase
    {
        /// <summary>
        /// A localizable message id and the plain MSG text.
        /// </summary>
        [XmlAttribute("msgid")]
        public string LocalizableMessageId { get; set; }

        [XmlElement("MSG")]
        public string Message { get; set; }
    }

    public sealed class GatewayPasswordChange : GatewayClientToServer.RequestBase
    {
        /// <summary>
        /// Both passwords go out as plain attribute text.
        /// </summary>
        [XmlAttribute("oldpassword")]
        public string OldPassword { get; set; }

        [XmlAttribute("newpassword")]
        public string NewPassword { get; set; }
    }

    public sealed class GatewayPasswordChangeResponse : GatewayServerToClient.ResponseBase
    {
        /// <summary>
        /// A missing success attribute reads as False.
        /// </summary>
        [XmlAttribute("success")]
        public GatewayBoolean Success { get; set; }

        [XmlElement("MSG")]
        public string Message { get; set; }
    }

    /// <summary>CMESSAGE: a message for the user.</summary>
    public sealed class GatewayClientMessage : GatewayServerToClient.ResponseBase
    {
        /// <summary>
        /// Id, timestamps, sender, subject and error code are all kept as text.
        /// </summary>
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlAttribute("when")]
        public string When { get; set; }

        [XmlAttribute("expiration")]
        public string Expiration { get; set; }

        [XmlAttribute("from")]
        public string From { get; set; }

        [XmlAttribute("subject")]
        public string Subject { get; set; }

        [XmlAttribute("errorcode")]
        public string ErrorCode { get; set; }

        [XmlElement("MSG")]
        public GatewayMessage Message { get; set; }
    }

    /// <summary>ENVCHANGE: a change of the trading environment.</summary>
    public sealed class GatewayEnvironmentChange : GatewayServerToClient.ResponseBase
    {
        /// <summary>
        /// The change type is kept as text, not as an enum.
        /// </summary>
        [XmlAttribute("type")]
        public string ChangeType { get; set; }

        [XmlAttribute("msgid")]
        public string MessageId { get; set; }

        /// <summary>
        /// A missing lastchunk attribute reads as False.
        /// </summary>
        [XmlAttribute("lastchunk")]
        public GatewayBoolean IsLastChunk { get; set; }

        [XmlElement("FCM")]
        public GatewayFcm[] FCMs { get; set; }

        /// <summary>
        /// Repeated DLIST tables; they are split with GatewayDataList.GetData like query results.
        /// </summary>
        [XmlElement("DLIST")]
        public GatewayDataList[] AdditionalData { get; set; }
    }

    #endregion

    #region Queries

    public sealed class QCOLUMNType
    {
        /// <summary>
        /// The lower-case property names here and in the filter classes below are the wire names.
        /// </summary>
        [XmlAttribute]
        public string name { get; set; }
    }

    public sealed class QSORTCOLType
    {
        [XmlAttribute]
        public string colname { get; set; }

        /// <summary>
        /// Always written, as ASCENDING's value when unset.
        /// </summary>
        [XmlAttribute]
        public QSORTCOLTypeDir dir { get; set; }
    }

    public sealed class QFLTLEAFType
    {
        /// <summary>
        /// One comparison, colname leafop value, with the value always compared as text; e.g.
        /// GatewayStrategies uses sym EQ and the strategy name.
        /// </summary>
        [XmlAttribute]
        public string colname { get; set; }

        [XmlAttribute]
        public QFLTLEAFTypeLeafop leafop { get; set; }

        [XmlAttribute]
        public string value { get; set; }
    }

    public sealed class QFLTNODEType
    {
        /// <summary>
        /// Combines its child expressions with AND, OR or NOT; nesting goes through QFLTEXPR.
        /// </summary>
        [XmlAttribute]
        public QFLTNODETypeNodeop nodeop { get; set; }

        [XmlElement("QFLTEXPR")]
        public QFLTEXPRType[] QFLTEXPR { get; set; }
    }

    public sealed class QFLTEXPRType
    {
        /// <summary>
        /// An expression is a single leaf or a node, chosen by runtime type.
        /// </summary>
        [XmlElement("QFLTLEAF", typeof(QFLTLEAFType))]
        [XmlElement("QFLTNODE", typeof(QFLTNODEType))]
        public object Item { get; set; }
    }

    public sealed class QLISTFLTType
    {
        public QFLTEXPRType QFLTEXPR { get; set; }
    }

    /// <summary>QLIST: a query for a data list of the given type.</summary>
    public sealed class QLISTType
    {
        [XmlAttribute]
        public string qtype { get; set; }

        /// <summary>
        /// ACCTID and QCOLUMN elements repeat directly under QLIST with no wrapper.
        /// </summary>
        [XmlElement("ACCTID")]
        public GatewayAccountId[] ACCTID { get; set; }

        [XmlElement("QCOLUMN")]
        public QCOLUMNType[] QCOLUMN { get; set; }

        /// <summary>
        /// No XmlElement here, so the element takes the property name; null writes nothing.
        /// </summary>
        public QLISTFLTType QLISTFLT { get; set; }

        /// <summary>
        /// XmlArrayItem without a name override wraps the items in one QLISTSORT element holding
        /// QSORTCOL children.
        /// </summary>
        [XmlArrayItem("QSORTCOL")]
        public QSORTCOLType[] QLISTSORT { get; set; }
    }

    /// <summary>ORDERQUERY: the orders of the current day.</summary>
    public sealed class GatewayQueryCurrentDayOrder
    {
        /// <summary>
        /// Always written, as LIVE when unset.
        /// </summary>
        [XmlAttribute("filter")]
        public GatewayOrderStatusSimpleFilter Filter { get; set; }

        [XmlElement("ACCTID")]
        public GatewayAccountId[] AccountIds { get; set; }
    }

    /// <summary>Filters of an order status query.</summary>
    public sealed class GatewayQueryFilter
    {
        public enum OrderStatusFilter
        {
            /// <summary>
            /// Member names are the ostatfilter tokens; All is the default.
            /// </summary>
            All, Cancelled, Exception, Filled, Final, NotFinal, Parked
        }

        public sealed class BusinessDaysToCurrent
        {
            [XmlAttribute("bd_from")]
            public string BusinessDayFrom { get; set; }
        }

        /// <summary>
        /// Always written, as All when unset.
        /// </summary>
        [XmlAttribute("ostatfilter")]
        public OrderStatusFilter Status { get; set; }

        [XmlElement("BDTOCUR")]
        public BusinessDaysToCurrent BusinessDays { get; set; }
    }

    /// <summary>QUERY: a query with the identifier its response carries back.</summary>
    public sealed class GatewayQuery : GatewayClientToServer.RequestBase
    {
        public GatewayQuery()
        {
            // Each new query gets a fresh id. XmlSerializer calls this constructor on reading as
            // well, so a QUERY lacking queryid keeps a random id.
            QueryId = Guid.NewGuid().ToString();
        }

        public GatewayQuery(object item) : this()
        {
            Item = item;
        }

        [XmlAttribute("queryid")]
        public string QueryId { get; set; }

        /// <summary>
        /// The query body is a QLIST or an ORDERQUERY, chosen by runtime type.
        /// </summary>
        [XmlElement("QLIST", typeof(QLISTType))]
        [XmlElement("ORDERQUERY", typeof(GatewayQueryCurrentDayOrder))]
        public object Item { get; set; }
    }

    /// <summary>
    /// DLIST: a table of strings. The columns are named by the QCOLUMN elements; the values of all
    /// the rows, row by row, are in the DATA element, each one followed by <see cref="COLUMN_SPLITTER"/>.
    /// </summary>
    public sealed class GatewayDataList
    {
        /// <summary>
        /// A tab ends every value of DATA, the last one included.
        /// </summary>
        public const char COLUMN_SPLITTER = '\t';

        [XmlAttribute("dltype")]
        public string ListType { get; set; }

        [XmlElement("QCOLUMN")]
        public QCOLUMNType[] Columns { get; set; }

        [XmlElement("DATA")]
        public string Data { get; set; }

        /// <summary>Builds a list from data in the DATA format that has columnCount values a row.</summary>
        public static GatewayDataList FromTabulatedData(string tabData, int columnCount)
        {
            // Columns are named by position, e.g. a count of 3 gives "0", "1", "2", and the list
            // type stays null.
            return new GatewayDataList
            {
                Columns = Enumerable.Range(0, columnCount).Select(i => new QCOLUMNType { name = i.ToString(System.Globalization.CultureInfo.InvariantCulture) }).ToArray(),
                Data = tabData
            };
        }

        /// <summary>Builds a list from its columns and rows.</summary>
        public static GatewayDataList FromRows(string listType, IEnumerable<string> columns, IEnumerable<IEnumerable<string>> rows)
        {
            var data = new StringBuilder();
            // Rows are flattened in order, each value followed by a tab; e.g. [[a, b], [c, d]]
            // gives "a\tb\tc\td\t". A null value appends nothing, so it reads back as an empty
            // string.
            foreach (var value in rows.SelectMany(row => row))
                data.Append(value).Append(COLUMN_SPLITTER);

            return new GatewayDataList
            {
                ListType = listType,
                Columns = columns.Select(c => new QCOLUMNType { name = c }).ToArray(),
                Data = data.ToString()
            };
        }

        /// <summary>The rows of the list, each one with a value a column.</summary>
        public IEnumerable<IEnumerable<string>> GetData()
        {
            int columnCount = Columns == null ? 0 : Columns.Length;
            // No columns, or empty DATA, give no rows.
            if (columnCount == 0 || string.IsNullOrEmpty(Data))
                return Enumerable.Empty<IEnumerable<string>>();

            var values = Data.Split(COLUMN_SPLITTER);
            // Every value is followed by the splitter, so the last piece is the empty rest.
            int valueCount = values.Length - 1;
            var rows = new List<IEnumerable<string>>(valueCount / columnCount);
            // Only whole rows are taken; e.g. 5 values with 2 columns give 2 rows, and the fifth
            // value is dropped.
            for (int start = 0; start + columnCount <= valueCount; start += columnCount)
            {
                var row = new string[columnCount];
                // Each row is its own array, so rows do not share storage.
                Array.Copy(values, start, row, 0, columnCount);
                rows.Add(row);
            }
            // Rows are built eagerly into a list, so enumerating the result again does not split
            // again.
            return rows;
        }
    }

    /// <summary>A data list whose rows are already split, as it is handed to one account.</summary>
    public sealed class ParsedGatewayDataList
    {
        /// <summary>
        /// Has no XML mapping of its own; it carries rows already split into lists, as the fills
        /// and positions responses read them.
        /// </summary>
        public string ListType { get; set; }

        public QCOLUMNType[] Columns { get; set; }

        public IList<IList<string>> Rows { get; set; }
    }

    /// <summary>QUERYRESPONSE: a chunk of the response to a query.</summary>
    public sealed class GatewayQueryResponse : GatewayServerToClient.ResponseBase
    {
        [XmlAttribute("queryid")]
        public string QueryId { get; set; }

        /// <summary>
        /// Each chunk of one answer carries the same query id, and this flag marks the final chunk.
        /// </summary>
        [XmlAttribute("lastchunk")]
        public GatewayBoolean IsLastChunk { get; set; }

        /// <summary>
        /// qmbroken is always written, as "N" when unset; errorcode is kept as text.
        /// </summary>
        [XmlAttribute("qmbroken")]
        public GatewayBoolean IsQueryManagerBroken { get; set; }

        [XmlAttribute("errorcode")]
        public string ErrorCode { get; set; }

        [XmlElement("MSG")]
        public GatewayMessage Message { get; set; }

        /// <summary>
        /// DLIST and OS elements may be mixed, in document order, and are told apart by the runtime
        /// type of each item.
        /// </summary>
        [XmlElement("DLIST", typeof(GatewayDataList))]
        [XmlElement("OS", typeof(GatewayOrderStatusMessage))]
        public object[] Items { get; set; }

        public override bool Match(GatewayQuery request, Action<GatewayQueryResponse> onMatch)
        {
            // Ids are compared ordinally, ignoring case. A null request or a different id returns
            // false without calling back.
            if (request == null || !string.Equals(request.QueryId, QueryId, StringComparison.OrdinalIgnoreCase))
                return false;

            // The callback runs synchronously before true is returned, once for each chunk that
            // carries the id.
            onMatch(this);
            return true;
        }
    }

    #endregion

    #region Collaterals

    /// <summary>COLLINQ: asks for the collateral (margin) report of an account.</summary>
    public sealed class GatewayCollateralInquiry : GatewayClientToServer.RequestBase
    {
        /// <summary>
        /// The inquiry id, which the answering report echoes back.
        /// </summary>
        [XmlAttribute("inqid")]
        public string InquiryId { get; set; }

        [XmlElement("ACCTID")]
        public GatewayAccountId AccountId { get; set; }
    }

    /// <summary>COLLREPORT: the collateral (margin) report of an account.</summary>
    public sealed class GatewayCollateralReport : GatewayServerToClient.ResponseBase
    {
        /// <summary>
        /// CollateralsCommand matches a report to its inquiry by this id, as exact text.
        /// </summary>
        [XmlAttribute("inqid")]
        public string InquiryId { get; set; }

        [XmlAttribute("gwacctid")]
        public string AccountId { get; set; }

        /// <summary>
        /// A missing success attribute reads as False.
        /// </summary>
        [XmlAttribute("success")]
        public GatewayBoolean Success { get; set; }

        /// <summary>
        /// Margin, purchasing power and offset profit/loss are kept as text, alongside their
        /// currency.
        /// </summary>
        [XmlAttribute("totalmargin")]
        public string TotalMargin { get; set; }

        [XmlAttribute("purchasingpower")]
        public string PurchasingPower { get; set; }

        [XmlAttribute("offsetpl")]
        public string OffsetProfitLoss { get; set; }

        [XmlAttribute("currency")]
        public string Currency { get; set; }

        [XmlElement("MSG")]
        public GatewayMessage Message { get; set; }
    }

    #endregion
}
