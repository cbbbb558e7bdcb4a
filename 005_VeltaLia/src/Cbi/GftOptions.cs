#region Using declarations
using VeltaLia.Data;
#endregion

namespace VeltaLia.Cbi
{
	/// <summary>
	/// Used as an interworking wrapper to handle GFT options
	/// </summary>
	public class GftOptions : ConnectOptions
	{
		public GftOptions()
		{
			DataConnection		= false;
			this.Mode			= Mode.Live;
			this.Provider		= Provider.Provider6;
		}
	
		/// <summary>
		/// GFT advanced option
		/// </summary>
		public string Advanced
		{
			get { return advanced; }
			set { advanced = value; }
		}
		private string advanced		= string.Empty;

		/// <summary>
		/// GFT iph URL
		/// </summary>
		public string Url
		{
			get { return url; }
			set { url = value; }
		}
		/// <summary>
		/// The scheme and port are part of this string. Url does not follow Mode, so switching Mode
		/// leaves this address unchanged.
		/// </summary>
		private string url			=  "iph://api.live.gftforex.com:8080";
	} // class GftOptions
} // namespace VeltaLia.Cbi
