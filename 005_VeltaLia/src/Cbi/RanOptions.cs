namespace VeltaLia.Cbi
{
    /// <summary>
    /// A connection options class used to provide connection settings to RolfeAndNolan
    /// connections.
    /// </summary>
    public class RanOptions : ConnectOptions
    {
        /// <summary>
        /// This class holds no settings of its own, so only Mode and Provider are preset.
        /// </summary>
        public RanOptions()
        {
            Mode = Mode.Live;
            Provider = Provider.RolfeAndNolan;
        }
    }
}
