using System;
using System.Diagnostics;
using System.Globalization;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.Domain.Instruments.Data;
using QUAREVIA.Trader.Domain.Instruments.Utility;
using QUAREVIA.Trader.Domain.OrderRouting.Transaction;
using QUAREVIA.Trader.Domain.OrderRouting.Utility;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.Domain.OrderRouting.Account;

namespace QUAREVIA.Trader.Domain.OrderRouting.TradeMatching
{
    #region TradeImpl class

    /// <summary>
    /// Represents a trade from the trade matching mechanism perspective. Trade is a dealer
    /// action on an exact instrument at exact price. This object is used internally by the
    /// matching mechanism.
    /// </summary>
    internal class TradeImpl : ITradeInternal, IIdentityProvider<string>
    {
        #region Fields

        /// <summary>
        /// Shared by all trades. Only the public constructor taking a statement date and order id
        /// increments it; the other constructors pass its current value, so several trades can
        /// carry the same local id.
        /// </summary>
        private static int _localTradeIdCounter;

        /// <summary>
        /// Shared by all trades and only ever grows, so each historical trade stamped at exactly
        /// midnight gets a later millisecond than the one before it.
        /// </summary>
        private static double _historicalTradesFakeTimeOffset = 0;

        /// <summary>Execution time.</summary>
        private readonly DateTime _when;

        /// <summary>
        /// Bought quantity. It is zero when _shortValue is non-zero, and never negative.
        /// </summary>
        private readonly int _longValue;

        /// <summary>
        /// Sold quantity. It is zero when _longValue is non-zero, and never negative.
        /// </summary>
        private readonly int _shortValue;

        /// <summary>Instrument data server name.</summary>
        private readonly string _fullSymbol;

        /// <summary>Trade price.</summary>
        private decimal? _tradePrice;

        /// <summary>Display price.</summary>
        private string _displayPrice;

        /// <summary>Display price of the trade considering the given instrument.</summary>
        private readonly string _initialDisplayPrice;

        /// <summary>Account id.</summary>
        private readonly int _accountId;

        /// <summary>Local trade id.</summary>
        protected int _localTradeID;

        /// <summary>Trade unique id, provided by the gateway.</summary>
        private readonly GatewayId _tradeId;

        /// <summary>Gateway transaction ID.</summary>
        private readonly GatewayId _transactionId;

        /// <summary>
        /// Empty unless a constructor that takes an order id was used.
        /// </summary>
        private readonly GatewayId _orderId;

        private readonly TradeType _tradeType;

        /// <summary>
        /// Trade price times quantity. It stays null while the trade price is unknown.
        /// </summary>
        private decimal? _amountOfMoneySpend;

        /// <summary>
        /// Always _longValue + _shortValue, which is the non-zero side because the other side is
        /// zero.
        /// </summary>
        private readonly long _quantity;

        /// <summary>
        /// Hash code followed by the upper-cased symbol. For example, a hash of 1234 and the symbol
        /// "F.ABC" give "1234F.ABC".
        /// </summary>
        private readonly string _uniqueIdentifier;

        /// <summary>
        /// 1 for a long trade and -1 for a short trade. It drives the sign of OTE, UPL and MVO.
        /// </summary>
        private readonly int _sign;

        private readonly string _currencySymbol;

        private readonly int _legNumber;

        private readonly string _traderFullName;

        private readonly string _exchangeContractName;

        private readonly DateTime _statementDate;

        /// <summary>
        /// While this is null, OTE, UPL and MVO are null and the settlement-price mode cannot
        /// supply a price.
        /// </summary>
        private IInstrument _instrument;

        /// <summary>
        /// Set only when a non-null instrument is assigned. For example, a short trade of 3 with a
        /// multiplier of 50 gives -1 * 3 * 50 = -150.
        /// </summary>
        private decimal _signOnQuantityOnPriceMultiplier;

        /// <summary>
        /// Written as a side effect each time a calculation price is looked up, so it describes the
        /// most recent OTE, UPL or MVO read.
        /// </summary>
        private bool _oteCalculatedAsRequested;

        private readonly IOrderRoutingSettings _orderRoutingSettings;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the TradeImpl class.
        /// </summary>
        /// <param name="when"></param>
        /// <param name="fullNameInGatewayFormat"></param>
        /// <param name="longValue"></param>
        /// <param name="shortValue"></param>
        /// <param name="tradePrice"></param>
        /// <param name="accountId"></param>
        /// <param name="gwTradeId"></param>
        /// <param name="transactionId"></param>
        /// <param name="tradeType"></param>
        /// <param name="currencySymbol"></param>
        /// <param name="displayPrice"></param>
        /// <param name="orderRoutingSettings"></param>
        internal TradeImpl(DateTime when, string fullNameInGatewayFormat, int longValue, int shortValue,
                           decimal tradePrice, int accountId, GatewayId gwTradeId, GatewayId transactionId,
                           TradeType tradeType, string currencySymbol, string displayPrice, IOrderRoutingSettings orderRoutingSettings)
            : this(
                when, fullNameInGatewayFormat, longValue, shortValue, tradePrice, accountId, gwTradeId,
                transactionId, GatewayId.Empty, tradeType, currencySymbol, displayPrice,
                orderRoutingSettings, _localTradeIdCounter, 1, string.Empty, string.Empty,
                DateTime.UtcNow)
        {
        }

        /// <summary>
        /// Every other constructor passes through here. The fields are assigned before the
        /// arguments are checked, so a failed check leaves nothing usable behind.
        /// </summary>
        protected TradeImpl(DateTime when, string fullNameInGatewayFormat, int longValue, int shortValue,
                            decimal tradePrice, int accountId, GatewayId gwTradeId, GatewayId transactionId,
                            GatewayId orderID, TradeType tradeType, string currencySymbol, string displayPrice,
                            IOrderRoutingSettings orderRoutingSettings, int localTradeId, int legNumber,
                            string exchangeContractName, string traderFullName, DateTime statementDate)
        {
            _accountId = accountId;
            _tradeId = gwTradeId;
            _transactionId = transactionId;
            _orderId = orderID;
            _tradeType = tradeType;
            _legNumber = legNumber;
            _exchangeContractName = exchangeContractName;
            _traderFullName = traderFullName;
            _statementDate = statementDate;

            QUAREVIAUtils.VerifyArgumentNotNullOrEmpty(fullNameInGatewayFormat, "fullNameInGatewayFormat");
            QUAREVIAUtils.VerifyArgumentNotNullOrEmpty(currencySymbol, "currencySymbol");
            QUAREVIAUtils.VerifyArgument(longValue >= 0, "longValue cannot be negative");
            QUAREVIAUtils.VerifyArgument(shortValue >= 0, "shortValue cannot be negative");
            // Exactly one side must be non-zero. For example, 5/0 and 0/5 pass, while 0/0 and 5/2
            // throw.
            QUAREVIAUtils.VerifyArgument((shortValue != 0 || longValue != 0) && (shortValue == 0 || longValue == 0),
                                    "Either longValue or shortValue must be zero, but not both");
            QUAREVIAUtils.VerifyArgumentNotNull(orderRoutingSettings, "orderRoutingSettings");

            _localTradeID = localTradeId;
            _when = when;
            // Gives historical trades that carry a date but no time of day a distinct, rising time
            // so they keep a stable order when sorted by time.
            if (tradeType == TradeType.Historical)
            {
                if (_when.TimeOfDay.TotalMilliseconds == 0)
                    _when = _when.AddMilliseconds(++_historicalTradesFakeTimeOffset);
            }

            // Symbol and currency are upper-cased with the invariant culture so that comparisons
            // do not depend on case or locale.
            _fullSymbol = fullNameInGatewayFormat.ToUpper(CultureInfo.InvariantCulture);
            _currencySymbol = currencySymbol.ToUpper(CultureInfo.InvariantCulture);
            _initialDisplayPrice = displayPrice;
            _longValue = longValue;
            _shortValue = shortValue;
            InitialTradePrice = tradePrice;

            // Depends on GetHashCode, so it is built after the fields it might read are set, and
            // it is not guaranteed to be unique across trades.
            _uniqueIdentifier = GetHashCode() + _fullSymbol;
            _quantity = _longValue + _shortValue;
            _sign = _longValue > 0 ? 1 : -1;

            _orderRoutingSettings = orderRoutingSettings;

            // Must run last because it reads the settings, the trade type and the quantity set
            // above.
            updateTradePrice();
        }

        /// <summary>
        /// Recomputes the price and reformats the display price only when the price changes. The
        /// amount spent is always refreshed.
        /// </summary>
        private void updateTradePrice()
        {
            decimal? backupPrice = _tradePrice;
            _tradePrice = getTradePrice();
            if (backupPrice != _tradePrice)
            {
                if (_instrument == null)
                {
                    // Without an instrument, settlement-price mode has no price to format, so the
                    // display price stays null until an instrument is set.
                    _displayPrice = _orderRoutingSettings.UseYesterdaySettlementPrice ? null : _initialDisplayPrice;
                }
                else
                {
                    // Formatted from the computed price rather than the gateway's display string,
                    // so it follows the yesterday-settlement substitution.
                    _displayPrice = _tradePrice != null
                                        ? DisplayUtilities.ToDisplayPrice(_instrument.FullNameInGatewayFormat,
                                                                          ScaledPrice.CreateScaledPriceSafe(
                                                                              (decimal) _tradePrice))
                                        : null;
                }
            }
            _amountOfMoneySpend = _tradePrice * _quantity;
        }

        /// <summary>
        /// Returns null when settlement mode applies to a non-today trade and the instrument or its
        /// settlement price is not yet available.
        /// </summary>
        private decimal? getTradePrice()
        {
            // Today's trades always keep their own execution price. Older trades are re-priced at
            // yesterday's settlement only when the setting asks for it.
            if (_orderRoutingSettings.UseYesterdaySettlementPrice == false || TradeType == TradeType.Today)
                return InitialTradePrice;
            if (_instrument == null || _instrument.InstrumentState == null)
                return null;
            var settlementOrLast = _instrument.YesterdayBarSettlementOrLast;
            if (settlementOrLast != null)
                return settlementOrLast.DecimalPrice;
            return null;
        }

        /// <summary>
        /// Initializes a new instance of the TradeImpl class.
        /// </summary>
        /// <param name="when"></param>
        /// <param name="fullNameInGatewayFormat"></param>
        /// <param name="longValue"></param>
        /// <param name="shortValue"></param>
        /// <param name="tradePrice"></param>
        /// <param name="accountId"></param>
        /// <param name="gwTradeId"></param>
        /// <param name="transactionId"></param>
        /// <param name="orderID"></param>
        /// <param name="tradeType"></param>
        /// <param name="currencySymbol"></param>
        /// <param name="displayPrice"></param>
        /// <param name="statementDate"></param>
        /// <param name="orderRoutingSettings"></param>
        public TradeImpl(DateTime when, string fullNameInGatewayFormat, int longValue, int shortValue,
                            decimal tradePrice, int accountId, GatewayId gwTradeId, GatewayId transactionId,
                            GatewayId orderID,
                             TradeType tradeType, string currencySymbol, string displayPrice, DateTime statementDate, IOrderRoutingSettings orderRoutingSettings)
            : this(when, fullNameInGatewayFormat, longValue, shortValue, tradePrice, accountId, gwTradeId,
                transactionId,
                 orderID, tradeType, currencySymbol, displayPrice, orderRoutingSettings, ++_localTradeIdCounter,
                1, string.Empty, string.Empty, statementDate)
        {
        }

        /// <summary>
        /// Initializes a new instance of the TradeImpl class.
        /// </summary>
        public TradeImpl(DateTime when, string fullNameInGatewayFormat, int longValue, int shortValue,
                         decimal tradePrice, int accountId, TradeType tradeType,
                         string currencySymbol, string displayPrice, DateTime statementDate, IOrderRoutingSettings orderRoutingSettings)
            : this(
                when, fullNameInGatewayFormat, longValue, shortValue, tradePrice, accountId,
                GatewayId.Empty, GatewayId.Empty, GatewayId.Empty, tradeType, currencySymbol, displayPrice, orderRoutingSettings, _localTradeIdCounter, 1,
                string.Empty, string.Empty, statementDate)
        {
            // Trades of today need a gateway id, which this constructor does not provide.
            if (tradeType == TradeType.Today)
                throw new ArgumentException("This constructor is for historical trades only!", "tradeType");
        }

        /// <summary>
        /// Initializes a new instance of the TradeImpl class.
        /// </summary>
        public TradeImpl(TradeData tradeData, IOrderRoutingSettings orderRoutingSettings)
            : this(
                tradeData.When, tradeData.FullSymbol, tradeData.LongValue, tradeData.ShortValue,
                tradeData.TradePrice, tradeData.AccountID, tradeData.TradeID, tradeData.TransactionID,
                tradeData.OrderID, tradeData.TradeType, tradeData.CurrencySymbol, tradeData.DisplayPrice, orderRoutingSettings,
                _localTradeIdCounter, tradeData.LegNumber, tradeData.ExchangeContractName, tradeData.TraderFullName, tradeData.StatementDate)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the instrument.
        /// </summary>
        public IInstrument Instrument
        {
            [DebuggerStepThrough]
            get { return _instrument; }

            // Setting the instrument rebuilds the multiplier and the price. Assigning null keeps
            // the old multiplier but sets the price to null in settlement mode.
            set
            {
                _instrument = value;

                if (_instrument != null)
                    _signOnQuantityOnPriceMultiplier = _sign * _quantity * _instrument.PriceMultiplier;
                updateTradePrice();
            }
        }

        public string InitialDisplayPrice
        {
            get { return _initialDisplayPrice; }
        }

        /// <summary>
        /// Gets the amount of money spend on this trade.
        /// </summary>
        public decimal? AmountOfMoneySpend
        {
            [DebuggerStepThrough]
            get { return _amountOfMoneySpend; }
        }

        ///<summary>
        /// Currency symbol.
        ///</summary>
        public string CurrencySymbol
        {
            [DebuggerStepThrough]
            get { return _currencySymbol; }
        }

        /// <summary>
        /// Total or trade open profit/loss of the resultant long or short position,
        /// which order quantity corresponds to. Calculated from trade price and
        /// current instrument market price according to settings via formula: 
        /// price change multiplied by quantity and instrument price multiplier.
        /// </summary>
        public decimal? OTE
        {
            get
            {
                if (CanHaveOte == false)
                    return null;
                // OTE and UPL use the same formula and differ only in which metadata flag allows
                // them.
                return getOTEUPL(OrderRoutingSettings.OteCalculationType);
            }
        }

        /// <summary>
        /// Total or trade unrealized profit/loss of the resultant long or short
        /// position, which order quantity corresponds to. 
        /// Calculated from trade price and current instrument market price according to settings.
        /// </summary>
        public decimal? UPL
        {
            get
            {
                if (CanHaveUpl == false)
                    return null;
                return getOTEUPL(OrderRoutingSettings.OteCalculationType);
            }
        }

        /// <summary>
        /// Market value of the trade: the calculation price times sign, quantity and multiplier.
        /// For example, a price of 10 with a multiplier of -150 gives -1500.
        /// </summary>
        public decimal? MVO
        {
            get
            {
                // Checks the current price first, even though the calculation price may come from
                // the bid, ask or last trade.
                if (CanHaveMvo == false || _instrument.CurrentPrice == null ||
                    _instrument.CurrentPrice.DecimalPrice == DecimalUtilities.NullValue)
                    return null;
                ScaledPrice price = getCalculationInstrumentPrice(OrderRoutingSettings.OteCalculationType);
                if (price == null || price.DecimalPrice == DecimalUtilities.NullValue)
                    return null;
                decimal result = price.DecimalPrice*_signOnQuantityOnPriceMultiplier;
                return result;
            }
        }

        public bool CanHaveOte
        {
            get { return _instrument != null && _instrument.GetMetadata() != null && _instrument.GetMetadata().CanHaveOte; }
        }

        public bool CanHaveMvo
        {
            get { return _instrument != null && _instrument.GetMetadata() != null && _instrument.GetMetadata().CanHaveMvo; }
        }

        public bool CanHaveUpl
        {
            get { return _instrument != null && _instrument.GetMetadata() != null && _instrument.GetMetadata().CanHaveUpl; }
        }

        public bool IsOTECalculatedAsRequested
        {
            [DebuggerStepThrough]
            get { return _oteCalculatedAsRequested; }
        }

        /// <summary>
        /// Gets date used to create account report bars for last historical statement.
        /// </summary>
        public DateTime StatementDate
        {
            get { return _statementDate; }
        }

        public long Quantity
        {
            [DebuggerStepThrough]
            get { return _quantity; }
        }

        /// <summary>
        /// Gets the leg number.
        /// </summary>
        public int LegNumber
        {
            [DebuggerStepThrough]
            get { return _legNumber; }
        }


        /// <summary>
        /// Gets the exchange contract name (in exchange convention).
        /// </summary>
        public string ExchangeContractName
        {
            [DebuggerStepThrough]
            get { return _exchangeContractName; }
        }

        /// <summary>
        /// Gets the trader's full name (in gateway format).
        /// </summary>
        public string TraderFullName
        {
            [DebuggerStepThrough]
            get { return _traderFullName; }
        }

        /// <summary>
        /// Gets the unique identifier of the trade in the trade matching mechanism.
        /// </summary>
        public string UniqueIdentifier
        {
            [DebuggerStepThrough]
            get { return _uniqueIdentifier; }
        }

        public int AccountId
        {
            [DebuggerStepThrough]
            get { return _accountId; }
        }

        /// <summary>
        /// Gets the contract price.
        /// </summary>
        public decimal InitialTradePrice { get; private set; }

        ///<summary>
        /// Full symbol of instrument in gateway format.
        ///</summary>
        public string FullSymbol
        {
            [DebuggerStepThrough]
            get { return _fullSymbol; }
        }

        public int ShortValue
        {
            [DebuggerStepThrough]
            get { return _shortValue; }
        }

        public int LongValue
        {
            [DebuggerStepThrough]
            get { return _longValue; }
        }

        ///<summary>
        /// Local Trade Id.
        ///</summary>
        public int LocalTradeId
        {
            [DebuggerStepThrough]
            get { return _localTradeID; }
        }

        ///<summary>
        /// GwTradeId Id.
        ///</summary>
        public GatewayId TradeId
        {
            [DebuggerStepThrough]
            get { return _tradeId; }
        }

        ///<summary>
        /// GwTransactionId Id.
        ///</summary>
        public GatewayId TransactionId
        {
            [DebuggerStepThrough]
            get { return _transactionId; }
        }

        public GatewayId OrderId
        {
            [DebuggerStepThrough]
            get { return _orderId; }
        }

        public TradeType TradeType
        {
            [DebuggerStepThrough]
            get { return _tradeType; }
        }

        ///<summary>
        /// Execution time.
        ///</summary>
        public DateTime When
        {
            [DebuggerStepThrough]
            get { return _when; }
        }

        /// <summary>
        /// Display price.
        /// </summary>
        public string DisplayPrice
        {
            [DebuggerStepThrough]
            get { return _displayPrice; }
        }

        /// <summary>
        /// Trade price.
        /// </summary>
        public decimal? TradePrice
        {
            [DebuggerStepThrough]
            get { return _tradePrice; }
        }

        protected IOrderRoutingSettings OrderRoutingSettings
        {
            [DebuggerStepThrough]
            get { return _orderRoutingSettings; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Creates a copy of the trade with the specified long and short values.
        /// </summary>
        public virtual ITradeInternal GetPrice(int longValue, int shortValue)
        {
            // The copy keeps the ids and the initial price but, through the chosen constructor,
            // receives a newly incremented local id. Assigning the instrument re-prices the copy.
            return
                new TradeImpl(
                    When, _fullSymbol, longValue, shortValue, InitialTradePrice, _accountId, _tradeId, _transactionId,
                    _orderId, _tradeType, CurrencySymbol, _displayPrice, _statementDate, OrderRoutingSettings)
                {
                    Instrument = _instrument
                };
        }

        /// <summary>
        /// Recalculates the trade price.
        /// </summary>
        public void Update()
        {
            updateTradePrice();
        }

        /// <summary>
        /// Converts specified OTE calculation type to specific instrument price.
        /// </summary>
        public static ScaledPrice GetCalculationInstrumentPrice(IInstrument instrument,
                                                                CalculationType oteCalculationType, bool isShortPosition,
                                                                out bool oteCalculatedAsRequested)
        {
            if (instrument == null)
            {
                oteCalculatedAsRequested = false;
                return null;
            }
            ScaledPrice mainOteCalculationInstrumentPrice;
            // LastTrade uses the last trade price. Every other type uses the bid for a long position
            // and the ask for a short one.
            switch (oteCalculationType)
            {
                case CalculationType.LastTrade:
                    mainOteCalculationInstrumentPrice = instrument.LastTrade;
                    break;
                default:
                    // For instance, under the Offer/Bid OTE setting, a long position will calculate
                    // OTE/upl based on the Bid  and a short position will calculate based on the Offer. 
                    mainOteCalculationInstrumentPrice = isShortPosition ? instrument.BestAsk : instrument.BestBid;
                    break;
            }

            // The flag is false when the requested price was missing and yesterday's settlement
            // was used instead. The result is null only if that is missing too.
            oteCalculatedAsRequested = (mainOteCalculationInstrumentPrice != null);
            return mainOteCalculationInstrumentPrice ?? instrument.YesterdaySettlement;
        }

        private decimal? getOTEUPL(CalculationType oteCalculationType)
        {
            ScaledPrice price = getCalculationInstrumentPrice(oteCalculationType);
            // NullValue is the marker for a missing price, so it is treated the same as null.
            if (price == null || price.DecimalPrice == DecimalUtilities.NullValue || _tradePrice == null)
                return null;
            // For example, a price of 105 against a trade price of 100 with a multiplier of 150
            // gives 5 * 150 = 750.
            decimal? priceChange = price.DecimalPrice - _tradePrice;
            decimal? result = priceChange*_signOnQuantityOnPriceMultiplier;
            return result;
        }

        private ScaledPrice getCalculationInstrumentPrice(CalculationType oteCalculationType)
        {
            // A short position is one where the short quantity is greater than the long quantity.
            // Because one side is always zero, that means any sell trade.
            return GetCalculationInstrumentPrice(_instrument, oteCalculationType, _shortValue > _longValue, out _oteCalculatedAsRequested);
        }

        /// <summary>
        /// Creates TradeImpl instance from specified TransactionLegBiz.
        /// </summary>
        /// <param name="transactionLeg"></param>
        /// <param name="transactionId"></param>
        /// <param name="accountId"></param>
        /// <param name="orderRoutingSettings"></param>
        /// <returns></returns>
        public static ITrade CreateFromTransactionLeg(ITransactionLeg transactionLeg, GatewayId transactionId, int accountId, IOrderRoutingSettings orderRoutingSettings)
        {
            // A side other than Buy or Sell gives 0/0, which the constructor's quantity check
            // rejects.
            OrderSide side = transactionLeg.Side;
            int longValue = side == OrderSide.Buy ? transactionLeg.Size : 0;
            int shortValue = side == OrderSide.Sell ? transactionLeg.Size : 0;
            return
                new TradeImpl(transactionLeg.When, transactionLeg.FullSymbol, longValue, shortValue,
                              transactionLeg.DecimalPrice, accountId, transactionLeg.TradeId, transactionId, GatewayId.Empty,
                              TradeType.Today, transactionLeg.Currency, transactionLeg.DisplayPrice, 
                              transactionLeg.StatementDate, orderRoutingSettings);
        }

        #endregion
    }

    #endregion

    #region ManualTrade class

    /// <summary>
    /// Represents a manual trade (transaction) and provides means for creating such trade and processing it by
    /// the Trade Matching mechanism.
    /// </summary>
    internal sealed class ManualTrade : TradeImpl
    {
        /// <summary>
        /// Shared by all manual trades. Both the "td_" and "tn_" ids draw from this one counter, so
        /// a single trade gets two different numbers.
        /// </summary>
        private static int _fakeIdCounter;

        public ManualTrade(DateTime fillTime, string fullSymbol, int longValue, int shortValue, decimal tradePrice,
                           int accountId, string currencySymbol, string displayPrice, DateTime statementDate, IOrderRoutingSettings orderRoutingSettings)
            : base(
                fillTime, fullSymbol, longValue, shortValue, tradePrice, accountId, generateUniqueTradeId("td_"),
                generateUniqueTradeId("tn_"), GatewayId.Empty, TradeType.Today, currencySymbol, displayPrice, statementDate, orderRoutingSettings)
        {
            // Runs after the base constructor, so an invalid fill time still uses up ids from both
            // counters before the exception is thrown.
            checkStatementDateAndFillTime(accountId, fillTime);
        }

        private ManualTrade(DateTime fillTime, string fullSymbol, int longValue, int shortValue, decimal tradePrice,
                           int accountId, GatewayId tradeId, GatewayId transactionId, string currencySymbol, string displayPrice, IOrderRoutingSettings orderRoutingSettings, int localTradeId, DateTime statementDate)
            : base(
                fillTime, fullSymbol, longValue, shortValue, tradePrice, accountId, tradeId, transactionId, GatewayId.Empty, 
                TradeType.Today, currencySymbol, displayPrice, orderRoutingSettings, localTradeId, 1, string.Empty, string.Empty, statementDate)
        {
            checkStatementDateAndFillTime(accountId, fillTime);
        }

        /// <summary>
        /// Unlike the base version, the copy keeps the same local id and the same manual gateway
        /// ids.
        /// </summary>
        public override ITradeInternal GetPrice(int longValue, int shortValue)
        {
            return new ManualTrade(
                When, FullSymbol, longValue, shortValue, InitialTradePrice, AccountId, TradeId, TransactionId, CurrencySymbol, DisplayPrice, OrderRoutingSettings, LocalTradeId, StatementDate) { Instrument = Instrument };
        }

        public static bool CheckManualFillDateIsValid(DateTime manualFillFillTime, DateTime lastAccountStatementDate)
        {
            // Compares whole days. A fill on the statement day itself is rejected, and it must
            // fall on a later day.
            return manualFillFillTime.Date > lastAccountStatementDate;
        }

        private static void checkStatementDateAndFillTime(int accountId, DateTime fillTime)
        {
            // Needs a registered account manager and an existing account id; if either is missing,
            // no manual trade can be built.
            Account.IAccount account = ComponentHome<IAccountManager>.GetComponent().GetAccount(accountId);
            DateTime lastAccountStatementDate = account.LastStatementDate;

            if (!CheckManualFillDateIsValid(fillTime, lastAccountStatementDate))
                throw new ArgumentException("Fill time for trade must be later than account's last historical statement",
                                            "fillTime");
        }

        /// <summary>
        /// Generates unique trade id, consisting of static prefix and counter.
        /// </summary>
        /// <param name="prefix"></param>
        /// <returns></returns>
        private static GatewayId generateUniqueTradeId(string prefix)
        {
            return (GatewayId)(prefix + ++_fakeIdCounter);
        }

    }

    #endregion
}
