using System;
using System.Collections;
using System.Collections.Generic;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction
{
	/// <summary>
	/// Identifies a messages that wraps other order messages into a single
	/// composite transaction.
	/// </summary>
	public interface ICompoundOrderMessage
	{
		/// <summary>
		/// The GUID of the compound order.
		/// </summary>
		Guid CompoundGuidFromClient { get; }

		/// <summary>
		/// The order Gateway assigned ID number of the compound order.
		/// </summary>
		GatewayId CompoundOrderIdFromClient { get; }

		/// <summary>
		/// The type of compound order (Synthetic, compound placement set,
		/// instruction).
		/// </summary>
		CompoundOrderType CompoundType { get;}

		/// <summary>
		/// Collection of component order messages.
		/// </summary>
		IEnumerable AllMessages {get;}
	}
}
