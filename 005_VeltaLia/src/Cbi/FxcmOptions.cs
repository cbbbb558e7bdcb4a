#region Using declarations
using System.Xml.Serialization;
#endregion

namespace VeltaLia.Cbi
{
	/// <summary>
	/// Used as an interworking wrapper to handle FXCM options
	/// </summary>
	public class FxcmOptions : ConnectOptions, 
		IFxcmOptions // implement IFxcmOptions for DefaultData/topDefaultData param combo box equivalency
	{
		public FxcmOptions()
		{
			DataConnection			= false;
			this.Mode				= Mode.Demo;
			PinCode					= string.Empty;
			this.Provider			= Provider.Provider10;
			UseHistoricalDataServers = true;
		}

		/// <summary>
		/// LotSize is left out of saved XML and has no initializer, so after loading it is 0 until
		/// code sets it.
		/// </summary>
		[XmlIgnore]
		public int LotSize
		{
			get;
			set;
		}

		public string PinCode
		{
			get;
			set;
		}
		
		public bool UseHistoricalDataServers
		{
			get;
			set;
		}
	} // class FxcmOptions
} // namespace VeltaLia.Cbi
