/*
 * Builds a price series for an instrument, period and date range. It reuses in-memory pool series
 * where it can and requests the rest from the instrument in slices. GetBars normalises the range
 * and clones the period and session, then derives session boundaries with GetNextBeginEnd. Under a
 * per-instrument lock it searches the shared poolBars list for a matching base series. It then
 * loops over slices split at contract rollovers and at the start of the current trading day, trims
 * and merges each delivered slice into the result, and registers the result as a client of a pool
 * series. GetBarsNow hands the first queued BarsRequest to its connection, GetClose reads a bar's
 * close, and GetCurrentTradingDayBegin finds the begin of the session for the current trading day.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using VeltaLia.Cbi;

namespace VeltaLia.Data
{
    public partial class Bars : IDataSeries, IDisposable
    {
        /// <summary>
        /// The returned series has From and To set to the normalised from and to. An
        /// OutOfMemoryException yields an empty series instead, and other exceptions are rethrown
        /// wrapped with the same message. The key from LockRequestForInstrument is held for the
        /// whole call and released with Monitor.Exit in the finally block, so requests for the same
        /// instrument full name do not overlap.
        /// </summary>
        internal static Bars GetBars(Instrument instrument, Period period, DateTime from, DateTime to, Session pSession, bool splitAdjusted, bool dividendAdjusted, bool forceReloadFromProvider, bool calculateContractOffset)
        {
            // Dates before Globals.MinDate are raised to it, and the time of day is dropped, so
            // the range always starts at midnight.
            if (from < Globals.MinDate)
                from = Globals.MinDate;
            from = from.Date;

            // Clone in case the period or session is stored as a shared coditioning variable or special
            // property in the calling strategy
            period = (Period) period.Clone();
            // The clones are what get stored on pooled series later (the session is cloned again
            // at 379), so later changes by the caller do not reach them.
            pSession = (Session) pSession.Clone();
            // Like from, to keeps only its date, so a to of 15:30 is treated as midnight of that
            // day.
            to = to.Date;

            // During replay the end of the range is raised to at least the replay start date, so
            // the range reaches the point where replay begins.
            if (Globals.ReplayConnection != null && Globals.ReplayConnection.Options is ReplayOptions)
            {
                if (to < (Globals.ReplayConnection.Options as ReplayOptions).FromTime.Date)
                {
                    to = (Globals.ReplayConnection.Options as ReplayOptions).FromTime.Date;
                }
            }

            var dayBegin = Globals.MinDate;
            var dayEnd = Globals.MinDate;
            // The second argument asks for minute-style session boundaries when the period is
            // Minute. dayBeginForDataFrom is the begin of the first session at or after from, and
            // step 502 later drops bars that lie before it.
            pSession.GetNextBeginEnd(from, period.Id == PeriodType.Minute, out dayBegin, out dayEnd);
            var dayBeginForDataFrom = dayBegin;

            // For a range ending today or later, now is the newest point of interest; otherwise it
            // is midnight of the to date.
            var newestDate = to >= DateTime.Now.Date ? DateTime.Now : to;
            pSession.GetNextBeginEnd(newestDate, period.Id == PeriodType.Minute, out dayBegin, out dayEnd);

            // If the session found for newestDate begins and ends on different dates, it crosses
            // midnight. In that case the session is looked up again for the last second of the to
            // day (to plus one day minus one second), so toSessionEnd belongs to the session
            // covering the end of to.
            if (dayBegin.Date != dayEnd.Date)
                pSession.GetNextBeginEnd(to.AddDays(1).AddSeconds(-1), period.Id == PeriodType.Minute, out dayBegin, out dayEnd);

            var toSessionEnd = dayEnd;

            // The scan starts a week before newestDate and walks forward one session at a time,
            // resuming one minute after each session end. It stops at the first session whose
            // begin date is after newestDate's date. lastSessionEnd is therefore the end of the
            // last session beginning on or before that date, or MinDate if none was found.
            var ixDate = newestDate.AddDays(-7);
            var sessionEnd = Globals.MinDate;
            while (true)
            {
                pSession.GetNextBeginEnd(ixDate, period.Id == PeriodType.Minute, out dayBegin, out dayEnd);
                if (dayBegin.Date > newestDate.Date)
                    break;
                sessionEnd = dayEnd;
                ixDate = dayEnd.AddMinutes(1);
            }

            var lastSessionEnd = sessionEnd;

            Bars poolBar = null;
            Bars bars = null;
            var chartFrom = from;
            var chartTo = to;
            var today = DateTime.Now.Date;
            // Everything from here to the finally block runs while the instrument's request key is
            // held.
            var requestKey = LockRequestForInstrument(instrument.FullName);
            Bars result;
            try
            {
                // dataRequestedForCurrentSession becomes true when a filled pool series is found
                // or the live slice has just been pooled. rqFromDataSession then holds that pool
                // series' From, the point from which the pool already covers the data.
                var dataRequestedForCurrentSession = false;
                var rqFromDataSession = Globals.MaxDate;
                var rqFromDataDayBegin = Globals.MinDate;
                var rqToDataSessionDayBegin = Globals.MinDate;
                var barsTypeTemplate = BarsType.GetInstance(period);
                Bars emptyPoolBar = null;
                // The range counts as live when the session covering its end has not yet finished.
                var livedata = toSessionEnd >= DateTime.Now;
                // For intraday templates, isMultiDaySession records whether the session at the
                // last second of the to day begins on an earlier date than it ends. Step 495 uses
                // it to cut bars past lastSessionEnd. For daily templates both flags stay false.
                var correctSession = barsTypeTemplate.IsIntraday
                    ? pSession.GetNextBeginEnd(
                        to.AddDays(1).AddSeconds(
                            -1), period.Id == PeriodType.Minute, out rqFromDataDayBegin, out rqToDataSessionDayBegin)
                    : false;
                var isMultiDaySession = barsTypeTemplate.IsIntraday
                    ? correctSession &&
                      rqToDataSessionDayBegin.Date > rqFromDataDayBegin.Date
                    : false;
                // The same out variables are reused as scratch here and again at 297 and 304, so
                // their values only hold until the next GetNextBeginEnd call.
                if (barsTypeTemplate.IsIntraday)
                    pSession.GetNextBeginEnd(from, period.Id == PeriodType.Minute, out rqFromDataDayBegin,
                        out rqToDataSessionDayBegin);
                pSession.GetNextBeginEnd(
                    DateTime.Now.Date,
                    barsTypeTemplate.BuiltFrom == PeriodType.Minute ? true : false, out dayBegin, out dayEnd);
                // earliestIntradayDataBegin separates historical slices from the live slice. For
                // intraday it starts as the begin of the current trading day's session, and for
                // daily as today's midnight. It can move earlier at 134 and 256.
                var earliestIntradayDataBegin = barsTypeTemplate.IsIntraday
                    ? GetCurrentTradingDayBegin(pSession,
                        DateTime.Now)
                    : DateTime.Now.Date;
                // For daily templates, non-live data is relevant up to yesterday. For intraday
                // there is no limit until the slice logic below sets one. The value is passed to
                // RequestBars for historical slices.
                var endOfRelevantNonLiveData = barsTypeTemplate.IsIntraday ? Globals.MaxDate : DateTime.Now.Date.AddDays(-1.0);
                var barsToMerge = Globals.MinDate;
                // For a specific-expiry future whose merge policy allows merging, the pool is
                // searched under the contract that is active at to rather than the requested
                // contract.
                var poolInstrument = instrument;
                if (instrument.MasterInstrument.InstrumentType == InstrumentType.Future &&
                    (instrument.MasterInstrument.MergePolicy != MergePolicy.DoNotMerge &&
                     instrument.Expiry != Globals.ContinousContractExpiry))
                    poolInstrument = GetInstrumentByDate(instrument, to, false);
                // A pool series matches on instrument full name, both adjustment flags, session
                // string, period value 1 and market data type. Its period id must equal the
                // requested one or the base type the template is built from (Day, Minute or Tick).
                // Only the first match is used because of the break.
                lock (poolBars.SyncRoot)
                {
                    foreach (Bars recentDataBarsInMemory in poolBars)
                    {
                        if (poolBar == null &&
                            recentDataBarsInMemory.Instrument.FullName == poolInstrument.FullName &&
                            recentDataBarsInMemory.SplitAdjusted == splitAdjusted &&
                            recentDataBarsInMemory.DividendAdjusted == dividendAdjusted &&
                            ((recentDataBarsInMemory.Period.Id == period.Id ||
                              barsTypeTemplate.BuiltFrom == PeriodType.Day &&
                              recentDataBarsInMemory.Period.Id == PeriodType.Day ||
                              barsTypeTemplate.BuiltFrom == PeriodType.Minute &&
                              recentDataBarsInMemory.Period.Id == PeriodType.Minute ||
                              barsTypeTemplate.BuiltFrom == PeriodType.Tick &&
                              recentDataBarsInMemory.Period.Id == PeriodType.Tick) &&
                             recentDataBarsInMemory.Session.Session2String() == pSession.Session2String() &&
                             recentDataBarsInMemory.Period.Value == 1 &&
                             recentDataBarsInMemory.Period.MarketDataType == period.MarketDataType))
                        {
                            // A pool entry with From equal to MinDate holds no data. It is the
                            // kind of entry created at 586, and it is kept aside so its clients
                            // can be moved to a filled pool series at 546.
                            if (recentDataBarsInMemory.From == Globals.MinDate)
                            {
                                emptyPoolBar = recentDataBarsInMemory;
                                dataRequestedForCurrentSession = false;
                            }
                            else
                            {
                                poolBar = recentDataBarsInMemory;
                                dataRequestedForCurrentSession = true;
                                // If the pool holds bars earlier than its From, From is moved back
                                // to the first bar's date. This keeps From no later than the first
                                // bar, which the strict check at 525 asserts.
                                if (poolBar.Count > 0 && poolBar.GetTime(0) < poolBar.From)
                                    poolBar.From = poolBar.GetTime(0).Date;
                                rqFromDataSession = poolBar.From;
                                // barsToMerge is passed to RequestBars. It stays MinDate for
                                // intraday pool series and takes the pool's From for daily ones.
                                barsToMerge = poolBar.BarsType.IsIntraday
                                    ? Globals.MinDate
                                    : poolBar.From;
                                // Lowering the live start to the first pooled bar means data the
                                // pool already holds is treated as part of the live slice and is
                                // not requested again as history.
                                if (poolBar.Count > 0 &&
                                    poolBar.GetTime(0) < earliestIntradayDataBegin)
                                    earliestIntradayDataBegin = poolBar.GetTime(0);
                            }
                            break;
                        }
                    }
                }

                // The result starts empty. Slices are copied or merged into it, or it is replaced
                // outright at 474 and 479.
                bars = new Bars(instrument, period, from, to, pSession, splitAdjusted, dividendAdjusted, false);
                if (Globals.TraceSwitch.Strict)
                    Trace.Assert(chartFrom <= chartTo,
                        string.Format("From >= To: From: {0}\tTo: {1}", chartFrom, chartTo));
                // If the range is inverted, its start collapses onto its end rather than failing.
                if (chartTo < chartFrom)
                    chartFrom = chartTo;
                // chartTo is capped at today when the session covering the end of the range ends
                // after today; otherwise it is the to date.
                chartTo = today < toSessionEnd.Date ? today : to;
                var rollOverDateTo = GetRollOverDate(instrument, chartTo, false);
                var rollOverDateFrom = GetRollOverDate(instrument, chartFrom, false);
                var instrumentAtFrom = GetInstrumentByDate(instrument, rollOverDateFrom, false);
                // The merge check runs over the sessions from dayBeginForDataFrom up to now for
                // live ranges, or up to toSessionEnd otherwise.
                var isMergingContracts = IsMergingContracts(instrument, pSession, dayBeginForDataFrom,
                    livedata ? DateTime.Now : toSessionEnd);
                var rollOverInRange = rollOverDateTo > chartFrom && rollOverDateTo <= chartTo;
                // Contracts are merged only when the contract active at the rollover before
                // chartFrom differs from the requested instrument. Beyond that, intraday series
                // use IsMergingContracts and daily series require a rollover date after chartFrom
                // and no later than chartTo.
                var mergeContracts = (barsTypeTemplate.IsIntraday
                    ? isMergingContracts
                    : rollOverInRange) && instrumentAtFrom != instrument;
                // Back-adjusted merging applies only to futures with the MergeBackAdjusted policy,
                // only when contracts are merged, and never while a contract offset is being
                // calculated.
                var mergeBackAdjusted = instrument.MasterInstrument.InstrumentType == InstrumentType.Future &&
                                        instrument.MasterInstrument.MergePolicy == MergePolicy.MergeBackAdjusted &&
                                        mergeContracts && !calculateContractOffset;
                // For a specific-expiry intraday future with the back-adjust policy, back
                // adjustment is also switched on when the live start lies before the merge cut
                // time of the pool instrument (or of the instrument, if no pool was found).
                if (barsTypeTemplate.IsIntraday && (instrument.MasterInstrument.InstrumentType == InstrumentType.Future &&
                                           ((instrument.Expiry != Globals.ContinousContractExpiry &&
                                             instrument.MasterInstrument.MergePolicy == MergePolicy.MergeBackAdjusted) &&
                                            !mergeBackAdjusted)))
                    if (earliestIntradayDataBegin <
                        GetPoolSeriesMergeCutTime(pSession, (poolBar != null ? poolBar.Instrument : instrument)))
                        mergeBackAdjusted = true;
                // Loop state: live marks that the live slice has been requested, and hadLive that
                // the pool already covers the live part so nothing is requested.
                // contractExpiryBegin and earliestMergeCutTime carry the previous slice's rollover
                // date and merge cut into the next iteration. requestedUntil is the end date of
                // the last slice.
                var live = false;
                var hadLive = false;
                var contractExpiryBegin = Globals.MaxDate;
                var earliestMergeCutTime = Globals.MaxDate;
                var requestedUntil = Globals.MinDate;
                // Each pass handles one slice: choose its start and end, request it unless the
                // pool covers it, then fold it into the result.
                while (!hadLive)
                {
                    // The loop ends after the live slice, or, for a range that is not live, once
                    // the slices reach to.
                    if (live || !livedata && requestedUntil >= to)
                        break;
                    DateTime requestFrom;
                    // The first slice starts at chartFrom. A slice that ended on the live start
                    // date is followed by one starting at that date itself; otherwise the next
                    // slice starts the day after the previous end.
                    if (requestedUntil == Globals.MinDate)
                        requestFrom = chartFrom;
                    else if (requestedUntil.Date == earliestIntradayDataBegin.Date)
                        requestFrom = earliestIntradayDataBegin.Date;
                    else
                        requestFrom = requestedUntil.AddDays(1.0);
                    if (requestFrom > to)
                        break;
                    // beforeRollOver is the earliest of three dates: the day before the live start
                    // date, the day before the next rollover, and chartTo. For example, with
                    // chartTo on day 20, a rollover on day 15 and a live start on day 25, it is
                    // day 14.
                    var rollOverDate = GetNextRolloverDate(instrument, requestFrom);
                    var requestTo = chartTo;
                    long ticks1 = earliestIntradayDataBegin.Date.AddDays(-1.0).Ticks;
                    long ticks2 = rollOverDate.AddDays(-1.0).Ticks;
                    long ticks3 = chartTo.Ticks;
                    var beforeRollOver = new DateTime(Math.Min(ticks1, Math.Min(ticks2, ticks3)));
                    var mergeContractsCutTime = Globals.MinDate;
                    if (mergeContracts)
                        mergeContractsCutTime = GetMergeContractsCutTime(pSession, rollOverDate);
                    // When a rollover falls inside the range and its eve lies past what has been
                    // requested, the slice ends just before the rollover. This way each contract
                    // is requested separately.
                    if (rollOverDate.AddDays(-1.0) < chartTo && beforeRollOver > requestedUntil)
                    {
                        requestedUntil = requestTo = beforeRollOver;
                        if (!barsTypeTemplate.IsIntraday)
                            endOfRelevantNonLiveData = requestTo;
                    }
                    else if (livedata && (dataRequestedForCurrentSession && requestFrom < rqFromDataSession ||
                                          !dataRequestedForCurrentSession && requestFrom < earliestIntradayDataBegin.Date))
                    {
                        var historicalEnd = !dataRequestedForCurrentSession
                            ? earliestIntradayDataBegin.Date.AddDays(-1.0)
                            : rqFromDataSession.AddDays(-1.0);
                        if (barsTypeTemplate.IsIntraday)
                        {
                            var scanBegin = Globals.MinDate;
                            var scanEnd = Globals.MinDate;
                            // The scan limit is the first pooled bar if a filled pool exists,
                            // otherwise the live start. endOfRelevantNonLiveData becomes the end
                            // of the last session that ends no later than that limit.
                            var scanLimit = !dataRequestedForCurrentSession || poolBar == null || poolBar.Count <= 0
                                ? earliestIntradayDataBegin
                                : poolBar.GetTime(0);
                            // The scan walks sessions forward from a week before the limit,
                            // resuming one minute after each session end.
                            var scanTime = scanLimit.AddDays(-7.0);
                            while (true)
                            {
                                pSession.GetNextBeginEnd(scanTime, period.Id == PeriodType.Minute, out scanBegin, out scanEnd);
                                if (scanEnd > scanLimit)
                                    break;
                                endOfRelevantNonLiveData = scanEnd;
                                scanTime = scanEnd.AddMinutes(1.0);
                            }
                        }
                        // For intraday slices the historical end comes from
                        // GetHistoricalSessionEndTime, and for daily slices from historicalEnd.
                        // Either way it is capped at chartTo.
                        var historicalSessionEnd = barsTypeTemplate.IsIntraday
                            ? GetHistoricalSessionEndTime(pSession, period, earliestIntradayDataBegin)
                            : historicalEnd;
                        requestTo = new DateTime(Math.Min(historicalSessionEnd.Date.Ticks, chartTo.Ticks));
                        requestedUntil = requestTo;
                    }
                    else if (livedata && dataRequestedForCurrentSession && requestFrom >= rqFromDataSession)
                    {
                        // here no new data request is needed
                        hadLive = true;
                        // Both markers are set to today, so the next pass exits at 176 through
                        // hadLive. RequestBars is skipped, and the pool series is copied in at
                        // 403.
                        requestedUntil = requestTo = today;
                    }
                    else if (livedata && !dataRequestedForCurrentSession &&
                             requestFrom >= earliestIntradayDataBegin.Date)
                    {
                        // When requestFrom is a rollover day equal to the live start and the
                        // previous slice had a merge cut on an earlier date, the live start is
                        // moved back to that cut if the session after it ends no later. This
                        // covers sessions that do not begin at midnight, where the cut time is
                        // otherwise missed.
                        if (GetNextRolloverDate(instrument, requestFrom.AddDays(-1.0)) == requestFrom &&
                            (earliestMergeCutTime != Globals.MinDate && earliestMergeCutTime.Date < requestFrom) &&
                            requestFrom == earliestIntradayDataBegin.Date &&
                            GetInstrumentByDate(instrument, requestFrom, false) ==
                            GetInstrumentByDate(instrument, DateTime.Now.Date, false))
                        {
                            var cutSessionBegin = Globals.MinDate;
                            var cutSessionEnd = Globals.MinDate;
                            // this is the case when we don't catch a mergecut ... this happens when the session begin <> 00:00:00
                            pSession.GetNextBeginEnd(earliestMergeCutTime.AddMinutes(1.0),
                                period.Id == PeriodType.Minute, out cutSessionBegin, out cutSessionEnd);
                            if (cutSessionEnd <= earliestIntradayDataBegin)
                                earliestIntradayDataBegin = earliestMergeCutTime;
                        }
                        // live makes the next pass exit at 176, so at most one live request is
                        // made per call.
                        live = true;
                        requestedUntil = requestTo = today;
                    }
                    else
                    {
                        // With no rollover ahead and no live boundary to respect, the slice runs
                        // to chartTo.
                        requestedUntil = requestTo = chartTo;
                        if (!barsTypeTemplate.IsIntraday)
                            endOfRelevantNonLiveData = requestTo;
                    }
                    // Historical slices use the contract active at their start, and the live slice
                    // uses the contract active now. When calculating an offset, the requested
                    // instrument is used throughout.
                    Instrument requestInstrument;
                    if (calculateContractOffset)
                        requestInstrument = instrument;
                    else if (!hadLive && !live)
                        requestInstrument = GetInstrumentByDate(instrument, requestFrom, false);
                    else
                        requestInstrument = GetInstrumentByDate(instrument, DateTime.Now, false);
                    Bars recentRequestedData = null;
                    if (!hadLive)
                    {
                        // A fresh key identifies this request, with a "#" suffix while calculating
                        // a contract offset. It is added to poolBarsRequestKeys before RequestBars
                        // and passed to it. If data arrives later, the wait loop at 338 looks for
                        // the same key in newPoolBarHashtable.
                        var poolRequestKey = Guid.NewGuid().ToString("N");
                        if (calculateContractOffset)
                            poolRequestKey += "#";
                        lock (poolBarsRequestKeys.SyncRoot)
                        {
                            poolBarsRequestKeys.Add(poolRequestKey);
                        }
                        // Server licences read from the repository only. Otherwise a forced reload
                        // goes to the provider only, and the normal case uses the repository, plus
                        // the provider when GetBarsFromProvider is set.
                        var lookupPolicy = License.IsServer
                            ? LookupPolicy.Repository
                            : forceReloadFromProvider
                                ? LookupPolicy.Provider
                                : GetBarsFromProvider ? LookupPolicy.Repository | LookupPolicy.Provider : LookupPolicy.Repository;
                        // The live slice and daily slices are requested in the base period the
                        // template is built from, with value 1. Intraday historical slices use the
                        // requested period as is.
                        Period requestPeriod = null;
                        if (live)
                            requestPeriod = new Period(barsTypeTemplate.BuiltFrom, 1, period.MarketDataType);
                        else if (!barsTypeTemplate.IsIntraday)
                            requestPeriod = new Period(barsTypeTemplate.BuiltFrom, 1, period.MarketDataType);
                        else
                            requestPeriod = period;
                        // If the session at requestFrom begins on an earlier date than it ends,
                        // the request starts one day earlier (see 314) so the part before midnight
                        // is included.
                        var getNextBeginEnd = barsTypeTemplate.IsIntraday
                            ? pSession.GetNextBeginEnd(requestFrom, period.Id == PeriodType.Minute, out rqFromDataDayBegin,
                                out rqToDataSessionDayBegin)
                            : false;
                        var dataSessionBeginsLocalToday = barsTypeTemplate.IsIntraday
                            ? (getNextBeginEnd && rqFromDataDayBegin.Date < rqToDataSessionDayBegin.Date)
                            : false;
                        // Likewise, if the session at the last second of requestTo crosses
                        // midnight and requestTo is before today, the request end is extended by
                        // one day at 317.
                        var correctSessionForEnd = barsTypeTemplate.IsIntraday
                            ? pSession.GetNextBeginEnd(requestTo.AddDays(1).AddSeconds(-1), period.Id == PeriodType.Minute,
                                out rqFromDataDayBegin, out rqToDataSessionDayBegin)
                            : false;
                        var dataSessionEndsLocalTomorrow = barsTypeTemplate.IsIntraday
                            ? (correctSessionForEnd && rqToDataSessionDayBegin.Date > rqFromDataDayBegin.Date)
                            : false;
                        // When contracts are merged and this slice uses a different contract, the
                        // request is told that only data up to the day before the rollover is
                        // wanted; otherwise there is no such limit.
                        var recentToBeRequested = !mergeContracts || !(instrument.FullName != requestInstrument.FullName)
                            ? Globals.MaxDate
                            : rollOverDate.AddDays(-1.0);
                        // The live slice starts at the live start date. Merged slices start
                        // offsetCalcToleranceDays away from requestFrom, and others start one day
                        // early for midnight-crossing sessions.
                        var chartFromForRequest = live
                            ? earliestIntradayDataBegin.Date
                            : requestFrom.AddDays(mergeContracts ? offsetCalcToleranceDays : (dataSessionBeginsLocalToday ? -1 : 0));
                        var correctEndToleranceForMergingBars = requestTo.AddDays(
                            live
                                ? 0
                                : (!dataSessionEndsLocalTomorrow || !(requestTo < today) ? 0 : 1));
                        // When merging, the request end is pushed out to the merge cut date if
                        // that date is later than the computed end but not after chartTo.
                        if (mergeContracts && mergeContractsCutTime != Globals.MinDate &&
                            mergeContractsCutTime.Date > correctEndToleranceForMergingBars &&
                            mergeContractsCutTime.Date <= chartTo)
                            correctEndToleranceForMergingBars = mergeContractsCutTime.Date;
                        // The request start is kept no later than its end, so the requested window
                        // is never inverted.
                        if (chartFromForRequest > correctEndToleranceForMergingBars)
                            chartFromForRequest = correctEndToleranceForMergingBars;
                        // RequestBars either returns the series directly or returns null. A null
                        // means the data will later appear in newPoolBarHashtable under
                        // poolRequestKey.
                        var dmd = requestInstrument.RequestBars(null, requestPeriod,
                            chartFromForRequest,
                            correctEndToleranceForMergingBars, splitAdjusted,
                            dividendAdjusted, live ? false : mergeBackAdjusted, lookupPolicy,
                            new BarUpdateEventHandler(OnPoolBars), poolRequestKey, pSession,
                            live ? Globals.MaxDate : endOfRelevantNonLiveData,
                            recentToBeRequested, live ? pSession.TemplateName : null, barsToMerge,
                            instrument, !live, mergeContracts);
                        Bars deliveredData;
                        if (dmd == null)
                        {
                            // The wait polls every 10 ms and pumps the Windows message queue in
                            // between. If the application exits meanwhile, an empty series is
                            // returned, and the finally block still releases the instrument lock.
                            while (!newPoolBarHashtable.Contains(poolRequestKey))
                            {
                                if (Gui.Globals.ApplicationExiting)
                                    return new Bars(instrument, period, from, to, splitAdjusted, dividendAdjusted);
                                System.Threading.Thread.Sleep(10);
                                Application.DoEvents();
                            }

                            // The delivered series is taken out of the shared table under its
                            // lock, so each key's entry is read once.
                            deliveredData = (Bars) newPoolBarHashtable[poolRequestKey];
                            lock (newPoolBarHashtable)
                            {
                                newPoolBarHashtable.Remove(poolRequestKey);
                            }
                        }
                        else
                        {
                            // With a direct result, the key is unregistered and OnPoolBars is
                            // detached from the returned series.
                            lock (poolBarsRequestKeys.SyncRoot)
                            {
                                poolBarsRequestKeys.Remove(poolRequestKey);
                            }
                            dmd.Bar -= new BarUpdateEventHandler(OnPoolBars);
                            deliveredData = dmd;
                        }

                        // Delivered series are expected to begin at midnight, matching the
                        // date-only From values used throughout.
                        Trace.Assert(deliveredData.From.Hour == 0 &&
                                     deliveredData.From.Minute == 0 &&
                                     deliveredData.From.Second == 0);
                        deliveredData.requestedInstrument = null;
                        // A request error is copied to the result and ends the loop. The pool
                        // registration at 542 is then skipped.
                        if (deliveredData.errorCodeOnRequest != ErrorCode.NoError)
                        {
                            bars.errorCodeOnRequest = deliveredData.errorCodeOnRequest;
                            break;
                        }
                        // A historical delivery is a single slice that gets folded into the result
                        // below. A live delivery instead becomes the pool series.
                        if (!live)
                        {
                            recentRequestedData = deliveredData;
                        }
                        else
                        {
                            if (livedata)
                            {
                                // A live pool series gets its own clone of the session. Intraday
                                // data before the live start is trimmed off and From set to that
                                // date, and the series is added to poolBars for later callers.
                                deliveredData.session = (Session) pSession.Clone();
                                if (barsTypeTemplate.IsIntraday)
                                {
                                    deliveredData.TrimBarsBeforeTime(earliestIntradayDataBegin);
                                    deliveredData.From = earliestIntradayDataBegin.Date;
                                }

                                lock (poolBars.SyncRoot)
                                {
                                    poolBars.Add(deliveredData);
                                }

                                barsToMerge = deliveredData.BarsType.IsIntraday
                                    ? Globals.MinDate
                                    : deliveredData.From;
                                dataRequestedForCurrentSession = true;
                            }

                            poolBar = deliveredData;
                        }
                    }

                    if (recentRequestedData != null || poolBar != null)
                    {
                        if (poolBar != null && (hadLive || live))
                        {
                            // Before the pool is copied in, intraday result bars after the live
                            // start are cut so the two do not overlap. Bars up to one second past
                            // the live start stay.
                            if (barsTypeTemplate.IsIntraday && bars.Count > 0 &&
                                bars.GetTime(bars.Count - 1) > earliestIntradayDataBegin)
                            {
                                if (bars.UseMemBars)
                                    bars.memBars.RemoveFromEnd(earliestIntradayDataBegin.AddSeconds(1.0));
                                else
                                    bars.TrimEndIntraday(earliestIntradayDataBegin.AddSeconds(1.0));
                            }

                            // For a specific-expiry future that allows merging, the rollover list
                            // is scanned from its last entry backwards. The first entry whose
                            // contract month has year and month both no greater than the pool
                            // contract's expiry gives the merge cut time. That cut is then moved
                            // no later than the live start.
                            var poolMergeCutTime = Globals.MinDate;
                            if (poolBar.Instrument.MasterInstrument.InstrumentType == InstrumentType.Future &&
                                poolBar.Instrument.Expiry != Globals.ContinousContractExpiry &&
                                poolBar.Instrument.MasterInstrument.MergePolicy != MergePolicy.DoNotMerge)
                            {
                                lock (poolBar.Instrument.MasterInstrument.RollOverCollection)
                                {
                                    for (var index = poolBar.Instrument.MasterInstrument.RollOverCollection.Count - 1;
                                        index >= 0;
                                        --index)
                                    {
                                        if (poolBar.Instrument.MasterInstrument.RollOverCollection[index].ContractMonth
                                                .Year <= poolBar.Instrument.Expiry.Year &&
                                            poolBar.Instrument.MasterInstrument.RollOverCollection[index].ContractMonth
                                                .Month <= poolBar.Instrument.Expiry.Month)
                                        {
                                            poolMergeCutTime =
                                                GetMergeContractsCutTime(pSession,
                                                    poolBar.Instrument.MasterInstrument.RollOverCollection[index]
                                                        .Date);
                                            break;
                                        }
                                    }
                                }

                                if (earliestIntradayDataBegin < poolMergeCutTime)
                                    poolMergeCutTime = earliestIntradayDataBegin;
                            }

                            // The pool series is locked while it is copied, since other clients of
                            // the same pool can hold it.
                            lock (poolBar)
                            {
                                bars.CopyFrom(poolBar, poolMergeCutTime);
                            }
                        }
                        else if (recentRequestedData != null && !barsTypeTemplate.IsIntraday && recentRequestedData.Count > 0)
                        {
                            // A daily slice is trimmed to start at requestFrom. When merging, it
                            // is also cut one day after requestTo so the next contract's slice
                            // does not overlap. It is copied into the result and then disposed.
                            recentRequestedData.TrimBarsBeforeTime(requestFrom);
                            if (mergeContracts)
                            {
                                if (bars.UseMemBars)
                                    recentRequestedData.memBars.RemoveFromEnd(requestTo.AddDays(1.0));
                                else
                                    recentRequestedData.TrimEnd(requestTo.AddDays(1.0));
                            }

                            bars.CopyFrom(recentRequestedData, Globals.MinDate);
                            recentRequestedData.Dispose();
                            recentRequestedData = null;
                        }
                        else if (recentRequestedData != null && barsTypeTemplate.IsIntraday && recentRequestedData.Count > 0)
                        {
                            // An intraday slice is trimmed to session boundaries using the
                            // previous and current merge cuts (a cut after chartTo counts as
                            // none), the slice range, and the live start for live ranges.
                            TrimBarsOnSessionBeginEnd(recentRequestedData, earliestMergeCutTime,
                                (mergeContractsCutTime.Date <= chartTo ? mergeContractsCutTime : Globals.MinDate),
                                requestFrom,
                                requestTo, livedata
                                    ? earliestIntradayDataBegin
                                    : Globals.MinDate);
                            // With an empty result, the slice simply replaces it. Otherwise
                            // MergeBars receives both, and the slice object becomes the result
                            // from then on.
                            if (bars.Count == 0)
                            {
                                bars.Dispose();
                                bars = recentRequestedData;
                            }
                            else
                            {
                                MergeBars(bars, recentRequestedData, contractExpiryBegin);
                                bars = recentRequestedData;
                                recentRequestedData = null;
                            }
                        }
                    }

                    // These carry over to the next pass as the previous rollover and merge cut.
                    contractExpiryBegin = rollOverDate;
                    earliestMergeCutTime = mergeContractsCutTime;
                }

                // Slices can come from other contracts, so the result is pointed back at the
                // requested instrument.
                if (bars.Instrument != instrument)
                    bars.instrument = instrument;
                // lastConnectionWasMR records whether a replay connection was present when the
                // pool was last used.
                if (poolBar != null)
                    poolBar.lastConnectionWasMR = Globals.ReplayConnection != null;
                if (barsTypeTemplate.IsIntraday)
                {
                    // For midnight-crossing sessions, intraday bars after the end of the last
                    // session that began by newestDate are cut.
                    if (isMultiDaySession && bars.Count > 0 && bars.GetTime(bars.Count - 1) > lastSessionEnd)
                    {
                        if (bars.UseMemBars)
                            bars.memBars.RemoveFromEnd(lastSessionEnd.AddSeconds(1.0));
                        else
                            bars.TrimEndIntraday(lastSessionEnd.AddSeconds(1.0));
                    }
                    // Leading bars before the begin of the first session are counted. For minute
                    // periods a bar stamped exactly at that begin is counted too. The calls
                    // receive bars.Count - index, the number of bars left after those: for
                    // example, 10 bars with 3 leading ones gives 7.
                    if (bars.Count > 0 && bars.GetTime(0) < dayBeginForDataFrom)
                    {
                        var index = 0;
                        var barTime = Globals.MinDate;
                        for (var barIdx = 0; barIdx < bars.Count; ++barIdx)
                        {
                            barTime = bars.GetTime(barIdx);
                            if (
                                !(period.Id == PeriodType.Minute
                                    ? barTime <= dayBeginForDataFrom
                                    : barTime < dayBeginForDataFrom))
                                break;
                            ++index;
                        }
                        if (index > 0)
                        {
                            if (bars.UseMemBars)
                                bars.memBars.RemoveFromBegin(bars.Count - index);
                            else
                                bars.TrimStart(bars.Count - index);
                        }
                    }
                }
                // In strict tracing mode, this checks that the pool's From does not lie after its
                // first bar's date, or for intraday after its first bar's session date.
                if (Globals.TraceSwitch.Strict && poolBar != null && poolBar.Count > 0)
                {
                    if (poolBar.Count > 0)
                        Trace.Assert(poolBar.GetTime(0).Date >= poolBar.From,
                            string.Format(
                                "(Strict) from of merged pool bars set wrong. Time first bar: {0}. From pool bars {1}",
                                poolBar.GetTime(0).Date, poolBar.From));
                    if (poolBar.Count > 0)
                        Trace.Assert(
                            barsTypeTemplate.IsIntraday
                                ? poolBar.GetSessionDate(poolBar.GetTime(0)) >= poolBar.From
                                : true,
                            string.Format(
                                "(Strict) from of merged pool bars set wrong. Time first intraday bar: {0}. From pool bars {1}",
                                poolBar.GetSessionDate(poolBar.GetTime(0)), poolBar.From));
                }

                // Only a successful request is registered with a pool. Registration lets the pool
                // series reach the result through clientBars and poolSource.
                if (bars.errorCodeOnRequest == ErrorCode.NoError)
                {
                    if (poolBar != null)
                    {
                        // If a data-less pool entry was also found, its clients move to the filled
                        // pool series and the empty entry leaves poolBars. This leaves one pool
                        // series per match.
                        if (emptyPoolBar != null)
                        {
                            lock (emptyPoolBar.clientBars)
                            {
                                foreach (Bars bar in emptyPoolBar.clientBars)
                                {
                                    bar.poolSource = poolBar;
                                    lock (poolBar.clientBars)
                                    {
                                        poolBar.clientBars.Add(bar);
                                    }
                                }

                                emptyPoolBar.clientBars.Clear();
                            }

                            lock (poolBars.SyncRoot)
                            {
                                poolBars.Remove(emptyPoolBar);
                            }
                        }

                        bars.poolSource = poolBar;
                        lock (poolBar.clientBars)
                        {
                            poolBar.clientBars.Add(bars);
                        }
                    }
                    else
                    {
                        // Without a filled pool series, the result joins the data-less entry if
                        // one exists. Otherwise a new one with From and To at MinDate is created
                        // and added to poolBars, which a later call finds at 119.
                        if (poolBar == null && emptyPoolBar != null)
                        {
                            bars.poolSource = emptyPoolBar;
                            lock (emptyPoolBar.clientBars)
                            {
                                emptyPoolBar.clientBars.Add(bars);
                            }
                        }
                        else
                        {
                            var placeholderPoolBar = new Bars(instrument, new Period(barsTypeTemplate.BuiltFrom, 1, period.MarketDataType),
                                Globals.MinDate, Globals.MinDate, pSession, splitAdjusted,
                                dividendAdjusted, false);
                            bars.poolSource = placeholderPoolBar;
                            lock (placeholderPoolBar.clientBars)
                            {
                                placeholderPoolBar.clientBars.Add(bars);
                            }

                            lock (poolBars.SyncRoot)
                            {
                                poolBars.Add(placeholderPoolBar);
                            }
                        }
                    }
                }
                // During replay the end of the series is cut at the replay start: at its date for
                // daily series, or one second after it for minute- or second-based series.
                if (Globals.ReplayConnection != null)
                {
                    var isBars1MinuteBased = bars.BarsType.BuiltFrom == PeriodType.Minute || bars.Period.Id == PeriodType.Second ||
                                bars.Period.BasePeriodType == PeriodType.Second;
                    var removeBeginningOfDay = !bars.barsType.IsIntraday
                        ? (Globals.ReplayConnection.Options as ReplayOptions).FromTime.Date
                        : (Globals.ReplayConnection.Options as ReplayOptions).FromTime.AddSeconds(
                            isBars1MinuteBased ? 1 : 0);
                    if (removeBeginningOfDay != Globals.MinDate)
                    {
                        if (bars.UseMemBars)
                            bars.memBars.RemoveFromEnd(removeBeginningOfDay);
                        else
                            bars.TrimEnd(
                                removeBeginningOfDay);
                    }
                }
                // Live and replay series, together with their pool series, are flagged as
                // subscribed to market data.
                if (livedata || Globals.ReplayConnection != null)
                {
                    if (poolBar != null)
                        poolBar.MarketDataSubscribed = true;
                    bars.MarketDataSubscribed = true;
                }
                // From and To report the normalised request, not the extent of the slices that
                // were fetched.
                bars.From = from;
                bars.To = to;
                result = bars;
            }
            catch (OutOfMemoryException ex)
            {
                // After a collection and an alert in the log, the caller gets an empty series for
                // the same parameters.
                GC.Collect();
                LogEventArgs.ProcessEventArgs(new LogEventArgs("Unable to load the selected amount of chart data. Please select a smaller timeframe: " + ex.Message, LogLevel.Alert));
                result = new Bars(instrument, period, from, to, pSession, splitAdjusted, dividendAdjusted, false);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
            finally
            {
                // This runs on every exit path, including the early return during application
                // exit.
                Monitor.Exit(requestKey);
            }
            return result;
        }

        /// <summary>
        /// Only the first queued request is handled, and it stays in barsRequests. If the
        /// connection has no IBars, a ServerConnectionIsBroken update covering indices 0 to Count -
        /// 1 of the adapter bars is raised instead.
        /// </summary>
        internal static void GetBarsNow()
        {
            BarsRequest barsRequest = null;
            lock (barsRequests)
            {
                if (barsRequests.Count == 0)
                    return;
                // The request is read under the barsRequests lock but used after the lock is
                // released.
                barsRequest = (BarsRequest) barsRequests[0];
            }
            if (Globals.TraceSwitch.Connect)
                Trace.WriteLine("(" + barsRequest.connection.Name + ") Data.Bars.GetBarsNow: " +
                                barsRequest.adapterBars + " session='" +
                                (barsRequest.bars == null || barsRequest.bars.BarsData == null
                                    ? ""
                                    : barsRequest.sessionInfo) + "'");
            var ibars = barsRequest.connection.IBars;
            if (ibars != null)
            {
                barsRequest.connection.IBars.Request(barsRequest.adapterBars);
            }
            else
                ProcessEventArgs(new BarUpdateEventArgs(ErrorCode.ServerConnectionIsBroken, "Unable to retrieve data",
                    Operation.Insert, barsRequest.adapterBars, 0,
                    barsRequest.adapterBars.Count - 1));
        }
        /// <summary>
        /// The closing price of the bar at the given index.
        /// </summary>
        /// <returns>The closing price of the bar at the given index.</returns>
        public double GetClose(int index)
        {
            // Without mem bars, the close comes from the stored IBar. A one-tick mem series
            // returns its open value as the close.
            if (!UseMemBars)
                return (bars[index] as IBar).Close;
            if (memBars.is1TickSeries)
                return memBars.GetOpen(index);
            return memBars.GetClose(index);
        }
        /// <summary>
        /// The trading day in the session's time zone is converted to local time. Sessions are
        /// scanned forward from a week before it to the first one ending after that instant. If
        /// that session began before time, its begin is returned; otherwise the trading day steps
        /// back one day and the scan repeats.
        /// </summary>
        internal static DateTime GetCurrentTradingDayBegin(Session session, DateTime time)
        {
            var tradingDay = GetTradingDayFromLocal(session, true, time);
            while (true)
            {
                var tradingDayLocal =
                    TimeZoneInfo.ConvertTime(tradingDay, session.TimeZoneInfo, TimeZoneInfo.Local);
                var scanTime = tradingDayLocal.AddDays(-7.0);
                var beginLocalTime = Globals.MinDate;
                var endLocalTime = Globals.MinDate;
                while (true)
                {
                    session.GetNextBeginEnd(scanTime, true, out beginLocalTime, out endLocalTime);
                    if (endLocalTime > tradingDayLocal)
                        break;
                    scanTime = endLocalTime.AddMinutes(1.0);
                }
                if (beginLocalTime < time)
                    return beginLocalTime;
                tradingDay = tradingDay.AddDays(-1.0);
            }
        }
    }
}
