namespace QUAREVIA.Trader.DataAccess.Network
{
    /// <summary>The data of a message a channel received, with its payload type.</summary>
    public class PayloadBase
    {
        public PayloadBase(PayloadDataType type, byte[] data)
        {
            Type = type;
            Data = data;
        }

        public PayloadDataType Type { get; private set; }

        public byte[] Data { get; private set; }
    }
}
