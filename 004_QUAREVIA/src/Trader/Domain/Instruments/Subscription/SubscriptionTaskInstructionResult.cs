namespace QUAREVIA.Trader.Domain.Instruments.Subscription
{
    /// <summary>
    /// Status of a subscription task instruction response.
    /// </summary>
    internal sealed class SubscriptionTaskInstructionResult
    {
        #region Public Properties
        public readonly ResultStatus Status;
        public readonly uint Token;
        #endregion
        #region Constructors
        private SubscriptionTaskInstructionResult(ResultStatus status,
            uint token)
        {
            Status = status;
            Token = token;
        }

        /// <summary>
        /// Results without a token carry token 0.
        /// </summary>
        private SubscriptionTaskInstructionResult(ResultStatus status) : this(status, 0)
        {
        }
        #endregion

        #region Types
        public enum ResultStatus : byte
        {
            /// <summary>
            /// Everything OK
            /// </summary>
            Success,
            /// <summary>
            /// The instruction got a Last response. This should mean the subscription data could not
            /// be loaded from file and no further responses on this token should be expected.
            /// </summary>
            Last,
            /// <summary>
            /// Could not handle the response for some reason, check log. E.g. 'Invalid token'. 
            /// </summary>
            Error
        }
        #endregion

        #region Factory methods
        /// <summary>
        /// Success carries the token the response arrived on; Last and Error results carry token 0.
        /// </summary>
        public static SubscriptionTaskInstructionResult CreateSuccessResult(uint token)
        {
            return new SubscriptionTaskInstructionResult(ResultStatus.Success, token);
        }

        public static SubscriptionTaskInstructionResult CreateCompleteResult()
        {
            return new SubscriptionTaskInstructionResult(ResultStatus.Last);
        }

        public static SubscriptionTaskInstructionResult CreateFailedResult()
        {
            return new SubscriptionTaskInstructionResult(ResultStatus.Error);
        }
        #endregion
    }
}
