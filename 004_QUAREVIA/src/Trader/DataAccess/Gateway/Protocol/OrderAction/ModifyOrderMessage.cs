/*
 * Builds an order-modification request for the gateway. The constructor validates the order id and
 * account and seeds a GatewayModifyOrder with the time stamp, order id, modification GUID and
 * account. Each Modify* call then stores a typed value, writes its text form into that same object
 * and sets a bit in a private flags record. CreateDoc hands the object to the base class as
 * OrderActionItem before the base builds the root. The *Modified properties read the flags to
 * report which fields were changed, and the size fields keep uint.MaxValue until they are set.
 */
using System;
using System.Globalization;
using QUAREVIA.Trader.DataAccess;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction
{
    /// <summary>
    /// Contains the information about the order modification to deliver to gateway server
    /// </summary>
    public sealed class ModifyOrderMessage : GatewayOrderActionMessage
    {
        #region private fields
        private readonly GatewayModifyOrder _modifyXML;
        private readonly DateTime _modifiedTime;
        private readonly GatewayId _orderId;
        /// <summary>
        /// Holds one bit per Modify* call made so far; it starts at None and bits are only ever
        /// added.
        /// </summary>
        private ModificationsDone _modificationsRecord;
        /// <summary>
        /// uint.MaxValue marks a size that no Modify* call has set; ModifySize replaces it and the
        /// two sizes set beside it, and ModifyVisibleSize replaces _visibleSize.
        /// </summary>
        private uint _currentSize = uint.MaxValue;
        private uint _modifiedSize = uint.MaxValue;
        private uint _filledSize = uint.MaxValue;
        private uint _visibleSize = uint.MaxValue;
        /// <summary>
        /// The three prices stay at their default value until the matching Modify* method stores
        /// one.
        /// </summary>
        private ScaledPrice _limitPrice;
        private ScaledPrice _stopPrice;
        private ScaledPrice _trailOffset;
        private GatewayDuration _durationXML;
        private GatewayAccountId _accountIDXML;
        #endregion
        #region public properties
        public uint CurrentSize
        {
            get { return _currentSize; }
        }
        public uint ModifiedSize
        {
            get { return _modifiedSize; }
        }
        public uint CurrentFilledSize
        {
            get { return _filledSize; }
        }
        public uint VisibleSize
        {
            get { return _visibleSize; }
        }
        public ScaledPrice LimitPrice
        {
            get { return _limitPrice; }
        }
        public ScaledPrice StopPrice
        {
            get { return _stopPrice; }
        }
        public ScaledPrice TrailOffset
        {
            get { return _trailOffset; }
        }
        public GatewayId OrderId
        {
            get { return _orderId; }
        }
        public DateTime ModificationTime
        {
            get { return _modifiedTime; }
        }
        public bool SizeModified
        {
            get { return modificationsHasFlag(ModificationsDone.Size); }
        }
        public bool VisibleSizeModified
        {
            get { return modificationsHasFlag(ModificationsDone.VisibleSize); }
        }
        public bool StopPriceModified
        {
            get { return modificationsHasFlag(ModificationsDone.StopPrice); }
        }
        public bool LimitPriceModified
        {
            get { return modificationsHasFlag(ModificationsDone.LimitPrice); }
        }
        public bool TrailOffsetModified
        {
            get { return modificationsHasFlag(ModificationsDone.TrailOffset); }
        }
        #endregion

        /// <summary>
        /// Throws ArgumentException when the order id is not valid or accountID is zero or
        /// negative, for example 0; these checks run before any field is set.
        /// </summary>
        public ModifyOrderMessage(GatewayId orderId, Guid orderGuid, int accountID, DateTime modificationTime)
        {
            if (!orderId.IsValid)
            {
                throw new ArgumentException("Order # must be initialized.", "orderId");
            }
            if (accountID <= 0)
            {
                throw new ArgumentException("accountID must be a positive value, is " + accountID, "accountID");
            }
            _orderId = orderId;
            OrderGuid = orderGuid;
            AccountId = accountID;
            _modifiedTime = modificationTime;
            _modificationsRecord = ModificationsDone.None;

            _modifyXML = new GatewayModifyOrder();
            _modifyXML.TimeStamp = _modifiedTime.ToGatewayString();
            _modifyXML.OrderId = (string)_orderId;
            _modifyXML.ModificationGuid = ActionGuid.ToString();
            setAccountID(accountID);
        }

        /// <summary>
        /// Each member is a distinct power of two, so several modifications combine in one value
        /// without overlap.
        /// </summary>
        [Flags]
        private enum ModificationsDone
        {
            None = 0,
            StopPrice = 1,
            LimitPrice = 2,
            Duration = 4,
            Size = 8,
            TrailOffset = 16,
            VisibleSize = 32
        }

        #region protected methods
        /// <summary>
        /// Attaches the modification object just before the base class builds the document, so the
        /// base always sees this message's object.
        /// </summary>
        protected override GatewayXmlRoot CreateDoc()
        {
            OrderActionItem = _modifyXML;
            return base.CreateDoc();
        }
        #endregion

        #region public methods
        /// <summary>
        /// Each call builds a new GatewayDuration, so a second call replaces any duration set
        /// earlier by either overload.
        /// </summary>
        public void ModifyDuration(DateTime goodTilDate)
        {
            _durationXML = new GatewayDuration();
            _durationXML.Type = GatewayDurationType.GoodTillDate;
            _durationXML.GoodTill = goodTilDate.ToGatewayString();

            _modifyXML.Duration = _durationXML;
            setModificationsFlag(ModificationsDone.Duration);
        }

        /// <summary>
        /// GoodTillDate and GoodTillTime are refused here because they need a time; the other
        /// supported values map one to one, and any other value throws. The Duration flag is set
        /// only after a mapping succeeds.
        /// </summary>
        public void ModifyDuration(OrderDuration duration)
        {
            if ((duration == OrderDuration.GoodTillDate) || (duration == OrderDuration.GoodTillTime))
            {
                throw new ArgumentOutOfRangeException("duration",
                    "Duration cannot be GTD or GTC. Must use date overload to set the till date/time.");
            }
            _durationXML = new GatewayDuration();
            switch (duration)
            {
                case OrderDuration.Day:
                    _durationXML.Type = GatewayDurationType.Day;
                    break;
                case OrderDuration.GoodTillCancelled:
                    _durationXML.Type = GatewayDurationType.GoodTilCancelled;
                    break;
                case OrderDuration.FillAndKill:
                    _durationXML.Type = GatewayDurationType.FillAndKill;
                    break;
                case OrderDuration.FillOrKill:
                    _durationXML.Type = GatewayDurationType.FillOrKill;
                    break;
                case OrderDuration.AtTheOpen:
                    _durationXML.Type = GatewayDurationType.AtTheOpen;
                    break;
                case OrderDuration.AtTheClose:
                    _durationXML.Type = GatewayDurationType.AtTheClose;
                    break;
                default:
                    throw new ArgumentException("Duration modification not supported:  " + duration);
            }

            _modifyXML.Duration = _durationXML;
            setModificationsFlag(ModificationsDone.Duration);
        }

        /// <summary>
        /// Requires currentSize &gt;= currentFilledSize: 10 and 12 throws, while 10 and 4 passes.
        /// modifiedSize is not checked against either value. Invariant culture writes plain digits
        /// without group separators.
        /// </summary>
        public void ModifySize(uint currentSize, uint modifiedSize, uint currentFilledSize)
        {
            if (currentSize < currentFilledSize)
            {
                throw new ArgumentException("Current Size cannot be less than the Filled size.", "currentSize");
            }
            _currentSize = currentSize;
            _modifyXML.CurrentSize = currentSize.ToString(CultureInfo.InvariantCulture);

            _filledSize = currentFilledSize;
            _modifyXML.FilledSize = currentFilledSize.ToString(CultureInfo.InvariantCulture);

            _modifiedSize = modifiedSize;
            _modifyXML.ModifiedSize = modifiedSize.ToString(CultureInfo.InvariantCulture);
            setModificationsFlag(ModificationsDone.Size);
        }

        /// <summary>
        /// Caps the visible size at currentSize: 500 and 300 give 300, while 200 and 300 give 200.
        /// currentSize itself is not stored.
        /// </summary>
        public void ModifyVisibleSize(uint modifiedVisibleSize, uint currentSize)
        {
            _visibleSize = Math.Min(modifiedVisibleSize, currentSize);
            _modifyXML.ModifiedVisibleSize = _visibleSize.ToString(CultureInfo.InvariantCulture);
            setModificationsFlag(ModificationsDone.VisibleSize);
        }

        /// <summary>
        /// The all-'#' format keeps up to eight fraction digits and drops trailing zeros, so
        /// 101.2500 becomes "101.25", 0.5 becomes ".5" and zero becomes an empty string.
        /// </summary>
        public void ModifyLimitPrice(ScaledPrice limitPrice)
        {
            _limitPrice = limitPrice;
            _modifyXML.LimitPrice = ScaledPrice.GetDecimalPriceSafe(limitPrice).ToString(
                "########.########", CultureInfo.InvariantCulture);
            setModificationsFlag(ModificationsDone.LimitPrice);
        }

        /// <summary>
        /// Same formatting as the limit price, applied to the stop price.
        /// </summary>
        public void ModifyStopPrice(ScaledPrice stopPrice)
        {
            _stopPrice = stopPrice;
            _modifyXML.StopPrice = ScaledPrice.GetDecimalPriceSafe(stopPrice).ToString(
                "########.########", CultureInfo.InvariantCulture);
            setModificationsFlag(ModificationsDone.StopPrice);
        }

        /// <summary>
        /// Same formatting again; the offset is written as a price value.
        /// </summary>
        public void ModifyTrailOffset(ScaledPrice trailOffset)
        {
            _trailOffset = trailOffset;
            _modifyXML.TrailOffset = ScaledPrice.GetDecimalPriceSafe(trailOffset).ToString(
                "########.########", CultureInfo.InvariantCulture);
            setModificationsFlag(ModificationsDone.TrailOffset);
        }
        #endregion

        #region private methods
        private void setAccountID(int accountID)
        {
            _accountIDXML = new GatewayAccountId();
            _accountIDXML.Value = accountID.ToString();
            
            _modifyXML.AccountId = _accountIDXML;
        }

        /// <summary>
        /// Every flag here is a single bit, so this tests whether that one bit has been set.
        /// </summary>
        private bool modificationsHasFlag(ModificationsDone flag)
        {
            return (_modificationsRecord & flag) == flag;
        }

        private void setModificationsFlag(ModificationsDone flag)
        {
            // OR keeps earlier bits, so calling the same Modify* method twice leaves the record
            // unchanged.
            _modificationsRecord |= flag;
        }
        #endregion
    }
}
