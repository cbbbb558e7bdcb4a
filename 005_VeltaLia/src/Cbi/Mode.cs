/*
 * Connection modes numbered from one, so zero matches no member.
 */
namespace VeltaLia.Cbi
{
	public enum Mode
	{
		Demo			= 1,
		Live			= 2,
		Test			= 3,
		Simulation		= 4
	}
}
