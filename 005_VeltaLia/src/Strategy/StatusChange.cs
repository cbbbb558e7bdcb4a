namespace VeltaLia.Strategy
{
	/// <summary>
	/// Represents the various states than can occur
	/// </summary>
	public enum StatusChange
	{
		/// <summary>
		/// An Atm has been added to the managers list of available Atm Template's
		/// </summary>
		InsertedAtmTemplate = 0,
		
		/// <summary>
		/// An Atm has been removed from the managers list of available Atm Template's
		/// </summary>
		RemovedAtmTemplate,
		
		/// <summary>
		/// An Atm has been updated
		/// </summary>
		UpdatedAtmTemplate,
		
		/// <summary>
		/// An strategy has been loaded into the managers list from back testing, typically triggered during a stategy
		/// import operation
		/// </summary>
		Loaded,
		
		/// <summary>
		/// A strategy has been started
		/// </summary>
		Started,
		
		/// <summary>
		/// A strategy has been started into a live trading mode, as opposed to market replay or back testing
		/// </summary>
		StartedLiveTrading,
		
		/// <summary>
		/// A strategy has been stopped
		/// </summary>
		Stopped,
		
		/// <summary>
		/// A strategy has been unloaded into the managers list from back testing, typically triggered during a stategy
		/// delete operation
		/// </summary>
		Unloaded
	}
}
