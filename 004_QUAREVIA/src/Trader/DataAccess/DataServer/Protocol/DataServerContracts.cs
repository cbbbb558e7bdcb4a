using System;
using System.IO;
using System.Runtime.InteropServices;
using QUAREVIA.Trader.Core.MemoryMapping;
using QUAREVIA.Trader.DataAccess.DataServer.Enums;
using QUAREVIA.Trader.DataAccess.DataServer.MasterTable;

namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol
{
    /// <summary>A request to the data server; its token matches the responses to the request.</summary>
    public interface IDataServerRequestData : IStructureSerializer
    {
        uint Token { get; set; }
    }

    /// <summary>A message from the data server.</summary>
    public interface IDataServerData
    {
        /// <summary>The token of the request the message answers; 0 for messages no request asked for.</summary>
        uint Token { get; }

        /// <summary>True when no more responses to the request follow.</summary>
        bool IsFinalizingResponse { get; }

        void AcceptDataServerDataVisitor(IDataServerDataVisitor visitor);
    }

    /// <summary>Handles each kind of data server message.</summary>
    public interface IDataServerDataVisitor
    {
        void VisitMasterTableNotAvailableResponse(MasterTableNotAvailableResponse response);

        void VisitLineTimeUpdateResponse(LineTimeUpdateResponse response);

        void VisitServerPingRequest(ServerPingRequest request);

        void VisitMasterTableDataResponse(MasterTableDataResponse response);

        void VisitMasterTableCompleteResponse(MasterTableDataCompleteResponse response);

        void VisitDoMBookInfoResponse(DoMBookInfoResponse response);

        void VisitRealTimeDataFilteringResponse(RealTimeDataFilteringResponse response);
    }

    /// <summary>Builds the messages of one response type from the body of a data server response.</summary>
    public interface IDataServerDataFactory
    {
        IDataServerData[] CreateDataServerData(uint token, MemoryBinaryReader reader);
    }

    /// <summary>Turns a payload of the data server into its messages.</summary>
    public interface IDataServerParser
    {
        /// <summary>The messages of the payload; null when it holds none the client handles.</summary>
        IDataServerData[] ParseData(byte[] data);
    }

    /// <summary>
    /// Base of the responses of one type: the token of the request, and the factory that builds
    /// responses of the type, one instance for all of them.
    /// </summary>
    public abstract class BaseClientResponse<TFactory> where TFactory : IDataServerDataFactory, new()
    {
        public static readonly TFactory Factory = new TFactory();

        protected BaseClientResponse(uint token)
        {
            Token = token;
        }

        public uint Token { get; private set; }
    }

    /// <summary>The header of a client request without its length field.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ClientRequestDataWithoutLength
    {
        public uint Token;
        public ClientDataRequestType RequestType;
        public byte SubType;
        public byte ReturnDirect;

        public ClientRequestDataWithoutLength(uint serialNum, ClientDataRequestType requestType, byte subType, bool returnDirect)
        {
            Token = serialNum;
            RequestType = requestType;
            SubType = subType;
            ReturnDirect = returnDirect ? (byte)1 : (byte)0;
        }
    }

    /// <summary>The header of a security buffer request: token, request type and length of the body.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SecBufRequestData : IDataServerRequestData
    {
        private uint _token;
        public readonly byte RequestType;
        public readonly int Length;

        public SecBufRequestData(uint sessionSecurityId, int requestType, int length)
        {
            _token = sessionSecurityId;
            RequestType = (byte)requestType;
            Length = length;
        }

        public uint Token
        {
            get { return _token; }
            set { _token = value; }
        }

        public unsafe int StructureSize
        {
            get { return sizeof(SecBufRequestData); }
        }

        public unsafe void Serialize(MemoryStream destination)
        {
            var copy = this;
            MemoryBinaryWriter.MemoryCopy((byte*)&copy, destination, StructureSize);
        }
    }

    /// <summary>The body header of a filter list request: the lists and the number of contract numbers that follow.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MTRequestContractListData : IStructureSerializer
    {
        public readonly FilterListTypes Lists;
        public readonly uint Count;

        public MTRequestContractListData(FilterListTypes lists, uint count)
        {
            Lists = lists;
            Count = count;
        }

        public unsafe int StructureSize
        {
            get { return sizeof(MTRequestContractListData); }
        }

        public unsafe void Serialize(MemoryStream destination)
        {
            var copy = this;
            MemoryBinaryWriter.MemoryCopy((byte*)&copy, destination, StructureSize);
        }
    }

    /// <summary>
    /// A line time: minutes since 1900 in the line's time zone (US Central Standard Time, six
    /// hours behind UTC); 0 means no time.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ATime : IMappableStructure
    {
        public static readonly DateTime BaseDate = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private static readonly TimeSpan CST_OFFSET = TimeSpan.FromHours(6);

        private uint _minutes;

        public ATime(uint minutes)
        {
            _minutes = minutes;
        }

        public uint Minutes
        {
            get { return _minutes; }
        }

        public DateTime? TimeUtc
        {
            get { return _minutes == 0 ? (DateTime?)null : BaseDate.Add(CST_OFFSET).AddMinutes(_minutes); }
        }

        /// <summary>The date a count of days since 1/1/1900 stands for.</summary>
        public static DateTime GetDateSince1900Utc(uint days)
        {
            return BaseDate.AddDays(days);
        }

        /// <summary>The line time of a minute of the line's day that begins at <paramref name="dayBeginning"/>.</summary>
        public static ATime ConstructFromCST(DateTime dayBeginning, int minutesOfDay)
        {
            return new ATime((uint)((dayBeginning.Date - BaseDate.Date).TotalMinutes + minutesOfDay));
        }

        public unsafe int StructureSize
        {
            get { return sizeof(ATime); }
        }

        public unsafe void CastStructure(byte* pointer)
        {
            this = *(ATime*)pointer;
        }
    }

    /// <summary>A request got no response in time.</summary>
    [Serializable]
    public sealed class ClientRequestTimeoutException : QUAREVIA.Trader.Core.Exceptions.QUAREVIAException
    {
        public ClientRequestTimeoutException()
            : base("The data server did not answer the request in time.")
        {
        }
    }
}

namespace QUAREVIA.Trader.DataAccess.DataServer
{
    /// <summary>Constants of the data server protocol.</summary>
    public static class DataServerConstants
    {
        /// <summary>The price that stands for no price.</summary>
        public const double INVALID_PRICE = -1e+28;

        /// <summary>The first data feed version whose master table records have the 2013 layout.</summary>
        public const int ARCHIVE_VERSION_2013 = 2013;
    }
}
