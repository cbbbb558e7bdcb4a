/*
 * One dialog for several windows: the caller sets one of FXPro, Level2Control, TimeAndSales or
 * BoardControl. On load it raises that window's flag and selects the object in the property grid.
 * On close it clears the grid and lowers the flag. The grid edits the live object, and the only
 * button is OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace VeltaLia.Gui
{
	/// <summary>
	/// The Properties dialog of FX Pro, Level II, Time &amp; Sales and the Market Analyzer: a
	/// property grid on the window set before ShowDialog. While it is open its flag is set, so
	/// that window's converter lists only the properties with a DisplayNameAttribute; changes
	/// apply as they are made.
	/// </summary>
	public partial class Properties : Form
	{
		internal static bool							fxProPropertiesLoaded;
		internal static bool							marketAnalyzerPropertiesLoaded;
		internal static bool							propertiesLoaded;

		private System.ComponentModel.Container			components		= null;
		private MarketAnalyzer.UI.MarketAnalyzerControl	boardControl;
		private Button									btnOk;
		private FXPro.FXPro								fxPro;
		private PropertyGrid							grdProperties;
		private Level2.Level2Control					level2Control;
		private TimeAndSales.TimeAndSales				timeAndSales;

		public Properties()
		{
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.grdProperties	= new PropertyGrid();
			this.btnOk			= new Button();
			this.SuspendLayout();

			this.grdProperties.Anchor		= AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.grdProperties.Location		= new Point(8, 8);
			this.grdProperties.Size			= new Size(336, 400);
			this.grdProperties.TabIndex		= 0;
			this.grdProperties.ToolbarVisible = false;
			this.btnOk.Anchor				= AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnOk.DialogResult			= DialogResult.OK;
			this.btnOk.Location				= new Point(269, 416);
			this.btnOk.Size					= new Size(75, 24);
			this.btnOk.TabIndex				= 1;
			this.btnOk.Text					= "OK";

			this.AcceptButton		= this.btnOk;
			this.CancelButton		= this.btnOk;
			this.ClientSize			= new Size(352, 448);
			this.Controls.Add(this.grdProperties);
			this.Controls.Add(this.btnOk);
			this.MaximizeBox		= false;
			this.MinimizeBox		= false;
			this.Name				= "Properties";
			this.ShowInTaskbar		= false;
			this.StartPosition		= FormStartPosition.CenterParent;
			this.Text				= "Properties";
			this.ResumeLayout(false);
		}

		public MarketAnalyzer.UI.MarketAnalyzerControl BoardControl
		{
			get { return boardControl; }
			set { boardControl = value; }
		}

		public FXPro.FXPro FXPro
		{
			get { return fxPro; }
			set { fxPro = value; }
		}

		public Level2.Level2Control Level2Control
		{
			get { return level2Control; }
			set { level2Control = value; }
		}

		public TimeAndSales.TimeAndSales TimeAndSales
		{
			get { return timeAndSales; }
			set { timeAndSales = value; }
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// The flag is raised before SelectedObject is assigned, because the grid reads the
			// properties at that moment.
			SetLoaded(true);
			// If several objects are set, FXPro wins, then Level II, Time & Sales and the Market
			// Analyzer.
			if (fxPro != null)
				grdProperties.SelectedObject = fxPro;
			else if (level2Control != null)
				grdProperties.SelectedObject = level2Control;
			else if (timeAndSales != null)
				grdProperties.SelectedObject = timeAndSales;
			else if (boardControl != null)
				grdProperties.SelectedObject = boardControl;
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			// The grid is cleared before the flag drops, so it does not read properties after its
			// flag is lowered.
			grdProperties.SelectedObject = null;
			SetLoaded(false);
			base.OnFormClosed(e);
		}

		private void SetLoaded(bool loaded)
		{
			// FX Pro and the Market Analyzer have their own flags. Level II and Time & Sales share
			// propertiesLoaded.
			if (fxPro != null)
				fxProPropertiesLoaded = loaded;
			else if (boardControl != null)
				marketAnalyzerPropertiesLoaded = loaded;
			else
				propertiesLoaded = loaded;
		}
	}
}
