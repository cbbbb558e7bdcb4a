/*
 * Text anchor positions: four corners and center, hidden from COM.
 */
using System.Runtime.InteropServices;

namespace VeltaLia.Data
{
	[ComVisible(false)]
	public enum TextPosition
	{
		TopLeft,
		TopRight,
		Center,
		BottomLeft,
		BottomRight
	}
}
