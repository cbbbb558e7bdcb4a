/*
 * Turns a line-time update message from the data server into a response object carrying a UTC
 * timestamp. The nested factory maps an ATime structure from the reader at its current position
 * and wraps the new response in a one-element array tagged with the request token. Visitors
 * receive the response through AcceptDataServerDataVisitor.
 */
using System;

using QUAREVIA.Trader.Core.MemoryMapping;


namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol
{
    public sealed class LineTimeUpdateResponse : BaseClientResponse<LineTimeUpdateResponse.LineTimeUpdateResponseFactory>
                                               , IDataServerData
    {
        #region Constructors

        public LineTimeUpdateResponse(uint token, DateTime timeUtc)
            : base(token)
        {
            _timeUtc = timeUtc;
        }


        public DateTime TimeStamp
        {
            get { return _timeUtc; }
        }
        #endregion


        #region IDataServerData Members

        /// <exclude />
        public void AcceptDataServerDataVisitor(IDataServerDataVisitor visitor)
        {
            visitor.VisitLineTimeUpdateResponse(this);
        }

        /// <summary>
        /// Tells if the response if finalizing
        /// </summary>
        public bool IsFinalizingResponse
        {
            // Always true, so a single line-time message is reported as completing its request.
            get { return true; }
        }
        #endregion


        #region DataServerDataFactory declaration

        public class LineTimeUpdateResponseFactory : IDataServerDataFactory
        {
            public IDataServerData[] CreateDataServerData(uint token, MemoryBinaryReader reader)
            {
                if (reader == null)
                    throw new ArgumentNullException("reader");

                // If the mapped ATime has no TimeUtc value, the timestamp falls back to
                // DateTime.MinValue instead of failing.
                ATime atime = reader.MapStructure<ATime>();
                return new IDataServerData[]
                    {
                        new LineTimeUpdateResponse(token, atime.TimeUtc ?? DateTime.MinValue)
                    };
            }
        }
        #endregion


        #region private data

        private readonly DateTime _timeUtc;
        #endregion
    }
}
