/*
 * Localizable error for an instrument subscription, formatting a resource message with the
 * instrument's display name; only code in the same assembly can create it.
 */
namespace QUAREVIA.Trader.Domain.Instruments.Subscription
{
	public class InstrumentSubscriptionException : QUAREVIA.Trader.Core.Exceptions.QUAREVIALocalizableException
	{
		internal InstrumentSubscriptionException(string instrumentDisplayName) :
			base("InstrumentSubscriptionException.Error.Msg", QUAREVIA.Trader.Domain.Instruments.Resources.ResourceUtility.CommonResourceManager, new string[] { instrumentDisplayName } )
		{
		}
	}
}
