using System;

namespace QUAREVIA.Trader.DataAccess.DataServer.Enums
{
    /// <summary>Request type of a client request header (ClientRequestDataWithoutLength).</summary>
    public enum ClientDataRequestType : byte
    {
        TimeLine = 1,
        EnableDataFiltering = 2,
        DOMBookInfo = 3,
        MasterTableDataRequest1 = 4,
        FilterListRequest3 = 5
    }

    /// <summary>Lists a filter list request adds the contract numbers to, or removes them from.</summary>
    [Flags]
    public enum FilterListTypes : uint
    {
        None = 0
    }

    /// <summary>Type of an element of a master table buffer (InfoEntityHeader.Type).</summary>
    public enum MTDataType : byte
    {
        MT_CONTRACT = 1,
        MT_COMMODITY = 2,
        MT_OPTIONLD = 3
    }
}
