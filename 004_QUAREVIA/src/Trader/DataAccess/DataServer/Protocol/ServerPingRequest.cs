/*
 * Outgoing ping message for the data server that carries a caller-supplied byte payload. It has no
 * request token (always 0), reports itself as finalizing, and dispatches to VisitServerPingRequest
 * so the visitor decides how to handle it.
 */
using System.Diagnostics;


namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol
{
    /// <summary>
    /// ServerPing request.
    /// </summary>
    public sealed class ServerPingRequest : IDataServerData
    {
        #region Constructors

        public ServerPingRequest(byte[] data)
        {
            // The array reference is stored as given, so later changes the caller makes to it show
            // up through Data.
            _data = data;
        }
        #endregion


        #region public properties

        public uint Token
        {
            [DebuggerStepThrough]
            get { return 0; }
        }

        public bool IsFinalizingResponse
        {
            [DebuggerStepThrough]
            get { return true; }
        }

        /// <summary>
        /// Data to be sent to the data server
        /// </summary>
        public byte[] Data
        {
            [DebuggerStepThrough]
            get { return _data; }
        }
        #endregion


        #region public methods

        /// <exclude />
        public void AcceptDataServerDataVisitor(IDataServerDataVisitor visitor)
        {
            visitor.VisitServerPingRequest(this);
        }
        #endregion


        #region private data

        private readonly byte[] _data;
        #endregion
    }
}
