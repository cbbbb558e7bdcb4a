using System;
using System.Drawing;
using System.Resources;

namespace VeltaLia.Gui
{
	public partial class Properties
	{
		/// <summary>
		/// The images the screens load from Properties.Resources.resx (blank placeholders for
		/// the art): the progress dialog's background and Getting Started's tip pictures. The
		/// screens name them Properties.Resources, inside namespace VeltaLia.Gui.
		/// </summary>
		internal class Resources
		{
			private static ResourceManager resourceManager;

			internal static ResourceManager ResourceManager
			{
				get
				{
					if (resourceManager == null)
						resourceManager = new ResourceManager("VeltaLia.Gui.Properties.Resources", typeof(Resources).Assembly);
					return resourceManager;
				}
			}

			internal static Bitmap Ninja				{ get { return (Bitmap) ResourceManager.GetObject("Ninja"); } }
			internal static Bitmap TipsAddOns			{ get { return (Bitmap) ResourceManager.GetObject("TipsAddOns"); } }
			internal static Bitmap TipsCharts			{ get { return (Bitmap) ResourceManager.GetObject("TipsCharts"); } }
			internal static Bitmap TipsConnections		{ get { return (Bitmap) ResourceManager.GetObject("TipsConnections"); } }
			internal static Bitmap TipsControlCenter	{ get { return (Bitmap) ResourceManager.GetObject("TipsControlCenter"); } }
			internal static Bitmap TipsLearnMore		{ get { return (Bitmap) ResourceManager.GetObject("TipsLearnMore"); } }
			internal static Bitmap TipsSuperDOM			{ get { return (Bitmap) ResourceManager.GetObject("TipsSuperDOM"); } }
			internal static Bitmap TipsWorkspaces		{ get { return (Bitmap) ResourceManager.GetObject("TipsWorkspaces"); } }
		}
	}
}
