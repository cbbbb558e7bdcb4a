namespace VeltaLia.Gui.Level2
{
	/// <summary>
	/// Passes the event of a selected change in management class price
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	public delegate void PriceSelectedEventHandler(object sender, PriceSelectedEventArgs e);
}
