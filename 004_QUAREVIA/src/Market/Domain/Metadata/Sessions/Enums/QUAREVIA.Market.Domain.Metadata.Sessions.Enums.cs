/*
 * Byte-backed enums for session group kinds and for the day that a volume and open-interest update
 * refers to.
 */
namespace QUAREVIA.Market.Domain.Metadata.Sessions.Enums
{
    public enum SessionGroupType : byte
    {
        /// <summary>
        /// Invalid is 0 and 2 is skipped; Undefined = 99 sits apart from the run that ends at 33.
        /// </summary>
        Invalid = 0,
        CurrentDay = 1,
        Morning = 3,
        Afternoon = 4,
        Evening = 5,
        Night = 6,
        Pit = 7,
        EveningPit = 8,
        Globex = 9,
        Access = 10,
        ProjectAAfternoon = 11,
        ProjectANight = 12,
        Sycom = 13,
        APT = 14,
        NYPit = 15,
        NYEvening = 16,
        FarEastern = 17,
        Dublin = 18,
        European = 19,
        American = 20,
        ATS = 21,
        ProjectADay = 22,
        CONNECT = 23,
        GlobexNight = 24,
        GlobexDay = 25,
        ACE = 26,
        CONNECTEvening = 27,
        Curb = 28,
        ETS = 29,
        eCBOT = 30,
        HKE = 31,
        eCDy = 32,
        eCNt = 33,
        Undefined = 99
    }

    public enum VolumeAndOpenInterestUpdateDay : byte
    {
        Today,
        Yesterday,
        DayBeforeYesterday,
        TwoDaysBeforeYesterday,
        /// <summary>
        /// Undefined is 99 here, while the similar DayOffsetType uses 255 for Unknown.
        /// </summary>
        Undefined = 99,
    }
}
