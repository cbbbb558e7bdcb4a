namespace VeltaLia.Strategy
{
	/// <summary>
	/// Represents the various different loss control handling methods that a strategy can use in the event of a 
	/// connection is lost
	/// </summary>
	public enum ConnectionLossHandling
	{
		/// <summary>
		/// Indicates that the strategy should continue running
		/// </summary>
		KeepRunning = 0,
		
		/// <summary>
		/// Indicates that the strategy should recalculate upon connection 
		/// </summary>
		Recalculate,
		
		/// <summary>
		/// Indicates that the strategy should get stopped on the connection loss
		/// </summary>
		StopStrategy
	}

}
