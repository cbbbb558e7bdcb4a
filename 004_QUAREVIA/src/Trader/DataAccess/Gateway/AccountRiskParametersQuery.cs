/*
 * Asks the gateway for the margin settings of one or all accounts and turns the reply into typed
 * rows. GatewayAccountRiskParameters builds the query with its six columns and parses the returned
 * data list, finding each column by name and converting flag and mode text.
 * AccountRiskParametersQuery is the command the gateway runs: it hands out the query and matches
 * responses against it. It then passes either the parsed rows to the completed callback or a
 * message to the error callback, unless Cancel was called first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.Domain.OrderRouting.Utility;

namespace QUAREVIA.Trader.DataAccess.Gateway
{
    /// <summary>The "accountriskparameters" query: how the client calculates the margins of each account.</summary>
    public static class GatewayAccountRiskParameters
    {
        public const string RequestName = "accountriskparameters";
        public const string AccountId_columnName = "gwacctid";
        public const string MarginEnabled_columnName = "marginenabled";
        public const string MvoBestBidAsk_columnName = "mvobba";
        public const string MvoInPurchasingPower_columnName = "mvoinpp";
        public const string OteBestBidAsk_columnName = "otebba";
        public const string OteInPurchasingPower_columnName = "oteinpp";

        /// <summary>
        /// GetData reads the cells by position in this array, so indexes[0] is the account id and
        /// indexes[5] is the OTE mode. Reordering the array changes that mapping.
        /// </summary>
        private static readonly string[] _columns =
        {
            AccountId_columnName, MarginEnabled_columnName, MvoBestBidAsk_columnName,
            MvoInPurchasingPower_columnName, OteBestBidAsk_columnName, OteInPurchasingPower_columnName
        };

        /// <summary>The risk parameters of an account.</summary>
        public sealed class ResponseRow
        {
            public int AccountId { get; internal set; }
            public bool MarginSubsystemEnabledForAccount { get; internal set; }
            public bool CalculateMvoUsingBestBidAsk { get; internal set; }
            public PurchasingPowerCalculationMode MvoInPurchasingPower { get; internal set; }
            public bool CalculateOteUsingBestBidAsk { get; internal set; }
            public PurchasingPowerCalculationMode OteInPurchasingPower { get; internal set; }
        }

        /// <summary>The query for one account, or for all accounts when accountId is null.</summary>
        public static QLISTType GetQuery(int? accountId)
        {
            // A null id leaves ACCTID null, so the query covers all accounts. A given id is
            // formatted with the invariant culture.
            return new QLISTType
            {
                qtype = RequestName,
                ACCTID = accountId == null ? null : new[] { new GatewayAccountId { Value = accountId.Value.ToString(CultureInfo.InvariantCulture) } },
                QCOLUMN = _columns.Select(c => new QCOLUMNType { name = c }).ToArray()
            };
        }

        public static IEnumerable<ResponseRow> GetData(GatewayDataList list)
        {
            // Missing Columns count as none, which then fails the check below.
            var names = (list.Columns ?? new QCOLUMNType[0]).Select(c => c.name).ToList();
            // Columns are found by name, so the response may order them differently. If gwacctid
            // is the second column, indexes[0] is 1, and an absent name gives -1.
            var indexes = _columns.Select(c => names.IndexOf(c)).ToArray();
            if (indexes.Any(i => i < 0))
                throw new ApplicationException(string.Format("The response to the {0} query was missing one or more expected columns", RequestName));

            // Because this is an iterator, nothing runs, not even the column check, until
            // enumeration starts.
            foreach (var row in list.GetData().Select(r => r.ToArray()))
            {
                yield return new ResponseRow
                {
                    AccountId = GatewayUtilities.ConvertIntFromGWFormat(row[indexes[0]]),
                    MarginSubsystemEnabledForAccount = isTrue(row[indexes[1]]),
                    CalculateMvoUsingBestBidAsk = isTrue(row[indexes[2]]),
                    MvoInPurchasingPower = toMode(row[indexes[3]]),
                    CalculateOteUsingBestBidAsk = isTrue(row[indexes[4]]),
                    OteInPurchasingPower = toMode(row[indexes[5]])
                };
            }
        }

        private static bool isTrue(string value)
        {
            // Y and 1 match exactly and true matches in any case. Anything else, null included, is
            // false.
            return value == "Y" || value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }

        private static PurchasingPowerCalculationMode toMode(string value)
        {
            PurchasingPowerCalculationMode mode;
            // Enum.TryParse ignores case and also accepts numeric text. Null or an unknown name
            // yields Disabled.
            return Enum.TryParse(value, true, out mode) ? mode : PurchasingPowerCalculationMode.Disabled;
        }
    }

    /// <summary>Asks for the risk parameters of one or all accounts and hands the rows or the error on.</summary>
    public sealed class AccountRiskParametersQuery : IGatewayCommand
    {
        private readonly GatewayQuery _request;
        private readonly Action<IEnumerable<GatewayAccountRiskParameters.ResponseRow>> _completed;
        private readonly Action<string> _errorOccurred;
        /// <summary>
        /// Set by Cancel and checked before any callback runs.
        /// </summary>
        private ThreadSafeBoolean _cancelled;

        private AccountRiskParametersQuery(int? accountId,
            Action<IEnumerable<GatewayAccountRiskParameters.ResponseRow>> completed, Action<string> errorOccurred)
        {
            // Built once. GetRequestMessage returns this instance and DispatchResponse matches
            // against it.
            _request = new GatewayQuery(GatewayAccountRiskParameters.GetQuery(accountId));
            _completed = completed;
            _errorOccurred = errorOccurred;
        }

        public static AccountRiskParametersQuery CreateQueryForAllAccounts(
            Action<IEnumerable<GatewayAccountRiskParameters.ResponseRow>> completed, Action<string> errorOccurred)
        {
            return new AccountRiskParametersQuery(null, completed, errorOccurred);
        }

        public static AccountRiskParametersQuery CreateQueryForOneAccount(int accountId,
            Action<IEnumerable<GatewayAccountRiskParameters.ResponseRow>> completed, Action<string> errorOccurred)
        {
            return new AccountRiskParametersQuery(accountId, completed, errorOccurred);
        }

        public IGatewayRequest GetRequestMessage()
        {
            return _request;
        }

        public bool DispatchResponse(IGatewayResponse response)
        {
            // The cast throws for a response that is not this IGatewayMatch. Match is given this
            // command's own request and processResponse as its handler, and its result is
            // returned.
            return ((IGatewayMatch<GatewayQuery, GatewayQueryResponse>)response).Match(_request, processResponse);
        }

        public void Cancel()
        {
            _cancelled.SetValue(true);
        }

        private void processResponse(GatewayQueryResponse response)
        {
            // After Cancel, neither callback runs.
            if (_cancelled.GetValue())
                return;

            // The first GatewayDataList among the items is used and any others are ignored.
            var list = response.Items == null ? null : response.Items.OfType<GatewayDataList>().FirstOrDefault();
            if (list == null)
            {
                // Uses the response's own message text when there is one, and a fixed message
                // otherwise.
                _errorOccurred(response.Message == null ? "No account risk parameters received." : response.Message.Text);
                return;
            }

            List<GatewayAccountRiskParameters.ResponseRow> rows;
            try
            {
                // ToList forces the iterator here, so a missing column throws inside this try and
                // becomes an error callback.
                rows = GatewayAccountRiskParameters.GetData(list).ToList();
            }
            catch (ApplicationException ex)
            {
                _errorOccurred(ex.Message);
                return;
            }
            // Called outside the try, so an ApplicationException thrown by the callback is not
            // turned into an error callback.
            _completed(rows);
        }
    }
}
