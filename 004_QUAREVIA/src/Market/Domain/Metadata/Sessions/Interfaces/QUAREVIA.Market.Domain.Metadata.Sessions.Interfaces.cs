/*
 * Session descriptions. An exchange session descriptor gives ids, an effective time range, group
 * data and flags, and per-commodity session metadata returns descriptors for a requested time
 * range.
 */
namespace QUAREVIA.Market.Domain.Metadata.Sessions.Interfaces
{
    using QUAREVIA.Framework.Domain.Data;
    using QUAREVIA.Framework.Domain.DataContract;
    using QUAREVIA.Market.Domain.Metadata.Sessions.Enums;
    using System.Collections;
    using System.Collections.Generic;

    public interface IExchangeSessionDescriptor
    {
        int SessionId { get; }
        int ExchangeSessionId { get; }

        TimeRange EffectiveTimeRange { get; }
        SessionGroupType SessionGroupType { get; }
        string GroupName { get; }
        string GroupAbbreviation { get; }
        bool IsPrimary { get; }
        bool IsTradeable { get; }
        bool IsErrorReportingSession { get; }

        /// <summary>
        /// These are non-generic ILists, so their elements come back as object and must be cast.
        /// </summary>
        IList ExchangeSessionDOWDescriptors { get; }
        IList SessionHolidayDescriptors { get; }
    }

    public interface IInstrumentSessionMetadata : ISerializable
    {
        int CommodityId { get; }
        /// <summary>
        /// This method takes an ITimeRange, while descriptors expose the TimeRange type.
        /// </summary>
        IList<IExchangeSessionDescriptor> GetExchangeSessionDescriptorsForTimeRange(ITimeRange timeRange);
    }
}
