using System;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.DataAccess.DataServer.Price;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
    /// <summary>
    /// Exposes information about a new trailing price sent to the Gateway.
    /// </summary>
    public class GatewayTrailingPrice
    {
        #region Public Members

        /// <summary>
        /// When.
        /// </summary>
        public readonly DateTime When;

        /// <summary>
        /// OriginalIDFromGW.
        /// </summary>
        public readonly int OriginalIDFromGW;

        /// <summary>
        /// GuidFromClient.
        /// </summary>
        public readonly Guid GuidFromClient;

        /// <summary>
        /// AccountID.
        /// </summary>
        public readonly int AccountID;

        /// <summary>
        /// Trailing stop price.
        /// </summary>
        public readonly ScaledPrice TrailingStopPrice;

        /// <summary>
        /// Trailing limit price.
        /// </summary>
        public readonly ScaledPrice TrailingLimitPrice;

        /// <summary>
        /// Creates instance of trailing price object.
        /// </summary>
        public GatewayTrailingPrice(
            LWORDERMODType trailingPrice
            )
        {
            //
            // Check arguments
            //
            GatewayUtilities.CheckLWORDERMODStructure(trailingPrice);

            //
            // Assign to public fields
            //
            When = GatewayUtilities.ConvertDateTimeFromGWFormat(trailingPrice.when);
            // Structure checks run first, so the required fields converted below are expected to
            // be present.
            OriginalIDFromGW = GatewayUtilities.ConvertIntFromGWFormat(trailingPrice.orderid);
            GuidFromClient = new Guid(trailingPrice.poguid);
            AccountID = GatewayUtilities.ConvertIntFromGWFormat(trailingPrice.gwacctid);
            // Either trailing price may be missing; the optional converter lets a modification
            // carry only a stop or only a limit.
            TrailingStopPrice =
                GatewayUtilities.ConvertPriceFromGWFormatOptional(trailingPrice.newstpprice);
            TrailingLimitPrice =
                GatewayUtilities.ConvertPriceFromGWFormatOptional(trailingPrice.newlmtprice);
        }

        #endregion
    }
}
