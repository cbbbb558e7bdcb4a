namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
    /// <summary>Contains information about order rejection.</summary>
    /// <seealso cref="IOrder.OrderRejected"/>
    /// <since>5.7</since>
    public sealed class OrderRejectInfo
    {
        /// <summary>Creates a new <see cref="OrderRejectInfo"/> instance.</summary>
        /// <param name="order">Rejected order.</param>
        /// <param name="rejectCode">Reject code.</param>
        /// <param name="message">Message from the gateway.</param>
        internal OrderRejectInfo(IOrder order, int rejectCode, string message)
        {
            Order = order;
            RejectCode = rejectCode;
            Message = message;
        }

        /// <summary>Gets the order for which this rejection notification was fired.</summary>
        public IOrder Order { get; private set; }

        /// <summary>Gets whether <see cref="RejectCode"/> was specified.</summary>
        /// <see cref="RejectCode"/>
        public bool IsRejectCodeSpecified
        {
            // int.MinValue is reserved to mean "no code", so a real reject code of that value
            // would read as unspecified.
            get { return RejectCode != UNDEFINED_REJECT_CODE; }
        }

        /// <summary>Gets the reject code.</summary>
        /// <remarks>
        /// <para><see cref="IsRejectCodeSpecified"/> must be explicitly checked for <see cref="UNDEFINED_REJECT_CODE"/>.</para>
        /// </remarks>
        public int RejectCode { get; private set; }

        /// <summary>Gets a gateway message describing order rejection.</summary>
        public string Message { get; private set; }

        /// <summary>
        /// The sentinel for a missing reject code. It must stay distinct from any code the gateway
        /// sends.
        /// </summary>
        private static int UNDEFINED_REJECT_CODE = int.MinValue;
    }
}
