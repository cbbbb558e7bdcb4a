/*
 * Pairs a message type with its bytes. A null byte array becomes an empty one, so Data is never
 * null.
 */
namespace QUAREVIA.DotNets
{
    /// <summary>A message of a session: its type and bytes.</summary>
    public sealed class NetsMessage
    {
        private readonly int _msgType;
        private readonly byte[] _data;

        public NetsMessage(int msgType, byte[] data)
        {
            _msgType = msgType;
            // The array is kept by reference, so later changes the caller makes to it show through
            // Data.
            _data = data ?? new byte[0];
        }

        public int MsgType
        {
            get { return _msgType; }
        }

        public byte[] Data
        {
            get { return _data; }
        }
    }
}
