using System.Collections;

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	///	A collection of all of the chart objects drawn with indicators
	/// </summary>
	public interface IDrawObjects
	{
		/// <summary>
		///	The number of objects plotted
		/// </summary>
		int Count { get; }
		
		/// <summary>
		///	Returns the IEnumerator from the base class
		/// </summary>
		/// <returns>The IEnumerator from the base class</returns>
		IEnumerator GetEnumerator();
		
		/// <summary>
		///	Allows the object to retrieved from the collection using the tag as the accessor
		/// </summary>
		IDrawObject this[string tag] { get; }
	}
}
