/*
 * Numeric identifiers for event-argument and message types; INTSerializable exposes one of these
 * through its ClassId property.
 */
namespace VeltaLia.Cbi
{
	public enum ClassId
	{
		/// <summary>
		/// Values are explicit and not contiguous, so a new member needs its own explicit value
		/// that collides with none of these.
		/// </summary>
		AccountEventArgs				= 0,
		AccountUpdateEventArgs			= 2,
		ConnectionStatusEventArgs		= 5,
		ExecutionUpdateEventArgs		= 10,
		MarketDataEventArgs				= 14,
		MarketDepthEventArgs			= 17,
		MarketMakerEventArgs			= 18,
		OrderStatusEventArgs			= 26,
		PositionUpdateEventArgs			= 29,
		NTEventArgs						= 36,
		DataFileHeader					= 40,
		TimerEventArgs					= 41,
		BarsRequest						= 42,
		BarsReply						= 43,
		AuthenticateRequest				= 44,
		AuthenticateReply				= 45,
		HeartBeatRequest				= 46,
		HeartBeatReply					= 47,
		RollOverReply					= 48,
		AbortRequest					= 49,
		FundamentalDataEventArgs		= 50,
	}
}
