/*
 * Reads a session-ended message as an error code in its first four bytes and a sub code in the
 * next four, so the data must hold at least eight bytes.
 */
using System;

namespace QUAREVIA.DotNets.Payload
{
    /// <summary>The library's message that a session ended, with the reason.</summary>
    public class ErrorMessagePayload
    {
        private readonly NetsError _netsError;

        public ErrorMessagePayload(NetsMessage msg)
        {
            _netsError = new NetsError((NetsErrorCode)BitConverter.ToInt32(msg.Data, 0), BitConverter.ToUInt32(msg.Data, 4));
        }

        public static bool IsValidMessage(NetsMessage msg)
        {
            return msg.MsgType == Native.UnsafeNativeMethods.NETS_MSG_ERROR;
        }

        public NetsError NetsError
        {
            get { return _netsError; }
        }
    }
}
