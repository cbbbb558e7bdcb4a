#region Using declarations
using System.Xml.Serialization;
#endregion

namespace VeltaLia.Cbi
{
	/// <summary>
	/// Used as an interworking wrapper to handle NT Feed options
	/// </summary>
	public class NTFeedOptions : ConnectOptions
	{
		public NTFeedOptions()
		{
			this.Mode		= Mode.Live;
			this.Provider	= Cbi.Provider.Provider7;
		}
	
		public bool BackadjustContinousContracts
		{
			get { return backadjustContinousContracts; }
			set { backadjustContinousContracts = value; }
		}
		private bool backadjustContinousContracts = false;

		public int NewsDaysBack
		{
			get { return newsDaysBack; }
			set { newsDaysBack = value; }
		}
		/// <summary>
		/// The default looks back one day. The setter stores any value without a limit.
		/// </summary>
		private int newsDaysBack = 1;
	} // class NTFeedOptions
} // namespace VeltaLia.Cbi
