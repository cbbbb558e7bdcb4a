/*
 * Bit widths for fixed-width fields of communication messages, handed to the bit writer and reader
 * so that both sides of a message use the same field size.
 */
namespace QUAREVIA.Framework.Domain.Data.Communication
{
    public static class CommunicationWidths
    {
        public static readonly int ORIGINATOR_SYSTEM_ID = 32; //System ID
        public static readonly int ORIGINATOR_MESSAGE_ID = 32; 
        public static readonly int EXCHANGE_ID = 32;
        public static readonly int INSTRUMENT_ID = 32;
        public static readonly int LOGIN_SESSION_KEY = 32; //Login session key
        public static readonly int RTS_SYSTEM_KEY = 32;
        public static readonly int TIMESTAMP = 64;
        public static readonly int AUDIT_RECORD_ID = 32;

    }
}
