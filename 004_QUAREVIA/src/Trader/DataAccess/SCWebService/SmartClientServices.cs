using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using QUAREVIA.Trader.DataAccess.Properties;

namespace QUAREVIA.Trader.DataAccess.SCWebService
{
  [GeneratedCode("System.Web.Services", "2.0.50727.5483"), DebuggerStepThrough, DesignerCategory("code"), WebServiceBinding(Name = "SmartClientServicesSoap", Namespace = "http://quarevia.com/webservices/")]
  public class SmartClientServices : SoapHttpClientProtocol
  {
    
    private SendOrPostCallback CheckForUpdateOperationCompleted;
    
    private SendOrPostCallback GetTraderLoginInformationOperationCompleted;
    
    private SendOrPostCallback SetTraderAcceptanceOperationCompleted;
    
    private SendOrPostCallback SetTraderAcceptance_4_1OperationCompleted;
    
    private SendOrPostCallback ReportSCErrorOperationCompleted;
    
    private SendOrPostCallback ReportQUAREVIATraderErrorOperationCompleted;
    
    private SendOrPostCallback ParseOrdersOperationCompleted;
    
    private SendOrPostCallback ParseOrders_4_1OperationCompleted;
    
    private SendOrPostCallback ParseOrdersExtOperationCompleted;
    
    private SendOrPostCallback ParseOrdersExt_4_1OperationCompleted;
    
    private SendOrPostCallback GetFeatureEnablementsOperationCompleted;
    
    private SendOrPostCallback GetFeatureEnablements_4_1OperationCompleted;
    
    private SendOrPostCallback RequestDemoLoginOperationCompleted;
    
    private SendOrPostCallback RequestDemoLogin_4_1OperationCompleted;
    
    private bool useDefaultCredentialsSetExplicitly;

    public SmartClientServices()
    {
      Url = Settings.Default.QUAREVIA_Trader_DataAccess_SCWebService_SmartClientServices;
      if (IsLocalFileSystemWebService(Url))
      {
        UseDefaultCredentials = true;
        useDefaultCredentialsSetExplicitly = false;
      }
      else
        useDefaultCredentialsSetExplicitly = true;
    }

    public new string Url
    {
      get
      {
        return base.Url;
      }
      set
      {
        if (IsLocalFileSystemWebService(base.Url) && !useDefaultCredentialsSetExplicitly && !IsLocalFileSystemWebService(value))
          base.UseDefaultCredentials = false;
        base.Url = value;
      }
    }

    public new bool UseDefaultCredentials
    {
      get
      {
        return base.UseDefaultCredentials;
      }
      set
      {
        base.UseDefaultCredentials = value;
        useDefaultCredentialsSetExplicitly = true;
      }
    }

    public event CheckForUpdateCompletedEventHandler CheckForUpdateCompleted;

    public event GetTraderLoginInformationCompletedEventHandler GetTraderLoginInformationCompleted;

    public event SetTraderAcceptanceCompletedEventHandler SetTraderAcceptanceCompleted;

    public event SetTraderAcceptance_4_1CompletedEventHandler SetTraderAcceptance_4_1Completed;

    public event ReportSCErrorCompletedEventHandler ReportSCErrorCompleted;

    public event ReportQUAREVIATraderErrorCompletedEventHandler ReportQUAREVIATraderErrorCompleted;

    public event ParseOrdersCompletedEventHandler ParseOrdersCompleted;

    public event ParseOrders_4_1CompletedEventHandler ParseOrders_4_1Completed;

    public event ParseOrdersExtCompletedEventHandler ParseOrdersExtCompleted;

    public event ParseOrdersExt_4_1CompletedEventHandler ParseOrdersExt_4_1Completed;

    public event GetFeatureEnablementsCompletedEventHandler GetFeatureEnablementsCompleted;

    public event GetFeatureEnablements_4_1CompletedEventHandler GetFeatureEnablements_4_1Completed;

    public event RequestDemoLoginCompletedEventHandler RequestDemoLoginCompleted;

    public event RequestDemoLogin_4_1CompletedEventHandler RequestDemoLogin_4_1Completed;
    
    [SoapDocumentMethod("http://quarevia.com/webservices/CheckForUpdate", RequestNamespace = "http://quarevia.com/webservices/", ResponseNamespace = "http://quarevia.com/webservices/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
    public CheckForUpdateResult CheckForUpdate(string username, string password, string version, int privateLabel)
    {
      object[] results = Invoke("CheckForUpdate", new object[] {
                        username,
                        password,
                        version,
                        privateLabel});
      return ((CheckForUpdateResult)(results[0]));
    }

    public void CheckForUpdateAsync(string username, string password, string version, int privateLabel)
    {
      CheckForUpdateAsync(username, password, version, privateLabel, null);
    }

    public void CheckForUpdateAsync(string username, string password, string version, int privateLabel, object userState)
    {
      if ((CheckForUpdateOperationCompleted == null))
        CheckForUpdateOperationCompleted = OnCheckForUpdateOperationCompleted;
      InvokeAsync("CheckForUpdate", new object[] {
                        username,
                        password,
                        version,
                        privateLabel}, CheckForUpdateOperationCompleted, userState);
    }
    
    private void OnCheckForUpdateOperationCompleted(object arg)
    {
      if ((CheckForUpdateCompleted != null))
      {
        InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
        CheckForUpdateCompleted(this, new CheckForUpdateCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
      }
    }
    
    [SoapDocumentMethod("http://quarevia.com/webservices/GetTraderLoginInformation", RequestNamespace = "http://quarevia.com/webservices/", ResponseNamespace = "http://quarevia.com/webservices/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
    public TraderLoginInfo GetTraderLoginInformation(string login, string password, string version, string privateLabelName)
    {
      object[] results = Invoke("GetTraderLoginInformation", new object[] {
                        login,
                        password,
                        version,
                        privateLabelName});
      return ((TraderLoginInfo)(results[0]));
    }

    public void GetTraderLoginInformationAsync(string login, string password, string version, string privateLabelName)
    {
      GetTraderLoginInformationAsync(login, password, version, privateLabelName, null);
    }

    public void GetTraderLoginInformationAsync(string login, string password, string version, string privateLabelName, object userState)
    {
      if ((GetTraderLoginInformationOperationCompleted == null))
        GetTraderLoginInformationOperationCompleted = OnGetTraderLoginInformationOperationCompleted;
      InvokeAsync("GetTraderLoginInformation", new object[] {
                        login,
                        password,
                        version,
                        privateLabelName}, GetTraderLoginInformationOperationCompleted, userState);
    }
    
    private void OnGetTraderLoginInformationOperationCompleted(object arg)
    {
      if ((GetTraderLoginInformationCompleted != null))
      {
        InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
        GetTraderLoginInformationCompleted(this, new GetTraderLoginInformationCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
      }
    }
    
    [SoapDocumentMethod("http://quarevia.com/webservices/SetTraderAcceptance", RequestNamespace = "http://quarevia.com/webservices/", ResponseNamespace = "http://quarevia.com/webservices/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
    public SmartClientWebServiceError SetTraderAcceptance(string username, string password, int privateLabel)
    {
      object[] results = Invoke("SetTraderAcceptance", new object[] {
                        username,
                        password,
                        privateLabel});
      return ((SmartClientWebServiceError)(results[0]));
    }

    public void SetTraderAcceptanceAsync(string username, string password, int privateLabel)
    {
      SetTraderAcceptanceAsync(username, password, privateLabel, null);
    }

    public void SetTraderAcceptanceAsync(string username, string password, int privateLabel, object userState)
    {
      if ((SetTraderAcceptanceOperationCompleted == null))
        SetTraderAcceptanceOperationCompleted = OnSetTraderAcceptanceOperationCompleted;
      InvokeAsync("SetTraderAcceptance", new object[] {
                        username,
                        password,
                        privateLabel}, SetTraderAcceptanceOperationCompleted, userState);
    }
    
    private void OnSetTraderAcceptanceOperationCompleted(object arg)
    {
      if ((SetTraderAcceptanceCompleted != null))
      {
        InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
        SetTraderAcceptanceCompleted(this, new SetTraderAcceptanceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
      }
    }
    
    [SoapDocumentMethod("http://quarevia.com/webservices/SetTraderAcceptance_4_1", RequestNamespace = "http://quarevia.com/webservices/", ResponseNamespace = "http://quarevia.com/webservices/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
    public SmartClientWebServiceError SetTraderAcceptance_4_1(string username, string password, string privateLabelName)
    {
      object[] results = Invoke("SetTraderAcceptance_4_1", new object[] {
                        username,
                        password,
                        privateLabelName});
      return ((SmartClientWebServiceError)(results[0]));
    }

    public void SetTraderAcceptance_4_1Async(string username, string password, string privateLabelName)
    {
      SetTraderAcceptance_4_1Async(username, password, privateLabelName, null);
    }

    public void SetTraderAcceptance_4_1Async(string username, string password, string privateLabelName, object userState)
    {
      if ((SetTraderAcceptance_4_1OperationCompleted == null))
        SetTraderAcceptance_4_1OperationCompleted = OnSetTraderAcceptance_4_1OperationCompleted;
      InvokeAsync("SetTraderAcceptance_4_1", new object[] {
                        username,
                        password,
                        privateLabelName}, SetTraderAcceptance_4_1OperationCompleted, userState);
    }
    
    private void OnSetTraderAcceptance_4_1OperationCompleted(object arg)
    {
      if ((SetTraderAcceptance_4_1Completed != null))
      {
        InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
        SetTraderAcceptance_4_1Completed(this, new SetTraderAcceptance_4_1CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
      }
    }
    
    [SoapDocumentMethod("http://quarevia.com/webservices/ReportSCError", RequestNamespace = "http://quarevia.com/webservices/", ResponseNamespace = "http://quarevia.com/webservices/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
    public void ReportSCError(ErrorReportDS errorReport)
    {
      Invoke("ReportSCError", new object[] {
                        errorReport});
    }

    public void ReportSCErrorAsync(ErrorReportDS errorReport)
    {
      ReportSCErrorAsync(errorReport, null);
    }

    public void ReportSCErrorAsync(ErrorReportDS errorReport, object userState)
    {
      if ((ReportSCErrorOperationCompleted == null))
        ReportSCErrorOperationCompleted = OnReportSCErrorOperationCompleted;
      InvokeAsync("ReportSCError", new object[] {
                        errorReport}, ReportSCErrorOperationCompleted, userState);
    }
    
    private void OnReportSCErrorOperationCompleted(object arg)
    {
      if ((ReportSCErrorCompleted != null))
      {
        InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
        ReportSCErrorCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
      }
    }
    
    [SoapDocumentMethod("http://quarevia.com/webservices/ReportQUAREVIATraderError", RequestNamespace = "http://quarevia.com/webservices/", ResponseNamespace = "http://quarevia.com/webservices/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
    public void ReportQUAREVIATraderError(string errorMessage)
    {
      Invoke("ReportQUAREVIATraderError", new object[] {
                        errorMessage});
    }

    public void ReportQUAREVIATraderErrorAsync(string errorMessage)
    {
      ReportQUAREVIATraderErrorAsync(errorMessage, null);
    }

    public void ReportQUAREVIATraderErrorAsync(string errorMessage, object userState)
    {
      if ((ReportQUAREVIATraderErrorOperationCompleted == null))
        ReportQUAREVIATraderErrorOperationCompleted = OnReportQUAREVIATraderErrorOperationCompleted;
      InvokeAsync("ReportQUAREVIATraderError", new object[] {
                        errorMessage}, ReportQUAREVIATraderErrorOperationCompleted, userState);
    }
    
    private void OnReportQUAREVIATraderErrorOperationCompleted(object arg)
    {
      if ((ReportQUAREVIATraderErrorCompleted != null))
      {
        InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
        ReportQUAREVIATraderErrorCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
      }
    }
    
    [SoapDocumentMethod("http://quarevia.com/webservices/ParseOrders", RequestNamespace = "http://quarevia.com/webservices/", ResponseNamespace = "http://quarevia.com/webservices/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
    public ParsedOrdersDS ParseOrders(int traderID, int privateLabelID, string[] orders)
    {
      object[] results = Invoke("ParseOrders", new object[] {
                        traderID,
                        privateLabelID,
                        orders});
      return ((ParsedOrdersDS)(results[0]));
    }

    public void ParseOrdersAsync(int traderID, int privateLabelID, string[] orders)
    {
      ParseOrdersAsync(traderID, privateLabelID, orders, null);
    }

    public void ParseOrdersAsync(int traderID, int privateLabelID, string[] orders, object userState)
    {
      if ((ParseOrdersOperationCompleted == null))
        ParseOrdersOperationCompleted = OnParseOrdersOperationCompleted;
      InvokeAsync("ParseOrders", new object[] {
                        traderID,
                        privateLabelID,
                        orders}, ParseOrdersOperationCompleted, userState);
    }
    
    private void OnParseOrdersOperationCompleted(object arg)
    {
      if ((ParseOrdersCompleted != null))
      {
        InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
        ParseOrdersCompleted(this, new ParseOrdersCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
      }
    }
    
    [SoapDocumentMethod("http://quarevia.com/webservices/ParseOrders_4_1", RequestNamespace = "http://quarevia.com/webservices/", ResponseNamespace = "http://quarevia.com/webservices/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
    public ParsedOrdersDS ParseOrders_4_1(int traderID, string privateLabelName, string[] orders)
    {
      object[] results = Invoke("ParseOrders_4_1", new object[] {
                        traderID,
                        privateLabelName,
                        orders});
      return ((ParsedOrdersDS)(results[0]));
    }

    public void ParseOrders_4_1Async(int traderID, string privateLabelName, string[] orders)
    {
      ParseOrders_4_1Async(traderID, privateLabelName, orders, null);
    }

    public void ParseOrders_4_1Async(int traderID, string privateLabelName, string[] orders, object userState)
    {
      if ((ParseOrders_4_1OperationCompleted == null))
        ParseOrders_4_1OperationCompleted = OnParseOrders_4_1OperationCompleted;
      InvokeAsync("ParseOrders_4_1", new object[] {
                        traderID,
                        privateLabelName,
                        orders}, ParseOrders_4_1OperationCompleted, userState);
    }
    
    private void OnParseOrders_4_1OperationCompleted(object arg)
    {
      if ((ParseOrders_4_1Completed != null))
      {
        InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
        ParseOrders_4_1Completed(this, new ParseOrders_4_1CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
      }
    }
    
    [SoapDocumentMethod("http://quarevia.com/webservices/ParseOrdersExt", RequestNamespace = "http://quarevia.com/webservices/", ResponseNamespace = "http://quarevia.com/webservices/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
    public ParsedOrdersExtDS ParseOrdersExt(int traderID, int privateLabelID, string[] orders)
    {
      object[] results = Invoke("ParseOrdersExt", new object[] {
                        traderID,
                        privateLabelID,
                        orders});
      return ((ParsedOrdersExtDS)(results[0]));
    }

    public void ParseOrdersExtAsync(int traderID, int privateLabelID, string[] orders)
    {
      ParseOrdersExtAsync(traderID, privateLabelID, orders, null);
    }

    public void ParseOrdersExtAsync(int traderID, int privateLabelID, string[] orders, object userState)
    {
      if ((ParseOrdersExtOperationCompleted == null))
        ParseOrdersExtOperationCompleted = OnParseOrdersExtOperationCompleted;
      InvokeAsync("ParseOrdersExt", new object[] {
                        traderID,
                        privateLabelID,
                        orders}, ParseOrdersExtOperationCompleted, userState);
    }
    
    private void OnParseOrdersExtOperationCompleted(object arg)
    {
      if ((ParseOrdersExtCompleted != null))
      {
        InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
        ParseOrdersExtCompleted(this, new ParseOrdersExtCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
      }
    }
    
    [SoapDocumentMethod("http://quarevia.com/webservices/ParseOrdersExt_4_1", RequestNamespace = "http://quarevia.com/webservices/", ResponseNamespace = "http://quarevia.com/webservices/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
    public ParsedOrdersExtDS ParseOrdersExt_4_1(int traderID, string privateLabelName, string[] orders)
    {
      object[] results = Invoke("ParseOrdersExt_4_1", new object[] {
                        traderID,
                        privateLabelName,
                        orders});
      return ((ParsedOrdersExtDS)(results[0]));
    }

    public void ParseOrdersExt_4_1Async(int traderID, string privateLabelName, string[] orders)
    {
      ParseOrdersExt_4_1Async(traderID, privateLabelName, orders, null);
    }

    public void ParseOrdersExt_4_1Async(int traderID, string privateLabelName, string[] orders, object userState)
    {
      if ((ParseOrdersExt_4_1OperationCompleted == null))
        ParseOrdersExt_4_1OperationCompleted = OnParseOrdersExt_4_1OperationCompleted;
      InvokeAsync("ParseOrdersExt_4_1", new object[] {
                        traderID,
                        privateLabelName,
                        orders}, ParseOrdersExt_4_1OperationCompleted, userState);
    }
    
    private void OnParseOrdersExt_4_1OperationCompleted(object arg)
    {
      if ((ParseOrdersExt_4_1Completed != null))
      {
        InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
        ParseOrdersExt_4_1Completed(this, new ParseOrdersExt_4_1CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
      }
    }
    
    [SoapDocumentMethod("http://quarevia.com/webservices/GetFeatureEnablements", RequestNamespace = "http://quarevia.com/webservices/", ResponseNamespace = "http://quarevia.com/webservices/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
    public GetFeatureEnablementsResult GetFeatureEnablements(string username, string password, int privateLabel)
    {
      object[] results = Invoke("GetFeatureEnablements", new object[] {
                        username,
                        password,
                        privateLabel});
      return ((GetFeatureEnablementsResult)(results[0]));
    }

    public void GetFeatureEnablementsAsync(string username, string password, int privateLabel)
    {
      GetFeatureEnablementsAsync(username, password, privateLabel, null);
    }

    public void GetFeatureEnablementsAsync(string username, string password, int privateLabel, object userState)
    {
      if ((GetFeatureEnablementsOperationCompleted == null))
        GetFeatureEnablementsOperationCompleted = OnGetFeatureEnablementsOperationCompleted;
      InvokeAsync("GetFeatureEnablements", new object[] {
                        username,
                        password,
                        privateLabel}, GetFeatureEnablementsOperationCompleted, userState);
    }
    
    private void OnGetFeatureEnablementsOperationCompleted(object arg)
    {
      if ((GetFeatureEnablementsCompleted != null))
      {
        InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
        GetFeatureEnablementsCompleted(this, new GetFeatureEnablementsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
      }
    }
    
    [SoapDocumentMethod("http://quarevia.com/webservices/GetFeatureEnablements_4_1", RequestNamespace = "http://quarevia.com/webservices/", ResponseNamespace = "http://quarevia.com/webservices/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
    public GetFeatureEnablementsResult GetFeatureEnablements_4_1(string username, string password, string privateLabelName)
    {
      object[] results = Invoke("GetFeatureEnablements_4_1", new object[] {
                        username,
                        password,
                        privateLabelName});
      return ((GetFeatureEnablementsResult)(results[0]));
    }

    public void GetFeatureEnablements_4_1Async(string username, string password, string privateLabelName)
    {
      GetFeatureEnablements_4_1Async(username, password, privateLabelName, null);
    }

    public void GetFeatureEnablements_4_1Async(string username, string password, string privateLabelName, object userState)
    {
      if ((GetFeatureEnablements_4_1OperationCompleted == null))
        GetFeatureEnablements_4_1OperationCompleted = OnGetFeatureEnablements_4_1OperationCompleted;
      InvokeAsync("GetFeatureEnablements_4_1", new object[] {
                        username,
                        password,
                        privateLabelName}, GetFeatureEnablements_4_1OperationCompleted, userState);
    }
    
    private void OnGetFeatureEnablements_4_1OperationCompleted(object arg)
    {
      if ((GetFeatureEnablements_4_1Completed != null))
      {
        InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
        GetFeatureEnablements_4_1Completed(this, new GetFeatureEnablements_4_1CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
      }
    }
    
    [SoapDocumentMethod("http://quarevia.com/webservices/RequestDemoLogin", RequestNamespace = "http://quarevia.com/webservices/", ResponseNamespace = "http://quarevia.com/webservices/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
    public SmartClientWebServiceError RequestDemoLogin(string firstName, string lastName, string email, int plID)
    {
      object[] results = Invoke("RequestDemoLogin", new object[] {
                        firstName,
                        lastName,
                        email,
                        plID});
      return ((SmartClientWebServiceError)(results[0]));
    }

    public void RequestDemoLoginAsync(string firstName, string lastName, string email, int plID)
    {
      RequestDemoLoginAsync(firstName, lastName, email, plID, null);
    }

    public void RequestDemoLoginAsync(string firstName, string lastName, string email, int plID, object userState)
    {
      if ((RequestDemoLoginOperationCompleted == null))
        RequestDemoLoginOperationCompleted = OnRequestDemoLoginOperationCompleted;
      InvokeAsync("RequestDemoLogin", new object[] {
                        firstName,
                        lastName,
                        email,
                        plID}, RequestDemoLoginOperationCompleted, userState);
    }
    
    private void OnRequestDemoLoginOperationCompleted(object arg)
    {
      if ((RequestDemoLoginCompleted != null))
      {
        InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
        RequestDemoLoginCompleted(this, new RequestDemoLoginCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
      }
    }
    
    [SoapDocumentMethod("http://quarevia.com/webservices/RequestDemoLogin_4_1", RequestNamespace = "http://quarevia.com/webservices/", ResponseNamespace = "http://quarevia.com/webservices/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
    public SmartClientWebServiceError RequestDemoLogin_4_1(string firstName, string lastName, string email, string privateLabelName)
    {
      object[] results = Invoke("RequestDemoLogin_4_1", new object[] {
                        firstName,
                        lastName,
                        email,
                        privateLabelName});
      return ((SmartClientWebServiceError)(results[0]));
    }

    public void RequestDemoLogin_4_1Async(string firstName, string lastName, string email, string privateLabelName)
    {
      RequestDemoLogin_4_1Async(firstName, lastName, email, privateLabelName, null);
    }

    public void RequestDemoLogin_4_1Async(string firstName, string lastName, string email, string privateLabelName, object userState)
    {
      if ((RequestDemoLogin_4_1OperationCompleted == null))
        RequestDemoLogin_4_1OperationCompleted = OnRequestDemoLogin_4_1OperationCompleted;
      InvokeAsync("RequestDemoLogin_4_1", new object[] {
                        firstName,
                        lastName,
                        email,
                        privateLabelName}, RequestDemoLogin_4_1OperationCompleted, userState);
    }
    
    private void OnRequestDemoLogin_4_1OperationCompleted(object arg)
    {
      if ((RequestDemoLogin_4_1Completed != null))
      {
        InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
        RequestDemoLogin_4_1Completed(this, new RequestDemoLogin_4_1CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
      }
    }
    
    public new void CancelAsync(object userState)
    {
      base.CancelAsync(userState);
    }
    
    private bool IsLocalFileSystemWebService(string url)
    {
      if (((url == null) 
                  || (url == string.Empty)))
        return false;
      System.Uri wsUri = new System.Uri(url);
      if (((wsUri.Port >= 1024) 
                  && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0)))
        return true;
      return false;
    }

    public void TryToEstablishConnectionToCurrentUrl(Action<System.Net.IWebProxy> httpProxyAuthenticationFailedCallback)
    {
      System.Uri uri = new System.Uri(Url);
      System.Net.IWebProxy proxy = System.Net.WebRequest.DefaultWebProxy;
      if (proxy == null)
        return;
      if (proxy.GetProxy(uri) == uri)
        return;
      System.Net.WebRequest request = GetWebRequest(uri);
      request.Method = "HEAD";
      try
      {
        request.GetResponse();
      }
      catch (System.Net.WebException webException)
      {
        if (webException.Status != System.Net.WebExceptionStatus.ProtocolError)
          return;
        switch (((System.Net.HttpWebResponse)webException.Response).StatusCode)
        {
        case System.Net.HttpStatusCode.ProxyAuthenticationRequired:
        case System.Net.HttpStatusCode.Unauthorized:
          if (httpProxyAuthenticationFailedCallback == null)
            break;
          httpProxyAuthenticationFailedCallback(proxy);
          break;
        }
      }
    }
  }
}
