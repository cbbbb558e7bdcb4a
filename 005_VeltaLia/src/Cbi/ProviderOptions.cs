/*
 * Option classes for several market data and brokerage providers, each derived from
 * ConnectOptions. Every constructor sets Mode to Live and Provider to its own provider, then fills
 * in defaults. Strings start empty rather than null, hosts start at the loopback address, and ints
 * and bools that are not assigned keep their language defaults of 0 and false.
 */
#region Using declarations
using System;
#endregion

namespace VeltaLia.Cbi
{
	/// <summary>
	/// Connection options of the CyberTrader provider, as the connection wizard sets them.
	/// </summary>
	public class CTOptions : ConnectOptions
	{
		/// <summary>
		/// Of the inherited members, only Mode and Provider are set here, so the rest keep whatever
		/// ConnectOptions gives them.
		/// </summary>
		public CTOptions()
		{
			Mode		= Mode.Live;
			Provider	= Provider.CyberTrader;
			AuthorizationCode	= string.Empty;
			IPAddress	= "127.0.0.1";
			// Empty here means no alternate address has been entered. Only IPAddress carries a
			// default host.
			IPAddressAlternate	= string.Empty;
		}

		public string AuthorizationCode { get; set; }
		public string IPAddress { get; set; }
		public string IPAddressAlternate { get; set; }
	}

	/// <summary>
	/// Connection options of the ESignal provider, as the connection wizard sets them.
	/// </summary>
	public class ESignalOptions : ConnectOptions
	{
		/// <summary>
		/// EnableDebug and ProxyPort are not assigned, so they start as false and 0. Every server
		/// and proxy string starts empty, and UseStandardApi is the only flag turned on.
		/// </summary>
		public ESignalOptions()
		{
			Mode		= Mode.Live;
			Provider	= Provider.ESignal;
			DailyServer	= string.Empty;
			InternationalTickServer	= string.Empty;
			Level2Server	= string.Empty;
			NewsServer	= string.Empty;
			ProxyHost	= string.Empty;
			ProxyPassword	= string.Empty;
			ProxyUser	= string.Empty;
			TickServer	= string.Empty;
			UseStandardApi	= true;
		}

		public string DailyServer { get; set; }
		public bool EnableDebug { get; set; }
		public string InternationalTickServer { get; set; }
		public string Level2Server { get; set; }
		public string NewsServer { get; set; }
		public string ProxyHost { get; set; }
		public string ProxyPassword { get; set; }
		public int ProxyPort { get; set; }
		public string ProxyUser { get; set; }
		public string TickServer { get; set; }
		public bool UseStandardApi { get; set; }
	}

	/// <summary>
	/// Connection options of the InteractiveBrokers provider, as the connection wizard sets them.
	/// </summary>
	public class IBOptions : ConnectOptions
	{
		/// <summary>
		/// The host defaults to loopback on port 7496. ClientId stays 0, and of the bools only
		/// CheckForMarketData, Connect2RunningTws and UseNativeOcoOrders start true.
		/// </summary>
		public IBOptions()
		{
			Mode		= Mode.Live;
			Provider	= Provider.InteractiveBrokers;
			CheckForMarketData	= true;
			Connect2RunningTws	= true;
			Host	= "127.0.0.1";
			Port	= 7496;
			UseNativeOcoOrders	= true;
		}

		public bool CheckForMarketData { get; set; }
		public int ClientId { get; set; }
		public bool Connect2RunningTws { get; set; }
		public bool DontHandleRuntimePopups { get; set; }
		public bool EnablePopupHandling { get; set; }
		public string Host { get; set; }
		public bool IgnoreRth { get; set; }
		public IBLogLevel LogLevel { get; set; }
		public int Port { get; set; }
		public bool TradeCurrencies { get; set; }
		public bool UseHistoricalDataServers { get; set; }
		public bool UseNativeOcoOrders { get; set; }
		public bool UseSsl { get; set; }
		public bool UseUserSettings { get; set; }
	}

	/// <summary>
	/// Connection options of the Patsystems provider, as the connection wizard sets them.
	/// </summary>
	public class PatsOptions : ConnectOptions
	{
		/// <summary>
		/// The host and price links get matching defaults: loopback addresses, a handshake interval
		/// of 5 and a timeout of 20. HostPort, PricePort and Enable are left at 0.
		/// </summary>
		public PatsOptions()
		{
			Mode		= Mode.Live;
			Provider	= Provider.Patsystems;
			CountryCode	= string.Empty;
			HostAddress	= "127.0.0.1";
			HostHandShakeInterval	= 5;
			HostHandShakeTimeout	= 20;
			NewPassword	= string.Empty;
			PriceAddress	= "127.0.0.1";
			PriceHandShakeInterval	= 5;
			PriceHandShakeTimeout	= 20;
		}

		public string CountryCode { get; set; }
		public int Enable { get; set; }
		public string HostAddress { get; set; }
		public int HostHandShakeInterval { get; set; }
		public int HostHandShakeTimeout { get; set; }
		public int HostPort { get; set; }
		public bool LogoffOnConnectionClose { get; set; }
		public string NewPassword { get; set; }
		public string PriceAddress { get; set; }
		public int PriceHandShakeInterval { get; set; }
		public int PriceHandShakeTimeout { get; set; }
		public int PricePort { get; set; }
		public bool Ssl { get; set; }
		public bool SuperTas { get; set; }
	}

	/// <summary>
	/// Connection options of the TradingTechnologies provider, as the connection wizard sets them.
	/// </summary>
	public class TTOptions : ConnectOptions
	{
		public TTOptions()
		{
			Mode		= Mode.Live;
			Provider	= Provider.TradingTechnologies;
			// An empty array rather than null, so code that reads Accounts sees zero entries
			// instead of a null reference.
			Accounts	= new string[0];
			OrdersHost	= "127.0.0.1";
			OrdersPassword	= string.Empty;
			OrdersSenderCompId	= string.Empty;
			OrdersTargetCompId	= string.Empty;
			PriceHost	= "127.0.0.1";
			PricePassword	= string.Empty;
			PriceSenderCompId	= string.Empty;
			PriceTargetCompId	= string.Empty;
			// DateTime.Today gives the local date at 00:00 on the day the object is built, so the
			// reset time depends on when the options were created. OrdersPort and PricePort stay
			// 0.
			ResetAtLocalTime	= DateTime.Today;
		}

		public string[] Accounts { get; set; }
		public string OrdersHost { get; set; }
		public string OrdersPassword { get; set; }
		public int OrdersPort { get; set; }
		public string OrdersSenderCompId { get; set; }
		public string OrdersTargetCompId { get; set; }
		public bool PositionRollOver { get; set; }
		public string PriceHost { get; set; }
		public string PricePassword { get; set; }
		public int PricePort { get; set; }
		public string PriceSenderCompId { get; set; }
		public string PriceTargetCompId { get; set; }
		public DateTime ResetAtLocalTime { get; set; }
	}

	/// <summary>
	/// Connection options of the TrackData provider, as the connection wizard sets them.
	/// </summary>
	public class TrackOptions : ConnectOptions
	{
		/// <summary>
		/// Adds no settings of its own; only the inherited Mode and Provider are set.
		/// </summary>
		public TrackOptions()
		{
			Mode		= Mode.Live;
			Provider	= Provider.TrackData;
		}
	}

	/// <summary>
	/// Connection options of the Yahoo provider, as the connection wizard sets them.
	/// </summary>
	public class YahooOptions : ConnectOptions
	{
		public YahooOptions()
		{
			Mode		= Mode.Live;
			Provider	= Provider.Yahoo;
			UpdateMarketDataSeconds	= 5;
		}

		public int UpdateMarketDataSeconds { get; set; }
	}
}
