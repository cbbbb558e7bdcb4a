/*
 * Time-in-force choices for orders, with implicit values from zero.
 */
namespace VeltaLia.Cbi
{
	public enum TimeInForce
	{
		Day,
		Gtc,
		Ioc,
		Opg,
		Gtd
	}
}
