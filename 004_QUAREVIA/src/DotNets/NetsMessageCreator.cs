namespace QUAREVIA.DotNets
{
    /// <summary>Builds the messages that the library itself answers.</summary>
    public static class NetsMessageCreator
    {
        public enum ConnInfoMode : byte
        {
            Unsubscribe = 0,
            Subscribe = 1
        }

        /// <summary>
        /// Asks for the session's connection information; with Subscribe it comes again when
        /// the connection is made.
        /// </summary>
        public static NetsMessage CreateGetConnInfoMessage(ConnInfoMode mode)
        {
            return new NetsMessage(Native.UnsafeNativeMethods.NETS_MSG_GET_CONN_INFO, new[] { (byte)mode });
        }
    }
}
