/*
 * Turns a gateway order event into a response message holding order statuses, trailing price
 * updates and reject info. RegisterFactory puts a nested factory into a type-keyed factory table.
 * For each incoming GatewayOrderEvent that factory calls the private constructor, which wraps each
 * element in its own type. A second, internal constructor builds the message from arrays that
 * already exist, plus a session id.
 */
using System.Collections.Generic;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
	/// <summary>
	/// Status messages for submitted orders.
	/// </summary>
	public sealed class OrderEventMessage : GatewayResponseMessage
	{
		#region Static members

		internal static void RegisterFactory(
			IDictionary<System.Type, IGatewayResponseMessageFactory> factories)
		{
			new MessageFactory().Register(factories);
		}

		#endregion

		#region Construction
		
		private OrderEventMessage(GatewayOrderEvent data)
		{
			GatewayOrderStatusMessage[] orders = data.OS;
			LWORDERMODType[] trailingPrices = 
				data.LWORDERMOD;

			// An event with none of the three parts is refused. Any one present part is enough,
			// and the parts that are absent stay null in the public fields.
			if ((orders == null || orders.Length == 0) && 
				(trailingPrices == null || trailingPrices.Length == 0) &&
				data.REJECT == null)
			{
				throw new System.ArgumentException(
					"Gateway Order Event message has no orderStatus or no trailingPrice elements or no reject info");
			}

			if (orders != null && orders.Length > 0)
			{
				List<GatewayOrderStatus> statusList = 
					new List<GatewayOrderStatus>(data.OS.Length);
				for(int i = 0; i < data.OS.Length; i++)
				{
					// Entries whose PlaceOrder is synthetic are dropped. So Orders can be shorter
					// than OS, and it is empty if every entry is synthetic.
					if(!data.OS[i].PlaceOrder.IsSyntheticOrder) //we don't need second leg of trade-through order
						statusList.Add(new GatewayOrderStatus(data.OS[i]));
				}
				Orders = statusList.ToArray();
			}

			if (trailingPrices != null && trailingPrices.Length > 0)
			{
				TrailingPrices = new GatewayTrailingPrice[data.LWORDERMOD.Length];
				for (int i = 0; i < data.LWORDERMOD.Length; i++)
				{
					TrailingPrices[i] = new GatewayTrailingPrice(data.LWORDERMOD[i]);
				}
			}

			if(data.REJECT != null)
			{
				Reject = new RejectMessage(data.REJECT);
			}
		}

		/// <summary>
		/// Reject stays null here, and neither array is checked for null or empty.
		/// </summary>
		internal OrderEventMessage(int sessionID, 
			GatewayOrderStatus[] orders, GatewayTrailingPrice[] trailingPrices)
		{
			Orders = orders;
			TrailingPrices = trailingPrices;
			SessionId = sessionID;
		}
		
		#endregion

		#region Public fields
		
		public readonly GatewayOrderStatus[] Orders;

		public readonly GatewayTrailingPrice[] TrailingPrices;

		public readonly RejectMessage Reject;
		#endregion

		#region Nested message factory class
		
		private class MessageFactory : 
			GatewayResponseMessageFactoryBase<GatewayOrderEvent>
		{
			protected override GatewayResponseMessage GetMessage(
				GatewayOrderEvent data)
			{
				return new OrderEventMessage(data);
			}
		}
		
		#endregion
	}
}
