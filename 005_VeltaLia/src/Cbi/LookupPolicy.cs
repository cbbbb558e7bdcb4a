using System;

namespace VeltaLia.Cbi
{
	[Flags]	// Members of this enum can be bitwise combined	
	public enum LookupPolicy
	{
		/// <summary>
		/// Both bits may be set together, giving the combined value 3.
		/// </summary>
		Provider				= 0x0001,
		Repository				= 0x0002
	}
}
