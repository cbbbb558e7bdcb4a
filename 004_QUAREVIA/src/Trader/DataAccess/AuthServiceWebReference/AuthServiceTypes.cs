/*
 * Declares the XML-serializable data types and the asynchronous completion arguments used by the
 * client of the authentication web service. The enums and classes carry XmlType attributes, so
 * XmlSerializer places them in the service's namespace and writes enum values by name. Each
 * completion class keeps the raw results array it is built with. Its Result property first throws
 * if the call failed or was cancelled, and only then casts the first element to the operation's
 * result type.
 */
using System;
using System.ComponentModel;

namespace QUAREVIA.Trader.DataAccess.AuthServiceWebReference
{
    /// <remarks/>
    [Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.quarevia.com/Authentication")]
    public enum RequestStatus
    {
        /// <summary>
        /// With no explicit values, the members are numbered from 0 in this order; XML carries the
        /// names, but code that casts to int sees these numbers.
        /// </summary>
        Success,
        ValidationSucceded,
        NotAuthenticated,
        AlreadyLoggedIn,
        NoAvailableRomNumbers,
        NoAvailableDataServers,
        NoAvailableMetadataServers,
        InternalSystemError
    }

    /// <remarks/>
    [Flags]
    [Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.quarevia.com/Authentication")]
    public enum ServiceTypes
    {
        /// <summary>
        /// Flags values are separate bits, so they can be combined: DataServer | MetadataServer is
        /// 3, and XmlSerializer writes that combination as both names separated by a space.
        /// </summary>
        DataServer = 1,
        MetadataServer = 2
    }

    /// <remarks/>
    [Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.quarevia.com/Authentication")]
    public partial class ServerInfo
    {
        /// <remarks/>
        public ServiceTypes ServiceType { get; set; }

        /// <remarks/>
        public string ExternalAddress { get; set; }
    }

    /// <remarks/>
    [Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.quarevia.com/Authentication")]
    public partial class BalancingResult
    {
        /// <remarks/>
        public ServerInfo[] Servers { get; set; }

        /// <remarks/>
        public RequestStatus RequestStatus { get; set; }
    }

    /// <remarks/>
    public partial class AuthenticateCqgtCompletedEventArgs : AsyncCompletedEventArgs
    {
        /// <summary>
        /// Holds the results array as it was passed in; Result reads only element 0.
        /// </summary>
        private readonly object[] results;

        /// <summary>
        /// Internal, so only this assembly creates these arguments; the exception and cancelled
        /// values feed the base-class checks that Result runs.
        /// </summary>
        internal AuthenticateCqgtCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        /// <remarks/>
        public AuthenticationResult Result
        {
            get
            {
                // Before touching the results, RaiseExceptionIfNecessary wraps a set Error in a
                // TargetInvocationException, or throws InvalidOperationException when the call was
                // cancelled. A handler should therefore check Error and Cancelled before reading
                // Result; otherwise element 0 is cast to AuthenticationResult.
                this.RaiseExceptionIfNecessary();
                return ((AuthenticationResult)(this.results[0]));
            }
        }
    }

    /// <remarks/>
    public partial class AuthenticateCqgtExtCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;

        /// <summary>
        /// Has the same shape as AuthenticateCqgtCompletedEventArgs and differs only in name, so
        /// handlers of the two operations tell them apart by type.
        /// </summary>
        internal AuthenticateCqgtExtCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        /// <remarks/>
        public AuthenticationResult Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return ((AuthenticationResult)(this.results[0]));
            }
        }
    }

    /// <remarks/>
    public partial class ReauthenticateCqgtCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;

        internal ReauthenticateCqgtCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        /// <remarks/>
        public AuthenticationResult Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return ((AuthenticationResult)(this.results[0]));
            }
        }
    }

    /// <remarks/>
    public partial class ReauthenticateCqgtExtCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;

        internal ReauthenticateCqgtExtCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        /// <remarks/>
        public AuthenticationResult Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return ((AuthenticationResult)(this.results[0]));
            }
        }
    }

    /// <remarks/>
    public partial class LogOutCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;

        internal LogOutCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        /// <remarks/>
        public RequestStatus Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                // RequestStatus is an enum, so element 0 is unboxed; a null or differently typed
                // element throws instead of giving a default value.
                return ((RequestStatus)(this.results[0]));
            }
        }
    }

    /// <remarks/>
    public partial class ReportClientActivityCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;

        internal ReportClientActivityCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        /// <remarks/>
        public RequestStatus Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return ((RequestStatus)(this.results[0]));
            }
        }
    }

    /// <remarks/>
    public partial class BalanceClientCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;

        internal BalanceClientCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        /// <remarks/>
        public BalancingResult Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                // Returns the BalancingResult object itself, so the caller reads both the status
                // and the Servers array from it; Servers is null when the XML carried no servers
                // element.
                return ((BalancingResult)(this.results[0]));
            }
        }
    }

    /// <remarks/>
    public partial class GetVersionCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;

        internal GetVersionCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        /// <remarks/>
        public string Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                // A null element 0 gives a null string, because casting null to string does not
                // throw.
                return ((string)(this.results[0]));
            }
        }
    }
}
