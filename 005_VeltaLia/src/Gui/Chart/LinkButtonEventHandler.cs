namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// Passes the event of a link button change to the proper management class
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	public delegate void LinkButtonEventHandler(object sender, LinkButtonEventArgs e);
}
