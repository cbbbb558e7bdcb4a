namespace VeltaLia.Cbi
{
	/// <summary>
	/// Defines the right of an option contract.
	/// </summary>
	public enum Right
	{
		/// <summary>
		/// Call is 0; Unknown is pinned at 99, leaving room after Put.
		/// </summary>
		Call,
		Put,
		Unknown	= 99
	}
}
