namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.EventArgs
{
	/// <summary>
	/// Kind of account environment change reported by the gateway.
	/// </summary>
	public enum EnvironmentChangeType
	{
		/// <summary>Unsupported change.</summary>
		UNSUPPORTED = -1,
		/// <summary>Statement event.</summary>
		STATEMENT_EVENT = 0,
		/// <summary>Current day statement.</summary>
		CURRENT_DAY_STATEMENT = 1,
		/// <summary>Current day position.</summary>
		CURRENT_DAY_POSITION = 2,
		/// <summary>Current day balance.</summary>
		CURRENT_DAY_BALANCE = 3,
		/// <summary>Current day currency.</summary>
		CURRENT_DAY_CURRENCY = 4,
		/// <summary>Extended statement event.</summary>
		STATEMENT_EVENT_EX = 5,
		/// <summary>Account authorization.</summary>
		ACCOUNT_AUTHORIZATION = 6
	}
}
