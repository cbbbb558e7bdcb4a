using System;

namespace VeltaLia.Cbi
{
	[Flags] // Members of this enum can be bitwise combined
	public enum LogCategory
	{
		ATI			= 0x0001,
		Connection	= 0x0002,
		Default		= 0x0004,
		/// <summary>
		/// Execution jumps to 0x10, leaving bit 0x08 unused after Default.
		/// </summary>
		Execution	= 0x0010,
		Order		= 0x0020,
		Position	= 0x0040,
		Strategy	= 0x0080
	}
}
