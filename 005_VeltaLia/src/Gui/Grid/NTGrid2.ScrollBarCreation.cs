using Infragistics.Win;

namespace VeltaLia.Gui.Grid
{
	public partial class NTGrid2
	{
		private partial class ScrollBarCreation
		{
			/// <summary>
			/// The grid's elements keep the look they were created with.
			/// </summary>
			public void AfterCreateChildElements(UIElement parent)
			{
			}
		}
	}
}
