/*
 * Chart styles with implicit values; OpenClose follows the Final and Custom slots, so its value is
 * 22.
 */
namespace VeltaLia.Gui.Chart
{
	public enum ChartStyleType
	{
		Box,
		CandleStick,
		HiLoBars,
		LineOnClose,
		OHLC,
		PointAndFigure,
		KagiLine,
		Final0,
		Final1,
		Final2,
		Final3,
		Final4,
		Custom0,
		Custom1,
		Custom2,
		Custom3,
		Custom4,
		Custom5,
		Custom6,
		Custom7,
		Custom8,
		Custom9,
		OpenClose
	}
}
