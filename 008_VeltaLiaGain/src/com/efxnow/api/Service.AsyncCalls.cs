/*
 * Gives the adapter callback-style calls. Each sets the instance's Timeout, starts one web method
 * and passes the caller's callback and state through. loginAsync comes first: it records the user
 * and password that the order, deal and account calls send. Its result also sets the key that the
 * blotter calls send. The other calls only read these fields, so each uses the values of the most
 * recent login.
 */
namespace VeltaLia.Gain.com.efxnow.api
{
    using System;

    /// <summary>
    /// The callback-style calls the adapter makes. Each starts the web method that does the job
    /// with the user and password (or the key) of the last login, and calls back when it is done.
    /// Amounts go to the service in lots: where a call is given units and the lot size, the units
    /// are divided by the lot size.
    /// </summary>
    public partial class Service
    {
        /// <summary>
        /// Holds the account GUID from the most recent successful login; a failed login or an error
        /// while ending the call empties it.
        /// </summary>
        private string key = string.Empty;
        /// <summary>
        /// Kept as given to loginAsync and sent with every call made by user and password.
        /// </summary>
        private string password;
        private string userID;

        /// <summary>
        /// Logs in: the account object of user and password; its GUID is the key of the blotter calls.
        /// </summary>
        public IAsyncResult loginAsync(string user, string pwd, int applicationReference, string clientInfo, bool isAccountComplete, int timeoutMs, AsyncCallback callback, object asyncState)
        {
            // User and password are stored before the server answers, so later calls use them even
            // if the login fails.
            userID = user;
            password = pwd;
            // Timeout is one value for the whole instance, and each call sets its own before
            // starting.
            Timeout = timeoutMs;
            // The caller's callback is wrapped so the key is set before it runs, and the same
            // IAsyncResult is handed on.
            return BeginGetAccountObject(user, pwd, string.Empty, clientInfo == null ? string.Empty : clientInfo, new AsyncCallback(delegate(IAsyncResult ar)
                {
                    try
                    {
                        objAccount account = EndGetAccountObject(ar);
                        key = account.Success ? account.GUID : string.Empty;
                    }
                    catch (Exception)
                    {
                        key = string.Empty;
                    }
                    // With a null callback the login only sets the key.
                    if (callback != null)
                        callback(ar);
                }), asyncState);
        }

        public IAsyncResult accountListAsync(string requestUrl, bool isAccountComplete, string requestSource, int timeoutMs, AsyncCallback callback, object asyncState)
        {
            Timeout = timeoutMs;
            return BeginGetAccount(userID, password, string.Empty, callback, asyncState);
        }

        public IAsyncResult accountFeaturesAsync(string requestUrl, bool isAccountComplete, string requestSource, int timeoutMs, AsyncCallback callback, object asyncState)
        {
            Timeout = timeoutMs;
            return BeginGetAccountServices(userID, password, string.Empty, callback, asyncState);
        }

        public IAsyncResult accountInformationAsync(string requestUrl, bool isAccountComplete, string requestSource, int timeoutMs, AsyncCallback callback, object asyncState)
        {
            Timeout = timeoutMs;
            return BeginGetMarginBlotter(key, callback, asyncState);
        }

        public IAsyncResult symbolDetailsAsync(string symbol, string requestUrl, bool isAccountComplete, string requestSource, int applicationReference, int timeoutMs, AsyncCallback callback, object asyncState)
        {
            Timeout = timeoutMs;
            return BeginGetSymbolBlotter(key, callback, asyncState);
        }

        public IAsyncResult placeSingleOrderAsync(string wantsWhen, string orderBasis, string buySell, string amount, string pair, string customerReference,
            string rate, double stopPrice, double limitPrice, string stopType, string triggerCondition, string requestUrl, string requestSource,
            string expiry, string side, string lotSize, int timeoutMs, AsyncCallback callback, object asyncState)
        {
            Timeout = timeoutMs;
            return BeginPlaceSingleOrder(userID, password, pair, expiry, buySell, amount, rate, orderBasis, callback, asyncState);
        }

        /// <summary>
        /// Changes amount and rate of a working order; expiry, side and basis stay as they are.
        /// </summary>
        public IAsyncResult modifySingleOrderAsync(string orderConfirmation, string pair, string quantity, string rate, string customerReference,
            double limitPrice, double triggerPrice, string requestUrl, int applyNettingMethod, bool isAccountComplete, string requestSource,
            int lotSize, int timeoutMs, AsyncCallback callback, object asyncState)
        {
            Timeout = timeoutMs;
            // Integer division drops any remainder: 250000 units with a lot size of 100000 go as 2
            // lots. Quantity text that is not an integer throws a FormatException, and a lot size
            // of 0 throws a DivideByZeroException, before any request is sent.
            return BeginModifySingleOrder(userID, password, orderConfirmation, string.Empty, string.Empty,
                Convert.ToString(Convert.ToInt32(quantity) / lotSize), rate, string.Empty, callback, asyncState);
        }

        public IAsyncResult cancelOrderByOrderIdAsync(string orderReference, string confirm, bool isAccountComplete, int accountReference, int successfulCount,
            int timeoutMs, AsyncCallback callback, object asyncState)
        {
            Timeout = timeoutMs;
            return BeginCancelOrderByOrderID(userID, password, orderReference, callback, asyncState);
        }

        public IAsyncResult dealRequestAtBestAsync(string pair, string quantity, string buySell, string requestUrl, string lotSize, string customerReference,
            string dealReference, int slippage, string requestSource, string timeInForce, string timeInForceStart, string timeInForceDuration,
            bool isAccountComplete, string requestSource2, int applicationReference, int timeoutMs, AsyncCallback callback, object asyncState)
        {
            Timeout = timeoutMs;
            // The lot size arrives as text and is converted as well; the same division applies,
            // with the same exceptions on non-integer text or a lot size of 0.
            return BeginDealRequestAtBest(userID, password, pair, buySell,
                Convert.ToString(Convert.ToInt32(quantity) / Convert.ToInt32(lotSize)), callback, asyncState);
        }

        public IAsyncResult orderListAsync(string user, string pwd, bool isAccountComplete, string requestSource, int firstOrder, int lastOrder,
            int applicationReference, int timeoutMs, AsyncCallback callback, object asyncState)
        {
            Timeout = timeoutMs;
            // The order blotter is fetched with the key of the last login.
            return BeginGetOrderBlotter(key, callback, asyncState);
        }

        public IAsyncResult dealListAsync(string requestUrl, int firstDeal, int lastDeal, bool isAccountComplete, int applicationReference, string requestSource,
            int timeoutMs, AsyncCallback callback, object asyncState)
        {
            Timeout = timeoutMs;
            return BeginGetDealBlotter(key, callback, asyncState);
        }

        public IAsyncResult positionListAsync(string requestUrl, bool isAccountComplete, string requestSource, int timeoutMs, AsyncCallback callback, object asyncState)
        {
            Timeout = timeoutMs;
            return BeginGetPositionBlotter(key, callback, asyncState);
        }
    }
}
