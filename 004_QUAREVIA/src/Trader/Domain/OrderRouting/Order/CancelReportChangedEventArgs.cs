/*
 * Immutable event data carrying a cancel-orders report and an open-position flag. Both are set
 * once in the constructor.
 */
using System;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
    public sealed class CancelReportChangedEventArgs : EventArgs
    {
        #region Data members

        private readonly CancelOrdersReport _report;
        private readonly bool _isOpenPosition;

        #endregion

        /// <summary>
        /// CancelReportChangedEventArgs Constructor
        /// </summary>
        public CancelReportChangedEventArgs(CancelOrdersReport report, bool isOpenPosition)
        {
            _report = report;
            _isOpenPosition = isOpenPosition;
        }

        #region Properties

        public CancelOrdersReport CancelReport
        {
            get { return _report; }
        }

        public bool IsOpenPosition
        {
            get { return _isOpenPosition; }
        }

        #endregion
    }
}
