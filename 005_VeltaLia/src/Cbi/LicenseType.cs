/*
 * License kinds: free trial, regular, or simulation only.
 */
namespace VeltaLia.Cbi
{
	public enum LicenseType
	{
		FreeTrial,
		Regular,
		SimulationOnly
	}
}
