/*
 * License verification states: invalid, awaiting verification, or verified.
 */
namespace VeltaLia.Cbi
{
	public enum LicenseState
	{
		Invalid,
		NeedsVerification,
		Verified
	}
}
