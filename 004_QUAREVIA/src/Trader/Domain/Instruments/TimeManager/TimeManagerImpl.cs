/*
 * Tracks the most recent UTC server time seen on the data server session and exposes it through
 * GetUtcTime. Start subscribes to the first-timestamp event and to security buffer messages, and
 * Stop removes both handlers. Until either event supplies a time, the stored value stays at the
 * invalid sentinel and GetUtcTime throws. Each accepted time is stored. UtcServerTimeChanged fires
 * only when the seconds field differs from the previously stored time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Events;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.DataServer;
using QUAREVIA.Trader.DataAccess.SessionManager.Session;

namespace QUAREVIA.Trader.Domain.Instruments.TimeManager
{
    internal sealed class TimeManagerImpl : ITimeManager, IRunnableComponent
    {
        private const string TIME_TEMPLATE = "yyyy-MM-dd HH:mm:ss.fff";

        private DateTime _recentUtcTime;

        public TimeManagerImpl()
        {
            // The sentinel marks that no server time has arrived yet.
            _recentUtcTime = QUAREVIAEpoch.INVALID_TIME;
        }

        #region ITimeManager methods

        /// <summary>Event handler for utc server time changed</summary>
        public event Action<DateTime> UtcServerTimeChanged;

        /// <summary>Returns most recent UTC date time.</summary>
        public DateTime GetUtcTime()
        {
            // Callers must handle TimeNotAvailableException until the first timestamp or quote
            // arrives.
            if (_recentUtcTime == QUAREVIAEpoch.INVALID_TIME)
            {
                throw new TimeNotAvailableException("Time is not available yet.");
            }

            return _recentUtcTime;
        }

        #endregion

        #region Event Handlers

        private void processDataServerFirstTimeStamp(object sender, QUAREVIAEventArgs<DateTime> args)
        {
            DateTime eventTime = args.Data;

            // The message is only formatted when info logging is enabled.
            if (ComponentHome<ILogger>.GetComponent().IsInfoEnabled)
            {
                ComponentHome<ILogger>.GetComponent().Info(
                    string.Format(
                        "First time quote received. Time Manager initialized with time {0}",
                        eventTime.ToString(TIME_TEMPLATE, CultureInfo.InvariantCulture)));
            }

            setUtcTime(eventTime);
        }

        private void dataServerSessionSecBufMessageRecevied(object sender, ClientResponseEventArgs<LinkedList<object>> e)
        {
            if (e == null || e.Data == null)
            {
                return;
            }

            // The list is walked from last to first, and the first valid time found ends the walk.
            // Earlier entries are then ignored, and an entry with an invalid time is logged before
            // the walk moves to the previous one.
            for (LinkedListNode<object> current = e.Data.Last; current != null; current = current.Previous)
            {
                ITimeSeriesData data = current.Value as ITimeSeriesData;
                if (data != null)
                {
                    DateTime utcServerTime = data.UtcDateTime;
                    if (utcServerTime != QUAREVIAEpoch.INVALID_TIME)
                    {
                        setUtcTime(utcServerTime);
                        return;
                    }

                    if (ComponentHome<ILogger>.GetComponent().IsErrorEnabled)
                    {
                        ComponentHome<ILogger>.GetComponent().Error(
                            string.Format(
                                "TimeManagerImpl: received ITimeSeriesData quote: {0} with invalid UtcDateTime.", data));
                    }
                }
            }
        }
                
        #endregion

        #region Private helpers

        private void setUtcTime(DateTime utcServerTime)
        {
            // Non-UTC values are passed to VerifyArgument with a false condition, so the check
            // always fails for them.
            if (utcServerTime.Kind != DateTimeKind.Utc)
            {
                QUAREVIAUtils.VerifyArgument(
                    false,
                    "TimeManagerImpl.setUtcTime: utcServerTime '{0}' must be of UTC kind.",
                    new object[]
                    {
                        utcServerTime.ToString(TIME_TEMPLATE, CultureInfo.InvariantCulture),
                    });
            }

            // Only the Second field is compared. Going from 10:00:05.100 to 10:01:05.900 stores
            // the new time but raises no event.
            bool hasSecondChanged = _recentUtcTime.Second != utcServerTime.Second;
            _recentUtcTime = utcServerTime;
            if (hasSecondChanged)
            {
                onUtcServerTimeChanged();
            }
        }

        private void onUtcServerTimeChanged()
        {
            // Copying the delegate to a local keeps the null check and the call on the same
            // instance.
            Action<DateTime> handler = UtcServerTimeChanged;
            if (handler != null)
            {
                handler(_recentUtcTime);
            }
        }

        #endregion

        #region IRunnableComponent

        /// <summary>
        /// Reset leaves the stored time as it is.
        /// </summary>
        public void Reset()
        {
        }

        public void Start()
        {
            var dataServer = ComponentHome<IDataServerSession>.GetComponent();
            // Each Start adds one subscription per event, and Stop removes one each, so the two
            // calls should be paired.
            dataServer.SecBufMessage += dataServerSessionSecBufMessageRecevied;
            dataServer.FirstTimeStampReceived += processDataServerFirstTimeStamp;
        }

        public void Stop()
        {
            var dataServer = ComponentHome<IDataServerSession>.GetComponent();
            dataServer.SecBufMessage -= dataServerSessionSecBufMessageRecevied;
            dataServer.FirstTimeStampReceived -= processDataServerFirstTimeStamp;
        }
        #endregion
    }
}
