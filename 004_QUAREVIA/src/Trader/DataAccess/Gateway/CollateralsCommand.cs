/*
 * Sends one collateral inquiry for one account and delivers the report that answers it. The
 * constructor fixes a fresh GUID as the inquiry id and builds the COLLINQ request once, and
 * GetRequestMessage always returns that same object. DispatchResponse claims a response only when
 * it is a collateral report carrying that id. Cancel only suppresses the callback: a matching
 * report is still claimed afterwards, so it is consumed rather than left for other commands.
 */
using System;
using System.Globalization;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;

namespace QUAREVIA.Trader.DataAccess.Gateway
{
    /// <summary>Asks for the collateral report of an account; the report with the same inquiry id answers it.</summary>
    public sealed class CollateralsCommand : IGatewayCommand
    {
        private readonly GatewayCollateralInquiry _request;
        private readonly Action<GatewayCollateralReport> _completed;
        private ThreadSafeBoolean _cancelled;

        public CollateralsCommand(int accountId, Action<GatewayCollateralReport> completed)
        {
            AccountId = accountId;
            InquiryId = Guid.NewGuid().ToString();
            _completed = completed;
            _request = new GatewayCollateralInquiry
            {
                InquiryId = InquiryId,
                AccountId = new GatewayAccountId { Value = accountId.ToString(CultureInfo.InvariantCulture) }
            };
        }

        public int AccountId { get; private set; }

        public string InquiryId { get; private set; }

        public IGatewayRequest GetRequestMessage()
        {
            return _request;
        }

        public bool DispatchResponse(IGatewayResponse response)
        {
            var report = response as GatewayCollateralReport;
            if (report == null || report.InquiryId != InquiryId)
                return false;

            if (!_cancelled.GetValue())
                _completed(report);
            return true;
        }

        public void Cancel()
        {
            _cancelled.SetValue(true);
        }
    }
}
