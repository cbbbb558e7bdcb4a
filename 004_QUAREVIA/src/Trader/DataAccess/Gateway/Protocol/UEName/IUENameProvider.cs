using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.UEName
{
	/// <summary>
	/// This component provides generation of unique name for a new order
	/// </summary>
	[ComponentName("UENameProvider")]
	public interface IUENameProvider
	{
		/// <summary>
		/// Returns an order's name
		/// </summary>
		/// <param name="metrics">Order's metrics for new order</param>
		string GetNewOrderName(OrderMetrics metrics);

		/// <summary>
		/// Return Letter of UE Name
		/// </summary>
		string GetUENameLetter();
	}
}
