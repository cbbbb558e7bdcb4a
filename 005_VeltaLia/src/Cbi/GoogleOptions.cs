/*
 * Holds the request timing and retry settings for a live provider connection as four integer
 * properties with fixed defaults. The setters do not check the range, so zero or negative values
 * are stored as given.
 */
#region Using declarations
using System.Xml.Serialization;
#endregion

namespace VeltaLia.Cbi
{
	/// <summary>
	/// Used as an interworking wrapper to handle Google Finance options
	/// </summary>
	public class GoogleOptions : ConnectOptions
	{
		public GoogleOptions()
		{
			this.Mode		= Mode.Live;
			this.Provider	= Cbi.Provider.Provider3;
		}
	
		public int RetryTimesOnWebError
		{
			get { return retryTimesOnWebError; }
			set { retryTimesOnWebError = value; }
		}
		/// <summary>
		/// The defaults are 10 retries, a 60 second update interval, a 1000 millisecond wait and a
		/// 5 second timeout.
		/// </summary>
		private int retryTimesOnWebError		= 10;

		public int UpdateMarketDataSeconds
		{
			get { return updateMarketDataSeconds; }
			set { updateMarketDataSeconds = value; }
		}
		private int updateMarketDataSeconds	= 60;

		public int WaitMilliSecondsRequest
		{
			get { return waitMilliSecondsRequest; }
			set { waitMilliSecondsRequest = value; }
		}
		private int waitMilliSecondsRequest	= 1000;

		public int WebTimeoutSeconds
		{
			get { return webTimeoutSeconds; }
			set { webTimeoutSeconds = value; }
		}
		private int webTimeoutSeconds			= 5;
	} // class GoogleOptions
} // namespace VeltaLia.Cbi
