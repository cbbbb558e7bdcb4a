namespace VeltaLia.Gui.Chart
{
	/// <summary>
	///	For use with DrawAndrewsPitchfork(), DrawAndrewsPitchforkUser()
	/// </summary>
	public interface IAndrewsPitchfork : IDrawObject
	{
		/// <summary>
		///	The anchor point one bars ago from the current chart time
		/// </summary>
		int Anchor1BarsAgo { get; set; }
		
		/// <summary>
		///	The anchor point two bars ago from the current chart time
		/// </summary>
		int Anchor2BarsAgo { get; set; }
		
		/// <summary>
		///	The anchor point three bars ago from the current chart time
		/// </summary>		
		int Anchor3BarsAgo { get; set; }
		
		/// <summary>
		///	The anchor DateTime of the first anchor reference point
		/// </summary>
		System.DateTime Anchor1Time { get; set; }

		/// <summary>
		///	The anchor DateTime of the second anchor reference point
		/// </summary>		
		System.DateTime Anchor2Time { get; set; }

		/// <summary>
		///	The anchor DateTime of the third anchor reference point
		/// </summary>		
		System.DateTime Anchor3Time { get; set; }

		/// <summary>
		///	The anchor point Y value of the first anchor reference point
		/// </summary>		
		double Anchor1Y { get; set; }
		
		/// <summary>
		///	The anchor point Y value of the second anchor reference point
		/// </summary>		
		double Anchor2Y { get; set; }
		
		/// <summary>
		///	The anchor point Y value of the third anchor reference point
		/// </summary>		
		double Anchor3Y { get; set; }
		
		/// <summary>
		///	The calculation method used; for use with DrawAndrewsPitchforkUser()
		/// </summary>	
		CalculationMethod CalculationMethod { get; set; }
		
		/// <summary>
		///	The color of the Andrews Pitchfork; for use with DrawAndrewsPitchforkUser()
		/// </summary>	
		System.Drawing.Pen Pen { get; set; }
		
		/// <summary>
		///	Defines wether or not to show calculation values; for use with DrawAndrewsPitchforkUser()
		/// </summary>
		bool ShowText { get; set; }
	}
}
