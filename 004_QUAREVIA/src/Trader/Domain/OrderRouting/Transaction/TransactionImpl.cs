/*
 * Wraps one gateway transaction of an order, copying its fields into private state.
 * ApplyTransaction does the copy, both from the constructor and when it is called again; each call
 * replaces every field and clears the cached localized message. Only the creation time and the
 * historical flag stay fixed from construction. SetNewTransactionKey can swap the transaction key,
 * and ApplyReferencedTransation compares a given key against it. The localized message and its
 * completeness flag are filled in lazily on first read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Collections;
using System.Xml.Serialization;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.DataAccess.Resources;
using QUAREVIA.Trader.DataAccess.Resources;
using QUAREVIA.Trader.Domain.Instruments;
using QUAREVIA.Trader.Domain.Instruments.TimeManager;
using QUAREVIA.Trader.Domain.OrderRouting.Account;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Order;
using QUAREVIA.Trader.Domain.OrderRouting.Position;
using QUAREVIA.Trader.Domain.OrderRouting.Transaction;
using QUAREVIA.Trader.Domain.OrderRouting.Utility;

namespace QUAREVIA.Trader.Domain.OrderRouting.Transaction
{
    internal sealed class TransactionImpl : ITransactionInternal
    {
        /// <summary>
        /// The two-argument form treats the transaction as not historical.
        /// </summary>
        public TransactionImpl(GatewayTransaction transaction, IOrder parentOrder)
            : this(transaction, parentOrder, false)
        {
        }

        public TransactionImpl(GatewayTransaction transaction, IOrder parentOrder, bool isHistorical)
        {
            // This is local time from the time manager, unlike TimeOfTransaction, which comes from
            // the gateway message; it is taken before the first apply.
            _timeOfCreation = getUtcTimeSafe();
            _isHistorical = isHistorical;
            ApplyTransaction(transaction, parentOrder);
        }

        public DateTime TimeOfTransaction
        {
            get { return _timeOfTransaction; }
        }

        /// <summary>
        /// Gets the order transaction ID.
        /// </summary>
        /// <value>The order transaction ID.</value>
        public GatewayId TransactionId { get { return _transactionKey.TransactionId; } }

        public GatewayDurationType? OldOrderDuration { get; private set; }

        public GatewayDurationType? NewOrderDuration { get; private set; }

        public OrderTransactionType Type
        {
            get { return _type; }
        }

        public string Message
        {
            get { return _message; }
        }

        public int RejectCode
        {
            [DebuggerStepThrough]
            get { return _rejectCode; }
        }

        public string LocalizedMessage
        {
            get
            {
                // LocalizedMessage and IsFullyLocalized both run the check, so whichever is read
                // first fills in both.
                checkForLocalization();

                return _localizedMessage;
            }
        }

        public bool IsFullyLocalized
        {
            get
            {
                checkForLocalization();

                return _isFullyLocalized;
            }
        }

        public DateTime TimeOfCreation
        {
            get { return _timeOfCreation; }
        }

        public TransactionKey UniqueIdentifier
        {
            get { return _transactionKey; }
        }

        public Guid OrderGuid
        {
            // Read through the parent order on each access, unlike AccountId and Symbol, which are
            // copied when a transaction is applied.
            get { return _parentOrder.GuidFromClient; }
        }

        public IOrder Order
        {
            get { return _parentOrder; }
        }

        public int AccountId
        {
            get { return _accountId; }
        }

        public string Symbol
        {
            get { return _symbol; }
        }

        /// <summary>
        /// for modifies - id of entry. for cancels - id of entry, modify, stop trigger...
        /// </summary>
        public GatewayId ReferenceTransactionId
        {
            get { return _referenceTransactionId; }
        }

        public int FillSize
        {
            get { return _fillSize; }
        }

        public ScaledPrice FillPrice
        {
            get { return _fillPrice; }
        }

        public int PreviousFillSize
        {
            get { return _previousFillSize; }
        }

        public ScaledPrice PreviousFillPrice
        {
            get { return _previousFillPrice; }
        }

        public IEnumerable<ITransactionLeg> TransactionLegs
        {
            get { return _transactionLegBizCollection; }
        }

        public int PreviousOrderSize
        {
            get { return _previousOrderSize; }
        }

        public int NewOrderSize
        {
            get { return _newOrderSize; }
        }

        public ScaledPrice PreviousStopPrice
        {
            get { return _previousStopPrice; }
        }

        public ScaledPrice NewStopPrice
        {
            get { return _newStopPrice; }
        }

        public ScaledPrice PreviousLimitPrice
        {
            get { return _previousLimitPrice; }
        }

        public ScaledPrice NewLimitPrice
        {
            get { return _newLimitPrice; }
        }

        public ScaledPrice PreviouseTrailOffset
        {
            get { return _previousTrailOffset; }
        }

        public ScaledPrice NewTrailOffset
        {
            get { return _newTrailOffset; }
        }

        public bool HasPreviousOrderType
        {
            get { return _hasPreviousOrderType; }
        }

        public OrderType PreviousOrderType
        {
            get
            {
                // Throws rather than returning a default when the gateway gave no previous type,
                // so callers must check HasPreviousOrderType first.
                if (!HasPreviousOrderType)
                {
                    throw new InvalidOperationException("PreviousOrderType is n/a");
                }

                return _previousOrderType;
            }
        }

        public bool HasNewOrderType
        {
            get { return _hasNewOrderType; }
        }

        public OrderType NewOrderType
        {
            get
            {
                // Like PreviousOrderType, this throws when the gateway gave no new type; check
                // HasNewOrderType first.
                if (!HasNewOrderType)
                {
                    throw new InvalidOperationException("NewOrderType is n/a");
                }

                return _newOrderType;
            }
        }

        /// <summary>
        /// Set only by ApplyReferencedTransation, and false until that is called.
        /// </summary>
        public bool HasReferencedTransaction { get; private set; }

        public bool IsHistorical
        {
            get { return _isHistorical; }
        }

        internal string AlgorithmDescription { get; private set; }

        internal string AlgorithmId { get; private set; }

        public void ApplyTransaction(GatewayTransaction gatewayTransaction, IOrder parentOrder)
        {
            // Both arguments are checked before any assignment, so a null argument leaves a
            // previously applied transaction untouched.
            if (gatewayTransaction == null)
            {
                throw new ArgumentNullException("gatewayTransaction", "Trying to apply a null transaction to a TransactionBiz");
            }

            if (parentOrder == null)
            {
                throw new ArgumentNullException("parentOrder", "Null parentOrder in ApplyTransaction");
            }
            _parentOrder = parentOrder;
            // The key combines the gateway transaction ID with the parent order's account,
            // replacing any key set earlier by SetNewTransactionKey.
            _transactionKey = new TransactionKey(gatewayTransaction.TransactionID, parentOrder.AccountId);
            _timeOfTransaction = gatewayTransaction.When;
            _type = gatewayTransaction.Type;
            _referenceTransactionId = gatewayTransaction.ReferenceTransactionID;
            _fillSize = gatewayTransaction.FillSize;
            _fillPrice = gatewayTransaction.FillPrice;
            _previousFillSize = gatewayTransaction.PreviousFillSize;
            _previousFillPrice = gatewayTransaction.PreviousFillPrice;
            _previousOrderSize = gatewayTransaction.PreviousOrderSize;
            _newOrderSize = gatewayTransaction.NewOrderSize;
            _previousStopPrice = gatewayTransaction.PreviousStopPrice;
            _newStopPrice = gatewayTransaction.NewStopPrice;
            _previousLimitPrice = gatewayTransaction.PreviousLimitPrice;
            _newLimitPrice = gatewayTransaction.NewLimitPrice;
            _previousTrailOffset = gatewayTransaction.PreviousTrailOffset;
            _newTrailOffset = gatewayTransaction.NewTrailOffset;
            // A null or empty type string means there is no type. Otherwise the string must match
            // an OrderType member name exactly, since this Enum.Parse overload is case-sensitive,
            // or it throws and the fields after this point keep their earlier values.
            _hasPreviousOrderType = !String.IsNullOrEmpty(gatewayTransaction.PreviousOrderType);
            if (_hasPreviousOrderType)
            {
                _previousOrderType = (OrderType)Enum.Parse(typeof(OrderType), gatewayTransaction.PreviousOrderType);
            }

            _hasNewOrderType = !String.IsNullOrEmpty(gatewayTransaction.NewOrderType);
            if (_hasNewOrderType)
            {
                _newOrderType = (OrderType)Enum.Parse(typeof(OrderType), gatewayTransaction.NewOrderType);
            }

            OldOrderDuration = gatewayTransaction.OldOrderDuration;
            NewOrderDuration = gatewayTransaction.NewOrderDuration;
            _message = gatewayTransaction.Message;
            _rejectCode = gatewayTransaction.RejectCode;
            // Clearing the cache makes the next LocalizedMessage or IsFullyLocalized read localize
            // the new message and reject code.
            _localizedMessage = null;
            _isFullyLocalized = false;
            _accountId = parentOrder.AccountId;
            _symbol = parentOrder.Symbol;
            // A new collection is built on every apply, so legs from an earlier transaction are
            // dropped. It is given TransactionLegByLegNumberSort.Instance, and each leg is added
            // under its GWTradeID.
            _transactionLegBizCollection = new SortingArrayList<ITransactionLeg, GatewayId>(TransactionLegByLegNumberSort.Instance);

            // A null Trades list leaves the leg collection empty.
            if (gatewayTransaction.Trades != null)
            {
                foreach (GatewayTrade transactionLegData in gatewayTransaction.Trades)
                {
                    _transactionLegBizCollection.Add(new TransactionLegImpl(transactionLegData), transactionLegData.GWTradeID);
                }
            }

            AlgorithmDescription = gatewayTransaction.AlgorithmDescription;
            AlgorithmId = gatewayTransaction.AlgorithmId;
        }

        public void ApplyReferencedTransation(TransactionKey transactionKey)
        {
            // True only when the given key equals this transaction's current key; any other key
            // sets it back to false.
            HasReferencedTransaction = _transactionKey.Equals(transactionKey);
        }

        public void SetNewTransactionKey(TransactionKey newTransactionKey)
        {
            // Changes TransactionId and UniqueIdentifier, until a later ApplyTransaction rebuilds
            // the key from the gateway data.
            _transactionKey = newTransactionKey;
        }

        private void checkForLocalization()
        {
            // Localization runs only while the cached message is null; if the resource utility
            // leaves it null, the lookup repeats on each read.
            if (_localizedMessage == null)
            {
                _isFullyLocalized = TransactionMessagesResourceUtility.LocalizeTransactionMessage(_message, _rejectCode, out _localizedMessage);
            }
        }

        private static DateTime getUtcTimeSafe()
        {
            try
            {
                // Falls back to the machine clock only when the time manager throws
                // TimeNotAvailableException; other exceptions propagate.
                return ComponentHome<ITimeManager>.GetComponent().GetUtcTime();
            }
            catch (TimeNotAvailableException)
            {
                return DateTime.UtcNow;
            }
        }

        private readonly DateTime _timeOfCreation;

        private IOrder _parentOrder;

        private DateTime _timeOfTransaction;
        private TransactionKey _transactionKey;
        private OrderTransactionType _type;

        private GatewayId _referenceTransactionId;
        private int _fillSize;
        private ScaledPrice _fillPrice;
        private int _previousFillSize;
        private ScaledPrice _previousFillPrice;

        private int _previousOrderSize;
        private int _newOrderSize;

        private ScaledPrice _previousStopPrice, _newStopPrice;
        private ScaledPrice _previousLimitPrice, _newLimitPrice;
        private ScaledPrice _previousTrailOffset, _newTrailOffset;

        private bool _hasPreviousOrderType;
        private OrderType _previousOrderType;
        private bool _hasNewOrderType;
        private OrderType _newOrderType;

        private string _message;
        private string _localizedMessage;
        private bool _isFullyLocalized;
        private int _rejectCode;

        private int _accountId;
        private string _symbol;

        private SortingArrayList<ITransactionLeg, GatewayId> _transactionLegBizCollection;

        /// <summary>
        /// Fixed at construction; ApplyTransaction does not change it.
        /// </summary>
        private readonly bool _isHistorical;
    }
}
