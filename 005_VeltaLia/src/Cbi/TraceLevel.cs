/*
 * Bit flags selecting which areas are traced; values combine with bitwise OR, hidden from COM, and
 * a flag is tested with AND.
 */
using System;
using System.Runtime.InteropServices;

namespace VeltaLia.Cbi
{
	/// <summary>
	///  Logging Levels.
	/// </summary>
	[Flags]	// Members of this enum can be bitwise combined	
	[ComVisible(false)]
	public enum TraceLevel
	{
		/// <summary>
		/// All sets the low 28 bits, which cover every named flag, so AND with any single flag is
		/// nonzero.
		/// </summary>
		All					= 0x0FFFFFFF,
		None				= 0,
		Bars				= 0x00000001,
		Connect				= 0x00000004,
		DataBase			= 0x00000008,
		Gui					= 0x00000010,
		Indicator			= 0x00000020,
		InstrumentLookup	= 0x00000040,
		MarketData			= 0x00000080,
		MarketDepth			= 0x00000100,
		Native				= 0x00000200,
		News				= 0x00000400,
		Order				= 0x00000800,
		Strategy			= 0x00001000,
		Strict				= 0x00002000,
		Test				= 0x00004000,
		Timer				= 0x00008000,
		Server				= 0x00010000,
		Alerts				= 0x00020000,
		FundamentalData		= 0x00040000
	}
}
