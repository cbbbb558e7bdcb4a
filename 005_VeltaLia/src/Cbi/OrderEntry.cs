/*
 * Whether an order was entered automatically or manually.
 */
namespace VeltaLia.Cbi
{
	public enum OrderEntry
	{
		Automated,
		Manual
	}
}
