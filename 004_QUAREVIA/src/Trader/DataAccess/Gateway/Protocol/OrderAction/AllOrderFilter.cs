namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction
{
	/// <summary>
	/// What to return.
	/// </summary>
	public enum AllOrderFilterWhich
	{
		///<summary>
		/// Return orders placed by current FCM Login ID (all sessions)
		///</summary>		
		Mine = 0,
		///<summary>
		/// Return orders placed by all FCM Login IDs on the firm
		///</summary>		
		All,
	}

	/// <summary>
	/// Orders by their side.
	/// </summary>
	public enum AllOrderFilterSide
	{
		/// <summary>Buy Side</summary>		
		Buy = 0,
		/// <summary>Sell Side</summary>		
		Sell,
		/// <summary>Both Sides</summary>		
		All,
	}
}
