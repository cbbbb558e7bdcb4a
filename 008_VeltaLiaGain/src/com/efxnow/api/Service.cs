namespace VeltaLia.Gain.com.efxnow.api {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ServiceSoap", Namespace="https://api.efxnow.com/webservices2.3")]
    public partial class Service : System.Web.Services.Protocols.SoapHttpClientProtocol {

        private System.Threading.SendOrPostCallback GetCommentDataSetOperationCompleted;

        private System.Threading.SendOrPostCallback GetDealBlotterDataSetOperationCompleted;

        private System.Threading.SendOrPostCallback GetDealBlotterDataSetWithFilterOperationCompleted;

        private System.Threading.SendOrPostCallback GetDelayedRatesDataSetOperationCompleted;

        private System.Threading.SendOrPostCallback GetMarginBlotterDataSetOperationCompleted;

        private System.Threading.SendOrPostCallback GetNewsDataSetOperationCompleted;

        private System.Threading.SendOrPostCallback GetOrderBlotterDataSetOperationCompleted;

        private System.Threading.SendOrPostCallback GetPositionBlotterDataSetOperationCompleted;

        private System.Threading.SendOrPostCallback GetRatesDataSetOperationCompleted;

        private System.Threading.SendOrPostCallback GetHistoricRatesDataSetOperationCompleted;

        private System.Threading.SendOrPostCallback GetSymbolBlotterDataSetOperationCompleted;

        private System.Threading.SendOrPostCallback GetTickerOperationCompleted;

        private System.Threading.SendOrPostCallback GetEconomicCalendarOperationCompleted;

        private System.Threading.SendOrPostCallback GetAccountOperationCompleted;

        private System.Threading.SendOrPostCallback GetAccountServicesOperationCompleted;

        private System.Threading.SendOrPostCallback GetDealBlotterOperationCompleted;

        private System.Threading.SendOrPostCallback GetDealBlotterWithFilterOperationCompleted;

        private System.Threading.SendOrPostCallback GetMarginBlotterOperationCompleted;

        private System.Threading.SendOrPostCallback GetOrderBlotterOperationCompleted;

        private System.Threading.SendOrPostCallback GetPositionBlotterOperationCompleted;

        private System.Threading.SendOrPostCallback GetSymbolBlotterOperationCompleted;

        private System.Threading.SendOrPostCallback PlaceSingleOrderOperationCompleted;

        private System.Threading.SendOrPostCallback ModifySingleOrderOperationCompleted;

        private System.Threading.SendOrPostCallback PlaceOCOOrderOperationCompleted;

        private System.Threading.SendOrPostCallback ModifyOCOOrderOperationCompleted;

        private System.Threading.SendOrPostCallback CancelOrderOperationCompleted;

        private System.Threading.SendOrPostCallback DealRequestOperationCompleted;

        private System.Threading.SendOrPostCallback DealRequestByDealIdOperationCompleted;

        private System.Threading.SendOrPostCallback DealRequestAtBestOperationCompleted;

        private System.Threading.SendOrPostCallback CancelOrderByOrderIDOperationCompleted;

        private System.Threading.SendOrPostCallback PlaceIfThenOrderOperationCompleted;

        private System.Threading.SendOrPostCallback ModifyIfThenOrderOperationCompleted;

        private System.Threading.SendOrPostCallback PlaceIfThenOCOOrderOperationCompleted;

        private System.Threading.SendOrPostCallback ModifyIfThenOCOOrderOperationCompleted;

        private System.Threading.SendOrPostCallback PlaceSingleASSPOrderOperationCompleted;

        private System.Threading.SendOrPostCallback ModifySingleASSPOrderOperationCompleted;

        private System.Threading.SendOrPostCallback PlaceOCOASSPOrderOperationCompleted;

        private System.Threading.SendOrPostCallback ModifyOCOASSPOrderOperationCompleted;

        private System.Threading.SendOrPostCallback EchoOperationCompleted;

        private System.Threading.SendOrPostCallback GetTimeOperationCompleted;

        private System.Threading.SendOrPostCallback GetRatesServerAuthOperationCompleted;

        private System.Threading.SendOrPostCallback GetSubAccountAuthenticationKeyOperationCompleted;

        private System.Threading.SendOrPostCallback GetCommentOperationCompleted;

        private System.Threading.SendOrPostCallback GetNewsOperationCompleted;

        private System.Threading.SendOrPostCallback GetAccountObjectOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        /// <remarks/>
        public Service() {
        }
        
        /// <remarks/>
        public new string Url {
            get {
                return base.Url;
            }
            set {
                base.Url = value;
            }
        }
        
        /// <remarks/>
        public new bool UseDefaultCredentials {
            get {
                return false;
            }
            set {
            }
        }
        
        /// <remarks/>
        public event GetCommentDataSetCompletedEventHandler GetCommentDataSetCompleted;
        
        /// <remarks/>
        public event GetDealBlotterDataSetCompletedEventHandler GetDealBlotterDataSetCompleted;
        
        /// <remarks/>
        public event GetDealBlotterDataSetWithFilterCompletedEventHandler GetDealBlotterDataSetWithFilterCompleted;
        
        /// <remarks/>
        public event GetDelayedRatesDataSetCompletedEventHandler GetDelayedRatesDataSetCompleted;
        
        /// <remarks/>
        public event GetMarginBlotterDataSetCompletedEventHandler GetMarginBlotterDataSetCompleted;
        
        /// <remarks/>
        public event GetNewsDataSetCompletedEventHandler GetNewsDataSetCompleted;
        
        /// <remarks/>
        public event GetOrderBlotterDataSetCompletedEventHandler GetOrderBlotterDataSetCompleted;
        
        /// <remarks/>
        public event GetPositionBlotterDataSetCompletedEventHandler GetPositionBlotterDataSetCompleted;
        
        /// <remarks/>
        public event GetRatesDataSetCompletedEventHandler GetRatesDataSetCompleted;
        
        /// <remarks/>
        public event GetHistoricRatesDataSetCompletedEventHandler GetHistoricRatesDataSetCompleted;
        
        /// <remarks/>
        public event GetSymbolBlotterDataSetCompletedEventHandler GetSymbolBlotterDataSetCompleted;
        
        /// <remarks/>
        public event GetTickerCompletedEventHandler GetTickerCompleted;
        
        /// <remarks/>
        public event GetEconomicCalendarCompletedEventHandler GetEconomicCalendarCompleted;
        
        /// <remarks/>
        public event GetAccountCompletedEventHandler GetAccountCompleted;
        
        /// <remarks/>
        public event GetAccountServicesCompletedEventHandler GetAccountServicesCompleted;
        
        /// <remarks/>
        public event GetDealBlotterCompletedEventHandler GetDealBlotterCompleted;
        
        /// <remarks/>
        public event GetDealBlotterWithFilterCompletedEventHandler GetDealBlotterWithFilterCompleted;
        
        /// <remarks/>
        public event GetMarginBlotterCompletedEventHandler GetMarginBlotterCompleted;
        
        /// <remarks/>
        public event GetOrderBlotterCompletedEventHandler GetOrderBlotterCompleted;
        
        /// <remarks/>
        public event GetPositionBlotterCompletedEventHandler GetPositionBlotterCompleted;
        
        /// <remarks/>
        public event GetSymbolBlotterCompletedEventHandler GetSymbolBlotterCompleted;
        
        /// <remarks/>
        public event PlaceSingleOrderCompletedEventHandler PlaceSingleOrderCompleted;
        
        /// <remarks/>
        public event ModifySingleOrderCompletedEventHandler ModifySingleOrderCompleted;
        
        /// <remarks/>
        public event PlaceOCOOrderCompletedEventHandler PlaceOCOOrderCompleted;
        
        /// <remarks/>
        public event ModifyOCOOrderCompletedEventHandler ModifyOCOOrderCompleted;
        
        /// <remarks/>
        public event CancelOrderCompletedEventHandler CancelOrderCompleted;
        
        /// <remarks/>
        public event DealRequestCompletedEventHandler DealRequestCompleted;
        
        /// <remarks/>
        public event DealRequestByDealIdCompletedEventHandler DealRequestByDealIdCompleted;
        
        /// <remarks/>
        public event DealRequestAtBestCompletedEventHandler DealRequestAtBestCompleted;
        
        /// <remarks/>
        public event CancelOrderByOrderIDCompletedEventHandler CancelOrderByOrderIDCompleted;
        
        /// <remarks/>
        public event PlaceIfThenOrderCompletedEventHandler PlaceIfThenOrderCompleted;
        
        /// <remarks/>
        public event ModifyIfThenOrderCompletedEventHandler ModifyIfThenOrderCompleted;
        
        /// <remarks/>
        public event PlaceIfThenOCOOrderCompletedEventHandler PlaceIfThenOCOOrderCompleted;
        
        /// <remarks/>
        public event ModifyIfThenOCOOrderCompletedEventHandler ModifyIfThenOCOOrderCompleted;
        
        /// <remarks/>
        public event PlaceSingleASSPOrderCompletedEventHandler PlaceSingleASSPOrderCompleted;
        
        /// <remarks/>
        public event ModifySingleASSPOrderCompletedEventHandler ModifySingleASSPOrderCompleted;
        
        /// <remarks/>
        public event PlaceOCOASSPOrderCompletedEventHandler PlaceOCOASSPOrderCompleted;
        
        /// <remarks/>
        public event ModifyOCOASSPOrderCompletedEventHandler ModifyOCOASSPOrderCompleted;
        
        /// <remarks/>
        public event EchoCompletedEventHandler EchoCompleted;
        
        /// <remarks/>
        public event GetTimeCompletedEventHandler GetTimeCompleted;
        
        /// <remarks/>
        public event GetRatesServerAuthCompletedEventHandler GetRatesServerAuthCompleted;
        
        /// <remarks/>
        public event GetSubAccountAuthenticationKeyCompletedEventHandler GetSubAccountAuthenticationKeyCompleted;
        
        /// <remarks/>
        public event GetCommentCompletedEventHandler GetCommentCompleted;
        
        /// <remarks/>
        public event GetNewsCompletedEventHandler GetNewsCompleted;
        
        /// <remarks/>
        public event GetAccountObjectCompletedEventHandler GetAccountObjectCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://api.efxnow.com/webservices2.3/GetCommentDataSet", RequestNamespace="https://api.efxnow.com/webservices2.3", ResponseNamespace="https://api.efxnow.com/webservices2.3", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet GetCommentDataSet() {
            return null;
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetCommentDataSet(System.AsyncCallback callback, object asyncState) {
            return null;
        }
        
        /// <remarks/>
        public System.Data.DataSet EndGetCommentDataSet(System.IAsyncResult asyncResult) {
            return null;
        }
        
        /// <remarks/>
        public void GetCommentDataSetAsync() {
        }
        
        /// <remarks/>
        public void GetCommentDataSetAsync(object userState) {
        }

        private void OnGetCommentDataSetOperationCompleted(object arg) {
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://api.efxnow.com/webservices2.3/GetDealBlotterDataSet", RequestNamespace="https://api.efxnow.com/webservices2.3", ResponseNamespace="https://api.efxnow.com/webservices2.3", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet GetDealBlotterDataSet(string UserID, string PWD) {
            return null;
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetDealBlotterDataSet(string UserID, string PWD, System.AsyncCallback callback, object asyncState) {
            return null;
        }
        
        /// <remarks/>
        public System.Data.DataSet EndGetDealBlotterDataSet(System.IAsyncResult asyncResult) {
            return null;
        }
        
        /// <remarks/>
        public void GetDealBlotterDataSetAsync(string UserID, string PWD) {
        }
        
        /// <remarks/>
        public void GetDealBlotterDataSetAsync(string UserID, string PWD, object userState) {
        }

        private void OnGetDealBlotterDataSetOperationCompleted(object arg) {
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://api.efxnow.com/webservices2.3/GetDealBlotterDataSetWithFilter", RequestNamespace="https://api.efxnow.com/webservices2.3", ResponseNamespace="https://api.efxnow.com/webservices2.3", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet GetDealBlotterDataSetWithFilter(string UserID, string PWD, string Status) {
            return null;
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetDealBlotterDataSetWithFilter(string UserID, string PWD, string Status, System.AsyncCallback callback, object asyncState) {
            return null;
        }
        
        /// <remarks/>
        public System.Data.DataSet EndGetDealBlotterDataSetWithFilter(System.IAsyncResult asyncResult) {
            return null;
        }
        
        /// <remarks/>
        public void GetDealBlotterDataSetWithFilterAsync(string UserID, string PWD, string Status) {
        }
        
        /// <remarks/>
        public void GetDealBlotterDataSetWithFilterAsync(string UserID, string PWD, string Status, object userState) {
        }

        private void OnGetDealBlotterDataSetWithFilterOperationCompleted(object arg) {
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://api.efxnow.com/webservices2.3/GetDelayedRatesDataSet", RequestNamespace="https://api.efxnow.com/webservices2.3", ResponseNamespace="https://api.efxnow.com/webservices2.3", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet GetDelayedRatesDataSet() {
            return null;
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetDelayedRatesDataSet(System.AsyncCallback callback, object asyncState) {
            return null;
        }
        
        /// <remarks/>
        public System.Data.DataSet EndGetDelayedRatesDataSet(System.IAsyncResult asyncResult) {
            return null;
        }
        
        /// <remarks/>
        public void GetDelayedRatesDataSetAsync() {
        }
        
        /// <remarks/>
        public void GetDelayedRatesDataSetAsync(object userState) {
        }

        private void OnGetDelayedRatesDataSetOperationCompleted(object arg) {
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://api.efxnow.com/webservices2.3/GetMarginBlotterDataSet", RequestNamespace="https://api.efxnow.com/webservices2.3", ResponseNamespace="https://api.efxnow.com/webservices2.3", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet GetMarginBlotterDataSet(string UserID, string PWD) {
            return null;
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetMarginBlotterDataSet(string UserID, string PWD, System.AsyncCallback callback, object asyncState) {
            return null;
        }
        
        /// <remarks/>
        public System.Data.DataSet EndGetMarginBlotterDataSet(System.IAsyncResult asyncResult) {
            return null;
        }
        
        /// <remarks/>
        public void GetMarginBlotterDataSetAsync(string UserID, string PWD) {
        }
        
        /// <remarks/>
        public void GetMarginBlotterDataSetAsync(string UserID, string PWD, object userState) {
        }

        private void OnGetMarginBlotterDataSetOperationCompleted(object arg) {
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://api.efxnow.com/webservices2.3/GetNewsDataSet", RequestNamespace="https://api.efxnow.com/webservices2.3", ResponseNamespace="https://api.efxnow.com/webservices2.3", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet GetNewsDataSet() {
            return null;
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetNewsDataSet(System.AsyncCallback callback, object asyncState) {
            return null;
        }
        
        /// <remarks/>
        public System.Data.DataSet EndGetNewsDataSet(System.IAsyncResult asyncResult) {
            return null;
        }
        
        /// <remarks/>
        public void GetNewsDataSetAsync() {
        }
        
        /// <remarks/>
        public void GetNewsDataSetAsync(object userState) {
        }

        private void OnGetNewsDataSetOperationCompleted(object arg) {
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://api.efxnow.com/webservices2.3/GetOrderBlotterDataSet", RequestNamespace="https://api.efxnow.com/webservices2.3", ResponseNamespace="https://api.efxnow.com/webservices2.3", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet GetOrderBlotterDataSet(string UserID, string PWD) {
            return null;
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetOrderBlotterDataSet(string UserID, string PWD, System.AsyncCallback callback, object asyncState) {
            return null;
        }
        
        /// <remarks/>
        public System.Data.DataSet EndGetOrderBlotterDataSet(System.IAsyncResult asyncResult) {
            return null;
        }
        
        /// <remarks/>
        public void GetOrderBlotterDataSetAsync(string UserID, string PWD) {
        }
        
        /// <remarks/>
        public void GetOrderBlotterDataSetAsync(string UserID, string PWD, object userState) {
        }

        private void OnGetOrderBlotterDataSetOperationCompleted(object arg) {
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://api.efxnow.com/webservices2.3/GetPositionBlotterDataSet", RequestNamespace="https://api.efxnow.com/webservices2.3", ResponseNamespace="https://api.efxnow.com/webservices2.3", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet GetPositionBlotterDataSet(string UserID, string PWD) {
            return null;
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetPositionBlotterDataSet(string UserID, string PWD, System.AsyncCallback callback, object asyncState) {
            return null;
        }
        
        /// <remarks/>
        public System.Data.DataSet EndGetPositionBlotterDataSet(System.IAsyncResult asyncResult) {
            return null;
        }
        
        /// <remarks/>
        public void GetPositionBlotterDataSetAsync(string UserID, string PWD) {
        }
        
        /// <remarks/>
        public void GetPositionBlotterDataSetAsync(string UserID, string PWD, object userState) {
        }

        private void OnGetPositionBlotterDataSetOperationCompleted(object arg) {
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://api.efxnow.com/webservices2.3/GetRatesDataSet", RequestNamespace="https://api.efxnow.com/webservices2.3", ResponseNamespace="https://api.efxnow.com/webservices2.3", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet GetRatesDataSet(string Key) {
            return null;
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetRatesDataSet(string Key, System.AsyncCallback callback, object asyncState) {
            return null;
        }
        
        /// <remarks/>
        public System.Data.DataSet EndGetRatesDataSet(System.IAsyncResult asyncResult) {
            return null;
        }
        
        /// <remarks/>
        public void GetRatesDataSetAsync(string Key) {
        }
        
        /// <remarks/>
        public void GetRatesDataSetAsync(string Key, object userState) {
        }

        private void OnGetRatesDataSetOperationCompleted(object arg) {
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://api.efxnow.com/webservices2.3/GetHistoricRatesDataSet", RequestNamespace="https://api.efxnow.com/webservices2.3", ResponseNamespace="https://api.efxnow.com/webservices2.3", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet GetHistoricRatesDataSet(string Key, string Quote, string StartDateTime, string EndDateTime) {
            return null;
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetHistoricRatesDataSet(string Key, string Quote, string StartDateTime, string EndDateTime, System.AsyncCallback callback, object asyncState) {
            return null;
        }
        
        /// <remarks/>
        public System.Data.DataSet EndGetHistoricRatesDataSet(System.IAsyncResult asyncResult) {
            return null;
        }
        
        /// <remarks/>
        public void GetHistoricRatesDataSetAsync(string Key, string Quote, string StartDateTime, string EndDateTime) {
        }
        
        /// <remarks/>
        public void GetHistoricRatesDataSetAsync(string Key, string Quote, string StartDateTime, string EndDateTime, object userState) {
        }

        private void OnGetHistoricRatesDataSetOperationCompleted(object arg) {
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://api.efxnow.com/webservices2.3/GetSymbolBlotterDataSet", RequestNamespace="https://api.efxnow.com/webservices2.3", ResponseNamespace="https://api.efxnow.com/webservices2.3", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet GetSymbolBlotterDataSet(string UserID, string PWD) {
            return null;
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetSymbolBlotterDataSet(string UserID, string PWD, System.AsyncCallback callback, object asyncState) {
            return null;
        }
        
        /// <remarks/>
        public System.Data.DataSet EndGetSymbolBlotterDataSet(System.IAsyncResult asyncResult) {
            return null;
        }
        
        /// <remarks/>
        public void GetSymbolBlotterDataSetAsync(string UserID, string PWD) {
        }
        
        /// <remarks/>
        public void GetSymbolBlotterDataSetAsync(string UserID, string PWD, object userState) {
        }

        private void OnGetSymbolBlotterDataSetOperationCompleted(object arg) {
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://api.efxnow.com/webservices2.3/GetTicker", RequestNamespace="https://api.efxnow.com/webservices2.3", ResponseNamespace="https://api.efxnow.com/webservices2.3", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetTicker(string UserId, string PWD, string Brand, string Accounttype, string Lang) {
            return null;
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetTicker(string UserId, string PWD, string Brand, string Accounttype, string Lang, System.AsyncCallback callback, object asyncState) {
            return null;
        }
        
        /// <remarks/>
        public string EndGetTicker(System.IAsyncResult asyncResult) {
            return null;
        }
        
        /// <remarks/>
        public void GetTickerAsync(string UserId, string PWD, string Brand, string Accounttype, string Lang) {
        }
        
        /// <remarks/>
        public void GetTickerAsync(string UserId, string PWD, string Brand, string Accounttype, string Lang, object userState) {
        }

        private void OnGetTickerOperationCompleted(object arg) {
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://api.efxnow.com/webservices2.3/GetEconomicCalendar", RequestNamespace="https://api.efxnow.com/webservices2.3", ResponseNamespace="https://api.efxnow.com/webservices2.3", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetEconomicCalendar(string UserId, string PWD, string Brand, string Lang) {
            return null;
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetEconomicCalendar(string UserId, string PWD, string Brand, string Lang, System.AsyncCallback callback, object asyncState) {
            return null;
        }
        
        /// <remarks/>
        public string EndGetEconomicCalendar(System.IAsyncResult asyncResult) {
            return null;
        }
        
        /// <remarks/>
        public void GetEconomicCalendarAsync(string UserId, string PWD, string Brand, string Lang) {
        }
        
        /// <remarks/>
        public void GetEconomicCalendarAsync(string UserId, string PWD, string Brand, string Lang, object userState) {
        }

        private void OnGetEconomicCalendarOperationCompleted(object arg) {
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://api.efxnow.com/webservices2.3/GetAccount", RequestNamespace="https://api.efxnow.com/webservices2.3", ResponseNamespace="https://api.efxnow.com/webservices2.3", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetAccount(string UserID, string PWD, string Brand) {
            object[] results = this.Invoke("GetAccount", new object[] {
                        UserID,
                        PWD,
                        Brand});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetAccount(string UserID, string PWD, string Brand, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetAccount", new object[] {
                        UserID,
                        PWD,
                        Brand}, callback, asyncState);
        }
        
        /// <remarks/>
        public string EndGetAccount(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GetAccountAsync(string UserID, string PWD, string Brand) {
        }
        
        /// <remarks/>
        public void GetAccountAsync(string UserID, string PWD, string Brand, object userState) {
        }

        private void OnGetAccountOperationCompleted(object arg) {
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://api.efxnow.com/webservices2.3/GetAccountServices", RequestNamespace="https://api.efxnow.com/webservices2.3", ResponseNamespace="https://api.efxnow.com/webservices2.3", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetAccountServices(string UserID, string PWD, string Brand) {
            object[] results = this.Invoke("GetAccountServices", new object[] {
                        UserID,
                        PWD,
                        Brand});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetAccountServices(string UserID, string PWD, string Brand, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetAccountServices", new object[] {
                        UserID,
                        PWD,
                        Brand}, callback, asyncState);
        }
        
        /// <remarks/>
        public string EndGetAccountServices(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GetAccountServicesAsync(string UserID, string PWD, string Brand) {
        }
        
        /// <remarks/>
        public void GetAccountServicesAsync(string UserID, string PWD, string Brand, object userState) {
        }

        private void OnGetAccountServicesOperationCompleted(object arg) {
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://api.efxnow.com/webservices2.3/GetDealBlotter", RequestNamespace="https://api.efxnow.com/webservices2.3", ResponseNamespace="https://api.efxnow.com/webservices2.3", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetDealBlotter(string Key) {
            object[] results = this.Invoke("GetDealBlotter", new object[] {
                        Key});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetDealBlotter(string Key, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetDealBlotter", new object[] {
                        Key}, callback, asyncState);
        }
        
        /// <remarks/>
        public string EndGetDealBlotter(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GetDealBlotterAsync(string Key) {
        }
        
        /// <remarks/>
        public void GetDealBlotterAsync(string Key, object userState) {
        }

        private void OnGetDealBlotterOperationCompleted(object arg) {
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://api.efxnow.com/webservices2.3/GetDealBlotterWithFilter", RequestNamespace="https://api.efxnow.com/webservices2.3", ResponseNamespace="https://api.efxnow.com/webservices2.3", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetDealBlotterWithFilter(string Key, string Status) {
            return null;
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetDealBlotterWithFilter(string Key, string Status, System.AsyncCallback callback, object asyncState) {
            return null;
        }
        
        /// <remarks/>
        public string EndGetDealBlotterWithFilter(System.IAsyncResult asyncResult) {
            return null;
        }
        
        /// <remarks/>
        public void GetDealBlotterWithFilterAsync(string Key, string Status) {
        }
        
        /// <remarks/>
        public void GetDealBlotterWithFilterAsync(string Key, string Status, object userState) {
        }

        private void OnGetDealBlotterWithFilterOperationCompleted(object arg) {
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://api.efxnow.com/webservices2.3/GetMarginBlotter", RequestNamespace="https://api.efxnow.com/webservices2.3", ResponseNamespace="https://api.efxnow.com/webservices2.3", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetMarginBlotter(string Key) {
            object[] results = this.Invoke("GetMarginBlotter", new object[] {
                        Key});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetMarginBlotter(string Key, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetMarginBlotter", new object[] {
                        Key}, callback, asyncState);
        }
        
        /// <remarks/>
        public string EndGetMarginBlotter(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GetMarginBlotterAsync(string Key) {
        }
        
        /// <remarks/>
        public void GetMarginBlotterAsync(string Key, object userState) {
        }

        private void OnGetMarginBlotterOperationCompleted(object arg) {
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://api.efxnow.com/webservices2.3/GetOrderBlotter", RequestNamespace="https://api.efxnow.com/webservices2.3", ResponseNamespace="https://api.efxnow.com/webservices2.3", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetOrderBlotter(string Key) {
            object[] results = this.Invoke("GetOrderBlotter", new object[] {
                        Key});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetOrderBlotter(string Key, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetOrderBlotter", new object[] {
                        Key}, callback, asyncState);
        }
        
        /// <remarks/>
        public string EndGetOrderBlotter(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GetOrderBlotterAsync(string Key) {
        }
        
        /// <remarks/>
        public void GetOrderBlotterAsync(string Key, object userState) {
        }

        private void OnGetOrderBlotterOperationCompleted(object arg) {
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://api.efxnow.com/webservices2.3/GetPositionBlotter", RequestNamespace="https://api.efxnow.com/webservices2.3", ResponseNamespace="https://api.efxnow.com/webservices2.3", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetPositionBlotter(string Key) {
            object[] results = this.Invoke("GetPositionBlotter", new object[] {
                        Key});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetPositionBlotter(string Key, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetPositionBlotter", new object[] {
                        Key}, callback, asyncState);
        }
        
        /// <remarks/>
        public string EndGetPositionBlotter(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GetPositionBlotterAsync(string Key) {
        }
        
        /// <remarks/>
        public void GetPositionBlotterAsync(string Key, object userState) {
        }

        private void OnGetPositionBlotterOperationCompleted(object arg) {
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://api.efxnow.com/webservices2.3/GetSymbolBlotter", RequestNamespace="https://api.efxnow.com/webservices2.3", ResponseNamespace="https://api.efxnow.com/webservices2.3", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetSymbolBlotter(string Key) {
            object[] results = this.Invoke("GetSymbolBlotter", new object[] {
                        Key});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetSymbolBlotter(string Key, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetSymbolBlotter", new object[] {
                        Key}, callback, asyncState);
        }
        
        /// <remarks/>
        public string EndGetSymbolBlotter(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GetSymbolBlotterAsync(string Key) {
        }
        
        /// <remarks/>
        public void GetSymbolBlotterAsync(string Key, object userState) {
        }

        private void OnGetSymbolBlotterOperationCompleted(object arg) {
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://api.efxnow.com/webservices2.3/PlaceSingleOrder", RequestNamespace="https://api.efxnow.com/webservices2.3", ResponseNamespace="https://api.efxnow.com/webservices2.3", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public objPlaceOrderResponse PlaceSingleOrder(string UserID, string PWD, string Pair, string Expiry, string BuySell, string Amount, string Rate, string OrderBasis) {
            object[] results = this.Invoke("PlaceSingleOrder", new object[] {
                        UserID,
                        PWD,
                        Pair,
                        Expiry,
                        BuySell,
                        Amount,
                        Rate,
                        OrderBasis});
            return ((objPlaceOrderResponse)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginPlaceSingleOrder(string UserID, string PWD, string Pair, string Expiry, string BuySell, string Amount, string Rate, string OrderBasis, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("PlaceSingleOrder", new object[] {
                        UserID,
                        PWD,
                        Pair,
                        Expiry,
                        BuySell,
                        Amount,
                        Rate,
                        OrderBasis}, callback, asyncState);
        }
        
        /// <remarks/>
        public objPlaceOrderResponse EndPlaceSingleOrder(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((objPlaceOrderResponse)(results[0]));
        }
        
        /// <remarks/>
        public void PlaceSingleOrderAsync(string UserID, string PWD, string Pair, string Expiry, string BuySell, string Amount, string Rate, string OrderBasis) {
        }
        
        /// <remarks/>
        public void PlaceSingleOrderAsync(string UserID, string PWD, string Pair, string Expiry, string BuySell, string Amount, string Rate, string OrderBasis, object userState) {
        }

        private void OnPlaceSingleOrderOperationCompleted(object arg) {
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://api.efxnow.com/webservices2.3/ModifySingleOrder", RequestNamespace="https://api.efxnow.com/webservices2.3", ResponseNamespace="https://api.efxnow.com/webservices2.3", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public objPlaceOrderResponse ModifySingleOrder(string UserID, string PWD, string OrderReference, string Expiry, string BuySell, string Amount, string Rate, string OrderBasis) {
            object[] results = this.Invoke("ModifySingleOrder", new object[] {
                        UserID,
                        PWD,
                        OrderReference,
                        Expiry,
                        BuySell,
                        Amount,
                        Rate,
                        OrderBasis});
            return ((objPlaceOrderResponse)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginModifySingleOrder(string UserID, string PWD, string OrderReference, string Expiry, string BuySell, string Amount, string Rate, string OrderBasis, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ModifySingleOrder", new object[] {
                        UserID,
                        PWD,
                        OrderReference,
                        Expiry,
                        BuySell,
                        Amount,
                        Rate,
                        OrderBasis}, callback, asyncState);
        }
        
        /// <remarks/>
        public objPlaceOrderResponse EndModifySingleOrder(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((objPlaceOrderResponse)(results[0]));
        }
        
        /// <remarks/>
        public void ModifySingleOrderAsync(string UserID, string PWD, string OrderReference, string Expiry, string BuySell, string Amount, string Rate, string OrderBasis) {
        }
        
        /// <remarks/>
        public void ModifySingleOrderAsync(string UserID, string PWD, string OrderReference, string Expiry, string BuySell, string Amount, string Rate, string OrderBasis, object userState) {
        }

        private void OnModifySingleOrderOperationCompleted(object arg) {
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://api.efxnow.com/webservices2.3/PlaceOCOOrder", RequestNamespace="https://api.efxnow.com/webservices2.3", ResponseNamespace="https://api.efxnow.com/webservices2.3", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public objPlaceOrderResponse PlaceOCOOrder(string UserID, string PWD, string Pair, string Expiry, string BuySell, string Amount, string Rate, string OrderBasis, string BuySell1, string Amount1, string Rate1, string OrderBasis1) {
            return null;
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginPlaceOCOOrder(string UserID, string PWD, string Pair, string Expiry, string BuySell, string Amount, string Rate, string OrderBasis, string BuySell1, string Amount1, string Rate1, string OrderBasis1, System.AsyncCallback callback, object asyncState) {
            return null;
        }
        
        /// <remarks/>
        public objPlaceOrderResponse EndPlaceOCOOrder(System.IAsyncResult asyncResult) {
            return null;
        }
        
        /// <remarks/>
        public void PlaceOCOOrderAsync(string UserID, string PWD, string Pair, string Expiry, string BuySell, string Amount, string Rate, string OrderBasis, string BuySell1, string Amount1, string Rate1, string OrderBasis1) {
        }
        
        /// <remarks/>
        public void PlaceOCOOrderAsync(string UserID, string PWD, string Pair, string Expiry, string BuySell, string Amount, string Rate, string OrderBasis, string BuySell1, string Amount1, string Rate1, string OrderBasis1, object userState) {
        }

        private void OnPlaceOCOOrderOperationCompleted(object arg) {
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://api.efxnow.com/webservices2.3/ModifyOCOOrder", RequestNamespace="https://api.efxnow.com/webservices2.3", ResponseNamespace="https://api.efxnow.com/webservices2.3", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public objPlaceOrderResponse ModifyOCOOrder(string UserID, string PWD, string OrderReference, string Expiry, string BuySell, string Amount, string Rate, string OrderBasis, string BuySell1, string Amount1, string Rate1, string OrderBasis1) {
            return null;
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginModifyOCOOrder(string UserID, string PWD, string OrderReference, string Expiry, string BuySell, string Amount, string Rate, string OrderBasis, string BuySell1, string Amount1, string Rate1, string OrderBasis1, System.AsyncCallback callback, object asyncState) {
            return null;
        }
        
        /// <remarks/>
        public objPlaceOrderResponse EndModifyOCOOrder(System.IAsyncResult asyncResult) {
            return null;
        }
        
        /// <remarks/>
        public void ModifyOCOOrderAsync(string UserID, string PWD, string OrderReference, string Expiry, string BuySell, string Amount, string Rate, string OrderBasis, string BuySell1, string Amount1, string Rate1, string OrderBasis1) {
        }
        
        /// <remarks/>
        public void ModifyOCOOrderAsync(string UserID, string PWD, string OrderReference, string Expiry, string BuySell, string Amount, string Rate, string OrderBasis, string BuySell1, string Amount1, string Rate1, string OrderBasis1, object userState) {
        }

        private void OnModifyOCOOrderOperationCompleted(object arg) {
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://api.efxnow.com/webservices2.3/CancelOrder", RequestNamespace="https://api.efxnow.com/webservices2.3", ResponseNamespace="https://api.efxnow.com/webservices2.3", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public objPlaceOrderResponse CancelOrder(string UserID, string PWD, string OrderConfirmation) {
            return null;
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginCancelOrder(string UserID, string PWD, string OrderConfirmation, System.AsyncCallback callback, object asyncState) {
            return null;
        }
        
        /// <remarks/>
        public objPlaceOrderResponse EndCancelOrder(System.IAsyncResult asyncResult) {
            return null;
        }
        
        /// <remarks/>
        public void CancelOrderAsync(string UserID, string PWD, string OrderConfirmation) {
        }
        
        /// <remarks/>
        public void CancelOrderAsync(string UserID, string PWD, string OrderConfirmation, object userState) {
        }

        private void OnCancelOrderOperationCompleted(object arg) {
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://api.efxnow.com/webservices2.3/DealRequest", RequestNamespace="https://api.efxnow.com/webservices2.3", ResponseNamespace="https://api.efxnow.com/webservices2.3", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public objDealResponse DealRequest(string UserID, string PWD, string Pair, string BuySell, string Amount, string Rate) {
            return null;
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginDealRequest(string UserID, string PWD, string Pair, string BuySell, string Amount, string Rate, System.AsyncCallback callback, object asyncState) {
            return null;
        }
        
        /// <remarks/>
        public objDealResponse EndDealRequest(System.IAsyncResult asyncResult) {
            return null;
        }
        
        /// <remarks/>
        public void DealRequestAsync(string UserID, string PWD, string Pair, string BuySell, string Amount, string Rate) {
        }
        
        /// <remarks/>
        public void DealRequestAsync(string UserID, string PWD, string Pair, string BuySell, string Amount, string Rate, object userState) {
        }

        private void OnDealRequestOperationCompleted(object arg) {
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://api.efxnow.com/webservices2.3/DealRequestByDealId", RequestNamespace="https://api.efxnow.com/webservices2.3", ResponseNamespace="https://api.efxnow.com/webservices2.3", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public objDealResponse DealRequestByDealId(string UserID, string PWD, string Pair, string BuySell, string Amount, string Rate, string DealID) {
            return null;
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginDealRequestByDealId(string UserID, string PWD, string Pair, string BuySell, string Amount, string Rate, string DealID, System.AsyncCallback callback, object asyncState) {
            return null;
        }
        
        /// <remarks/>
        public objDealResponse EndDealRequestByDealId(System.IAsyncResult asyncResult) {
            return null;
        }
        
        /// <remarks/>
        public void DealRequestByDealIdAsync(string UserID, string PWD, string Pair, string BuySell, string Amount, string Rate, string DealID) {
        }
        
        /// <remarks/>
        public void DealRequestByDealIdAsync(string UserID, string PWD, string Pair, string BuySell, string Amount, string Rate, string DealID, object userState) {
        }

        private void OnDealRequestByDealIdOperationCompleted(object arg) {
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://api.efxnow.com/webservices2.3/DealRequestAtBest", RequestNamespace="https://api.efxnow.com/webservices2.3", ResponseNamespace="https://api.efxnow.com/webservices2.3", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public objDealResponse DealRequestAtBest(string UserID, string PWD, string Pair, string BuySell, string Amount) {
            object[] results = this.Invoke("DealRequestAtBest", new object[] {
                        UserID,
                        PWD,
                        Pair,
                        BuySell,
                        Amount});
            return ((objDealResponse)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginDealRequestAtBest(string UserID, string PWD, string Pair, string BuySell, string Amount, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("DealRequestAtBest", new object[] {
                        UserID,
                        PWD,
                        Pair,
                        BuySell,
                        Amount}, callback, asyncState);
        }
        
        /// <remarks/>
        public objDealResponse EndDealRequestAtBest(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((objDealResponse)(results[0]));
        }
        
        /// <remarks/>
        public void DealRequestAtBestAsync(string UserID, string PWD, string Pair, string BuySell, string Amount) {
        }
        
        /// <remarks/>
        public void DealRequestAtBestAsync(string UserID, string PWD, string Pair, string BuySell, string Amount, object userState) {
        }

        private void OnDealRequestAtBestOperationCompleted(object arg) {
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://api.efxnow.com/webservices2.3/CancelOrderByOrderID", RequestNamespace="https://api.efxnow.com/webservices2.3", ResponseNamespace="https://api.efxnow.com/webservices2.3", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public objPlaceOrderResponse CancelOrderByOrderID(string UserID, string PWD, string OrderReference) {
            object[] results = this.Invoke("CancelOrderByOrderID", new object[] {
                        UserID,
                        PWD,
                        OrderReference});
            return ((objPlaceOrderResponse)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginCancelOrderByOrderID(string UserID, string PWD, string OrderReference, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("CancelOrderByOrderID", new object[] {
                        UserID,
                        PWD,
                        OrderReference}, callback, asyncState);
        }
        
        /// <remarks/>
        public objPlaceOrderResponse EndCancelOrderByOrderID(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((objPlaceOrderResponse)(results[0]));
        }
        
        /// <remarks/>
        public void CancelOrderByOrderIDAsync(string UserID, string PWD, string OrderReference) {
        }
        
        /// <remarks/>
        public void CancelOrderByOrderIDAsync(string UserID, string PWD, string OrderReference, object userState) {
        }

        private void OnCancelOrderByOrderIDOperationCompleted(object arg) {
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://api.efxnow.com/webservices2.3/PlaceIfThenOrder", RequestNamespace="https://api.efxnow.com/webservices2.3", ResponseNamespace="https://api.efxnow.com/webservices2.3", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public objPlaceOrderResponse PlaceIfThenOrder(string UserID, string PWD, string Pair, string Expiry, string BuySell, string Amount, string Rate, string OrderBasis, string BuySell1, string Amount1, string Rate1, string OrderBasis1) {
            return null;
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginPlaceIfThenOrder(string UserID, string PWD, string Pair, string Expiry, string BuySell, string Amount, string Rate, string OrderBasis, string BuySell1, string Amount1, string Rate1, string OrderBasis1, System.AsyncCallback callback, object asyncState) {
            return null;
        }
        
        /// <remarks/>
        public objPlaceOrderResponse EndPlaceIfThenOrder(System.IAsyncResult asyncResult) {
            return null;
        }
        
        /// <remarks/>
        public void PlaceIfThenOrderAsync(string UserID, string PWD, string Pair, string Expiry, string BuySell, string Amount, string Rate, string OrderBasis, string BuySell1, string Amount1, string Rate1, string OrderBasis1) {
        }
        
        /// <remarks/>
        public void PlaceIfThenOrderAsync(string UserID, string PWD, string Pair, string Expiry, string BuySell, string Amount, string Rate, string OrderBasis, string BuySell1, string Amount1, string Rate1, string OrderBasis1, object userState) {
        }

        private void OnPlaceIfThenOrderOperationCompleted(object arg) {
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://api.efxnow.com/webservices2.3/ModifyIfThenOrder", RequestNamespace="https://api.efxnow.com/webservices2.3", ResponseNamespace="https://api.efxnow.com/webservices2.3", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public objPlaceOrderResponse ModifyIfThenOrder(string UserID, string PWD, string OrderReference, string Expiry, string BuySell, string Amount, string Rate, string OrderBasis, string BuySell1, string Amount1, string Rate1, string OrderBasis1) {
            return null;
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginModifyIfThenOrder(string UserID, string PWD, string OrderReference, string Expiry, string BuySell, string Amount, string Rate, string OrderBasis, string BuySell1, string Amount1, string Rate1, string OrderBasis1, System.AsyncCallback callback, object asyncState) {
            return null;
        }
        
        /// <remarks/>
        public objPlaceOrderResponse EndModifyIfThenOrder(System.IAsyncResult asyncResult) {
            return null;
        }
        
        /// <remarks/>
        public void ModifyIfThenOrderAsync(string UserID, string PWD, string OrderReference, string Expiry, string BuySell, string Amount, string Rate, string OrderBasis, string BuySell1, string Amount1, string Rate1, string OrderBasis1) {
        }
        
        /// <remarks/>
        public void ModifyIfThenOrderAsync(string UserID, string PWD, string OrderReference, string Expiry, string BuySell, string Amount, string Rate, string OrderBasis, string BuySell1, string Amount1, string Rate1, string OrderBasis1, object userState) {
        }

        private void OnModifyIfThenOrderOperationCompleted(object arg) {
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://api.efxnow.com/webservices2.3/PlaceIfThenOCOOrder", RequestNamespace="https://api.efxnow.com/webservices2.3", ResponseNamespace="https://api.efxnow.com/webservices2.3", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public objPlaceOrderResponse PlaceIfThenOCOOrder(string UserID, string PWD, string Pair, string Expiry, string BuySell, string Amount, string Rate, string OrderBasis, string BuySell1, string Amount1, string Rate1, string OrderBasis1, string BuySell2, string Amount2, string Rate2, string OrderBasis2) {
            return null;
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginPlaceIfThenOCOOrder(string UserID, string PWD, string Pair, string Expiry, string BuySell, string Amount, string Rate, string OrderBasis, string BuySell1, string Amount1, string Rate1, string OrderBasis1, string BuySell2, string Amount2, string Rate2, string OrderBasis2, System.AsyncCallback callback, object asyncState) {
            return null;
        }
        
        /// <remarks/>
        public objPlaceOrderResponse EndPlaceIfThenOCOOrder(System.IAsyncResult asyncResult) {
            return null;
        }
        
        /// <remarks/>
        public void PlaceIfThenOCOOrderAsync(string UserID, string PWD, string Pair, string Expiry, string BuySell, string Amount, string Rate, string OrderBasis, string BuySell1, string Amount1, string Rate1, string OrderBasis1, string BuySell2, string Amount2, string Rate2, string OrderBasis2) {
        }
        
        /// <remarks/>
        public void PlaceIfThenOCOOrderAsync(string UserID, string PWD, string Pair, string Expiry, string BuySell, string Amount, string Rate, string OrderBasis, string BuySell1, string Amount1, string Rate1, string OrderBasis1, string BuySell2, string Amount2, string Rate2, string OrderBasis2, object userState) {
        }

        private void OnPlaceIfThenOCOOrderOperationCompleted(object arg) {
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://api.efxnow.com/webservices2.3/ModifyIfThenOCOOrder", RequestNamespace="https://api.efxnow.com/webservices2.3", ResponseNamespace="https://api.efxnow.com/webservices2.3", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public objPlaceOrderResponse ModifyIfThenOCOOrder(string UserID, string PWD, string OrderReference, string Expiry, string BuySell, string Amount, string Rate, string OrderBasis, string BuySell1, string Amount1, string Rate1, string OrderBasis1, string BuySell2, string Amount2, string Rate2, string OrderBasis2) {
            return null;
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginModifyIfThenOCOOrder(string UserID, string PWD, string OrderReference, string Expiry, string BuySell, string Amount, string Rate, string OrderBasis, string BuySell1, string Amount1, string Rate1, string OrderBasis1, string BuySell2, string Amount2, string Rate2, string OrderBasis2, System.AsyncCallback callback, object asyncState) {
            return null;
        }
        
        /// <remarks/>
        public objPlaceOrderResponse EndModifyIfThenOCOOrder(System.IAsyncResult asyncResult) {
            return null;
        }
        
        /// <remarks/>
        public void ModifyIfThenOCOOrderAsync(string UserID, string PWD, string OrderReference, string Expiry, string BuySell, string Amount, string Rate, string OrderBasis, string BuySell1, string Amount1, string Rate1, string OrderBasis1, string BuySell2, string Amount2, string Rate2, string OrderBasis2) {
        }
        
        /// <remarks/>
        public void ModifyIfThenOCOOrderAsync(string UserID, string PWD, string OrderReference, string Expiry, string BuySell, string Amount, string Rate, string OrderBasis, string BuySell1, string Amount1, string Rate1, string OrderBasis1, string BuySell2, string Amount2, string Rate2, string OrderBasis2, object userState) {
        }

        private void OnModifyIfThenOCOOrderOperationCompleted(object arg) {
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://api.efxnow.com/webservices2.3/PlaceSingleASSPOrder", RequestNamespace="https://api.efxnow.com/webservices2.3", ResponseNamespace="https://api.efxnow.com/webservices2.3", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public objPlaceOrderResponse PlaceSingleASSPOrder(string UserID, string PWD, string Pair, string Rate, string OrderBasis) {
            return null;
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginPlaceSingleASSPOrder(string UserID, string PWD, string Pair, string Rate, string OrderBasis, System.AsyncCallback callback, object asyncState) {
            return null;
        }
        
        /// <remarks/>
        public objPlaceOrderResponse EndPlaceSingleASSPOrder(System.IAsyncResult asyncResult) {
            return null;
        }
        
        /// <remarks/>
        public void PlaceSingleASSPOrderAsync(string UserID, string PWD, string Pair, string Rate, string OrderBasis) {
        }
        
        /// <remarks/>
        public void PlaceSingleASSPOrderAsync(string UserID, string PWD, string Pair, string Rate, string OrderBasis, object userState) {
        }

        private void OnPlaceSingleASSPOrderOperationCompleted(object arg) {
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://api.efxnow.com/webservices2.3/ModifySingleASSPOrder", RequestNamespace="https://api.efxnow.com/webservices2.3", ResponseNamespace="https://api.efxnow.com/webservices2.3", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public objPlaceOrderResponse ModifySingleASSPOrder(string UserID, string PWD, string OrderReference, string Rate, string OrderBasis) {
            return null;
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginModifySingleASSPOrder(string UserID, string PWD, string OrderReference, string Rate, string OrderBasis, System.AsyncCallback callback, object asyncState) {
            return null;
        }
        
        /// <remarks/>
        public objPlaceOrderResponse EndModifySingleASSPOrder(System.IAsyncResult asyncResult) {
            return null;
        }
        
        /// <remarks/>
        public void ModifySingleASSPOrderAsync(string UserID, string PWD, string OrderReference, string Rate, string OrderBasis) {
        }
        
        /// <remarks/>
        public void ModifySingleASSPOrderAsync(string UserID, string PWD, string OrderReference, string Rate, string OrderBasis, object userState) {
        }

        private void OnModifySingleASSPOrderOperationCompleted(object arg) {
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://api.efxnow.com/webservices2.3/PlaceOCOASSPOrder", RequestNamespace="https://api.efxnow.com/webservices2.3", ResponseNamespace="https://api.efxnow.com/webservices2.3", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public objPlaceOrderResponse PlaceOCOASSPOrder(string UserID, string PWD, string Pair, string LimitRate, string StopLossRate) {
            return null;
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginPlaceOCOASSPOrder(string UserID, string PWD, string Pair, string LimitRate, string StopLossRate, System.AsyncCallback callback, object asyncState) {
            return null;
        }
        
        /// <remarks/>
        public objPlaceOrderResponse EndPlaceOCOASSPOrder(System.IAsyncResult asyncResult) {
            return null;
        }
        
        /// <remarks/>
        public void PlaceOCOASSPOrderAsync(string UserID, string PWD, string Pair, string LimitRate, string StopLossRate) {
        }
        
        /// <remarks/>
        public void PlaceOCOASSPOrderAsync(string UserID, string PWD, string Pair, string LimitRate, string StopLossRate, object userState) {
        }

        private void OnPlaceOCOASSPOrderOperationCompleted(object arg) {
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://api.efxnow.com/webservices2.3/ModifyOCOASSPOrder", RequestNamespace="https://api.efxnow.com/webservices2.3", ResponseNamespace="https://api.efxnow.com/webservices2.3", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public objPlaceOrderResponse ModifyOCOASSPOrder(string UserID, string PWD, string OrderReference, string LimitRate, string StopLossRate) {
            return null;
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginModifyOCOASSPOrder(string UserID, string PWD, string OrderReference, string LimitRate, string StopLossRate, System.AsyncCallback callback, object asyncState) {
            return null;
        }
        
        /// <remarks/>
        public objPlaceOrderResponse EndModifyOCOASSPOrder(System.IAsyncResult asyncResult) {
            return null;
        }
        
        /// <remarks/>
        public void ModifyOCOASSPOrderAsync(string UserID, string PWD, string OrderReference, string LimitRate, string StopLossRate) {
        }
        
        /// <remarks/>
        public void ModifyOCOASSPOrderAsync(string UserID, string PWD, string OrderReference, string LimitRate, string StopLossRate, object userState) {
        }

        private void OnModifyOCOASSPOrderOperationCompleted(object arg) {
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://api.efxnow.com/webservices2.3/Echo", RequestNamespace="https://api.efxnow.com/webservices2.3", ResponseNamespace="https://api.efxnow.com/webservices2.3", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string Echo(string Message) {
            return null;
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginEcho(string Message, System.AsyncCallback callback, object asyncState) {
            return null;
        }
        
        /// <remarks/>
        public string EndEcho(System.IAsyncResult asyncResult) {
            return null;
        }
        
        /// <remarks/>
        public void EchoAsync(string Message) {
        }
        
        /// <remarks/>
        public void EchoAsync(string Message, object userState) {
        }

        private void OnEchoOperationCompleted(object arg) {
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://api.efxnow.com/webservices2.3/GetTime", RequestNamespace="https://api.efxnow.com/webservices2.3", ResponseNamespace="https://api.efxnow.com/webservices2.3", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetTime() {
            return null;
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetTime(System.AsyncCallback callback, object asyncState) {
            return null;
        }
        
        /// <remarks/>
        public string EndGetTime(System.IAsyncResult asyncResult) {
            return null;
        }
        
        /// <remarks/>
        public void GetTimeAsync() {
        }
        
        /// <remarks/>
        public void GetTimeAsync(object userState) {
        }

        private void OnGetTimeOperationCompleted(object arg) {
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://api.efxnow.com/webservices2.3/GetRatesServerAuth", RequestNamespace="https://api.efxnow.com/webservices2.3", ResponseNamespace="https://api.efxnow.com/webservices2.3", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetRatesServerAuth(string UserID, string PWD, string Brand) {
            object[] results = this.Invoke("GetRatesServerAuth", new object[] {
                        UserID,
                        PWD,
                        Brand});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetRatesServerAuth(string UserID, string PWD, string Brand, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetRatesServerAuth", new object[] {
                        UserID,
                        PWD,
                        Brand}, callback, asyncState);
        }
        
        /// <remarks/>
        public string EndGetRatesServerAuth(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GetRatesServerAuthAsync(string UserID, string PWD, string Brand) {
        }
        
        /// <remarks/>
        public void GetRatesServerAuthAsync(string UserID, string PWD, string Brand, object userState) {
        }

        private void OnGetRatesServerAuthOperationCompleted(object arg) {
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://api.efxnow.com/webservices2.3/GetSubAccountAuthenticationKey", RequestNamespace="https://api.efxnow.com/webservices2.3", ResponseNamespace="https://api.efxnow.com/webservices2.3", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetSubAccountAuthenticationKey(string MasterAccountKey, string SubAccountCode) {
            return null;
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetSubAccountAuthenticationKey(string MasterAccountKey, string SubAccountCode, System.AsyncCallback callback, object asyncState) {
            return null;
        }
        
        /// <remarks/>
        public string EndGetSubAccountAuthenticationKey(System.IAsyncResult asyncResult) {
            return null;
        }
        
        /// <remarks/>
        public void GetSubAccountAuthenticationKeyAsync(string MasterAccountKey, string SubAccountCode) {
        }
        
        /// <remarks/>
        public void GetSubAccountAuthenticationKeyAsync(string MasterAccountKey, string SubAccountCode, object userState) {
        }

        private void OnGetSubAccountAuthenticationKeyOperationCompleted(object arg) {
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://api.efxnow.com/webservices2.3/GetComment", RequestNamespace="https://api.efxnow.com/webservices2.3", ResponseNamespace="https://api.efxnow.com/webservices2.3", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public objMarketText GetComment() {
            return null;
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetComment(System.AsyncCallback callback, object asyncState) {
            return null;
        }
        
        /// <remarks/>
        public objMarketText EndGetComment(System.IAsyncResult asyncResult) {
            return null;
        }
        
        /// <remarks/>
        public void GetCommentAsync() {
        }
        
        /// <remarks/>
        public void GetCommentAsync(object userState) {
        }

        private void OnGetCommentOperationCompleted(object arg) {
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://api.efxnow.com/webservices2.3/GetNews", RequestNamespace="https://api.efxnow.com/webservices2.3", ResponseNamespace="https://api.efxnow.com/webservices2.3", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public objMarketText GetNews() {
            return null;
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetNews(System.AsyncCallback callback, object asyncState) {
            return null;
        }
        
        /// <remarks/>
        public objMarketText EndGetNews(System.IAsyncResult asyncResult) {
            return null;
        }
        
        /// <remarks/>
        public void GetNewsAsync() {
        }
        
        /// <remarks/>
        public void GetNewsAsync(object userState) {
        }

        private void OnGetNewsOperationCompleted(object arg) {
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://api.efxnow.com/webservices2.3/GetAccountObject", RequestNamespace="https://api.efxnow.com/webservices2.3", ResponseNamespace="https://api.efxnow.com/webservices2.3", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public objAccount GetAccountObject(string UserID, string PWD, string Brand, string Notes) {
            object[] results = this.Invoke("GetAccountObject", new object[] {
                        UserID,
                        PWD,
                        Brand,
                        Notes});
            return ((objAccount)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetAccountObject(string UserID, string PWD, string Brand, string Notes, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetAccountObject", new object[] {
                        UserID,
                        PWD,
                        Brand,
                        Notes}, callback, asyncState);
        }
        
        /// <remarks/>
        public objAccount EndGetAccountObject(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((objAccount)(results[0]));
        }
        
        /// <remarks/>
        public void GetAccountObjectAsync(string UserID, string PWD, string Brand, string Notes) {
        }
        
        /// <remarks/>
        public void GetAccountObjectAsync(string UserID, string PWD, string Brand, string Notes, object userState) {
        }

        private void OnGetAccountObjectOperationCompleted(object arg) {
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
        }

        private bool IsLocalFileSystemWebService(string url) {
            return false;
        }
    }
}
