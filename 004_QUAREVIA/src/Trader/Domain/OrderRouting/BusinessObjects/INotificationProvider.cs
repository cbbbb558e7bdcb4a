using System;

namespace QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects
{
	/// <summary>
	/// A business object that tells its listeners when it has changed.
	/// </summary>
	public interface INotificationProvider<T>
	{
		event Action<T> Changed;
	}
}
