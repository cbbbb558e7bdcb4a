using System;

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	///	For use with DrawRuler()
	/// </summary>
	public interface IRuler : IDrawObject
	{
		/// <summary>
		///	The first anchor point bar index of the ruler
		/// </summary>
		int Anchor1BarsAgo { get; set; }

		/// <summary>
		///	The second anchor point bar index of the ruler
		/// </summary>		
		int Anchor2BarsAgo { get; set; }

		/// <summary>
		///	The third anchor point bar index of the ruler
		/// </summary>
		int Anchor3BarsAgo { get; set; }
		
		/// <summary>
		///	The first anchor point chart DateTime of the ruler
		/// </summary>
		DateTime Anchor1Time { get; set; }
		
		/// <summary>
		///	The second anchor point chart DateTime of the ruler
		/// </summary>
		DateTime Anchor2Time { get; set; }

		/// <summary>
		///	The third anchor point chart DateTime of the ruler	
		/// </summary>		
		DateTime Anchor3Time { get; set; }
		
		/// <summary>
		///	The first anchor point chart Y value of the ruler
		/// </summary>
		double Anchor1Y { get; set; }
		
		/// <summary>
		///	The second anchor point chart Y value of the ruler
		/// </summary>		
		double Anchor2Y { get; set; }
		
		/// <summary>
		///	The third anchor point chart Y value of the ruler
		/// </summary>		
		double Anchor3Y { get; set; }
	}
}
