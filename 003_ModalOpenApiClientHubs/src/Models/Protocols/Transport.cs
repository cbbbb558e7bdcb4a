/*
 * Generic envelope that pairs a pushed value with its sequence number and extra parameters, and
 * converts straight to the value.
 */
namespace Modal.OpenApi.Models.Protocols
{
    /// <summary>
    /// 推播傳輸封包: 資料、序號與附帶參數 (Parameters[0] 為股票代碼)
    /// </summary>
    public class Transport<T>
    {
        public T Value { get; set; }

        public long SeqNum { get; set; }

        public object[] Parameters { get; set; }

        public static Transport<T> Create(T value, long seqNum, params object[] parameters)
            => new Transport<T> { Value = value, SeqNum = seqNum, Parameters = parameters };

        /// <summary>
        /// Lets a transport be used wherever T is expected. It reads Value, so a null transport
        /// throws NullReferenceException.
        /// </summary>
        public static implicit operator T(Transport<T> transport) => transport.Value;
    }
}
