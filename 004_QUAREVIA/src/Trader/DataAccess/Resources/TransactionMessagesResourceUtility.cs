namespace QUAREVIA.Trader.DataAccess.Resources
{
    /// <summary>
    /// Localizes the messages of transactions (order rejects and the like). No translated table of
    /// them ships, so a message stands as the gateway sent it, trimmed, and counts as localized.
    /// </summary>
    public static class TransactionMessagesResourceUtility
    {
        public static bool LocalizeTransactionMessage(string message, int rejectCode, out string localized)
        {
            localized = message == null ? string.Empty : message.Trim();
            return true;
        }
    }
}
