using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.Domain.Instruments.Subscription
{
	/// <summary>
	/// Represents a static class which is an access point to singleton instance SubscriptionManager.
	/// </summary>
	public sealed class SubscriptionManagerHome : ComponentHome<ISubscriptionManager>
	{
		/// <summary>
		/// Private constructor; the instance is reached through ComponentHome only.
		/// </summary>
		SubscriptionManagerHome()
		{ }
	}
}
