// Market Analyzer column script: the program compiles it at run time from
// <user data>\bin\Custom\MarketAnalyzer (Code/Compiler.cs); it is not part of VeltaLia.Core.
using VeltaLia.Gui.Design;

namespace VeltaLia.MarketAnalyzer
{
	/// <summary>
	/// The instrument's name; the Market Analyzer keys its rows and labels on this column.
	/// </summary>
	[DisplayName("Instrument")]
	public class Instrument : ColumnBase
	{
		/// <summary>The grid's column takes its type from this column before any Initialize: names and label texts are strings.</summary>
		public Instrument()
		{
			DataType		= typeof(string);
		}

		protected override void Initialize()
		{
			DataType		= typeof(string);
			RequiresBars	= false;
			Text			= base.Instrument == null ? string.Empty : base.Instrument.FullName;
		}
	}
}
