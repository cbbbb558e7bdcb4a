namespace VeltaLia.Gui.SuperDom
{
	/// <summary>
	/// Passes the event of a price ladder row change in management class
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	public delegate void PriceLadderRowEventHandler(object sender, PriceLadderRowEventArgs e);
}
