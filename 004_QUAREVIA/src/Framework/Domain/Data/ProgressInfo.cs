using System;
using System.Diagnostics.CodeAnalysis;
using QUAREVIA.Framework.Core.Utility;

namespace QUAREVIA.Framework.Domain.Data
{
    /// <summary>
    /// Represents arbitrary progress information characterised by total and current values.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The class provides percentage values suitable for such purposes as reporting current progress for 
    /// the lengthy long-running operation.
    /// </para>
    /// <para>
    /// Class instances are thread-unsafe and are intended to be consumed from the single thread only.
    /// </para>
    /// </remarks>
    [SuppressMessage("Microsoft.Design", "CA1036:OverrideMethodsOnComparableTypes", Justification = "Not designed for comparison.")]
    public class ProgressInfo : IFormattable
    {
        private readonly long _total;
        private readonly int _changeSignalInterval;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressInfo"/> class.
        /// </summary>
        /// <param name="total">The total or upper-bound value.</param>
        /// <param name="changeSignalInterval">
        /// Percentage change triggering increment updates, must be in 1..100 range.
        /// The default is 1, so every progress change on 1 point is a triggering.
        /// </param>
        public ProgressInfo(long total, int changeSignalInterval = 1)
        {
            PercentComplete = 0;
            // A total of zero is allowed; calcProgress then treats progress as 100 percent.
            total.VerifyArgumentInRange(0L, Int64.MaxValue, "total");
            changeSignalInterval.VerifyArgumentInRange(1, 100, "changeSignalInterval");
            _total = total;
            _changeSignalInterval = changeSignalInterval;
        }

        /// <summary>
        /// Gets the total or upper-bound value of the progress.
        /// </summary>
        public long Total
        {
            get { return _total; }
        }

        /// <summary>
        /// Gets the current progress value.
        /// </summary>
        public long Current
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the current progress completion value in percents.
        /// </summary>
        public int PercentComplete
        {
            get;
            private set;
        }

        /// <summary>
        /// Increments the progress on the given value and signals if the range threshold reached.
        /// </summary>
        /// <param name="value">The increment value.</param>
        /// <returns><c>true</c> if the range threshold reached, <c>false</c> otherwise.</returns>
        public bool Increment(long value = 1L)
        {
            // There is no upper clamp, so Current may exceed Total and the percentage may exceed
            // 100.
            return SetCurrent(Current + value);
        }

        /// <summary>
        /// Sets the current progress value.
        /// </summary>
        /// <param name="current">The new progress value.</param>
        /// <returns><c>true</c> if the range threshold reached, <c>false</c> otherwise.</returns>
        public bool SetCurrent(long current)
        {
            Current = current;
            return calcProgress();
        }

        private bool calcProgress()
        {
            // Integer division truncates: with total 3 and current 2 the result is 200 / 3 = 66.
            // Multiplying by 100 first can overflow when Current is near Int64.MaxValue / 100.
            long value = _total == 0 ? 100 : (100 * Current / _total);
            if (PercentComplete != value)
            {
                // The byte cast wraps values above 255; for example, 300 percent is stored as 44.
                PercentComplete = (byte) value;
                // A signal is raised only when the new percentage lands on a multiple of the
                // interval. With interval 10, a jump from 9 to 15 does not signal, but a jump to
                // 20 does.
                if (PercentComplete % _changeSignalInterval == 0)
                {
                    return true;
                }
            }
            return false;
        }

        #region IFormattable members

        /// <summary>
        /// Returns formatted progress string.
        /// </summary>
        /// <param name="format">Progress format. Can be "cnt" for [current] of [total] or "pct" for percent complete [current] format.</param>
        /// <param name="formatProvider">
        /// If null, the default provider is used.
        /// </param>
        /// <returns>A formatted string.</returns>
        /// <exception cref="FormatException">if <paramref name="format"/> is not "cnt" or "pct".</exception>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            // A null format and "G" both fall back to the percent format, so ToString() and
            // composite formatting without a specifier work.
            if (format == null || format == "pct" || format == "G")
            {
                // Percent complete [current] format is default
                return string.Format(formatProvider, "{0}% [{1}]", PercentComplete, Current);
            }
            if (format == "cnt")
            {
                // Current of Total format
                return string.Format(formatProvider, "{0} of {1}", Current, Total);
            }
            // Any other specifier throws, including "pct" written in a different case.
            throw new FormatException(String.Format("Invalid format string: '{0}'.", format));
        }

        /// <summary>
        /// Returns formatted progress string
        /// </summary>
        public override string ToString()
        {
            return ToString(null, null);
        }

        #endregion
    }
}
