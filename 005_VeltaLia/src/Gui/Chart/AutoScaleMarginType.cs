/*
 * Auto-scale margin given as a percent or as a price.
 */
namespace VeltaLia.Gui.Chart
{
	public enum AutoScaleMarginType
	{
		Percent,
		Price
	}
}
