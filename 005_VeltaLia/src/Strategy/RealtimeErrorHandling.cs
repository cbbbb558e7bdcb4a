namespace VeltaLia.Strategy
{
	/// <summary>
	/// Represents the possible actions to take in the case of a realtime error occurring
	/// </summary>
	public enum RealtimeErrorHandling 
	{
		/// <summary>
		/// Indicates do nothing
		/// </summary>
		TakeNoAction,

		/// <summary>
		/// Indicates to stop the strategy
		/// </summary>
		StopStrategyCancelOrdersClosePositions		
	}
}
