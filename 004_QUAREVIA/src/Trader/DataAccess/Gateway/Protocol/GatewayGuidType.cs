namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
	/// <summary>
	/// Kind of object a gateway GUID identifies.
	/// </summary>
	public enum GatewayGuidType
	{
		/// <summary>
		/// Compound order.
		/// </summary>
		CompoundOrder = 0,

		/// <summary>
		/// Order.
		/// </summary>
		Order = 1
	}
}
