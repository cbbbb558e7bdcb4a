/*
 * Singleton ordering for gateway IDs that converts both sides to strings and left-pads the shorter
 * one with zeros, so numeric IDs of different lengths sort by numeric value.
 */
using System.Collections.Generic;


namespace QUAREVIA.Trader.DataAccess.Gateway
{
    /// <summary>
    /// GatewayId comparer
    /// </summary>
    public sealed class GatewayIdComparer : IComparer<GatewayId>
    {
        /// <summary>
        /// Private constructor
        /// </summary>
        private GatewayIdComparer() { }


        /// <summary>
        /// GatewayIdComparer instance
        /// </summary>
        public static IComparer<GatewayId> Instance
        {
            get { return _instance; }
        }


        #region IComparer<GatewayId> Members

        int IComparer<GatewayId>.Compare(GatewayId left, GatewayId right)
        {
            string x = left;
            string y = right;
            
			// The shorter string is left-padded with '0' to the longer length; e.g. "7" vs "12"
			// becomes "07" vs "12", so 7 sorts first, whereas comparing the unpadded strings would
			// put "12" first.
			if (x.Length > y.Length)
				y = y.PadLeft(x.Length, '0');
            else if (x.Length < y.Length)
				x = x.PadLeft(y.Length, '0');
            // String.CompareTo is culture-sensitive, so non-digit characters are ordered by the
            // current culture.
            return x.CompareTo(y);
        }

        #endregion


        #region Local Data

        private static readonly GatewayIdComparer _instance = new GatewayIdComparer();

        #endregion
    }
}
