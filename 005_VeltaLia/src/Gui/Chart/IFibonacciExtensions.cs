using System;

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	///	For use with DrawFibonacciExtensions(), DrawFibonacciExtensionsUser()
	/// </summary>
	public interface IFibonacciExtensions : IDrawObject
	{
		/// <summary>
		///	The draw point one bars ago from the current chart time
		/// </summary>
		int Anchor1BarsAgo { get; set; }
		
		/// <summary>
		///	The draw point two bars ago from the current chart time
		/// </summary>
		int Anchor2BarsAgo { get; set; }
		
		/// <summary>
		///	The draw point three bars ago from the current chart time
		/// </summary>		
		int Anchor3BarsAgo { get; set; }
		
		/// <summary>
		///	The draw time of the first draw point
		/// </summary>
		DateTime Anchor1Time{ get; set; }
		
		/// <summary>
		///	The draw time of the second draw point
		/// </summary>
		DateTime Anchor2Time{ get; set; }

		/// <summary>
		///	The draw time of the third draw point
		/// </summary>
		DateTime Anchor3Time{ get; set; }

		///	The Y value of the first draw point		
		double Anchor1Y { get; set; }
		
		///	The Y value of the second draw point		
		double Anchor2Y { get; set; }
		
		///	The third draw point
		double Anchor3Y { get; set; }
		
		/// <summary>
		///	Extend supporting lines to the left; for use with DrawFibonacciExtensionsUser()
		/// </summary>
		bool ExtendLeft { get; set; }
		
		/// <summary>
		///	Extend supporting lines to the right; for use with DrawFibonacciExtensionsUser()
		/// </summary>		
		bool ExtendRight { get; set; }
		
		/// <summary>
		///	Defines wether or not to show calculation values; for use with DrawFibonacciExtensionsUser()
		/// </summary>
		bool ShowText { get; set; }
		
	}
}
