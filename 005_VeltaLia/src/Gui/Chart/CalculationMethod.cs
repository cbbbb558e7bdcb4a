/*
 * Pitchfork calculation variants: standard, Schiff and modified Schiff.
 */
namespace VeltaLia.Gui.Chart
{
	public enum CalculationMethod
	{
		StandardPitchfork,
		Schiff,
		ModifiedSchiff
	}
}
