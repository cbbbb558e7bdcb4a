namespace QUAREVIA.Trader.DataAccess.AuthServiceWebReference
{
    using System.CodeDom.Compiler;

    [GeneratedCode("System.Web.Services", "2.0.50727.5420")]
    public delegate void AuthenticateCqgtCompletedEventHandler(object sender, AuthenticateCqgtCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "2.0.50727.5420")]
    public delegate void AuthenticateCqgtExtCompletedEventHandler(object sender, AuthenticateCqgtExtCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "2.0.50727.5420")]
    public delegate void BalanceClientCompletedEventHandler(object sender, BalanceClientCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "2.0.50727.5420")]
    public delegate void GetVersionCompletedEventHandler(object sender, GetVersionCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "2.0.50727.5420")]
    public delegate void LogOutCompletedEventHandler(object sender, LogOutCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "2.0.50727.5420")]
    public delegate void ReauthenticateCqgtCompletedEventHandler(object sender, ReauthenticateCqgtCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "2.0.50727.5420")]
    public delegate void ReauthenticateCqgtExtCompletedEventHandler(object sender, ReauthenticateCqgtExtCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "2.0.50727.5420")]
    public delegate void ReportClientActivityCompletedEventHandler(object sender, ReportClientActivityCompletedEventArgs e);
}
