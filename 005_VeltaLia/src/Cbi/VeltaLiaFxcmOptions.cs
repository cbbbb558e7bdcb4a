#region Using declarations
using VeltaLia.Data;
using System.Xml.Serialization;
#endregion

namespace VeltaLia.Cbi
{
	/// <summary>
	/// Used as an interworking wrapper to handle VeltaLiaFxcm options
	/// </summary>
	public class VeltaLiaFxcmOptions : ConnectOptions, 
		IFxcmOptions // implement IFxcmOptions for DefaultData/topDefaultData param combo box equivalency
	{
		public VeltaLiaFxcmOptions()
		{
			DataConnection			= false;
			this.Mode				= Mode.Demo;
			PinCode					= string.Empty;
			this.Provider			= Provider.Provider21;
			UseHistoricalDataServers = true;
		}

		/// <summary>
		/// LotSize is left out of saved XML and has no initializer, so after loading it is 0 until
		/// code sets it. This class differs from FxcmOptions only in Provider.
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
	} // class VeltaLiaFxcmOptions
} // namespace VeltaLia.Cbi
