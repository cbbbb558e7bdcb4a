/*
 * Holds the enablements request name and its two column names as static read-only strings that all
 * callers share.
 */
namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements
{
    public static class Constants
    {
        public static readonly string RequestName = "disallowedtradintrfelem";

        public static class ColumnNames
        {
            public static readonly string FcmId = "fcmid";
            public static readonly string TradingInterfaceElementID = "TradingInterfaceElementID";
        }        
    }
}
