using VeltaLia.Cbi;

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// Represents an item that provides access to an Instrument instance
	/// </summary>
	public interface IInstrumentProvider
	{
		/// <summary>
		/// Instrument instance
		/// </summary>
		Instrument Instrument { get; set; }
	}
}
