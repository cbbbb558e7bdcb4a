/*
 * Wraps a service result in a success flag, built through three factories that set Ok, Value and
 * Message together.
 */
namespace Modal.OpenApi.Models
{
    /// <summary>
    /// 服務回應訊息: Ok 為 true 時 Value 為結果，否則 Message 說明失敗原因
    /// </summary>
    public class ResponseMessage<T>
    {
        public bool Ok { get; set; }

        public string Message { get; set; }

        public T Value { get; set; }

        public static ResponseMessage<T> Create(T value)
            => new ResponseMessage<T> { Ok = true, Value = value };

        /// <summary>
        /// When T is string, a call with one string argument binds to this overload instead of
        /// Create(T), so it yields a failure rather than a value.
        /// </summary>
        public static ResponseMessage<T> Create(string message)
            => new ResponseMessage<T> { Ok = false, Message = message };

        /// <summary>
        /// Ok is false here even though Value is set, so callers must test Ok, not Value, to tell
        /// success.
        /// </summary>
        public static ResponseMessage<T> Create(T value, string message)
            => new ResponseMessage<T> { Ok = false, Value = value, Message = message };
    }
}
