/*
 * Chart drawing object kinds with values 0 to 29 in declaration order.
 */
namespace VeltaLia.Gui.Chart
{
	public enum DrawType
	{
		AndrewsPitchfork	= 0,
		Arc					= 1,
		ArrowDown			= 2,
		ArrowLine			= 3,
		ArrowUp				= 4,
		Diamond				= 5,
		Dot					= 6,
		Ellipse				= 7,
		ExtendedLine		= 8,
		FibonacciCircle		= 9,
		FibonacciExtensions	= 10,
		FibonacciRetracements = 11,
		FibonacciTimeExtensions = 12,
		GannFan				= 13,
		HorizontalLine		= 14,
		Line				= 15,
		/// <summary>
		/// Normal has no explicit value, so it takes 16, one more than Line.
		/// </summary>
		Normal,		
		Ray					= 17,		
		Rectangle			= 18,
		Region				= 19,
		RegressionChannel	= 20,
		Ruler				= 21,
		Square				= 22,
		Text				= 23,
		TextFixed			= 24,
		TrendChannel		= 25,
		Triangle			= 26,
		TriangleDown		= 27,
		TriangleUp			= 28,
		VerticalLine		= 29
	}
}
