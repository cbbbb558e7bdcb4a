namespace VeltaLia.Cbi
{
    /// <summary>
    /// A connection options class used to provide connection settings to Simulator
    /// connections.
    /// </summary>
    public class SimulatorOptions : ConnectOptions
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SimulatorOptions" /> class.
        /// </summary>
        public SimulatorOptions()
        {
            // Every options class here sets Mode to Live, so Provider is what tells this one
            // apart.
            Mode = Mode.Live;
            Provider = Provider.Simulator;
        }

    }
}
