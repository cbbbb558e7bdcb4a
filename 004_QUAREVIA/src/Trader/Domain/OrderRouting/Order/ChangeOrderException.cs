using QUAREVIA.Trader.Core.Exceptions;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
	/// <summary>
	/// The order cannot take the requested change (modify, cancel or activate) in its state.
	/// </summary>
	public class ChangeOrderException : QUAREVIAException
	{
		public ChangeOrderException(string message)
			: base(message)
		{
		}
	}
}
