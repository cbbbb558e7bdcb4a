/*
 * Instrument kinds with implicit values from zero; Unknown is pinned at 99.
 */
namespace VeltaLia.Cbi
{
	public enum InstrumentType
	{
		Future,
		Stock,
		Index,
		Option,
		Currency,
		Unknown = 99
	}
}
