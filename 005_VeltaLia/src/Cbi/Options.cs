/*
 * Holds the saved settings for simulation and for each connection provider, read from and written
 * to a configuration store through ConfigDeserializer and ConfigSerializer under paths such as
 * Options/Simulation. Static settings load lazily: the first read tries the store, and if that
 * throws, a default is kept in a field and written back, so later reads come from memory.
 * ConnectOptions is the base for the provider option classes, whose constructors set Mode,
 * Provider and defaults before stored values overwrite them. ConnectOptionsCollection holds these
 * objects and finds them by name. ConnectionStatusEventArgs.Process reads
 * TimerIntervalMilliSeconds and RecorderWriteMinutes to start a connection's timers.
 */
#region Using declarations
using System;
using System.Collections;
using System.ComponentModel;
using System.Xml.Serialization;
#endregion

namespace VeltaLia.Cbi
{
	/// <summary>
	/// Simulation settings for one instance; the shared instance is obtained through Options.
	/// </summary>
	public class SimOptions
	{
		private bool	alwaysStartInSimulation	= true;
		private int		delayCommunication		= 75;
		private int		delayExchange			= 150;
		private bool	enforceImmediateFills;
		private bool	enforcePartialFills;
		private double	initialCash				= 100000;
		private double	margin					= 0.5;
		private double	maintenanceMargin			= 0.3;
		private double	marginPerUnit			= 1000;
		private bool	globalSimulationMode		= true;
		private double	waitForMarketDataSeconds		= 20;

		#region Properties

		/// <summary>
		/// Simulation
		/// </summary>
		public bool AlwaysStartInSimulation
		{
			get { return alwaysStartInSimulation; }
			set { alwaysStartInSimulation = value; }
		}

		/// <summary>
		/// DelayCommunication
		/// </summary>
		public int DelayCommunication
		{
			get { return delayCommunication; }
			// Like the other numeric setters here, this clamps negatives to zero, so
			// DelayCommunication = -10 stores 0; the clamp also applies on load, because
			// XmlSerializer assigns public properties through their setters.
			set { delayCommunication = Math.Max(0, value); }
		}

		/// <summary>
		/// DelayExchange
		/// </summary>
		public int DelayExchange
		{
			get { return delayExchange; }
			set { delayExchange = Math.Max(0, value); }
		}

		/// <summary>
		/// EnforceImmediateFills
		/// </summary>
		public bool EnforceImmediateFills
		{
			get { return enforceImmediateFills; }
			set { enforceImmediateFills = value; }
		}

		/// <summary>
		/// EnforcePartialFills
		/// </summary>
		public bool EnforcePartialFills
		{
			get { return enforcePartialFills; }
			set { enforcePartialFills = value; }
		}
		
		/// <summary>
		/// GlobalSimulationMode
		/// </summary>
		public bool GlobalSimulationMode
		{
			get { return globalSimulationMode; }
			set { globalSimulationMode = value; }
		}

		/// <summary>
		/// InitialCash
		/// </summary>
		public double InitialCash
		{
			get { return initialCash; }
			set { initialCash = Math.Max(0, value); }
		}

		/// <summary>
		/// Margin
		/// </summary>
		public double Margin
		{
			get { return margin; }
			set { margin = Math.Max(0, value); }
		}
		
		/// <summary>
		/// Maintenance Margin
		/// </summary>
		public double MaintenanceMargin
		{
			get { return maintenanceMargin; }
			set { maintenanceMargin = Math.Max(0, value); }
		}

		/// <summary>
		/// MarginPerUnit
		/// </summary>
		public double MarginPerUnit
		{
			get { return marginPerUnit; }
			set { marginPerUnit = Math.Max(0, value); }
		}

		/// <summary>
		/// Sim options singleton
		/// </summary>
		public static SimOptions Options
		{
			get
			{
				// Locks on the type object so two threads asking at the same time neither load
				// twice nor both write a default; once created, the instance is returned on every
				// later call.
				lock (typeof(SimOptions))
				{
					if (options == null)
					{
						try
						{
							options = (SimOptions) new ConfigDeserializer(new string[] { "Options", "Simulation" }, typeof(SimOptions)).Deserialize();
						}
						catch
						{	// no user options file, create one
							options = new SimOptions();
							new ConfigSerializer(new string[] { "Options", "Simulation" }, options).Serialize();
						}
					}
					return options;
				}
			}
		}
		private static SimOptions options = null;

		/// <summary>
		/// Ticks2Trigger
		/// </summary>
		public static int Ticks2Trigger
		{
			get
			{
				// -1 means not loaded, and a cached value is returned without locking; because the
				// setter stores any value, setting -1 makes the next read load from the store
				// again.
				if (ticks2Trigger != -1)
					return ticks2Trigger;
				lock (typeof(Globals))
					if (ticks2Trigger == -1)
						try
						{
							ticks2Trigger = (int)new ConfigDeserializer(new string[] { "Options", "Ticks2Trigger" }, typeof(int)).Deserialize();
						}
						catch
						{	// no user options file, use defaults
							// With no readable setting the default is 2, and it is also written to
							// the store so it exists there for later editing.
							ticks2Trigger = 2;
							// and write defaults for user reference
							new ConfigSerializer(new string[] { "Options", "Ticks2Trigger" }, ticks2Trigger).Serialize();
						}
				return ticks2Trigger;
			}
			set
			{
				ticks2Trigger = value;
			}
		}
		private static int ticks2Trigger = -1;

		/// <summary>
		/// TriggerMilliSeconds
		/// </summary>
		public static int TriggerMilliSeconds
		{
			get
			{
				// Same lazy pattern as Ticks2Trigger, with the key Options/TriggerMilliSeconds and
				// a default of 500.
				if (triggerMilliSeconds != -1)
					return triggerMilliSeconds;
				lock (typeof(Globals))
					if (triggerMilliSeconds == -1)
						try
						{
							triggerMilliSeconds = (int)new ConfigDeserializer(new string[] { "Options", "TriggerMilliSeconds" }, typeof(int)).Deserialize();
						}
						catch
						{	// no user options file, use defaults
							triggerMilliSeconds = 500;
							// and write defaults for user reference
							new ConfigSerializer(new string[] { "Options", "TriggerMilliSeconds" }, triggerMilliSeconds).Serialize();
						}
				return triggerMilliSeconds;
			}
			set
			{
				triggerMilliSeconds = value;
			}
		}
		private static int triggerMilliSeconds = -1;

		/// <summary>
		/// WaitForMarketDataSeconds
		/// </summary>
		public double WaitForMarketDataSeconds
		{
			get { return waitForMarketDataSeconds; }
			set { waitForMarketDataSeconds = Math.Max(0, value);}
		}
		#endregion
	}

	/// <summary>
	/// XmlInclude names each derived options type, so XmlSerializer can write and read the concrete
	/// subclass through an xsi:type attribute when the reference is typed as ConnectOptions; a new
	/// options subclass must be listed here or serializing it that way fails.
	/// </summary>
	[XmlInclude(typeof(TeltabexOptions))]
	[XmlInclude(typeof(TrackOptions))]
	[XmlInclude(typeof(TdaOptions))]
	[XmlInclude(typeof(VisionOptions))]
	[XmlInclude(typeof(TTOptions))]
	[XmlInclude(typeof(RithmicOptions))]
	[XmlInclude(typeof(ReplayOptions))]
	[XmlInclude(typeof(SimulatorOptions))]
	[XmlInclude(typeof(BigTickOptions))]
	[XmlInclude(typeof(MbtOptions))]
	[XmlInclude(typeof(NTFeedOptions))]
	[XmlInclude(typeof(VeltaLiaQUAREVIAOptions))]
	[XmlInclude(typeof(CTOptions))]
	[XmlInclude(typeof(GoogleOptions))]
	[XmlInclude(typeof(GftOptions))]
	[XmlInclude(typeof(DtnOptions))]
	[XmlInclude(typeof(PatsOptions))]
	[XmlInclude(typeof(QUAREVIAOptions))]
	[XmlInclude(typeof(ESignalOptions))]
	[XmlInclude(typeof(ExternalOptions))]
	[XmlInclude(typeof(SharpPointOptions))]
	[XmlInclude(typeof(OpenTickOptions))]
	[XmlInclude(typeof(PhotonOptions))]
	[XmlInclude(typeof(ContinuumOptions))]
	[XmlInclude(typeof(FxcmOptions1))]
	[XmlInclude(typeof(ZenFireOptions))]
	[XmlInclude(typeof(ClearOptions))]
	[XmlInclude(typeof(HostedOptions))]
	[XmlInclude(typeof(IBOptions))]
	[XmlInclude(typeof(VeltaLiaFxcmOptions))]
	[XmlInclude(typeof(FFastFillOptions))]
	[XmlInclude(typeof(YahooOptions))]
	[XmlInclude(typeof(GainOptions))]
	[XmlInclude(typeof(BarChartOptions))]
	[XmlInclude(typeof(FxcmOptions))]
	[XmlInclude(typeof(VeltaLiaRithmicOptions))]
	[XmlInclude(typeof(RanOptions))]
	public class ConnectOptions 
	{
		internal static double	recorderIntervalSeconds		= 0.25;
		private string		backup						= "";
		private bool		connectOnStartup			= false;
		/// <summary>
		/// True by default only when the license lists DataConnection; some subclass constructors
		/// set it to true anyway, and a stored value replaces either on load.
		/// </summary>
		private bool		dataConnection				= Array.IndexOf(License.LicensedFeatures, LicensedFeature.DataConnection) >= 0;
		private Mode		mode						= Mode.Demo;
		private string		name						= "";
		private string		password					= "";
		private Provider	provider					= Provider.Unknown;
		private bool		simOcoPartialFills			= true;
		private string		user						= "";
		private static int	storeChartData				= -1; // -1 unknown, 0 false, 1 true
		private static int	storeReplayData				= -1; // -1 unknown, 0 false, 1 true
		private static int	timerIntervalMilliSeconds	= -1;

		#region Properties

		/// <summary>
		/// Backup for shared connections
		/// </summary>
		public string Backup
		{
			get { return backup; }
			set { backup = value; }
		}
		
		/// <summary>
		/// ConnectOnStartup
		/// </summary>
		public bool ConnectOnStartup
		{
			get { return connectOnStartup; }
			set { connectOnStartup = value; }
		}

		/// <summary>
		/// DataConnection
		/// </summary>
		public bool DataConnection
		{
			get { return dataConnection; }
			set { dataConnection = value; }
		}

		internal class Comparer : IComparer
		{
			/// <summary>
			/// Orders by Name with culture-sensitive string comparison; a null Name on x throws
			/// NullReferenceException, and an argument that is not a ConnectOptions throws
			/// InvalidCastException.
			/// </summary>
			public int Compare(Object x, Object y)
			{
				return ((ConnectOptions) x).Name.CompareTo(((ConnectOptions) y).Name);
			}
		}

		/// <summary>
		/// Mode
		/// </summary>
		public Mode Mode
		{
			get { return mode; }
			set { mode = value; }
		}

		/// <summary>
		/// Name
		/// </summary>
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		/// <summary>
		/// Password
		/// </summary>
		[XmlIgnore]
		public string Password
		{
			get { return password; }
			set { password = value; }
		}

		/// <summary>
		/// Password
		/// </summary>
		public string PasswordEncrypted
		{
			// Serialization reads this getter, so the store holds the output of Globals.Encrypt;
			// loading assigns through the setter, so password holds decrypted text afterwards, and
			// both directions use the same key string.
			get { return Globals.Encrypt(password, "ENCRYPTION_KEY_PLACEHOLDER"); }
			set { password = Globals.Decrypt(value, "ENCRYPTION_KEY_PLACEHOLDER"); }
		}

		/// <summary>
		/// Provider
		/// </summary>
		public Provider Provider
		{
			get { return provider; }
			set { provider = value; }
		}

		/// <summary>
		/// RecorderWriteMinutes
		/// </summary>
		[XmlIgnore]
		public static double RecorderWriteMinutes
		{
			// Fixed at half a minute; ConnectionStatusEventArgs.Process turns it into 0.5*60*1000
			// = 30000 ms for the recorder timer it starts on connect.
			get { return  0.5; }
		}

		/// <summary>
		/// SimOcoPartialFills
		/// </summary>
		public bool SimOcoPartialFills
		{
			get { return simOcoPartialFills; }
			set { simOcoPartialFills = value; }
		}

		/// <summary>
		/// StoreChartData
		/// </summary>
		public static bool StoreChartData
		{
			get
			{
				// Once cached, the value returns without a lock; the setter writes the cache
				// directly and never writes the store.
				if (storeChartData != -1)
					return storeChartData == 1;
				lock (typeof(ConnectOptions))
					if (storeChartData == -1)
						try
						{
							// Reads the key Options/StoreRealTimeData, so the property and its
							// stored entry have different names; a stored true is cached as 1.
							storeChartData = (bool) new ConfigDeserializer(new string[] { "Options", "StoreRealTimeData" }, typeof(bool)).Deserialize() ? 1 : 0;
						}
						catch
						{ // no user options file, use defaults
							// Default false, written back as a bool so it matches the type the
							// deserializer asks for.
							storeChartData = 0;
							// and write defaults for user reference
							new ConfigSerializer(new string[] { "Options", "StoreRealTimeData" }, storeChartData == 1).Serialize();
						}
				return storeChartData == 1;
			}
			set { storeChartData = value ? 1 : 0; }
		}

		/// <summary>
		/// StoreReplayData
		/// </summary>
		public static bool StoreReplayData
		{
			get
			{
				if (storeReplayData != -1)
					return storeReplayData == 1;
				lock (typeof(ConnectOptions))
					if (storeReplayData == -1)
						try
						{
							// Same pattern as StoreChartData, keyed Options/RunRecorder.
							storeReplayData = (bool) new ConfigDeserializer(new string[] { "Options", "RunRecorder" }, typeof(bool)).Deserialize() ? 1 : 0;
						}
						catch
						{ // no user options file, use defaults
							storeReplayData = 0;
							// and write defaults for user reference
							new ConfigSerializer(new string[] { "Options", "RunRecorder" }, storeReplayData == 1).Serialize();
						}
				return storeReplayData == 1;
			}
			set { storeReplayData = value ? 1 : 0; } // needs to be a property so we marshall the set
		}

		/// <summary>
		/// TimerIntervalMilliSeconds
		/// </summary>
		[XmlIgnore]
		public static int TimerIntervalMilliSeconds
		{
			get
			{
				// Unlike the other lazy settings, this getter always takes the lock and has no
				// unlocked fast path.
				lock (typeof(ConnectOptions)) {
					if (timerIntervalMilliSeconds == -1)
						try {
							// A stored value is used as read; only the setter applies the 1000
							// floor.
							timerIntervalMilliSeconds = (int) new ConfigDeserializer(new string[] { "Options", "TimerIntervalMilliSeconds" }, typeof(int)).Deserialize();
						} catch {	// no user options file, use defaults
							timerIntervalMilliSeconds = 1000;
							// and write defaults for user reference
							new ConfigSerializer(new string[] { "Options", "TimerIntervalMilliSeconds" }, timerIntervalMilliSeconds).Serialize();
						}
				}
				// ConnectionStatusEventArgs.Process uses this as the Tick interval of the
				// connection timer it creates, except for Replay connections, which use 250.
				return timerIntervalMilliSeconds;
			}
			// Values under 1000 are raised, so setting 250 stores 1000.
			set { timerIntervalMilliSeconds = Math.Max(1000, value); }
		}

		/// <summary>
		/// TrackID
		/// </summary>
		virtual public string TrackID { get { return null; } }

		/// <summary>
		/// User
		/// </summary>
		public string User
		{
			get { return user; }
			set { user = value; }
		}

		#endregion
	}
	
	public class BarChartOptions : ConnectOptions
	{
		/// <summary>
		/// XmlSerializer runs the parameterless constructor first, so the values set in these
		/// subclass constructors act as defaults that stored values then overwrite.
		/// </summary>
		public BarChartOptions()
		{
			Mode = Mode.Live;
			Provider = Provider.Provider2;
		}

		public string Server
		{
			get { return server; }
			set { server = value; }
		}
		private string server = string.Empty;
	}

	public class BigTickOptions : ConnectOptions, IBigTickOptions
	{
		/// <summary>
		/// Besides Mode and Provider, this fills the endpoint strings and turns on DataConnection
		/// and UseNativeOcoOrders.
		/// </summary>
		public BigTickOptions()
		{
			DataConnection = true;
			Environment = "prod-nt";
			MarketDataEndPoint = ".tradeserver.example:26602";
			Mode = Mode.Live;
			PrimaryEndPoint = ".tradeserver.example:26601;SSL";
			Provider = Provider.Provider11;
			TradingEndPoint = ".tradeserver.example:26605;SSL";
			UseNativeOcoOrders = true;
		}

		public string Environment { get; set; }

		public string MarketDataEndPoint { get; set; }

		public string PrimaryEndPoint { get; set; }

		public string TradingEndPoint { get; set; }

		public bool UseNativeOcoOrders { get; set; }
	}
	
	public class ClearOptions : ConnectOptions
	{
		public ClearOptions()
		{
			Mode = Mode.Live;
			Provider = Provider.Provider13;
			UseDemoData = false;
		}
		
		public bool UseDemoData { get; set; }
	}

	/// <summary>
	/// Typed wrapper over NTCollection's List; Add does not check for duplicates, so two entries
	/// may share a Name.
	/// </summary>
	public class ConnectOptionsCollection : NTCollection
	{
		public void Add(ConnectOptions options)
		{
			List.Add(options);
		}

		public bool Contains(ConnectOptions options)
		{
			return List.Contains(options);
		}

		public void CopyTo(ConnectOptions[] array, int index)
		{
			List.CopyTo(array, index);
		}

		/// <summary>
		/// Gets a connection options instance from the collection by its name
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public ConnectOptions FindByName(string name)
		{
			// Compares names with ==, an ordinal, case-sensitive match, and returns the first hit,
			// or null when none matches.
			foreach (ConnectOptions options in this)
				if (options.Name == name)
					return options;

			return null;
		}
		
		public void Remove(string name)
		{
			// Removes at most one entry, the first with that name; an unknown name does nothing.
			ConnectOptions options = FindByName(name);
			if (options != null)
				List.Remove(options);
		}

		/// <summary>
		/// Read-only
		/// </summary>
		public ConnectOptions this[int index]
		{
			// Read-only indexer; entries change only through Add and Remove.
			get { return (ConnectOptions) List[index]; }
		}
	}

	public class ContinuumOptions : ConnectOptions, ICQGOptions
	{
		public ContinuumOptions()
		{
			DataConnection = true;
			// Empty arrays rather than null: these lists are XmlIgnore and never come back from
			// the store, so callers can iterate them without a null check.
			DirectEditionFcms = new string[0];
			Fcms = new string[0];
			IncludeIndexData = false;
			Mode = Mode.Demo;
			Provider = Provider.Provider12;
			TrackingFcms = new string[0];
			UseNativeOcoOrders = true;
		}
		
		[XmlIgnore]
		public string[] DirectEditionFcms { get; set; }

		[XmlIgnore]
		public string[] Fcms { get; set; }

		public bool IncludeIndexData { get; set; }

		/// <summary>
		/// Not persisted and hidden from property grids, so it is false after each load until code
		/// sets it.
		/// </summary>
		[XmlIgnore]
		[Browsable(false)]
		public bool IsFcmTracking { get; set; }

		public override string TrackID
		{
			// Gives "Generic" only while IsFcmTracking is set; otherwise it returns null, as the
			// base does.
			get
			{
				if (IsFcmTracking)
					return "Generic";
				return null;
			}
		}

		[XmlIgnore]
		public string[] TrackingFcms { get; set; }
		
		public bool UseNativeOcoOrders { get; set; }
	}

	public class QUAREVIAOptions : ConnectOptions, ICQGOptions
	{
		public QUAREVIAOptions()
		{
			DataConnection = true;
			Fcms = new string[0];
			IncludeIndexData = false;
			Mode = Mode.Demo;
			Provider = Provider.Provider8;
			TrackingFcms = new string[0];
			UseNativeOcoOrders = true;
		}

		[XmlIgnore]
		public string[] Fcms { get; set; }

		public bool IncludeIndexData { get; set; }

		[XmlIgnore]
		[Browsable(false)]
		public bool IsFcmTracking { get; set; }

		/// <summary>
		/// Same TrackID rule as ContinuumOptions.
		/// </summary>
		public override string TrackID
		{
			get
			{
				if (IsFcmTracking)
					return "Generic";
				return null;
			}		
		}

		[XmlIgnore]
		public string[] TrackingFcms { get; set; }
		
		public bool UseNativeOcoOrders { get; set; }
	}

	public class VeltaLiaQUAREVIAOptions : ConnectOptions, ICQGOptions
	{
		/// <summary>
		/// Same defaults as QUAREVIAOptions, but with no TrackingFcms or TrackID override, so
		/// TrackID stays null.
		/// </summary>
		public VeltaLiaQUAREVIAOptions()
		{
			DataConnection = true;
			Fcms = new string[0];
			IncludeIndexData = false;
			Mode = Mode.Demo;
			Provider = Provider.Provider18;
			UseNativeOcoOrders = true;
		}

		[XmlIgnore]
		public string[] Fcms { get; set; }

		public bool IncludeIndexData { get; set; }
		
		public bool UseNativeOcoOrders { get; set; }
	}

	public class DtnOptions : ConnectOptions
	{
		/// <summary>
		/// These defaults apply until the store supplies values; the setters below accept any
		/// number, with none of the clamping SimOptions applies.
		/// </summary>
		private bool backadjustContinousContracts	= false;
		private string host							= "127.0.0.1";
		private int newsDaysBack					= 1;
		private int newsIntervalSeconds				= 60;
		private int newsMaxBack						= 10;
		private int portAdmin						= 9300;
		private int portFeed						= 5009;
		private int portLevel2						= 9200;
		private int portLookup						= 9100;

		///<summary>
		/// Constructor to initialize the DtnOptions class
		/// </summary>
		public DtnOptions()
		{
			Mode = Mode.Live;
			Provider = Provider.Dtn;
		}

		/// <summary>
		/// BackadjustContinousContracts
		/// </summary>
		public bool BackadjustContinousContracts
		{
			get { return backadjustContinousContracts; }
			set { backadjustContinousContracts = value; }
		}

		/// <summary>
		/// Host
		/// </summary>
		public string Host
		{
			get { return host; }
			set { host = value; }
		}
		
		/// <summary>
		/// NewsDaysBack
		/// </summary>
		public int NewsDaysBack
		{
			get { return newsDaysBack; }
			set { newsDaysBack = value; }
		}
		
		/// <summary>
		/// NewsIntervalSeconds
		/// </summary>
		public int NewsIntervalSeconds
		{
			get { return newsIntervalSeconds; }
			set { newsIntervalSeconds = value; }
		}

		/// <summary>
		/// NewsMaxBack
		/// </summary>
		public int NewsMaxBack
		{
			get { return newsMaxBack; }
			set { newsMaxBack = value; }
		}

		/// <summary>
		/// PortAdmin
		/// </summary>
		public int PortAdmin
		{
			get { return portAdmin; }
			set { portAdmin = value; }
		}

		/// <summary>
		/// PortFeed
		/// </summary>
		public int PortFeed
		{
			get { return portFeed; }
			set { portFeed = value; }
		}

		/// <summary>
		/// PortLevel2
		/// </summary>
		public int PortLevel2
		{
			get { return portLevel2; }
			set { portLevel2 = value; }
		}

		/// <summary>
		/// PortLookup
		/// </summary>
		public int PortLookup
		{
			get { return portLookup; }
			set { portLookup = value; }
		}
	}
	
	public class ExternalOptions : ConnectOptions
	{
		public ExternalOptions()
		{
			// Adds no settings to the base; only Mode and Provider are set.
			Mode = Mode.Live;
			Provider = Provider.External;
		}
	}
}
