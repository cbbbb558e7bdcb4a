namespace QUAREVIA.Trader.DataAccess.AuthServiceWebReference {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="AuthServiceSoap", Namespace="http://www.quarevia.com/Authentication")]
    public partial class AuthService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback AuthenticateCqgtOperationCompleted;
        
        private System.Threading.SendOrPostCallback AuthenticateCqgtExtOperationCompleted;
        
        private System.Threading.SendOrPostCallback ReauthenticateCqgtOperationCompleted;
        
        private System.Threading.SendOrPostCallback ReauthenticateCqgtExtOperationCompleted;
        
        private System.Threading.SendOrPostCallback LogOutOperationCompleted;
        
        private System.Threading.SendOrPostCallback ReportClientActivityOperationCompleted;
        
        private System.Threading.SendOrPostCallback BalanceClientOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetVersionOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        /// <remarks/>
        public AuthService() {
            this.Url = global::QUAREVIA.Trader.DataAccess.Properties.Settings.Default.QUAREVIA_Trader_DataAccess_AuthServiceWebReference_AuthService;
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        /// <remarks/>
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }

        /// <remarks/>
        public event AuthenticateCqgtCompletedEventHandler AuthenticateCqgtCompleted;
        
        /// <remarks/>
        public event AuthenticateCqgtExtCompletedEventHandler AuthenticateCqgtExtCompleted;
        
        /// <remarks/>
        public event ReauthenticateCqgtCompletedEventHandler ReauthenticateCqgtCompleted;
        
        /// <remarks/>
        public event ReauthenticateCqgtExtCompletedEventHandler ReauthenticateCqgtExtCompleted;
        
        /// <remarks/>
        public event LogOutCompletedEventHandler LogOutCompleted;
        
        /// <remarks/>
        public event ReportClientActivityCompletedEventHandler ReportClientActivityCompleted;
        
        /// <remarks/>
        public event BalanceClientCompletedEventHandler BalanceClientCompleted;
        
        /// <remarks/>
        public event GetVersionCompletedEventHandler GetVersionCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.quarevia.com/Authentication/AuthenticateCqgt", RequestNamespace="http://www.quarevia.com/Authentication", ResponseNamespace="http://www.quarevia.com/Authentication", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public AuthenticationResult AuthenticateCqgt(int gwTraderId, string gwTraderName, string gwLocationCode) {
            object[] results = this.Invoke("AuthenticateCqgt", new object[] {
                        gwTraderId,
                        gwTraderName,
                        gwLocationCode});
            return ((AuthenticationResult)(results[0]));
        }
        
        /// <remarks/>
        public void AuthenticateCqgtAsync(int gwTraderId, string gwTraderName, string gwLocationCode) {
            this.AuthenticateCqgtAsync(gwTraderId, gwTraderName, gwLocationCode, null);
        }
        
        /// <remarks/>
        public void AuthenticateCqgtAsync(int gwTraderId, string gwTraderName, string gwLocationCode, object userState) {
            if ((this.AuthenticateCqgtOperationCompleted == null)) {
                this.AuthenticateCqgtOperationCompleted = new System.Threading.SendOrPostCallback(this.OnAuthenticateCqgtOperationCompleted);
            }
            this.InvokeAsync("AuthenticateCqgt", new object[] {
                        gwTraderId,
                        gwTraderName,
                        gwLocationCode}, this.AuthenticateCqgtOperationCompleted, userState);
        }
        
        private void OnAuthenticateCqgtOperationCompleted(object arg) {
            if ((this.AuthenticateCqgtCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.AuthenticateCqgtCompleted(this, new AuthenticateCqgtCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.quarevia.com/Authentication/AuthenticateCqgtExt", RequestNamespace="http://www.quarevia.com/Authentication", ResponseNamespace="http://www.quarevia.com/Authentication", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public AuthenticationResult AuthenticateCqgtExt(int gwTraderId, string gwTraderName, string gwLocationCode, string clientInfo) {
            object[] results = this.Invoke("AuthenticateCqgtExt", new object[] {
                        gwTraderId,
                        gwTraderName,
                        gwLocationCode,
                        clientInfo});
            return ((AuthenticationResult)(results[0]));
        }
        
        /// <remarks/>
        public void AuthenticateCqgtExtAsync(int gwTraderId, string gwTraderName, string gwLocationCode, string clientInfo) {
            this.AuthenticateCqgtExtAsync(gwTraderId, gwTraderName, gwLocationCode, clientInfo, null);
        }
        
        /// <remarks/>
        public void AuthenticateCqgtExtAsync(int gwTraderId, string gwTraderName, string gwLocationCode, string clientInfo, object userState) {
            if ((this.AuthenticateCqgtExtOperationCompleted == null)) {
                this.AuthenticateCqgtExtOperationCompleted = new System.Threading.SendOrPostCallback(this.OnAuthenticateCqgtExtOperationCompleted);
            }
            this.InvokeAsync("AuthenticateCqgtExt", new object[] {
                        gwTraderId,
                        gwTraderName,
                        gwLocationCode,
                        clientInfo}, this.AuthenticateCqgtExtOperationCompleted, userState);
        }
        
        private void OnAuthenticateCqgtExtOperationCompleted(object arg) {
            if ((this.AuthenticateCqgtExtCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.AuthenticateCqgtExtCompleted(this, new AuthenticateCqgtExtCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.quarevia.com/Authentication/ReauthenticateCqgt", RequestNamespace="http://www.quarevia.com/Authentication", ResponseNamespace="http://www.quarevia.com/Authentication", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public AuthenticationResult ReauthenticateCqgt(int gwTraderId, string gwTraderName, string gwLocationCode, uint previousRomNumber) {
            object[] results = this.Invoke("ReauthenticateCqgt", new object[] {
                        gwTraderId,
                        gwTraderName,
                        gwLocationCode,
                        previousRomNumber});
            return ((AuthenticationResult)(results[0]));
        }
        
        /// <remarks/>
        public void ReauthenticateCqgtAsync(int gwTraderId, string gwTraderName, string gwLocationCode, uint previousRomNumber) {
            this.ReauthenticateCqgtAsync(gwTraderId, gwTraderName, gwLocationCode, previousRomNumber, null);
        }
        
        /// <remarks/>
        public void ReauthenticateCqgtAsync(int gwTraderId, string gwTraderName, string gwLocationCode, uint previousRomNumber, object userState) {
            if ((this.ReauthenticateCqgtOperationCompleted == null)) {
                this.ReauthenticateCqgtOperationCompleted = new System.Threading.SendOrPostCallback(this.OnReauthenticateCqgtOperationCompleted);
            }
            this.InvokeAsync("ReauthenticateCqgt", new object[] {
                        gwTraderId,
                        gwTraderName,
                        gwLocationCode,
                        previousRomNumber}, this.ReauthenticateCqgtOperationCompleted, userState);
        }
        
        private void OnReauthenticateCqgtOperationCompleted(object arg) {
            if ((this.ReauthenticateCqgtCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ReauthenticateCqgtCompleted(this, new ReauthenticateCqgtCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.quarevia.com/Authentication/ReauthenticateCqgtExt", RequestNamespace="http://www.quarevia.com/Authentication", ResponseNamespace="http://www.quarevia.com/Authentication", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public AuthenticationResult ReauthenticateCqgtExt(int gwTraderId, string gwTraderName, string gwLocationCode, string clientInfo, uint previousRomNumber) {
            object[] results = this.Invoke("ReauthenticateCqgtExt", new object[] {
                        gwTraderId,
                        gwTraderName,
                        gwLocationCode,
                        clientInfo,
                        previousRomNumber});
            return ((AuthenticationResult)(results[0]));
        }
        
        /// <remarks/>
        public void ReauthenticateCqgtExtAsync(int gwTraderId, string gwTraderName, string gwLocationCode, string clientInfo, uint previousRomNumber) {
            this.ReauthenticateCqgtExtAsync(gwTraderId, gwTraderName, gwLocationCode, clientInfo, previousRomNumber, null);
        }
        
        /// <remarks/>
        public void ReauthenticateCqgtExtAsync(int gwTraderId, string gwTraderName, string gwLocationCode, string clientInfo, uint previousRomNumber, object userState) {
            if ((this.ReauthenticateCqgtExtOperationCompleted == null)) {
                this.ReauthenticateCqgtExtOperationCompleted = new System.Threading.SendOrPostCallback(this.OnReauthenticateCqgtExtOperationCompleted);
            }
            this.InvokeAsync("ReauthenticateCqgtExt", new object[] {
                        gwTraderId,
                        gwTraderName,
                        gwLocationCode,
                        clientInfo,
                        previousRomNumber}, this.ReauthenticateCqgtExtOperationCompleted, userState);
        }
        
        private void OnReauthenticateCqgtExtOperationCompleted(object arg) {
            if ((this.ReauthenticateCqgtExtCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ReauthenticateCqgtExtCompleted(this, new ReauthenticateCqgtExtCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.quarevia.com/Authentication/LogOut", RequestNamespace="http://www.quarevia.com/Authentication", ResponseNamespace="http://www.quarevia.com/Authentication", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public RequestStatus LogOut(SecurityToken token) {
            object[] results = this.Invoke("LogOut", new object[] {
                        token});
            return ((RequestStatus)(results[0]));
        }
        
        /// <remarks/>
        public void LogOutAsync(SecurityToken token) {
            this.LogOutAsync(token, null);
        }
        
        /// <remarks/>
        public void LogOutAsync(SecurityToken token, object userState) {
            if ((this.LogOutOperationCompleted == null)) {
                this.LogOutOperationCompleted = new System.Threading.SendOrPostCallback(this.OnLogOutOperationCompleted);
            }
            this.InvokeAsync("LogOut", new object[] {
                        token}, this.LogOutOperationCompleted, userState);
        }
        
        private void OnLogOutOperationCompleted(object arg) {
            if ((this.LogOutCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.LogOutCompleted(this, new LogOutCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.quarevia.com/Authentication/ReportClientActivity", RequestNamespace="http://www.quarevia.com/Authentication", ResponseNamespace="http://www.quarevia.com/Authentication", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public RequestStatus ReportClientActivity(SecurityToken token) {
            object[] results = this.Invoke("ReportClientActivity", new object[] {
                        token});
            return ((RequestStatus)(results[0]));
        }
        
        /// <remarks/>
        public void ReportClientActivityAsync(SecurityToken token) {
            this.ReportClientActivityAsync(token, null);
        }
        
        /// <remarks/>
        public void ReportClientActivityAsync(SecurityToken token, object userState) {
            if ((this.ReportClientActivityOperationCompleted == null)) {
                this.ReportClientActivityOperationCompleted = new System.Threading.SendOrPostCallback(this.OnReportClientActivityOperationCompleted);
            }
            this.InvokeAsync("ReportClientActivity", new object[] {
                        token}, this.ReportClientActivityOperationCompleted, userState);
        }
        
        private void OnReportClientActivityOperationCompleted(object arg) {
            if ((this.ReportClientActivityCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ReportClientActivityCompleted(this, new ReportClientActivityCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.quarevia.com/Authentication/BalanceClient", RequestNamespace="http://www.quarevia.com/Authentication", ResponseNamespace="http://www.quarevia.com/Authentication", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public BalancingResult BalanceClient(SecurityToken token, ServiceTypes type, bool anotherLocation) {
            object[] results = this.Invoke("BalanceClient", new object[] {
                        token,
                        type,
                        anotherLocation});
            return ((BalancingResult)(results[0]));
        }
        
        /// <remarks/>
        public void BalanceClientAsync(SecurityToken token, ServiceTypes type, bool anotherLocation) {
            this.BalanceClientAsync(token, type, anotherLocation, null);
        }
        
        /// <remarks/>
        public void BalanceClientAsync(SecurityToken token, ServiceTypes type, bool anotherLocation, object userState) {
            if ((this.BalanceClientOperationCompleted == null)) {
                this.BalanceClientOperationCompleted = new System.Threading.SendOrPostCallback(this.OnBalanceClientOperationCompleted);
            }
            this.InvokeAsync("BalanceClient", new object[] {
                        token,
                        type,
                        anotherLocation}, this.BalanceClientOperationCompleted, userState);
        }
        
        private void OnBalanceClientOperationCompleted(object arg) {
            if ((this.BalanceClientCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.BalanceClientCompleted(this, new BalanceClientCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.quarevia.com/Authentication/GetVersion", RequestNamespace="http://www.quarevia.com/Authentication", ResponseNamespace="http://www.quarevia.com/Authentication", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetVersion() {
            object[] results = this.Invoke("GetVersion", new object[0]);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GetVersionAsync() {
            this.GetVersionAsync(null);
        }
        
        /// <remarks/>
        public void GetVersionAsync(object userState) {
            if ((this.GetVersionOperationCompleted == null)) {
                this.GetVersionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetVersionOperationCompleted);
            }
            this.InvokeAsync("GetVersion", new object[0], this.GetVersionOperationCompleted, userState);
        }
        
        private void OnGetVersionOperationCompleted(object arg) {
            if ((this.GetVersionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetVersionCompleted(this, new GetVersionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5420")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.quarevia.com/Authentication")]
    public partial class AuthenticationResult {
        
        private SecurityToken tokenField;
        
        private RequestStatus requestStatusField;
        
        /// <remarks/>
        public SecurityToken Token {
            get {
                return this.tokenField;
            }
            set {
                this.tokenField = value;
            }
        }
        
        /// <remarks/>
        public RequestStatus RequestStatus {
            get {
                return this.requestStatusField;
            }
            set {
                this.requestStatusField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5420")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.quarevia.com/Authentication")]
    public partial class SecurityToken {
        
        private byte[] sessionInfoField;
        
        private uint clientRomNumberField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] SessionInfo {
            get {
                return this.sessionInfoField;
            }
            set {
                this.sessionInfoField = value;
            }
        }
        
        /// <remarks/>
        public uint ClientRomNumber {
            get {
                return this.clientRomNumberField;
            }
            set {
                this.clientRomNumberField = value;
            }
        }
    }
}
