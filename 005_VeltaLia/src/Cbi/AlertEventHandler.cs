namespace VeltaLia.Cbi
{
	/// <summary>
	/// Defines an GUI alert event handler object.
	/// </summary>
	public delegate void AlertEventHandler(object sender, AlertEventArgs e);
}
