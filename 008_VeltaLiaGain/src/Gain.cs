/*
 * Wraps the SOAP service client and translates between the platform's orders and the broker's
 * string codes. GainConnection fixes the headers and keep-alive of every HTTP request the client
 * sends. GainOrder takes a snapshot of one Order as the strings and numbers the order calls need,
 * with the quantity converted into whole lots. Util holds the two-way code mappings, used both
 * when orders are sent and when blotter rows are read back, plus the lookup of an instrument by
 * broker symbol. Every converter throws on a code it does not know, except the time-in-force one,
 * which falls back to a day order.
 */
#region Using declarations
using System;
using System.Net;
using System.Text;
using VeltaLia.Cbi;
using VeltaLia.Gain.com.efxnow.api;
#endregion

namespace VeltaLia.Gain
{
    /// <summary>
    /// SOAP client bound to one service URL; the keep-alive choice is fixed at construction and
    /// applied to each request it builds.
    /// </summary>
    internal class GainConnection : Service
    {
        private bool keepAlive = false;

        public GainConnection(string url, bool keepAlive ) 
        {
            this.Url = url;
            this.keepAlive = keepAlive;   
        }

        /// <summary>
        /// The base client calls this for every request. The cast to HttpWebRequest means the URL
        /// must be HTTP or HTTPS, and every call goes out as a UTF-8 XML POST.
        /// </summary>
        protected override System.Net.WebRequest GetWebRequest(Uri uri)
        {
            System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)base.GetWebRequest(uri);
            request.Accept = "text/xml";
            request.ContentType = "text/xml;charset=\"utf-8\"";
            request.Method = "POST";
            // KeepAlive is set in both branches, so the constructor flag always overrides whatever
            // the base request carried.
            if (keepAlive == true)
            {
                request.KeepAlive = true;
            }
            else
            {
                request.KeepAlive = false;
            }
            return request;
        }
    }

    /// <summary>
    /// Snapshot of an Order taken at construction. Later edits to the Order do not change the
    /// stored strings and prices, while Order and OrderId read through to the live object.
    /// </summary>
    internal class GainOrder
    {
        private Order order;
        private string amount;
        private string buySell;
        private string currencyPair;
        private string expiry;
        private string orderBasis;
        private string rate;
        private double limitPrice;
        private double stopPrice;
        private int quantity;

        /// <summary>
        /// The conversions run before any broker call is made, so an unsupported type or action
        /// fails here. accountLotSize must not be zero.
        /// </summary>
        public GainOrder(Order order, int accountLotSize)
        {
            // Integer division truncates to whole lots: 25000 units with a lot size of 10000 gives
            // 2, so 20000 units are ordered. A lot size of zero throws DivideByZeroException.
            amount = Convert.ToString(Convert.ToInt32(order.Quantity / accountLotSize));
            // BuyToCover counts as a buy; every other action is sent as "S".
            buySell = (order.OrderAction == OrderAction.Buy || order.OrderAction == OrderAction.BuyToCover) ? "B" : "S";
            // The broker symbol is the same provider name that FindInstrumentByGainSymbol maps
            // back to an instrument.
            currencyPair = order.Instrument.MasterInstrument.GetProviderName(Provider.Gain);

            expiry = Util.ConvertTimeInForceToExpiry(order.TimeInForce);

            // StopLimit passes this check, but ConvertOrderTypeToOrderBasis on the next line has
            // no case for it and throws.
            ValidateOrderType(order.OrderType.ToString());
            orderBasis = Util.ConvertOrderTypeToOrderBasis( order.OrderType);

            limitPrice = order.LimitPrice;
            stopPrice = order.StopPrice;

            // A limit order goes at its limit price, a stop order at its stop price.
            rate = Convert.ToString(order.OrderType == OrderType.Limit ? order.LimitPrice : order.StopPrice);
            // Quantity stays in platform units, while Amount holds the lot count.
            quantity = order.Quantity;

            this.order = order;
        }

		/// <summary>
		/// Compares enum names as strings; any other type throws a plain Exception that carries the
		/// name.
		/// </summary>
		private void ValidateOrderType(string attribute)
        {
			if ( attribute != OrderType.Limit.ToString()
				&& attribute != OrderType.StopLimit.ToString()
				&& attribute != OrderType.Stop.ToString()
 				&& attribute != OrderType.Market.ToString()
           )
                throw new Exception("Invalid order type: " + attribute);
        }

        //
        // Accessors
        // 
        public string Amount { get { return amount; } }
        public string BuySell { get { return buySell; } }
        public string CurrencyPair { get { return currencyPair; } }
        public Order Order { get { return order; } }
        /// <summary>
        /// Returns the order's Name, not its OrderId property.
        /// </summary>
        public string OrderId { get { return order.Name; } }
        public string Expiry { get { return expiry; } }
        public string OrderBasis { get { return orderBasis; } }
        public string Rate { get { return rate; } }
        public double LimitPrice { get { return limitPrice; } }
        public double StopPrice { get { return stopPrice; } }
        public int Quantity{ get { return quantity; } }
    }
    
    /// <summary>
    /// Static mappings between platform enums and the broker's codes; all string matches are exact
    /// and case-sensitive.
    /// </summary>
    internal class Util
    {
        /// <summary>
        /// Only "B" and "S" are known; null or any other string matches no case and reaches the
        /// throw.
        /// </summary>
        internal static OrderAction ConvertBuySellToAction(string buySell)
        {
            switch (buySell)
            {
                case "B": return OrderAction.Buy;
                case "S": return OrderAction.Sell;
            }
            throw new Exception("Unable to convert to VeltaLia Action");
        }

        internal static OrderType ConvertOrderBasisToOrderType(string orderBasis)
        {
            switch (orderBasis)
            {
                case "MARKET": return OrderType.Market;
                case "LIMIT": return OrderType.Limit;
                case "STOP": return OrderType.Stop;
            }
            throw new Exception("Unknown order type " + orderBasis);
        }

        /// <summary>
        /// Inverse of ConvertTimeInForceToExpiry for the two codes it produces; used when orders
        /// are rebuilt from the order blotter.
        /// </summary>
        internal static TimeInForce ConvertExpiryToTimeInForce(string expiry)
        {
            switch (expiry)
            {
                case "GTC": return TimeInForce.Gtc;
                case "GFD": return TimeInForce.Day;
                default: throw new Exception("Unknown expiry type: " + expiry);
            }
        }

        internal static MarketPosition ConvertBuySellToMarketPosition(string buySell)
        {
            switch (buySell)
            {
                case "B": return MarketPosition.Long;
                case "S": return MarketPosition.Short;
            }
            throw new Exception("Unable to convert to VeltaLia MarketPosition: " + buySell);
        }

        /// <summary>
        /// Every time in force other than Gtc becomes "GFD", so reading it back yields Day.
        /// </summary>
        internal static string ConvertTimeInForceToExpiry(TimeInForce timeInForce)
        {
            switch (timeInForce)
            {
                case TimeInForce.Gtc: return "GTC";
                default: return "GFD";
            }
        }

        /// <summary>
        /// Only the three types the connection advertises map; StopLimit and any other type throw.
        /// </summary>
        internal static string ConvertOrderTypeToOrderBasis(OrderType orderType)
        {
            switch (orderType)
            {
                case OrderType.Market: return "MARKET";
                case OrderType.Limit: return "LIMIT";
                case OrderType.Stop: return "STOP";
            }
            throw new Exception("Unknown order type " + orderType);
        }

        /// <summary>
        /// A broker symbol is the Gain name of a currency's master instrument.
        /// </summary>
        internal static Instrument FindInstrumentByGainSymbol( string gainSymbol)
        {
            // Null when no currency master instrument carries this broker name; callers then skip
            // the row.
            MasterInstrument masterInstrument = MasterInstrument.GetByProviderName(gainSymbol, InstrumentType.Currency, Provider.Gain);
            // Builds the instrument on the master's first exchange with Globals.MaxDate as its
            // expiry.
            return masterInstrument == null ? null : Instrument.GetObject(masterInstrument.Name, InstrumentType.Currency, masterInstrument.Exchanges[0], Globals.MaxDate, 0, Right.Unknown);
        }

        /// <summary>
        /// Drops every character that is not a letter or digit, then rotates ASCII letters 13
        /// places within their own case; digits and other letters pass unchanged. For example,
        /// "Ab-1z" is stripped to "Ab1z" and becomes "No1m".
        /// </summary>
        internal static string ROT13Encode(string inputText)
        {
            StringBuilder strippedInput = new StringBuilder();
            foreach (char c in inputText)
                if (char.IsLetterOrDigit(c))
                    strippedInput.Append(c);
            char[] input = strippedInput.ToString().ToCharArray();
            const char START_LOWER = 'a', END_LOWER = 'z';
            const char START_UPPER = 'A', END_UPPER = 'Z';
            const byte OFFSET = 13, ALPHABET = 26;
            for (int pos = 0; pos < input.Length; ++pos)
            {
                if ((input[pos] >= START_LOWER) && (input[pos] <= END_LOWER))
                {
                    input[pos] = (char)(input[pos] + OFFSET);
                    // 'n' to 'z' overshoot 'z' after the shift, so 26 brings them back: 'z' (122)
                    // + 13 = 135, minus 26 = 109, 'm'.
                    if (input[pos] > END_LOWER)
                        input[pos] = (char)(input[pos] - ALPHABET);
                }
                else if ((input[pos] >= START_UPPER) && (input[pos] <= END_UPPER))
                {
                    input[pos] = (char)(input[pos] + OFFSET);
                    if (input[pos] > END_UPPER)
                        input[pos] = (char)(input[pos] - ALPHABET);
                }
            }
            return new String(input);
        }
    }
}
