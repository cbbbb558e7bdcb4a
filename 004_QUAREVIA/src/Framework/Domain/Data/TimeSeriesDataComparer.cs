using System;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Framework.Domain.Data
{
    /// <summary>
    /// Orders time series data by time.
    /// </summary>
    public static class TimeSeriesDataComparer
    {
        /// <summary>
        /// Compares the times of two data; null sorts first.
        /// </summary>
        public static int Compare(ITimeSeriesData data, object obj)
        {
            if (obj == null)
            {
                return 1;
            }
            var other = obj as ITimeSeriesData;
            if (other == null)
            {
                throw new ArgumentException("Object is not time series data: " + obj.GetType(), "obj");
            }
            return data.UtcDateTime.CompareTo(other.UtcDateTime);
        }
    }
}
