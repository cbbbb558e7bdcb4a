namespace QUAREVIA.Framework.Domain.Data.TimeSeries
{
  using System;
  using System.Text;

  using QUAREVIA.Framework.Core.Utility;

  /// <summary>
  /// Provides methods for converting parameters of bar and time and sales time series to parameters of the
  /// 'GetTimeSeries' command.
  /// </summary>
  public static class IcTimeSeriesDataConverter
  {
    /// <summary>
    /// Used in SessionSpecification. Converts from IC values. Denotes <see cref="SessionFilterCode.PrimaryOnly"/> filter.
    /// </summary>
    private const string PRIMARY_ONLY_SESSION_FILTER = "primaryOnly";

    /// <summary>
    /// Used in SessionSpecification. Converts from IC values. Denotes <see cref="SessionFilter.All"/> filter.
    /// </summary>
    private const string ALL_SESSION_FILTER = "all";

    /// <summary>
    /// Used in SessionSpecification. Converts from IC values. Denotes <see cref="SessionFlags.IncludeHolidays"/> flag.
    /// </summary>
    private const string INCLUDE_HOLIDAYS_SESSION_FLAG = "includeHolidays";

    /// <summary>
    /// Used in SessionSpecification. Converts from IC values. Denotes <see cref="SessionFlags.DailyFromIntraday"/> flag.
    /// </summary>
    private const string DAILY_FROM_INTRADAY_SESSION_FLAG = "dailyFromIntraday";

    /// <summary>
    /// Used in SessionSpecification. Converts from IC values. Denotes <see cref="SessionFlags.AlignToClock"/> flag.
    /// </summary>
    private const string ALIGN_TO_CLOCK_SESSION_FLAG = "alignToClock";

    /// <summary>
    /// Used in RecalculationMode. Converts from IC values. Denotes <see cref="RecalculationModeCode.NoUpdates"/> mode.
    /// </summary>
    private const int NO_UPDATES_RECALCULATION_MODE = 1;

    /// <summary>
    /// Used in RecalculationMode. Converts from IC values. Denotes <see cref="RecalculationModeCode.EveryTick"/> mode.
    /// </summary>
    private const int ON_EVERY_TICK_RECALCULATION_MODE = 2;

    /// <summary>
    /// Used in RecalculationMode. Converts from IC values. Denotes <see cref="RecalculationModeCode.EndOfBar"/> mode.
    /// </summary>
    private const int AT_END_OF_BAR_RECALCULATION_MODE = 3;

    // ReSharper disable once InconsistentNaming
    /// <summary>
    /// Used in RecalculationMode. Converts from IC values. Denotes <see cref="RecalculationModeCode.EndOfBarAndPeriod"/> mode.
    /// </summary>
    private const int EVERY_N_SECONDS_RECALCULATION_MODE = 4;

    private const uint DEFAULT_END_OF_BAR_AND_PERIOD_INTERVAL = 60;

    #region Time interval

    /// <summary>
    /// Converts int value to a strongly typed <see cref="TimeInterval"/> object.
    /// </summary>
    /// <param name="interval">Int time interval.</param>
    /// <returns>Time interval object.</returns>
    public static TimeInterval ToTimeInterval(int interval)
    {
      // Positive values are minute counts; values above 1439 fail the range check in Minutely.
      if (interval >= 1)
      {
        return TimeInterval.Minutely((uint)interval);
      }

      // Zero and negative values are fixed codes: 0 daily, then -1 weekly down to -5 yearly.
      switch (interval)
      {
        case 0:
          return TimeInterval.Daily();
        case -1:
          return TimeInterval.Weekly();
        case -2:
          return TimeInterval.Monthly();
        case -3:
          return TimeInterval.Quarterly();
        case -4:
          return TimeInterval.Semiannual();
        case -5:
          return TimeInterval.Yearly();
        default:
          throw new InvalidOperationException(string.Format("Unsupported time interval value to convert from: {0}.", interval));
      }
    }

    /// <summary>
    /// Converts a strongly typed <see cref="TimeInterval"/> object to int value.
    /// </summary>
    /// <param name="timeInterval">Time interval object.</param>
    /// <returns>Int time interval.</returns>
    public static int FromTimeInterval(TimeInterval timeInterval)
    {
      QUAREVIAUtils.VerifyArgumentNotNull(timeInterval, "timeInterval");

      TimeIntervalCode typeCode = timeInterval.Code;
      switch (typeCode)
      {
        case TimeIntervalCode.Minutely:
          // The inverse of ToTimeInterval: minutely gives the positive count, other codes give 0
          // to -5.
          return (int)timeInterval.NumberOfIntervals;
        case TimeIntervalCode.Daily:
          return 0;
        case TimeIntervalCode.Weekly:
          return -1;
        case TimeIntervalCode.Monthly:
          return -2;
        case TimeIntervalCode.Quarterly:
          return -3;
        case TimeIntervalCode.Semiannual:
          return -4;
        case TimeIntervalCode.Yearly:
          return -5;
        default:
          throw new InvalidOperationException(string.Format("Unsupported time interval type: {0}.", typeCode));
      }
    }

    #endregion

    #region Tick filter

    /// <summary>
    /// Converts int value to a strongly typed <see cref="TickFilters"/> object.
    /// </summary>
    /// <param name="tickFilter">Int tick filter.</param>
    /// <returns>Tick filter object.</returns>
    public static TickFilters ToTickFilter(int tickFilter)
    {
      // A plain cast; values outside the enum are not rejected.
      return (TickFilters)tickFilter;
    }

    /// <summary>
    /// Converts a strongly typed <see cref="TickFilters"/> object to int value.
    /// </summary>
    /// <param name="tickFilter">Tick filter object.</param>
    /// <returns>Int tick filter.</returns>
    public static int FromTickFilter(TickFilters tickFilter)
    {
      return (int)tickFilter;
    }

    #endregion

    #region Continuation

    /// <summary>
    /// Converts <see cref="Continuation"/> object from IC <paramref name="continuationType"/>, <paramref name="equalize"/> and <paramref name="days"/> data.
    /// </summary>
    /// <param name="continuationType">Type of the continuation.</param>
    /// <param name="equalize">The equalize flag.</param>
    /// <param name="days">The number of roll over days used for adjustment.</param>
    /// <returns>A continuation object.</returns>
    public static Continuation ToContinuation(int continuationType, int equalize, int days)
    {
      // Any non-zero equalize value means true.
      bool doEqualize = Convert.ToBoolean(equalize);
      switch (continuationType)
      {
        case 0:
          return Continuation.NoContinuation();
        case 1:
          return Continuation.Standard(ContinuationMode.Commodity);
        case 2:
          return Continuation.Standard(ContinuationMode.Contract);
        case 3:
          // A negative days value wraps to a very large uint in this cast.
          return Continuation.Adjusted(ContinuationMode.Commodity, doEqualize, (uint)days);
        case 4:
          return Continuation.Adjusted(ContinuationMode.Contract, doEqualize, (uint)days);
        case 5:
          // Active continuation takes no roll-over days, so days is ignored here.
          return Continuation.Active(ContinuationMode.Commodity, doEqualize);
        case 6:
          return Continuation.Active(ContinuationMode.Contract, doEqualize);
        default:
          // Verify is expected to throw on an unknown type; the null is returned only if it does
          // not.
          QUAREVIAUtils.VerifyArgument(false, "Unknown continuationType type.");
          return null;
      }
    }

    /// <summary>
    /// Converts <paramref name="continuation"/> object to IC <paramref name="continuationType"/>, <paramref name="equalize"/> and <paramref name="days"/> data.
    /// </summary>
    /// <param name="continuation">The continuation.</param>
    /// <param name="continuationType">Type of the continuation.</param>
    /// <param name="equalize">The equalize flag.</param>
    /// <param name="days">The number of roll over days used for adjustment.</param>
    public static void FromContinuation(Continuation continuation, out int continuationType, out int equalize, out int days)
    {
      QUAREVIAUtils.VerifyArgumentNotNull(continuation, "continuation");

      // Each out value depends on the continuation alone: days is 0 unless it is an
      // AdjustedContinuation, and equalize is 0 or 1.
      continuationType = getContinuationType(continuation);
      equalize = getEqualize(continuation);
      days = getRollOverDays(continuation);
    }

    #endregion

    #region Session Specification

    /// <summary>
    /// Converts <see cref="SessionSpecification"/> object from IC <paramref name="sessionRestriction"/> data.
    /// </summary>
    /// <param name="customSessionName">A name of custom session group.</param>
    /// <param name="customSessionTypeId">An unique identifier of custom session group.</param>
    /// <param name="sessionRestriction">The session restriction. Contains information about <see cref="SessionFilter"/>
    /// and <see cref="SessionFlags"/>.</param>
    /// <returns>A SessionSpecification object.</returns>
    public static SessionSpecification ToSessionSpecification(string customSessionName, string customSessionTypeId, string sessionRestriction)
    {
      // The restriction must hold at least a filter token; names are optional and empty means the
      // standard group.
      QUAREVIAUtils.VerifyArgumentNotNullOrEmpty(sessionRestriction, "sessionRestriction");

      SessionSpecification sessionSpec = new SessionSpecification();

      // Create session group.
      sessionSpec.SessionGroup = string.IsNullOrEmpty(customSessionName)
        ? SessionGroup.QuareviaStandard()
        : SessionGroup.Custom(customSessionName, customSessionTypeId);

      // Format: a filter token, then optional space-separated flags, for example "primaryOnly
      // includeHolidays alignToClock".
      string[] sessionRestrictionSplitted = sessionRestriction.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
      if (sessionRestrictionSplitted.Length == 0)
      {
        // Reached when the string has only spaces; Verify is expected to throw before the index
        // below.
        Log.Error("[IcTimeSeriesDataConverter] ToSessionSpecification: {0}", "Wrong Session Restriction.");
        QUAREVIAUtils.Verify(false, "Wrong Session Restriction.");
      }

			string sessionFilter = sessionRestrictionSplitted[0];
      // Ordinal, case-sensitive comparison: "PrimaryOnly" would not match and falls through to the
      // numeric parse.
      if (string.Compare(sessionFilter, PRIMARY_ONLY_SESSION_FILTER) == 0)
      {
        sessionSpec.SessionFilter = SessionFilter.PrimaryOnly();
      }
      else if (string.Compare(sessionFilter, ALL_SESSION_FILTER) == 0)
      {
        sessionSpec.SessionFilter = SessionFilter.All();
      }
      else
      {
        byte sessionBitMask;
        // Otherwise the token must be a byte bit mask from 0 to 255, for example "3"; any other
        // text is an error.
        if (byte.TryParse(sessionFilter, out sessionBitMask))
        {
          sessionSpec.SessionFilter = SessionFilter.Custom(sessionBitMask);
        }
        else
        {
          string errorMessage = string.Format("Wrong Session Filter: {0}.", sessionFilter);
          Log.Error("[IcTimeSeriesDataConverter] ToSessionSpecification: {0}", errorMessage);
          QUAREVIAUtils.Verify(false, errorMessage);
        }
      }

      if (sessionRestrictionSplitted.Length > 1)
      {
        SessionFlags sessionFlags = SessionFlags.None;
        // Searches the whole string, not single tokens, so a flag name inside a longer word also
        // matches.
        if (sessionRestriction.Contains(INCLUDE_HOLIDAYS_SESSION_FLAG))
        {
          sessionFlags |= SessionFlags.IncludeHolidays;
        }

        if (sessionRestriction.Contains(DAILY_FROM_INTRADAY_SESSION_FLAG))
        {
          sessionFlags |= SessionFlags.DailyFromIntraday;
        }

        if (sessionRestriction.Contains(ALIGN_TO_CLOCK_SESSION_FLAG))
        {
          sessionFlags |= SessionFlags.AlignToClock;
        }

        // Extra tokens that match no known flag count as an error rather than being ignored.
        if (sessionFlags == SessionFlags.None)
        {
          Log.Error("[IcTimeSeriesDataConverter] ToSessionSpecification: {0}", "Unsupported Session Flags.");
          QUAREVIAUtils.Verify(false, "Unsupported Session Flags.");
        }

        sessionSpec.SessionFlags = sessionFlags;
      }

      return sessionSpec;
    }

    /// <summary>
    /// Converts <paramref name="sessionSpecification"/> object to IC <paramref name="customSessionName"/>, <paramref name="customSessionTypeId"/> and <paramref name="sessionRestriction"/> data.
    /// </summary>
    /// <param name="sessionSpecification">The session specification.</param>
    /// <param name="customSessionName">A name of custom session group.</param>
    /// <param name="customSessionTypeId">An unique identifier of custom session group.</param>
    /// <param name="sessionRestriction">The session restriction. Contains information about <see cref="SessionFilter"/>
    /// and <see cref="SessionFlags"/>.</param>
    public static void FromSessionSpecification(
      SessionSpecification sessionSpecification, out string customSessionName, out string customSessionTypeId, out string sessionRestriction)
    {
      QUAREVIAUtils.VerifyArgumentNotNull(sessionSpecification, "sessionSpecification");

      // For the standard group the name is null and the type id is empty, so the reverse call
      // picks the standard group again.
      customSessionName = getCustomSessionName(sessionSpecification);
      string filterCode = getFilterCode(sessionSpecification);
      string sessionFlags = getSessionFlags(sessionSpecification);
      customSessionTypeId = getCustomSessionTypeId(sessionSpecification);
      // Flags come with a leading space each, for example "all" + " includeHolidays" gives "all
      // includeHolidays", the form ToSessionSpecification parses.
      sessionRestriction = string.Format("{0}{1}", filterCode, sessionFlags);
    }

    #endregion

    #region Recalculation Mode

    /// <summary>
    /// Converts <see cref="RecalculationMode"/> object from IC <paramref name="mode"/> and <paramref name="period"/> data.
    /// </summary>
    /// <param name="mode">The recalculation mode.</param>
    /// <param name="period">The interval to recalculate with in seconds in case of <paramref name="mode"/> is equal to <see cref="RecalculationModeCode.EndOfBarAndPeriod"/>.</param>
    /// <returns>A <see cref="RecalculationMode"/> object.</returns>
    public static RecalculationMode ToRecalculationMode(int mode, int period)
    {
      switch (mode)
      {
        case NO_UPDATES_RECALCULATION_MODE:
          return RecalculationMode.NoUpdates();
        case ON_EVERY_TICK_RECALCULATION_MODE:
          return RecalculationMode.EveryTick();
        case AT_END_OF_BAR_RECALCULATION_MODE:
          return RecalculationMode.EndOfBar();
        case EVERY_N_SECONDS_RECALCULATION_MODE:
          // A negative period wraps to a large uint in this cast.
          return RecalculationMode.EndOfBarAndPeriod((uint)period);
        default:
          QUAREVIAUtils.Verify(false, "Unknown recalculation mode value to convert from: {0}", mode);
          return null;
      }
    }

    /// <summary>
    /// Converts <see cref="RecalculationMode"/> object to IC <paramref name="mode"/> and <paramref name="period"/> data.
    /// </summary>
    /// <param name="recalculationMode">The recalculation mode.</param>
    /// <param name="mode">The recalculation mode.</param>
    /// <param name="period">The interval to recalculate with in seconds in case of <paramref name="recalculationMode"/> is <see cref="EndOfBarAndPeriodRecalculationMode"/>.</param>
    public static void FromRecalculationMode(RecalculationMode recalculationMode, out int mode, out uint period)
    {
      // Every mode except EndOfBarAndPeriod reports the default period of 60 seconds.
      period = DEFAULT_END_OF_BAR_AND_PERIOD_INTERVAL;
      switch (recalculationMode.Code)
      {
        case RecalculationModeCode.NoUpdates:
          mode = NO_UPDATES_RECALCULATION_MODE;
          break;
        case RecalculationModeCode.EveryTick:
          mode = ON_EVERY_TICK_RECALCULATION_MODE;
          break;
        case RecalculationModeCode.EndOfBar:
          mode = AT_END_OF_BAR_RECALCULATION_MODE;
          break;
        case RecalculationModeCode.EndOfBarAndPeriod:
          mode = EVERY_N_SECONDS_RECALCULATION_MODE;
          // A mode with this code is cast to EndOfBarAndPeriodRecalculationMode to read its
          // seconds.
          period = ((EndOfBarAndPeriodRecalculationMode)recalculationMode).Seconds;
          break;
        default:
          QUAREVIAUtils.Verify(false, "Unknown recalculation mode: {0}", recalculationMode.Code);
          // Gives the out parameter a value if Verify does not throw.
          mode = -1;
          break;
      }
    }

    #endregion

    private static void verifyContinuationType(Continuation continuation)
    {
      // No continuation must carry mode None; every other type needs Commodity or Contract.
      if (continuation.Code == ContinuationCode.NoContinuation)
      {
        QUAREVIAUtils.Verify(
          continuation.Mode == ContinuationMode.None,
          "Invalid Continuation Mode: {0}.",
          continuation.Mode);

        return;
      }

      QUAREVIAUtils.Verify(
        continuation.Mode == ContinuationMode.Commodity || continuation.Mode == ContinuationMode.Contract,
        "Invalid Continuation Mode: {0}.",
        continuation.Mode);
    }

    private static int getContinuationType(Continuation continuation)
    {
      verifyContinuationType(continuation);

      // Type numbers: 0 none, then 1 and 2 standard, 3 and 4 adjusted, 5 and 6 active, each as
      // commodity then contract, the inverse of ToContinuation.
      switch (continuation.Code)
      {
        case ContinuationCode.NoContinuation:
          return 0;
        case ContinuationCode.Standard:
          switch (continuation.Mode)
          {
            case ContinuationMode.Commodity:
              return 1;
            case ContinuationMode.Contract:
              return 2;
          }

          break;
        case ContinuationCode.Adjusted:
          switch (continuation.Mode)
          {
            case ContinuationMode.Commodity:
              return 3;
            case ContinuationMode.Contract:
              return 4;
          }

          break;
        case ContinuationCode.Active:
          switch (continuation.Mode)
          {
            case ContinuationMode.Commodity:
              return 5;
            case ContinuationMode.Contract:
              return 6;
          }

          break;

        default:
          throw new InvalidOperationException(string.Format(
            "Invalid continuation type or mode. Type: {0}, Mode: {1}.", continuation.Code, continuation.Mode));
      }

      // Invalid combination of continuation type and mode.
      return 0;
    }

    private static int getRollOverDays(Continuation continuation)
    {
      int rollOverDays = 0;

      AdjustedContinuation adjustedContinuation = continuation as AdjustedContinuation;
      if (adjustedContinuation != null)
      {
        // Roll-over days apply only to the adjusted kind; all others give 0.
        rollOverDays = (int)adjustedContinuation.RollOverDays;
      }

      return rollOverDays;
    }

    private static int getEqualize(Continuation continuation)
    {
      return Convert.ToInt32(continuation.EqualizeCloses);
    }

    private static string getCustomSessionName(SessionSpecification sessionSpecification)
    {
      string customSessionName = null;
      if (!sessionSpecification.SessionGroup.IsQuareviaStandard)
      {
        customSessionName = sessionSpecification.SessionGroup.GroupName;
      }

      return customSessionName;
    }

    private static string getCustomSessionTypeId(SessionSpecification sessionSpecification)
    {
      SessionGroup sessionGroup = sessionSpecification.SessionGroup;
      if (!sessionGroup.IsQuareviaStandard)
      {
        return sessionGroup.GroupTypeId.ToString();
      }

      return string.Empty;
    }

    private static string getFilterCode(SessionSpecification sessionSpecification)
    {
      SessionFilterCode filterCode = sessionSpecification.SessionFilter.Code;
      switch (filterCode)
      {
        case SessionFilterCode.PrimaryOnly:
          return PRIMARY_ONLY_SESSION_FILTER;
        case SessionFilterCode.All:
          return ALL_SESSION_FILTER;
        case SessionFilterCode.Custom:
          byte sessionBitMask = ((CustomSessionFilter)sessionSpecification.SessionFilter).SessionBitMask;
          // A custom filter is sent as its decimal bit mask, for example 5 becomes "5", which the
          // reverse call parses with byte.TryParse.
          return sessionBitMask.ToString();
        default:
          string errorMessage = string.Format("Unsupported Session Filter: {0}.", filterCode);
          Log.Error("[IcTimeSeriesDataConverter] getFilterCode: {0}", errorMessage);
          throw new InvalidOperationException(errorMessage);
      }
    }

    private static string getSessionFlags(SessionSpecification sessionSpecification)
    {
      SessionFlags sessionFlags = sessionSpecification.SessionFlags;

      StringBuilder sessionFlagsStringBuilder = new StringBuilder();
      // Flags are always written in this fixed order, each with a leading space; no flags gives an
      // empty string.
      if ((sessionFlags & SessionFlags.IncludeHolidays) == SessionFlags.IncludeHolidays)
      {
        sessionFlagsStringBuilder.AppendFormat(" {0}", INCLUDE_HOLIDAYS_SESSION_FLAG);
      }

      if ((sessionFlags & SessionFlags.DailyFromIntraday) == SessionFlags.DailyFromIntraday)
      {
        sessionFlagsStringBuilder.AppendFormat(" {0}", DAILY_FROM_INTRADAY_SESSION_FLAG);
      }

      if ((sessionFlags & SessionFlags.AlignToClock) == SessionFlags.AlignToClock)
      {
        sessionFlagsStringBuilder.AppendFormat(" {0}", ALIGN_TO_CLOCK_SESSION_FLAG);
      }

      return sessionFlagsStringBuilder.ToString();
    }
  }
}
