// The completed-event delegates and their arguments that the events of Service.cs declare, one
// pair per web method: the arguments carry the method's result.
namespace VeltaLia.Gain.com.efxnow.api {
    using System;
    using System.ComponentModel;

    /// <summary>
    /// A handler receives the sender and these arguments. It should test e.Error and e.Cancelled
    /// before reading e.Result, because Result throws in either case.
    /// </summary>
    public delegate void GetCommentDataSetCompletedEventHandler(object sender, GetCommentDataSetCompletedEventArgs e);
    /// <summary>
    /// Everything but Result is inherited from AsyncCompletedEventArgs: Error holds the call's
    /// exception, Cancelled its cancel flag, and UserState the object the caller passed in, which
    /// tells overlapping calls apart.
    /// </summary>
    public class GetCommentDataSetCompletedEventArgs : AsyncCompletedEventArgs {
        /// <summary>
        /// The call's return values, held by reference and not copied. Only element 0 is ever read.
        /// </summary>
        private object[] results;
        /// <summary>
        /// Internal, so only code in this assembly can build these arguments. The base constructor
        /// keeps the exception, the cancel flag and the user state, and the array is stored exactly
        /// as given, null included.
        /// </summary>
        internal GetCommentDataSetCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// RaiseExceptionIfNecessary runs first. It throws a TargetInvocationException wrapping
        /// Error when the call failed, or an InvalidOperationException when it was cancelled. Only
        /// after that is results[0] cast: a null element gives a null DataSet, an element of
        /// another type throws InvalidCastException, and a null or empty array throws
        /// NullReferenceException or IndexOutOfRangeException.
        /// </summary>
        public System.Data.DataSet Result { get { this.RaiseExceptionIfNecessary(); return ((System.Data.DataSet)(this.results[0])); } }
    }

    /// <summary>
    /// Same contract as the comment data-set handler, here for the deal blotter as a DataSet.
    /// </summary>
    public delegate void GetDealBlotterDataSetCompletedEventHandler(object sender, GetDealBlotterDataSetCompletedEventArgs e);
    /// <summary>
    /// A type of its own although its body matches the other DataSet results. Because the delegate
    /// types differ, a handler written for one event cannot be attached to another.
    /// </summary>
    public class GetDealBlotterDataSetCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;
        internal GetDealBlotterDataSetCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// Reading Result on a failed or cancelled call throws, as in every class here. An
        /// unguarded read inside a handler therefore moves the call's error into the handler.
        /// </summary>
        public System.Data.DataSet Result { get { this.RaiseExceptionIfNecessary(); return ((System.Data.DataSet)(this.results[0])); } }
    }

    /// <summary>
    /// Nothing of the request, the filter included, comes back in these arguments except UserState.
    /// </summary>
    public delegate void GetDealBlotterDataSetWithFilterCompletedEventHandler(object sender, GetDealBlotterDataSetWithFilterCompletedEventArgs e);
    public class GetDealBlotterDataSetWithFilterCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;
        internal GetDealBlotterDataSetWithFilterCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// Cast to DataSet like the unfiltered deal blotter, so both can feed the same
        /// DataSet-handling code once Result is read.
        /// </summary>
        public System.Data.DataSet Result { get { this.RaiseExceptionIfNecessary(); return ((System.Data.DataSet)(this.results[0])); } }
    }

    /// <summary>
    /// Delayed rates as a DataSet, with the same guard-then-cast Result.
    /// </summary>
    public delegate void GetDelayedRatesDataSetCompletedEventHandler(object sender, GetDelayedRatesDataSetCompletedEventArgs e);
    public class GetDelayedRatesDataSetCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;
        internal GetDelayedRatesDataSetCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// The DataSet is returned as it sits in the array, so reading Result twice returns the
        /// same instance both times.
        /// </summary>
        public System.Data.DataSet Result { get { this.RaiseExceptionIfNecessary(); return ((System.Data.DataSet)(this.results[0])); } }
    }

    /// <summary>
    /// Margin blotter as a DataSet.
    /// </summary>
    public delegate void GetMarginBlotterDataSetCompletedEventHandler(object sender, GetMarginBlotterDataSetCompletedEventArgs e);
    public class GetMarginBlotterDataSetCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;
        internal GetMarginBlotterDataSetCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// Nothing beyond the cast happens here, so an empty DataSet reaches the handler as it is.
        /// </summary>
        public System.Data.DataSet Result { get { this.RaiseExceptionIfNecessary(); return ((System.Data.DataSet)(this.results[0])); } }
    }

    /// <summary>
    /// The DataSet form of the news call. GetNewsCompletedEventArgs further down returns an
    /// objMarketText for news instead.
    /// </summary>
    public delegate void GetNewsDataSetCompletedEventHandler(object sender, GetNewsDataSetCompletedEventArgs e);
    public class GetNewsDataSetCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;
        internal GetNewsDataSetCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public System.Data.DataSet Result { get { this.RaiseExceptionIfNecessary(); return ((System.Data.DataSet)(this.results[0])); } }
    }

    /// <summary>
    /// Order blotter as a DataSet. A string form of the same blotter has its own argument type
    /// below.
    /// </summary>
    public delegate void GetOrderBlotterDataSetCompletedEventHandler(object sender, GetOrderBlotterDataSetCompletedEventArgs e);
    public class GetOrderBlotterDataSetCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;
        internal GetOrderBlotterDataSetCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public System.Data.DataSet Result { get { this.RaiseExceptionIfNecessary(); return ((System.Data.DataSet)(this.results[0])); } }
    }

    /// <summary>
    /// Position blotter as a DataSet.
    /// </summary>
    public delegate void GetPositionBlotterDataSetCompletedEventHandler(object sender, GetPositionBlotterDataSetCompletedEventArgs e);
    public class GetPositionBlotterDataSetCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;
        internal GetPositionBlotterDataSetCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// The first array element, unchanged, once the guard has passed.
        /// </summary>
        public System.Data.DataSet Result { get { this.RaiseExceptionIfNecessary(); return ((System.Data.DataSet)(this.results[0])); } }
    }

    /// <summary>
    /// Rates as a DataSet. The historic rates arguments that follow have an identical shape.
    /// </summary>
    public delegate void GetRatesDataSetCompletedEventHandler(object sender, GetRatesDataSetCompletedEventArgs e);
    public class GetRatesDataSetCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;
        internal GetRatesDataSetCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public System.Data.DataSet Result { get { this.RaiseExceptionIfNecessary(); return ((System.Data.DataSet)(this.results[0])); } }
    }

    /// <summary>
    /// Historic rates as a DataSet. The request's range is not carried back here, only UserState.
    /// </summary>
    public delegate void GetHistoricRatesDataSetCompletedEventHandler(object sender, GetHistoricRatesDataSetCompletedEventArgs e);
    public class GetHistoricRatesDataSetCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;
        internal GetHistoricRatesDataSetCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public System.Data.DataSet Result { get { this.RaiseExceptionIfNecessary(); return ((System.Data.DataSet)(this.results[0])); } }
    }

    /// <summary>
    /// Symbol blotter as a DataSet, the last of the DataSet results.
    /// </summary>
    public delegate void GetSymbolBlotterDataSetCompletedEventHandler(object sender, GetSymbolBlotterDataSetCompletedEventArgs e);
    public class GetSymbolBlotterDataSetCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;
        internal GetSymbolBlotterDataSetCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// From here on the results are strings, order or deal responses, or market text and
        /// account objects.
        /// </summary>
        public System.Data.DataSet Result { get { this.RaiseExceptionIfNecessary(); return ((System.Data.DataSet)(this.results[0])); } }
    }

    /// <summary>
    /// Ticker completion, the first of the string-valued calls.
    /// </summary>
    public delegate void GetTickerCompletedEventHandler(object sender, GetTickerCompletedEventArgs e);
    public class GetTickerCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;
        internal GetTickerCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// The cast to string never converts. A null element yields a null string, which the
        /// handler must allow for, and a non-string element throws InvalidCastException rather than
        /// being formatted.
        /// </summary>
        public string Result { get { this.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    /// <summary>
    /// Economic calendar as a string.
    /// </summary>
    public delegate void GetEconomicCalendarCompletedEventHandler(object sender, GetEconomicCalendarCompletedEventArgs e);
    public class GetEconomicCalendarCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;
        internal GetEconomicCalendarCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { this.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    /// <summary>
    /// Account as a string. GetAccountObjectCompletedEventArgs at the end returns an objAccount
    /// instead.
    /// </summary>
    public delegate void GetAccountCompletedEventHandler(object sender, GetAccountCompletedEventArgs e);
    public class GetAccountCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;
        internal GetAccountCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { this.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    /// <summary>
    /// Account services as a string.
    /// </summary>
    public delegate void GetAccountServicesCompletedEventHandler(object sender, GetAccountServicesCompletedEventArgs e);
    public class GetAccountServicesCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;
        internal GetAccountServicesCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { this.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    /// <summary>
    /// Deal blotter as a string, beside the DataSet form above. The two argument types are not
    /// interchangeable.
    /// </summary>
    public delegate void GetDealBlotterCompletedEventHandler(object sender, GetDealBlotterCompletedEventArgs e);
    public class GetDealBlotterCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;
        internal GetDealBlotterCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { this.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    /// <summary>
    /// Filtered deal blotter in its string form.
    /// </summary>
    public delegate void GetDealBlotterWithFilterCompletedEventHandler(object sender, GetDealBlotterWithFilterCompletedEventArgs e);
    public class GetDealBlotterWithFilterCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;
        internal GetDealBlotterWithFilterCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { this.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    /// <summary>
    /// Margin blotter as a string.
    /// </summary>
    public delegate void GetMarginBlotterCompletedEventHandler(object sender, GetMarginBlotterCompletedEventArgs e);
    public class GetMarginBlotterCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;
        internal GetMarginBlotterCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { this.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    /// <summary>
    /// Order blotter as a string.
    /// </summary>
    public delegate void GetOrderBlotterCompletedEventHandler(object sender, GetOrderBlotterCompletedEventArgs e);
    public class GetOrderBlotterCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;
        internal GetOrderBlotterCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { this.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    /// <summary>
    /// Position blotter as a string.
    /// </summary>
    public delegate void GetPositionBlotterCompletedEventHandler(object sender, GetPositionBlotterCompletedEventArgs e);
    public class GetPositionBlotterCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;
        internal GetPositionBlotterCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { this.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    /// <summary>
    /// Symbol blotter as a string, the last of the blotter results.
    /// </summary>
    public delegate void GetSymbolBlotterCompletedEventHandler(object sender, GetSymbolBlotterCompletedEventArgs e);
    public class GetSymbolBlotterCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;
        internal GetSymbolBlotterCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { this.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    /// <summary>
    /// Completion of placing a single order. Its result is an objPlaceOrderResponse.
    /// </summary>
    public delegate void PlaceSingleOrderCompletedEventHandler(object sender, PlaceSingleOrderCompletedEventArgs e);
    public class PlaceSingleOrderCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;
        internal PlaceSingleOrderCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// Cast to objPlaceOrderResponse after the same guard. When the call failed, this throws
        /// instead of handing back a response, so the outcome is then known only from e.Error.
        /// </summary>
        public objPlaceOrderResponse Result { get { this.RaiseExceptionIfNecessary(); return ((objPlaceOrderResponse)(this.results[0])); } }
    }

    /// <summary>
    /// Modifying a single order returns the same response type as placing one.
    /// </summary>
    public delegate void ModifySingleOrderCompletedEventHandler(object sender, ModifySingleOrderCompletedEventArgs e);
    public class ModifySingleOrderCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;
        internal ModifySingleOrderCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public objPlaceOrderResponse Result { get { this.RaiseExceptionIfNecessary(); return ((objPlaceOrderResponse)(this.results[0])); } }
    }

    /// <summary>
    /// OCO order placement, with an objPlaceOrderResponse result.
    /// </summary>
    public delegate void PlaceOCOOrderCompletedEventHandler(object sender, PlaceOCOOrderCompletedEventArgs e);
    public class PlaceOCOOrderCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;
        internal PlaceOCOOrderCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public objPlaceOrderResponse Result { get { this.RaiseExceptionIfNecessary(); return ((objPlaceOrderResponse)(this.results[0])); } }
    }

    /// <summary>
    /// OCO modification, with the same response type.
    /// </summary>
    public delegate void ModifyOCOOrderCompletedEventHandler(object sender, ModifyOCOOrderCompletedEventArgs e);
    public class ModifyOCOOrderCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;
        internal ModifyOCOOrderCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public objPlaceOrderResponse Result { get { this.RaiseExceptionIfNecessary(); return ((objPlaceOrderResponse)(this.results[0])); } }
    }

    /// <summary>
    /// Cancel returns an objPlaceOrderResponse like the placing calls, so one response handler can
    /// read both.
    /// </summary>
    public delegate void CancelOrderCompletedEventHandler(object sender, CancelOrderCompletedEventArgs e);
    public class CancelOrderCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;
        internal CancelOrderCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public objPlaceOrderResponse Result { get { this.RaiseExceptionIfNecessary(); return ((objPlaceOrderResponse)(this.results[0])); } }
    }

    /// <summary>
    /// Deal request, with an objDealResponse result.
    /// </summary>
    public delegate void DealRequestCompletedEventHandler(object sender, DealRequestCompletedEventArgs e);
    public class DealRequestCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;
        internal DealRequestCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// Cast to objDealResponse, not objPlaceOrderResponse, so code written against the order
        /// responses cannot read this one.
        /// </summary>
        public objDealResponse Result { get { this.RaiseExceptionIfNecessary(); return ((objDealResponse)(this.results[0])); } }
    }

    /// <summary>
    /// Deal request by deal id, with the same objDealResponse result.
    /// </summary>
    public delegate void DealRequestByDealIdCompletedEventHandler(object sender, DealRequestByDealIdCompletedEventArgs e);
    public class DealRequestByDealIdCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;
        internal DealRequestByDealIdCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public objDealResponse Result { get { this.RaiseExceptionIfNecessary(); return ((objDealResponse)(this.results[0])); } }
    }

    /// <summary>
    /// Deal request at best, with the same objDealResponse result.
    /// </summary>
    public delegate void DealRequestAtBestCompletedEventHandler(object sender, DealRequestAtBestCompletedEventArgs e);
    public class DealRequestAtBestCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;
        internal DealRequestAtBestCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public objDealResponse Result { get { this.RaiseExceptionIfNecessary(); return ((objDealResponse)(this.results[0])); } }
    }

    /// <summary>
    /// Cancel by order ID, whose response type matches CancelOrderCompletedEventArgs.
    /// </summary>
    public delegate void CancelOrderByOrderIDCompletedEventHandler(object sender, CancelOrderByOrderIDCompletedEventArgs e);
    public class CancelOrderByOrderIDCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;
        internal CancelOrderByOrderIDCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public objPlaceOrderResponse Result { get { this.RaiseExceptionIfNecessary(); return ((objPlaceOrderResponse)(this.results[0])); } }
    }

    /// <summary>
    /// If-then order placement, with an objPlaceOrderResponse result.
    /// </summary>
    public delegate void PlaceIfThenOrderCompletedEventHandler(object sender, PlaceIfThenOrderCompletedEventArgs e);
    public class PlaceIfThenOrderCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;
        internal PlaceIfThenOrderCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public objPlaceOrderResponse Result { get { this.RaiseExceptionIfNecessary(); return ((objPlaceOrderResponse)(this.results[0])); } }
    }

    /// <summary>
    /// If-then order modification.
    /// </summary>
    public delegate void ModifyIfThenOrderCompletedEventHandler(object sender, ModifyIfThenOrderCompletedEventArgs e);
    public class ModifyIfThenOrderCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;
        internal ModifyIfThenOrderCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public objPlaceOrderResponse Result { get { this.RaiseExceptionIfNecessary(); return ((objPlaceOrderResponse)(this.results[0])); } }
    }

    /// <summary>
    /// If-then OCO placement.
    /// </summary>
    public delegate void PlaceIfThenOCOOrderCompletedEventHandler(object sender, PlaceIfThenOCOOrderCompletedEventArgs e);
    public class PlaceIfThenOCOOrderCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;
        internal PlaceIfThenOCOOrderCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public objPlaceOrderResponse Result { get { this.RaiseExceptionIfNecessary(); return ((objPlaceOrderResponse)(this.results[0])); } }
    }

    /// <summary>
    /// If-then OCO modification.
    /// </summary>
    public delegate void ModifyIfThenOCOOrderCompletedEventHandler(object sender, ModifyIfThenOCOOrderCompletedEventArgs e);
    public class ModifyIfThenOCOOrderCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;
        internal ModifyIfThenOCOOrderCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public objPlaceOrderResponse Result { get { this.RaiseExceptionIfNecessary(); return ((objPlaceOrderResponse)(this.results[0])); } }
    }

    /// <summary>
    /// Single ASSP order placement, with an objPlaceOrderResponse result.
    /// </summary>
    public delegate void PlaceSingleASSPOrderCompletedEventHandler(object sender, PlaceSingleASSPOrderCompletedEventArgs e);
    public class PlaceSingleASSPOrderCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;
        internal PlaceSingleASSPOrderCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public objPlaceOrderResponse Result { get { this.RaiseExceptionIfNecessary(); return ((objPlaceOrderResponse)(this.results[0])); } }
    }

    /// <summary>
    /// Single ASSP order modification.
    /// </summary>
    public delegate void ModifySingleASSPOrderCompletedEventHandler(object sender, ModifySingleASSPOrderCompletedEventArgs e);
    public class ModifySingleASSPOrderCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;
        internal ModifySingleASSPOrderCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public objPlaceOrderResponse Result { get { this.RaiseExceptionIfNecessary(); return ((objPlaceOrderResponse)(this.results[0])); } }
    }

    /// <summary>
    /// OCO ASSP placement.
    /// </summary>
    public delegate void PlaceOCOASSPOrderCompletedEventHandler(object sender, PlaceOCOASSPOrderCompletedEventArgs e);
    public class PlaceOCOASSPOrderCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;
        internal PlaceOCOASSPOrderCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public objPlaceOrderResponse Result { get { this.RaiseExceptionIfNecessary(); return ((objPlaceOrderResponse)(this.results[0])); } }
    }

    /// <summary>
    /// OCO ASSP modification, the last of the order calls.
    /// </summary>
    public delegate void ModifyOCOASSPOrderCompletedEventHandler(object sender, ModifyOCOASSPOrderCompletedEventArgs e);
    public class ModifyOCOASSPOrderCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;
        internal ModifyOCOASSPOrderCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public objPlaceOrderResponse Result { get { this.RaiseExceptionIfNecessary(); return ((objPlaceOrderResponse)(this.results[0])); } }
    }

    /// <summary>
    /// Echo, with a string result.
    /// </summary>
    public delegate void EchoCompletedEventHandler(object sender, EchoCompletedEventArgs e);
    public class EchoCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;
        internal EchoCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { this.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    /// <summary>
    /// The time comes back as a string. No parsing into a DateTime happens here.
    /// </summary>
    public delegate void GetTimeCompletedEventHandler(object sender, GetTimeCompletedEventArgs e);
    public class GetTimeCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;
        internal GetTimeCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { this.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    /// <summary>
    /// Rates server authorization as a string.
    /// </summary>
    public delegate void GetRatesServerAuthCompletedEventHandler(object sender, GetRatesServerAuthCompletedEventArgs e);
    public class GetRatesServerAuthCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;
        internal GetRatesServerAuthCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { this.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    /// <summary>
    /// Sub-account authentication key as a string, passed on unchanged with nothing checked here.
    /// </summary>
    public delegate void GetSubAccountAuthenticationKeyCompletedEventHandler(object sender, GetSubAccountAuthenticationKeyCompletedEventArgs e);
    public class GetSubAccountAuthenticationKeyCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;
        internal GetSubAccountAuthenticationKeyCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public string Result { get { this.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }

    /// <summary>
    /// Comment as an objMarketText, unlike the DataSet form at the top.
    /// </summary>
    public delegate void GetCommentCompletedEventHandler(object sender, GetCommentCompletedEventArgs e);
    public class GetCommentCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;
        internal GetCommentCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public objMarketText Result { get { this.RaiseExceptionIfNecessary(); return ((objMarketText)(this.results[0])); } }
    }

    /// <summary>
    /// News as an objMarketText, unlike the DataSet form above.
    /// </summary>
    public delegate void GetNewsCompletedEventHandler(object sender, GetNewsCompletedEventArgs e);
    public class GetNewsCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;
        internal GetNewsCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public objMarketText Result { get { this.RaiseExceptionIfNecessary(); return ((objMarketText)(this.results[0])); } }
    }

    /// <summary>
    /// Account as an objAccount, unlike the string form above.
    /// </summary>
    public delegate void GetAccountObjectCompletedEventHandler(object sender, GetAccountObjectCompletedEventArgs e);
    public class GetAccountObjectCompletedEventArgs : AsyncCompletedEventArgs {
        private object[] results;
        internal GetAccountObjectCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// As in all the classes above, a failure is rethrown before the cast, here to objAccount.
        /// </summary>
        public objAccount Result { get { this.RaiseExceptionIfNecessary(); return ((objAccount)(this.results[0])); } }
    }
}
