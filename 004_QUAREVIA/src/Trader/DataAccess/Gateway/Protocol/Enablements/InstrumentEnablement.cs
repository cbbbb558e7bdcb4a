using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using QUAREVIA.Trader.Core.Utility;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements
{
    /// <summary>
    /// What an account (allowed instruments) or an FCM (order enablements) may do with an
    /// instrument: its price scale and the order types, durations and modifiers it may place.
    /// A stub stands for an account or FCM that has no instrument.
    /// </summary>
    public sealed class InstrumentEnablement : ICompareKey<string>
    {
        private const string ALGORITHM_FLAGGING_TOKEN = "algo";
        private const char ITEM_SEPARATOR = ';';

        private readonly Dictionary<EnablementsOrderType, OrderTypeEnablement> _orderTypes =
            new Dictionary<EnablementsOrderType, OrderTypeEnablement>();

        private ContractEnablement _cachedContractEnablement;

        /// <summary>An allowed instrument of an account.</summary>
        public InstrumentEnablement(int accountId, string symbol, int priceScale)
        {
            AccountID = accountId;
            FcmId = Int32.MinValue;
            Symbol = symbol;
            PriceScale = priceScale;
        }

        private InstrumentEnablement(int fcmId, string symbol)
        {
            AccountID = Int32.MinValue;
            FcmId = fcmId;
            Symbol = symbol;
        }

        public int AccountID { get; private set; }

        public int FcmId { get; private set; }

        public string Symbol { get; private set; }

        /// <summary>Enablement sets keep and find instruments by symbol.</summary>
        string ICompareKey<string>.Key
        {
            get { return Symbol; }
        }

        public int PriceScale { get; private set; }

        /// <summary>Whether order actions for the instrument must name the algorithm that originated them.</summary>
        public bool IsAlgorithmFlaggingRequired { get; private set; }

        /// <summary>True for the entry of an account or FCM that has no instrument.</summary>
        public bool IsStub
        {
            get { return string.IsNullOrEmpty(Symbol); }
        }

        public static InstrumentEnablement GetStubForAccount(int accountId)
        {
            return new InstrumentEnablement(accountId, string.Empty, 0);
        }

        public static InstrumentEnablement GetStubForFcm(int fcmId)
        {
            return new InstrumentEnablement(fcmId, string.Empty);
        }

        /// <summary>
        /// An order enablement of an FCM from its text: items separated by ';', each
        /// "ordertype:modifiers.durations" with the order type in decimal and the two masks in hex,
        /// or "algo" when algorithm flagging is required.
        /// </summary>
        internal static InstrumentEnablement FromOrderEnablementText(int fcmId, string symbol, string enablements)
        {
            var result = new InstrumentEnablement(fcmId, symbol);
            foreach (var item in (enablements ?? string.Empty).Split(new[] { ITEM_SEPARATOR }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (item == ALGORITHM_FLAGGING_TOKEN)
                {
                    result.IsAlgorithmFlaggingRequired = true;
                    continue;
                }
                var typeAndMasks = item.Split(':');
                var masks = typeAndMasks[1].Split('.');
                var type = (EnablementsOrderType)int.Parse(typeAndMasks[0], CultureInfo.InvariantCulture);
                var modifiers = (EnablementsOrderModifier)int.Parse(masks[0], NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                var durations = (EnablementsOrderDuration)int.Parse(masks[1], NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                result.getOrCreate(type).AddEnablement(durations, modifiers);
            }
            return result;
        }

        /// <summary>The text <see cref="FromOrderEnablementText"/> reads back.</summary>
        internal string ToOrderEnablementText()
        {
            var builder = new StringBuilder();
            foreach (var pair in _orderTypes)
            {
                foreach (EnablementsOrderModifier modifier in Enum.GetValues(typeof(EnablementsOrderModifier)))
                {
                    var durations = pair.Value.GetDurationsBitMapForModifier(modifier);
                    if (durations == EnablementsOrderDuration.NONE)
                        continue;
                    builder.Append(((int)pair.Key).ToString(CultureInfo.InvariantCulture)).Append(':')
                        .Append(((int)modifier).ToString("X", CultureInfo.InvariantCulture)).Append('.')
                        .Append(((int)durations).ToString("X", CultureInfo.InvariantCulture)).Append(ITEM_SEPARATOR);
                }
            }
            if (IsAlgorithmFlaggingRequired)
                builder.Append(ALGORITHM_FLAGGING_TOKEN).Append(ITEM_SEPARATOR);
            return builder.ToString();
        }

        /// <summary>Enables every order type with every duration and modifier.</summary>
        public void SetAllOrdersEnabled()
        {
            _orderTypes.Clear();
            foreach (EnablementsOrderType type in Enum.GetValues(typeof(EnablementsOrderType)))
                _orderTypes[type] = new OrderTypeEnablement(true);
            _cachedContractEnablement = null;
        }

        /// <summary>Takes the order enablements (and the algorithm flagging) of the FCM's entry for the instrument.</summary>
        public void CopyEnabledOrdersFrom(InstrumentEnablement orderEnablement)
        {
            _orderTypes.Clear();
            foreach (var pair in orderEnablement._orderTypes)
            {
                var copy = new OrderTypeEnablement();
                copy.Combine(pair.Value);
                _orderTypes[pair.Key] = copy;
            }
            IsAlgorithmFlaggingRequired = orderEnablement.IsAlgorithmFlaggingRequired;
            _cachedContractEnablement = null;
        }

        /// <summary>The enablement of the instrument as a contract enablement, built once until the orders change.</summary>
        public ContractEnablement GetCachedContractEnablement()
        {
            return _cachedContractEnablement ??
                   (_cachedContractEnablement = new ContractEnablement(_orderTypes, IsAlgorithmFlaggingRequired));
        }

        private OrderTypeEnablement getOrCreate(EnablementsOrderType type)
        {
            OrderTypeEnablement enablement;
            if (!_orderTypes.TryGetValue(type, out enablement))
                _orderTypes[type] = enablement = new OrderTypeEnablement();
            return enablement;
        }
    }

    /// <summary>The orders that may be placed for a contract.</summary>
    public sealed class ContractEnablement
    {
        public static readonly ContractEnablement AllowEverything = createAllowEverything();

        public static readonly ContractEnablement DisallowEverything =
            new ContractEnablement(new Dictionary<EnablementsOrderType, OrderTypeEnablement>(), false);

        private readonly Dictionary<EnablementsOrderType, OrderTypeEnablement> _orderTypes;

        internal ContractEnablement(IDictionary<EnablementsOrderType, OrderTypeEnablement> orderTypes, bool isAlgorithmFlaggingRequired)
        {
            _orderTypes = new Dictionary<EnablementsOrderType, OrderTypeEnablement>(orderTypes);
            IsAlgorithmFlaggingRequired = isAlgorithmFlaggingRequired;
        }

        public bool IsAlgorithmFlaggingRequired { get; private set; }

        /// <summary>The durations and modifiers of the order type; an enablement allowing nothing when the type is not enabled.</summary>
        public OrderTypeEnablement GetOrderTypeEnablements(EnablementsOrderType orderType)
        {
            OrderTypeEnablement enablement;
            return _orderTypes.TryGetValue(orderType, out enablement) ? enablement : new OrderTypeEnablement();
        }

        private static ContractEnablement createAllowEverything()
        {
            var orderTypes = new Dictionary<EnablementsOrderType, OrderTypeEnablement>();
            foreach (EnablementsOrderType type in Enum.GetValues(typeof(EnablementsOrderType)))
                orderTypes[type] = new OrderTypeEnablement(true);
            return new ContractEnablement(orderTypes, false);
        }
    }

    /// <summary>
    /// The "orderenablements" data list: rows of FCM id, instrument and enablement text, and the
    /// same rows as tab-separated text for the local cache.
    /// </summary>
    public sealed class OrderEnablementsResponse
    {
        private const int COLUMN_NUMBER = 3;
        private readonly GatewayDataList _dlist;

        private int _fcmIdIndex = -1;
        private int _instrumentIndex = -1;
        private int _enablementIndex = -1;

        public OrderEnablementsResponse(GatewayDataList dlist)
        {
            if (dlist != null && string.Compare(dlist.ListType, Accounts.OrderEnablementsXMLColumns.RequestName, true) != 0)
                throw new ArgumentException("dltype must be " + Accounts.OrderEnablementsXMLColumns.RequestName);
            _dlist = dlist;
        }

        private OrderEnablementsResponse(string tabData)
        {
            _fcmIdIndex = 0;
            _instrumentIndex = 1;
            _enablementIndex = 2;
            _dlist = GatewayDataList.FromTabulatedData(tabData, COLUMN_NUMBER);
        }

        public static OrderEnablementsResponse FromTabulatedData(string tabData)
        {
            return new OrderEnablementsResponse(tabData);
        }

        public List<InstrumentEnablement> GetData()
        {
            var result = new List<InstrumentEnablement>();
            if (_dlist == null)
                return result;

            foreach (var row in _dlist.GetData().Select(r => r.ToArray()).Where(r => r.Length != 0))
            {
                if (_fcmIdIndex < 0)
                    getColumnsIndexes(_dlist.Columns);
                result.Add(InstrumentEnablement.FromOrderEnablementText(
                    GatewayUtilities.ConvertIntFromGWFormat(row[_fcmIdIndex]), row[_instrumentIndex], row[_enablementIndex]));
            }
            return result;
        }

        public void ToTabulatedData(StringBuilder appendTo)
        {
            ToTabulatedData(GetData(), appendTo);
        }

        public static void ToTabulatedData(IEnumerable<InstrumentEnablement> source, StringBuilder appendTo)
        {
            foreach (var e in source)
            {
                appendTo.Append(e.FcmId.ToString(CultureInfo.InvariantCulture)).Append(GatewayDataList.COLUMN_SPLITTER);
                appendTo.Append(e.Symbol).Append(GatewayDataList.COLUMN_SPLITTER);
                appendTo.Append(e.ToOrderEnablementText()).Append(GatewayDataList.COLUMN_SPLITTER);
            }
        }

        private void getColumnsIndexes(QCOLUMNType[] columns)
        {
            var names = (columns ?? new QCOLUMNType[0]).Select(c => c.name).ToList();
            _fcmIdIndex = names.IndexOf(Accounts.OrderEnablementsXMLColumns.FCMID_columnName);
            _instrumentIndex = names.IndexOf(Accounts.OrderEnablementsXMLColumns.Instrument_columnName);
            _enablementIndex = names.IndexOf(Accounts.OrderEnablementsXMLColumns.Enablements_columnName);
            if (_fcmIdIndex < 0 || _instrumentIndex < 0 || _enablementIndex < 0)
                throw new ApplicationException(string.Format("The response to the {0} query was missing one or more expected columns",
                    Accounts.OrderEnablementsXMLColumns.RequestName));
        }
    }
}
