/*
 * Holds the connection settings for an FFastFill link made of two separate sessions, one for
 * orders and one for prices. Each session has its own host, port, username, password and sender
 * and target comp IDs. The Mode, Provider and Password members come from the ConnectOptions base.
 * Every setter stores its value as given, with no checks.
 */
#region Using declarations
#endregion

namespace VeltaLia.Cbi
{
	/// <summary>
	/// Used as an interworking wrapper to handle FFastFill options
	/// </summary>
	public class FFastFillOptions : ConnectOptions
	{
		/// <summary>
		/// These two ports have no initializer, so they read 0 until a caller sets them; the hosts
		/// default to the loopback address instead.
		/// </summary>
		private int		ordersPort;
		private int		pricesPort;
		
		public FFastFillOptions()
		{
			// Overrides whatever the base constructor left in Mode and Provider.
			this.Mode		= Mode.Live;
			this.Provider	= Provider.FFastFill;
		}

		public string Account
		{
			get { return account; }
			set { account = value; }
		}
		private string account	= string.Empty;

		public string OrdersHost
		{
			get { return ordersHost; }
			set { ordersHost = value; }
		}
		private string ordersHost	= "127.0.0.1";

		/// <summary>
		/// Reads and writes the inherited Password rather than a field of its own, so setting
		/// OrdersPassword also changes Password. PricesPassword is kept in a separate field.
		/// </summary>
		public string OrdersPassword
		{
			get { return Password; }
			set { Password = value; }
		}
		
		public int OrdersPort
		{
			get { return ordersPort; }
			set { ordersPort = value; }
		}

		public string OrdersSenderCompId
		{
			get { return ordersSenderCompId; }
			set { ordersSenderCompId = value; }
		}
		private string ordersSenderCompId	= string.Empty;

		public string OrdersTargetCompId
		{
			get { return ordersTargetCompId; }
			set { ordersTargetCompId = value; }
		}
		private string ordersTargetCompId = string.Empty;

		public string OrdersUsername
		{
			get { return ordersUsername; }
			set { ordersUsername = value; }
		}
		private string ordersUsername	= string.Empty;

		public string PricesHost
		{
			get { return pricesHost; }
			set { pricesHost = value; }
		}
		private string pricesHost		= "127.0.0.1";

		public string PricesPassword
		{
			get { return pricesPassword; }
			set { pricesPassword = value; }
		}
		private string pricesPassword	= string.Empty;

		public int PricesPort
		{
			get { return pricesPort; }
			set { pricesPort = value; }
		}
		
		public string PricesSenderCompId
		{
			get { return pricesSenderCompId; }
			set { pricesSenderCompId = value; }
		}
		private string pricesSenderCompId	= string.Empty;
		
		public string PricesTargetCompId
		{
			get { return pricesTargetCompId; }
			set { pricesTargetCompId = value; }
		}
		private string pricesTargetCompId	= string.Empty;
		
		public string PricesUsername
		{
			get { return pricesUsername; }
			set { pricesUsername = value; }
		}
		private string pricesUsername	= string.Empty;
	} // class FFastFillOptions
} // namespace VeltaLia.Cbi
