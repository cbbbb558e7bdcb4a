/*
 * Types for the SmartClient web service proxy. Three DataSet classes carry order tables sent or
 * returned by the service. Each CompletedEventArgs class carries the outcome of one asynchronous
 * call: the constructor keeps the raw result array, and Result first calls
 * RaiseExceptionIfNecessary, which throws when the call failed or was cancelled, then casts
 * element 0 to that operation's return type. Read Error or Cancelled first to avoid the exception.
 */
using System;
using System.ComponentModel;

namespace QUAREVIA.Trader.DataAccess.SCWebService
{
    /// <summary>Orders of an error report sent to the SmartClient web service.</summary>
    [Serializable]
    [DesignerCategory("code")]
    public partial class ErrorReportDS : System.Data.DataSet
    {
    }

    /// <summary>Orders parsed by the SmartClient web service.</summary>
    [Serializable]
    [DesignerCategory("code")]
    public partial class ParsedOrdersDS : System.Data.DataSet
    {
    }

    /// <summary>Orders parsed by the SmartClient web service, with their extended fields.</summary>
    [Serializable]
    [DesignerCategory("code")]
    public partial class ParsedOrdersExtDS : System.Data.DataSet
    {
    }

    /// <remarks/>
    public partial class CheckForUpdateCompletedEventArgs : AsyncCompletedEventArgs
    {
        /// <summary>
        /// Raw return values of the call; only element 0 is ever read.
        /// </summary>
        private readonly object[] results;

        /// <summary>
        /// Internal, so only this assembly builds these arguments from a finished call.
        /// </summary>
        internal CheckForUpdateCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        /// <remarks/>
        public CheckForUpdateResult Result
        {
            get
            {
                // Throws a TargetInvocationException wrapping Error when the call failed, or
                // InvalidOperationException when it was cancelled, before any result is read.
                this.RaiseExceptionIfNecessary();
                // The cast throws InvalidCastException if element 0 holds another type; a null
                // element yields a null result.
                return ((CheckForUpdateResult)(this.results[0]));
            }
        }
    }

    /// <remarks/>
    public partial class GetTraderLoginInformationCompletedEventArgs : AsyncCompletedEventArgs
    {
        /// <summary>
        /// Keeps the login information returned by the call.
        /// </summary>
        private readonly object[] results;

        internal GetTraderLoginInformationCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        /// <remarks/>
        public TraderLoginInfo Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                // Returns a TraderLoginInfo only after the failure and cancellation checks pass.
                return ((TraderLoginInfo)(this.results[0]));
            }
        }
    }

    /// <remarks/>
    public partial class SetTraderAcceptanceCompletedEventArgs : AsyncCompletedEventArgs
    {
        /// <summary>
        /// Keeps the service's reply to the acceptance call.
        /// </summary>
        private readonly object[] results;

        internal SetTraderAcceptanceCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        /// <remarks/>
        public SmartClientWebServiceError Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                // A SmartClientWebServiceError comes back even when the transport succeeded, so
                // the caller checks its contents as well as Error.
                return ((SmartClientWebServiceError)(this.results[0]));
            }
        }
    }

    /// <remarks/>
    public partial class SetTraderAcceptance_4_1CompletedEventArgs : AsyncCompletedEventArgs
    {
        /// <summary>
        /// Same outcome as SetTraderAcceptanceCompletedEventArgs, for the _4_1 variant of the call.
        /// </summary>
        private readonly object[] results;

        internal SetTraderAcceptance_4_1CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        /// <remarks/>
        public SmartClientWebServiceError Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return ((SmartClientWebServiceError)(this.results[0]));
            }
        }
    }

    /// <remarks/>
    public partial class ParseOrdersCompletedEventArgs : AsyncCompletedEventArgs
    {
        /// <summary>
        /// Keeps the parsed orders returned by the call.
        /// </summary>
        private readonly object[] results;

        internal ParseOrdersCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        /// <remarks/>
        public ParsedOrdersDS Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                // The returned DataSet is the object the call produced, not a copy made here.
                return ((ParsedOrdersDS)(this.results[0]));
            }
        }
    }

    /// <remarks/>
    public partial class ParseOrders_4_1CompletedEventArgs : AsyncCompletedEventArgs
    {
        /// <summary>
        /// Same ParsedOrdersDS outcome, for the _4_1 variant of the call.
        /// </summary>
        private readonly object[] results;

        internal ParseOrders_4_1CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        /// <remarks/>
        public ParsedOrdersDS Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return ((ParsedOrdersDS)(this.results[0]));
            }
        }
    }

    /// <remarks/>
    public partial class ParseOrdersExtCompletedEventArgs : AsyncCompletedEventArgs
    {
        /// <summary>
        /// Keeps the extended parsed orders returned by the call.
        /// </summary>
        private readonly object[] results;

        internal ParseOrdersExtCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        /// <remarks/>
        public ParsedOrdersExtDS Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                // Returns the ParsedOrdersExtDS type, not ParsedOrdersDS, matching the extended
                // call.
                return ((ParsedOrdersExtDS)(this.results[0]));
            }
        }
    }

    /// <remarks/>
    public partial class ParseOrdersExt_4_1CompletedEventArgs : AsyncCompletedEventArgs
    {
        /// <summary>
        /// Same extended outcome, for the _4_1 variant of the call.
        /// </summary>
        private readonly object[] results;

        internal ParseOrdersExt_4_1CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        /// <remarks/>
        public ParsedOrdersExtDS Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return ((ParsedOrdersExtDS)(this.results[0]));
            }
        }
    }

    /// <remarks/>
    public partial class GetFeatureEnablementsCompletedEventArgs : AsyncCompletedEventArgs
    {
        /// <summary>
        /// Keeps the feature enablement result of the call.
        /// </summary>
        private readonly object[] results;

        internal GetFeatureEnablementsCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        /// <remarks/>
        public GetFeatureEnablementsResult Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                // Reading Result on a failed call throws instead of returning an empty result.
                return ((GetFeatureEnablementsResult)(this.results[0]));
            }
        }
    }

    /// <remarks/>
    public partial class GetFeatureEnablements_4_1CompletedEventArgs : AsyncCompletedEventArgs
    {
        /// <summary>
        /// Same GetFeatureEnablementsResult outcome, for the _4_1 variant of the call.
        /// </summary>
        private readonly object[] results;

        internal GetFeatureEnablements_4_1CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        /// <remarks/>
        public GetFeatureEnablementsResult Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return ((GetFeatureEnablementsResult)(this.results[0]));
            }
        }
    }

    /// <remarks/>
    public partial class RequestDemoLoginCompletedEventArgs : AsyncCompletedEventArgs
    {
        /// <summary>
        /// Keeps the service's reply to the demo login request.
        /// </summary>
        private readonly object[] results;

        internal RequestDemoLoginCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        /// <remarks/>
        public SmartClientWebServiceError Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                // As with the acceptance calls, the reply is a SmartClientWebServiceError object
                // that the caller inspects.
                return ((SmartClientWebServiceError)(this.results[0]));
            }
        }
    }

    /// <remarks/>
    public partial class RequestDemoLogin_4_1CompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;

        /// <summary>
        /// Same outcome as RequestDemoLoginCompletedEventArgs, for the _4_1 variant of the call.
        /// </summary>
        internal RequestDemoLogin_4_1CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        /// <remarks/>
        public SmartClientWebServiceError Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return ((SmartClientWebServiceError)(this.results[0]));
            }
        }
    }
}
