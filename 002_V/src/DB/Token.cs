using V.DB.Payload;

namespace V.DB
{
    /// <summary>
    /// A value delivered at a path. The value is read from its payload on first use; Unwrap reads
    /// it at once, so the token stays valid after the payload's buffer goes back to its pool.
    /// </summary>
    public class Token<T>
    {
        IFlexObject _payload;
        T _value;

        public Token(string[] path, IFlexObject payload)
        {
            Path = path;
            _payload = payload;
        }

        public string[] Path { get; }

        public T Value
        {
            get
            {
                Unwrap();
                return _value;
            }
        }

        public Token<T> Unwrap()
        {
            lock (this)
            {
                if (_payload != null)
                {
                    _value = _payload.ToObject<T>();
                    _payload = null;
                }
            }
            return this;
        }
    }
}
