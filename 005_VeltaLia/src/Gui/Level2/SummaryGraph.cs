namespace VeltaLia.Gui.Level2
{
	/// <summary>
	/// Represents the visual style to use 
	/// </summary>
	public enum SummaryGraph
	{
		/// <summary>
		/// The visual style used to represent market depth object
		/// </summary>
		Depth,

		/// <summary>
		/// The visual style used to represent market pref graphics 
		/// </summary>
		Size
	}

}
