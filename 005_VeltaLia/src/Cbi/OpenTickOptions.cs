namespace VeltaLia.Cbi
{
	/// <summary>
	/// A connection options class used to provide connection settings to Open Tick
	/// connections.
	/// </summary>
	public class OpenTickOptions : ConnectOptions
	{
        /// <summary>
        /// Gets or sets the delayed host.
        /// </summary>
        public string DelayedHost { get { return delayedHost; } set { delayedHost = value; } }

		/// <summary>
		/// Gets or sets the primary host.
		/// </summary>
		public string PrimaryHost { get { return primaryHost; } set { primaryHost = value; } }

		/// <summary>
		/// Gets or sets the secondary host.
		/// </summary>
		public string SecondaryHost { get { return secondaryHost; } set { secondaryHost = value; } }

		/// <summary>
		/// Gets or sets a value indicating whether delayed quotes are used.
		/// </summary>
		public bool UseDelayedData { get { return useDelayedData; } set { useDelayedData = value; } }
			
		#region Private Properties

        /// <summary>
        /// The delayed host starts equal to the primary host. Changing one does not change the
        /// other.
        /// </summary>
        private string delayedHost = "feed1.opentick.com";
		private string primaryHost = "feed1.opentick.com";
		private string secondaryHost = "feed2.opentick.com";
		/// <summary>
		/// Delayed data is off until set, since bool fields default to false.
		/// </summary>
		private bool useDelayedData;

        #endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="OpenTickOptions" /> class.
		/// </summary>
		public OpenTickOptions()
		{
			// This runs after the ConnectOptions constructor, so Mode and Provider replace its
			// presets.
			Mode = Mode.Live;
			Provider = Provider.OpenTick;
		}
	}
}
