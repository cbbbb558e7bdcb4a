namespace QUAREVIA.Trader.DataAccess.DataServer.DoM
{
    /// <summary>
    /// DoM price raw data.
    /// </summary>
    public sealed class DoMPriceRawData
    {
        #region local UInt32 types overriden

        /// <summary>
        /// Price
        /// </summary>
        public readonly uint Price;
        /// <summary>
        /// Size
        /// </summary>
        public readonly uint Size;
        #endregion


        #region local Byte types overriden

        /// <summary>
        /// Added for CME DoM (NBBO Inside and Away) support
        /// </summary>
        public readonly byte PriceState;
        #endregion


        #region local Boolean types overriden

        /// <summary>
        /// true if bid, false if ask
        /// </summary>
        public readonly bool IsBid;
        #endregion


        #region Constructor

        /// <summary>
        /// Raw, unscaled values from the data server, stored unchanged.
        /// </summary>
        public DoMPriceRawData(uint price, uint size, byte priceState, bool isBid)
        {
            Price = price;
            Size = size;
            PriceState = priceState;
            IsBid = isBid;
        }
        #endregion
    }
}
