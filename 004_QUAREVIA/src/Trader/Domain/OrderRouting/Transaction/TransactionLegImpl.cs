/*
 * Wraps a gateway trade as a read-only transaction leg: the constructor copies each field of the
 * GatewayTrade once, and the properties return those copies. TradeImpl.CreateFromTransactionLeg
 * reads Side, Size, DecimalPrice, the identifiers and the dates to build a matching trade from a
 * leg.
 */
using System;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;

namespace QUAREVIA.Trader.Domain.OrderRouting.Transaction
{
    /// <summary>
    /// Represents a transaction leg, received from the gateway API implementation.
    /// </summary>
    internal sealed class TransactionLegImpl: ITransactionLeg, IIdentityProvider<GatewayId>
    {
        #region Private fields
        /// <summary>
        /// ContractType and TradeDate are public readonly fields read directly, since no property
        /// in this class returns them.
        /// </summary>
        public readonly FutureOrOption ContractType;
        private readonly string _currency;
        private readonly string _displayPrice;
        /// <summary>
        /// The price stays a ScaledPrice, and DecimalPrice converts it each time it is read.
        /// </summary>
        private readonly ScaledPrice _price;
        private readonly string _fullSymbol;
        private readonly GatewayId _tradeId;
        private readonly int _legNumber;
        private readonly OrderSide _side;
        private readonly int _size;
		public readonly DateTime _statementDate;
        public readonly DateTime TradeDate;
        private readonly DateTime _when;
        #endregion

        #region Constructors

        /// <summary>
        /// Create a read only TransactionLegBiz from a GatewayTrade.
        /// </summary>
        /// <remarks>
        /// This constructor enables external code to extract values without
        /// needing to know about the underlying GatewayTrade and its members.
        /// </remarks>
        /// <param name="trade"></param>
        public TransactionLegImpl(GatewayTrade trade)
        {
            // The null check runs before any field is copied, so a leg is never built from a
            // missing trade.
            if (trade == null)
            {
                throw new ArgumentNullException("trade", "Cannot create a TransactionLegBiz with null GatewayTrade");
            }

            ContractType = trade.ContractType;
            _currency = trade.Currency;
            _displayPrice = trade.DisplayPrice;
            _fullSymbol = trade.FullSymbol;
            _tradeId = trade.GWTradeID;
            _legNumber = trade.LegNumber;
            _price = trade.Price;
            _side = trade.Side;
            _size = trade.Size;
            _statementDate = trade.StatementDate;
            TradeDate = trade.TradeDate;
            _when = trade.When;
        }
        #endregion

        #region ITransactionLegBiz implementation
        /// <summary>
        /// The leg is identified by its gateway trade id, so UniqueIdentifier and TradeId return
        /// the same value.
        /// </summary>
        public GatewayId UniqueIdentifier
        {
            get{ return _tradeId; }
        }

        public string FullSymbol
        {
            get{ return _fullSymbol;}
        }

        public int LegNumber
        {
            get { return _legNumber; }
        }

        public DateTime When
        {
            get { return _when; }
        }

        public string Currency
        {
            get { return _currency; }
        }

        public string DisplayPrice
        {
            get { return _displayPrice; }
        }

        public decimal DecimalPrice
        {
            get { return _price.DecimalPrice; }
        }

        public GatewayId TradeId
        {
            get { return _tradeId; }
        }

        /// <summary>
        /// Size carries no direction, which comes from Side: CreateFromTransactionLeg puts Size
        /// into the long value for Buy and the short value for Sell, so a Sell of 5 becomes long 0,
        /// short 5.
        /// </summary>
        public int Size
        {
            get { return _size; }
        }

        public OrderSide Side
        {
            get { return _side; }
        }

		/// <summary>
		/// Gets the date used to create account report bars for last historical statement.
		/// </summary>
		public DateTime StatementDate
		{
			// Returns the statement date copied from the gateway trade.
			get { return _statementDate; }
		}
		#endregion
    }
}
