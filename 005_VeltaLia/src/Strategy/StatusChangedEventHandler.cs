namespace VeltaLia.Strategy
{
	/// <summary>
	/// Represents the method that will handle any status changes broadcasted from the core
	/// </summary>
	public delegate void StatusChangedEventHandler(object sender, StatusChangedEventArgs e);
}
