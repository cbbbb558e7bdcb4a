namespace VeltaLia.Gui.SuperDom
{
	/// <summary>
	/// Represents the ways the selected Atm Strategy item can be used
	/// </summary>
	public enum AtmStrategySelectionMode
	{
		/// <summary>
		/// Display the currently selected Atm Strategy, no changes upon order submission.
		/// </summary>
		DisplaySelectedAtmStrategyOnly,
				
		/// <summary>
		/// If the currently selected Atm Strategy is of type Stop/Target, it will be linked to the Atm Strategy
		/// currently being run.  Otherwise it will attempt to run the selected Atm Strategy when order is filled.
		/// </summary>
		SelectActiveAtmStrategyOnOrderSubmission,
		
		/// <summary>
		/// The Atm Strategy selection will not chage based upon an order submission
		/// </summary>
		KeepSelectedAtmStrategyTemplateOnOrderSubmission
	}
}
