/*
 * Six caption choices numbered 0 to 5; Account is the default.
 */
namespace VeltaLia.Gui.SuperDom
{
	public enum CaptionDisplay 
	{
		Account,
		AccountAtmStrategy,
		AtmStrategy,
		Symbol,
		SymbolAccount,
		SymbolAtmStrategy,
	}
}
