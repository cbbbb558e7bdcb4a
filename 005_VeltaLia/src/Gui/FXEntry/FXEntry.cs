namespace VeltaLia.Gui.FXEntry
{
	/// <summary>
	/// The FX Entry window: the Basic Entry window opened from its own hot key, under its own
	/// name in the workspace and the licence log.
	/// </summary>
	public class FXEntry : VeltaLia.Gui.BasicEntry.BasicEntry
	{
		public FXEntry()
		{
			Name = "FXEntry";
			Text = "FX Entry";
		}
	}
}
