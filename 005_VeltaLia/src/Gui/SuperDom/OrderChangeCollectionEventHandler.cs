namespace VeltaLia.Gui.SuperDom
{
	/// <summary>
	/// Passes the event of a change in order collection
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	public delegate void OrderChangeCollectionEventHandler(object sender, OrderChangeCollectionEventArgs e);
}
