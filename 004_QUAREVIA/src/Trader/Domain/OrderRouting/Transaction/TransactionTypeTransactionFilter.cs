/*
 * Maps a broad TransactionType category onto sets of OrderTransactionType values. The constructor
 * accepts only four categories, and Matches switches on the stored category and tests the
 * transaction's Type against that category's set.
 */
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway;
using OrderTransactionType = QUAREVIA.Trader.DataAccess.Gateway.OrderTransactionType;

namespace QUAREVIA.Trader.Domain.OrderRouting.Transaction
{
    /// <summary>
    /// Filter transactions by its type
    /// </summary>
    public sealed class TransactionTypeTransactionFilter : TransactionFilterBase<TransactionType>
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="type">Transaction type that should be matched by the filter. 
        /// (it is combination of OderTransctionType). 
        /// Can be either Fill, Exception, Acknowledgement or New Fill</param>
        public TransactionTypeTransactionFilter(TransactionType type) : base(type)
        {
            // Any other TransactionType value fails this check, so filters are built only for the
            // four cases handled in Matches.
            QUAREVIAUtils.VerifyArgument(
                    type == TransactionType.Fill
                    || type == TransactionType.Exception
                    || type == TransactionType.Acknowledgement
                    || type == TransactionType.NewFill
                , "Unsupported TransactionType value for filtering.");
        }

        public override bool Matches(ITransaction transaction)
        {
            switch (FilterValue)
            {
                // Fill covers plain fills and also modified, cancelled and busted fills.
                case TransactionType.Fill:
                    return transaction.Type == OrderTransactionType.Fill ||
                           transaction.Type == OrderTransactionType.FillModified ||
                           transaction.Type == OrderTransactionType.FillCancelled ||
                           transaction.Type == OrderTransactionType.FillBusted;

                case TransactionType.Exception:
                    // Rejections, timeouts, expiry and failed modify, cancel or linked changes.
                    // FillBusted also appears under Fill, so a busted fill passes both filters.
                    return transaction.Type == OrderTransactionType.RejectedByGateway ||
                           transaction.Type == OrderTransactionType.InTransitTimeout ||
                           transaction.Type == OrderTransactionType.RejectedByFCM ||
                           transaction.Type == OrderTransactionType.Expired ||
                           transaction.Type == OrderTransactionType.ModifyRejected ||
                           transaction.Type == OrderTransactionType.CancelRejected ||
                           transaction.Type == OrderTransactionType.DisconnectedLiffeDisconnect ||
                           transaction.Type == OrderTransactionType.FillBusted ||
                           transaction.Type == OrderTransactionType.LinkedChangeRejected;

                case TransactionType.Acknowledgement:
                    // Acknowledgements of a placement, a cancellation or a modification.
                    return transaction.Type == OrderTransactionType.AckPlaced ||
                           transaction.Type == OrderTransactionType.AckCancelled ||
                           transaction.Type == OrderTransactionType.AckModified;

                case TransactionType.NewFill:
                    // NewFill narrows Fill down to plain fills only, without modifications,
                    // cancellations or busts.
                    return transaction.Type == OrderTransactionType.Fill;
            }

            // Fallback for a category that none of the cases handle.
            return false;
        }
    }
}
