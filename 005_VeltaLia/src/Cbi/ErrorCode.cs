/*
 * Error codes with explicit values that are neither contiguous nor ordered; NoError is 1000, so a
 * default-initialized ErrorCode reads as BrokerOrderError.
 */
namespace VeltaLia.Cbi
{
	public enum ErrorCode
	{
		BrokerOrderError				= 0,

		LoginFailed						= 1,

		NotConnected					= 2,

		OrderRejected					= 3,

		ServerConnectionIsBroken		= 4,

		UnableToCancelOrder				= 5,

		UnableToChangeOrder				= 6,

		UnableToSubmitOrder				= 7,

		UserAbort						= 8,

		InvalidInstrument = 30,

		NotSupported					= 15,

		Panic							= 18,

		NoError							= 1000
	}
}
