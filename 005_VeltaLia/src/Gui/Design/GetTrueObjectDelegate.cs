namespace VeltaLia.Gui.Design
{
    /// <summary>
	/// Delegate which describes the callback methods that are implemented inside the core
	/// </summary>  
	public delegate object GetTrueObjectDelegate(object sender);	
}
