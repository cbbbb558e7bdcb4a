namespace VeltaLia.Cbi
{
    /// <summary>
    /// A connection options class used to provide connection settings to SharpPoint
    /// connections.
    /// </summary>
    public class SharpPointOptions : ConnectOptions
    {
        /// <summary>
        /// Gets or sets the key used to connect.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// This is the port used together with Server.
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// Gets or sets the host to connect to.
        /// </summary>
        public string Server { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="VeltaLia.Cbi.SharpPointOptions" /> class.
        /// </summary>
        public SharpPointOptions()
        {
            // Key is set here so it starts empty instead of null, the default for an auto-property
            // string.
            DataConnection = true;
            Mode = Mode.Live;
            Key = string.Empty;
            Port = 8080;
            Provider = Provider.Provider16;
            Server = "202.76.62.238";
        }

    }
}
