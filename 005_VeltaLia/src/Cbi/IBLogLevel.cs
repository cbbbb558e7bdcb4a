/*
 * Log severity levels numbered one to five, from System to Detail.
 */
namespace VeltaLia.Cbi
{
	public enum IBLogLevel
	{
		System			= 1,
		Error			= 2,
		Warning			= 3,
		Information		= 4,
		Detail			= 5
	}
}
