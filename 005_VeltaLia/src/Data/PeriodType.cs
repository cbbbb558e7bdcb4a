/*
 * Bar period kinds: built-in kinds first, then slots Final0 to Final4 and Custom0 to Custom9, all
 * with implicit values in declaration order.
 */
namespace VeltaLia.Data
{
	public enum PeriodType
	{
		Tick,
		Volume,
		Range,
		Second,
		Minute,
		Day,
		Week,
		Month,
		Year,
		HeikenAshi,
		Kagi,
		Renko,
		PointAndFigure,
		LineBreak,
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
		Custom9
	}
}
