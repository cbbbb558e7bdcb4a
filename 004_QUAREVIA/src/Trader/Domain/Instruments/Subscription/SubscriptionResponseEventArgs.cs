/*
 * Carries the subscription level given to an instrument, or an exception when the request failed;
 * the success constructor passes null to the base. Reading SubscriptionLevel calls the base
 * CheckValid first, and after the exception constructor the level stays at its default.
 */
using QUAREVIA.Trader.Core.Events;
using QUAREVIA.Trader.Domain.Instruments.Data.Communication;

namespace QUAREVIA.Trader.Domain.Instruments.Subscription
{
	/// <summary>
	/// The argument of SubscriptionResponse event
	/// </summary>
	public sealed class SubscriptionResponseEventArgs : QUAREVIAEventArgs
	{
		#region Private Properties

		private readonly InstrumentSubscriptionLevel _subscriptionLevel;

		#endregion

		#region Public Properties

		/// <summary>
		/// Subscription level assigned to the instrument
		/// </summary>
		public InstrumentSubscriptionLevel SubscriptionLevel
		{
			get
			{
				CheckValid();
				return _subscriptionLevel;
			}
		}

		#endregion

		#region Init

		public SubscriptionResponseEventArgs(InstrumentSubscriptionLevel subscriptionLevel) : base(null)
		{
			_subscriptionLevel = subscriptionLevel;
		}

		public SubscriptionResponseEventArgs(System.Exception exception) : base(exception)
		{
		}

		#endregion
	}
}
