using System;
using System.Drawing;
using System.Windows.Forms;

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// The chart's properties in a property grid. Which of them it shows is set by the flag the
	/// caller raises before opening it (the chart's, a panel's or the chart trader's), which the
	/// chart's type converter reads; the flags are lowered when it closes.
	/// </summary>
	public class ChartProperties : Form
	{
		internal static bool	chartPropertiesLoaded;
		internal static bool	chartTraderPropertiesLoaded;
		internal static bool	panelPropertiesLoaded;

		private ChartControl	chartControl;
		private PropertyGrid	grdProperties;
		private Button			btnOk;

		public ChartProperties()
		{
			grdProperties	= new PropertyGrid();
			btnOk			= new Button();
			SuspendLayout();

			grdProperties.Location		= new Point(8, 8);
			grdProperties.Size			= new Size(384, 420);
			grdProperties.Anchor		= AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			grdProperties.ToolbarVisible = false;
			btnOk.Text					= "OK";
			btnOk.DialogResult			= DialogResult.OK;
			btnOk.Location				= new Point(317, 436);
			btnOk.Anchor				= AnchorStyles.Bottom | AnchorStyles.Right;
			Controls.AddRange(new Control[] { grdProperties, btnOk });

			AcceptButton		= btnOk;
			ClientSize			= new Size(400, 468);
			MinimizeBox			= false;
			ShowInTaskbar		= false;
			StartPosition		= FormStartPosition.CenterParent;
			Text				= "Chart Properties";
			ResumeLayout(false);
		}

		internal ChartControl ChartControl
		{
			get { return chartControl; }
			set { chartControl = value; }
		}

		protected override void OnLoad(EventArgs e)
		{
			grdProperties.SelectedObject = chartControl;
			base.OnLoad(e);
		}

		protected override void OnClosed(EventArgs e)
		{
			chartPropertiesLoaded		= false;
			chartTraderPropertiesLoaded	= false;
			panelPropertiesLoaded		= false;
			base.OnClosed(e);
		}
	}
}
