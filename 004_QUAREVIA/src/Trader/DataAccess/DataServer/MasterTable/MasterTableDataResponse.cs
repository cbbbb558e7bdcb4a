/*
 * Represents the data server's replies to a master table request. A data response carries the
 * entries parsed from one body together with the request token. A complete response only marks the
 * end of that request, and IsFinalizingResponse tells the two apart. The parser calls each nested
 * factory with the token and a reader bounded to the body, and visitors reach the right handler
 * through AcceptDataServerDataVisitor.
 */
using System.Collections.Generic;
using QUAREVIA.Trader.Core.MemoryMapping;
using QUAREVIA.Trader.DataAccess.DataServer.Protocol;
using QUAREVIA.Trader.DataAccess.DataServer.Protocol.MasterTable;

namespace QUAREVIA.Trader.DataAccess.DataServer.MasterTable
{
    /// <summary>A part of the master table a request asked for; more parts may follow until the complete response.</summary>
    public sealed class MasterTableDataResponse : BaseClientResponse<MasterTableDataResponse.MasterTableDataResponseFactory>, IDataServerData
    {
        public MasterTableDataResponse(uint token, List<IMasterTableData> masterTableData)
            : base(token)
        {
            MasterTableData = masterTableData;
        }

        public List<IMasterTableData> MasterTableData { get; private set; }

        public bool IsFinalizingResponse
        {
            // False because further data parts or the complete response still follow for the same
            // token.
            get { return false; }
        }

        public void AcceptDataServerDataVisitor(IDataServerDataVisitor visitor)
        {
            visitor.VisitMasterTableDataResponse(this);
        }

        public sealed class MasterTableDataResponseFactory : IDataServerDataFactory
        {
            public IDataServerData[] CreateDataServerData(uint token, MemoryBinaryReader reader)
            {
                // The whole body becomes one response, so the array always has exactly one
                // element.
                return new IDataServerData[] { new MasterTableDataResponse(token, MTBufferParser.ParseMTData(reader)) };
            }
        }
    }

    /// <summary>The last response to a master table request.</summary>
    public sealed class MasterTableDataCompleteResponse : BaseClientResponse<MasterTableDataCompleteResponse.MasterTableDataCompleteFactory>, IDataServerData
    {
        public MasterTableDataCompleteResponse(uint token)
            : base(token)
        {
        }

        public bool IsFinalizingResponse
        {
            get { return true; }
        }

        public void AcceptDataServerDataVisitor(IDataServerDataVisitor visitor)
        {
            visitor.VisitMasterTableCompleteResponse(this);
        }

        public sealed class MasterTableDataCompleteFactory : IDataServerDataFactory
        {
            public IDataServerData[] CreateDataServerData(uint token, MemoryBinaryReader reader)
            {
                // The body is never read; only the token is kept.
                return new IDataServerData[] { new MasterTableDataCompleteResponse(token) };
            }
        }
    }
}
