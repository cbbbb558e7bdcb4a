/*
 * Indexed series of doubles read by bars ago, with a count and a per-bar plot validity check.
 */
namespace VeltaLia.Data
{
	public interface IDataSeries
	{
		int Count { get; }
		bool IsValidPlot(int barIdx);
		double this[int barsAgo] { get; }
	}
}
