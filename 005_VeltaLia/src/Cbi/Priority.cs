/*
 * Three priority levels; High has the lowest value, zero.
 */
namespace VeltaLia.Cbi
{
	public enum Priority
	{
		High,
		Medium,
		Low
	}
}
