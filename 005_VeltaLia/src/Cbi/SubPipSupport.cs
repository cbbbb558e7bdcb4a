/*
 * Price precision choices: whole pip, half pip, or tenth pip.
 */
namespace VeltaLia.Cbi
{
	public enum SubPipSupport
	{
		Pip,
		HalfPip,
		TenthPip
	}
}
