namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction
{
	/// <summary>
	/// Interface that identifies all XML based order messages.
	/// </summary>
	internal interface IOrderMessage
	{
		/// <summary>
		/// The XML node containing the message.
		/// </summary>
		object XMLItem { get;}
	}
}
