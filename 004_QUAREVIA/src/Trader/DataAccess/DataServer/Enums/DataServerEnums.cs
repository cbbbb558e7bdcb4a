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
        /// <summary>Add the contracts to the list of contracts whose quotes the client gets.</summary>
        Subscribe = 1,
        /// <summary>Remove the contracts from that list.</summary>
        Unsubscribe = 2
    }

    /// <summary>Type of an element of a master table buffer (InfoEntityHeader.Type).</summary>
    public enum MTDataType : byte
    {
        MT_CONTRACT = 1,
        MT_COMMODITY = 2,
        MT_OPTIONLD = 3
    }
}
