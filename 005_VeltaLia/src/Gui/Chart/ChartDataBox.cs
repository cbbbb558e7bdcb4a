/*
 * A tool window that shows chart values in a grid with the columns Type, Item and Value. Type is
 * hidden and is used only to filter rows. The context menu toggles add or remove filter conditions
 * on Type, and HeightAutoSize fits the form to the visible rows when auto size is on. A creation
 * filter stretches the Item cell over Value for the rows listed in SpanningRows. Register and
 * Unregister keep a count of users, and the window hides when that count drops to zero; closing
 * also only hides it unless the application is exiting.
 */
#region Using declarations
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Infragistics.Win;
using Infragistics.Win.UltraWinGrid;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui.Chart;
using VeltaLia.Gui.Grid;
#endregion

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// This class allows to view chart data in tabular form.
	/// </summary>
	internal class ChartDataBox : Form
	{
		#region ColSpan

		/// <summary>
		/// For a row whose ListIndex is in spanRows, the cell in column 1 (Item) is redrawn from x
		/// 0 with the width of Item plus Value, and the row text is centred. Every other cell in
		/// that row gets a zero-size rectangle, and returning true stops its child elements from
		/// being created. For example, Item width 80 and Value width 100 give a 180-wide cell.
		/// </summary>
		private class ColSpan : IUIElementCreationFilter
		{
			public ColSpan() { }

			#region IUIElementCreationFilter Members
			#region AfterCreateChildElements

			public void AfterCreateChildElements(UIElement parent) { }

			#endregion
			#region BeforeCreateChildElements

			public bool BeforeCreateChildElements(UIElement parent)
			{
				if (parent is CellUIElement)
				{
					CellUIElement cellUIElement = (CellUIElement)parent;
					UltraGridCell cell = (UltraGridCell)cellUIElement.GetContext(typeof(UltraGridCell));
					// spanRows holds row ListIndex values, which are positions in the underlying
					// list rather than visible order.
					if (spanRows.Contains(cell.Row.ListIndex))
					{
						if (cell.Column.Index == 1)
						{
							cellUIElement.Rect = new Rectangle(0, cellUIElement.Rect.Y, cell.Width + cell.Row.Cells[cell.Column.Index + 1].Width, cell.Height);
							cell.Row.Appearance.TextHAlign = HAlign.Center;
						}
						else
						{
							cellUIElement.Rect = new Rectangle(cellUIElement.Rect.X, cellUIElement.Rect.Y, 0, 0);
							return (true);
						}
					}
				}
				return (false);
			}

			#endregion
			#endregion

			#region Variables

			/// <summary>
			/// Replaced wholesale through the SpanningRows setter, so the filter always reads
			/// whichever list was assigned last.
			/// </summary>
			public ArrayList spanRows = new ArrayList(); // Keep track of what rows to span

			#endregion
		}

		#endregion

		#region Variables

		private IContainer components;
		internal bool autoSize;
		internal ChartPanel currentPanel;
		private FilterCondition dataSeriesLabelCondition;
		internal bool disposed;
		private NTGrid2 grid;
		private FilterCondition indicatorLabelsCondition;
		internal ChartControl	lastChartControl;
		internal FilterCondition lastExecutionCondition;
		private FilterCondition panelLabelCondition;

		/// <summary>
		/// invisibleDataSeries, panelCount and series2FirstRow are set outside this class and are
		/// read only by HeightAutoSize's height formula.
		/// </summary>
		internal int				invisibleDataSeries = 0;
		private ColSpan				colSpan = new ColSpan();
		internal Hashtable			dataSeries2ExecutionFilter	= new Hashtable();
		internal SortedList			indicatorPosition = new SortedList();
		private ToolStripMenuItem	mnuAlwaysOnTop = new ToolStripMenuItem("Always On Top");
		private ToolStripMenuItem	mnuAutoSize = new ToolStripMenuItem("Auto Size");
		private ToolStripMenuItem	mnuDataSeriesLabels = new ToolStripMenuItem("Show Data Series Labels");
		private ToolStripMenuItem	mnuFont = new ToolStripMenuItem("Font...");
		private ToolStripMenuItem	mnuIndicatorLabels = new ToolStripMenuItem("Show Indicator Labels");
		private ToolStripMenuItem	mnuPanelNumbers = new ToolStripMenuItem("Show Panel Numbers");
		internal int				panelCount = 1;
		internal Hashtable			series2FirstRow = new Hashtable();
		internal bool				updateBars = true;
		/// <summary>
		/// Count of charts using this window, changed by Register and Unregister.
		/// </summary>
		private int					usingChartDataBox = 0;

		#endregion

		#region ChartDataBox

		public ChartDataBox()
		{
			InitializeComponent();
			Globals.SetAutoScale(this);
			Icon = Globals.Icon;
			TopMost = true;
			Text = "Data Box";

			// The order of these columns gives the indices 0, 1 and 2 that ColSpan depends on,
			// with Item at 1 and Value at 2.
			grid.DataTable.Band.Columns.Add("Type", typeof(string));
			grid.DataTable.Band.Columns.Add("Item", typeof(string));
			grid.DataTable.Band.Columns.Add("Value", typeof(string));

			grid.DisplayLayout.Override.CellDisplayStyle = CellDisplayStyle.FormattedText;
			grid.DisplayLayout.MaxBandDepth = 2;

			// Removes the grid's own menu items so that only this window's options appear.
			grid.ContextMenuStrip.Items.Clear();

			grid.CreationFilter = colSpan;
			grid.DrawFilter = null;

			// Each condition is kept as a field because removing it later needs the same instance
			// that was added.
			dataSeriesLabelCondition = new FilterCondition(grid.DisplayLayout.Bands[0].Columns["Type"], FilterComparisionOperator.NotEquals, "Label");
			indicatorLabelsCondition = new FilterCondition(grid.DisplayLayout.Bands[0].Columns["Type"], FilterComparisionOperator.NotEquals, "Indicator|Label");
			panelLabelCondition		 = new FilterCondition(grid.DisplayLayout.Bands[0].Columns["Type"], FilterComparisionOperator.NotEquals, "Panel");

			mnuAlwaysOnTop.Checked = this.TopMost;
			mnuAlwaysOnTop.Click += new EventHandler(OnAlwaysOnTopClick);
			grid.ContextMenuStrip.Items.Add(mnuAlwaysOnTop);

			mnuAutoSize.Checked = false;
			mnuAutoSize.Click += new EventHandler(OnAutoSizeClick);
			grid.ContextMenuStrip.Items.Add(mnuAutoSize);

			mnuDataSeriesLabels.Checked = true;
			mnuDataSeriesLabels.Click += new EventHandler(OnShowDataSeriesLabels);
			grid.ContextMenuStrip.Items.Add(mnuDataSeriesLabels);

			mnuIndicatorLabels.Checked = false;
			mnuIndicatorLabels.Click += new EventHandler(OnShowIndicatorLabels);
			grid.ContextMenuStrip.Items.Add(mnuIndicatorLabels);
			// Indicator label rows are filtered out here, and the menu item starts unchecked to match.
			// Because of this, the first click on that item removes a condition that was already
			// present instead of adding a duplicate.
			grid.Rows.ColumnFilters["Type"].FilterConditions.Add(indicatorLabelsCondition);

			mnuPanelNumbers.Checked = true;
			mnuPanelNumbers.Click += new EventHandler(OnShowPanelNumbers);
			grid.ContextMenuStrip.Items.Add(mnuPanelNumbers);

			grid.ContextMenuStrip.Items.Add(new ToolStripSeparator());

			mnuFont.Checked = false;
			mnuFont.Click += new EventHandler(OnShowFont);
			grid.ContextMenuStrip.Items.Add(mnuFont);

			// Publishes this instance globally, so the form is used as a single shared window.
			Globals.ChartDataBox = this;
		}

		#endregion

		#region Dispose

		protected override void Dispose(bool disposing)
		{
			// Lets OnAfterInitializeLayout ignore layout events that arrive after disposal.
			disposed = true;
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		#endregion

		#region Grid

		internal NTGrid2 Grid
		{
			get { return (grid); }
		}

		#endregion

		#region HeightAutoSize

		/// <summary>
		/// Adds up the heights of rows that are neither hidden nor filtered out, taking off 1 pixel
		/// for each row whose Type contains "Indicator" or "Execution". It then sets the form
		/// height from that total and the series and panel counts.
		/// </summary>
		internal void HeightAutoSize()
		{
			// Determine the height of the rows
			int height = 0;
			int rows = 0;
			for (int i = 0; i < grid.Rows.Count; i++)
			{
				if (!grid.Rows[i].Hidden && !grid.Rows[i].IsFilteredOut)
				{
					height += grid.Rows[i].Height;
					rows ++;
					if (grid.Rows[i].Cells[0].Value.ToString().Contains("Indicator") || grid.Rows[i].Cells[0].Value.ToString().Contains("Execution"))
						height --;
				}
			}

			// With s = series2FirstRow.Count - invisibleDataSeries, a 200-pixel row total, s = 2,
			// panelCount = 1 and both label options checked, the result is 200 + 38 - 18 + 0 + 0 +
			// 2 - 1 = 221. Unchecking the data series labels adds s, and unchecking panel numbers
			// adds panelCount.
			this.Height = height + (38 - 9 * (series2FirstRow.Count - invisibleDataSeries) + (mnuDataSeriesLabels.Checked ? 0 : series2FirstRow.Count - invisibleDataSeries) + (mnuPanelNumbers.Checked ? 0 : panelCount) + (series2FirstRow.Count - invisibleDataSeries) - panelCount);

			grid.ForceResize();
		}

		#endregion

		#region InitializeComponent

		/// <summary>
		/// Designer setup. Several of these grid settings, such as AllowColMoving and the active
		/// appearances, are overridden again in OnAfterInitializeLayout.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChartDataBox));
			Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance3 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance4 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance5 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance6 = new Infragistics.Win.Appearance();
			this.grid = new VeltaLia.Gui.Grid.NTGrid2(this.components);
			((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
			this.SuspendLayout();
			// 
			// grid
			// 
			this.grid.ColumnRatios = ((System.Collections.ArrayList)(resources.GetObject("grid.ColumnRatios")));
			appearance1.BackColor = System.Drawing.Color.DarkGray;
			this.grid.DisplayLayout.Appearance = appearance1;
			this.grid.DisplayLayout.AutoFitStyle = Infragistics.Win.UltraWinGrid.AutoFitStyle.ResizeAllColumns;
			this.grid.DisplayLayout.CaptionVisible = Infragistics.Win.DefaultableBoolean.False;
			this.grid.DisplayLayout.MaxColScrollRegions = 1;
			this.grid.DisplayLayout.MaxRowScrollRegions = 1;
			appearance2.BackColor = System.Drawing.Color.White;
			appearance2.ForeColor = System.Drawing.Color.Black;
			this.grid.DisplayLayout.Override.ActiveCellAppearance = appearance2;
			appearance3.BackColor = System.Drawing.Color.LightBlue;
			appearance3.ForeColor = System.Drawing.Color.Black;
			this.grid.DisplayLayout.Override.ActiveRowAppearance = appearance3;
			this.grid.DisplayLayout.Override.AllowColMoving = Infragistics.Win.UltraWinGrid.AllowColMoving.WithinBand;
			this.grid.DisplayLayout.Override.AllowDelete = Infragistics.Win.DefaultableBoolean.False;
			this.grid.DisplayLayout.Override.AllowRowSummaries = Infragistics.Win.UltraWinGrid.AllowRowSummaries.False;
			this.grid.DisplayLayout.Override.AllowUpdate = Infragistics.Win.DefaultableBoolean.False;
			appearance4.TextVAlignAsString = "Middle";
			this.grid.DisplayLayout.Override.CellAppearance = appearance4;
			this.grid.DisplayLayout.Override.CellClickAction = Infragistics.Win.UltraWinGrid.CellClickAction.CellSelect;
			this.grid.DisplayLayout.Override.ColumnAutoSizeMode = Infragistics.Win.UltraWinGrid.ColumnAutoSizeMode.None;
			appearance5.TextVAlignAsString = "Middle";
			this.grid.DisplayLayout.Override.EditCellAppearance = appearance5;
			appearance6.TextHAlignAsString = "Left";
			appearance6.TextVAlignAsString = "Middle";
			this.grid.DisplayLayout.Override.HeaderAppearance = appearance6;
			this.grid.DisplayLayout.Override.HeaderClickAction = Infragistics.Win.UltraWinGrid.HeaderClickAction.SortSingle;
			this.grid.DisplayLayout.Override.RowSelectors = Infragistics.Win.DefaultableBoolean.False;
			this.grid.DisplayLayout.Override.SelectTypeCell = Infragistics.Win.UltraWinGrid.SelectType.ExtendedAutoDrag;
			this.grid.DisplayLayout.Override.SelectTypeCol = Infragistics.Win.UltraWinGrid.SelectType.Single;
			this.grid.DisplayLayout.Override.SelectTypeRow = Infragistics.Win.UltraWinGrid.SelectType.Single;
			this.grid.DisplayLayout.ScrollStyle = Infragistics.Win.UltraWinGrid.ScrollStyle.Deferred;
			this.grid.DisplayLayout.ViewStyle = Infragistics.Win.UltraWinGrid.ViewStyle.SingleBand;
			this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.grid.FilterColumn = "Data";
			this.grid.Location = new System.Drawing.Point(0, 0);
			this.grid.LockGridColumns = false;
			this.grid.Name = "grid";
			this.grid.RowFilter = "";
			this.grid.Size = new System.Drawing.Size(237, 324);
			this.grid.TabIndex = 0;
			this.grid.Text = "ntGrid21";
			this.grid.WorkspaceOptions = null;
			this.grid.AfterInitializeLayout += new VeltaLia.Gui.Grid.NTGrid2.AfterInitializeLayoutEventHandler(this.OnAfterInitializeLayout);
			// 
			// ChartDataBox
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.ClientSize = new System.Drawing.Size(237, 324);
			this.Controls.Add(this.grid);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(160, 20);
			this.Name = "ChartDataBox";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Chart data";
			this.Load += new System.EventHandler(this.OnLoad);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.OnChartDataBoxClosing);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);
			((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion

		#region OnAfterInitializeLayout

		/// <summary>
		/// Runs after the grid lays out and whenever UpdateWidths is called. It hides the Type
		/// column, blocks column moving and sorting indicators, and locks the three visible ratios
		/// at 1:1:1, so the columns get equal shares of the width.
		/// </summary>
		private void OnAfterInitializeLayout(object sender, EventArgs e)
		{
			if (disposed) return;

			// Don't allow column headers
			grid.DisplayLayout.Bands[0].ColHeadersVisible = false;

			grid.DisplayLayout.Override.HeaderClickAction = HeaderClickAction.SortSingle;

			// Customize the Override properties
			grid.DisplayLayout.Override.AllowColMoving = AllowColMoving.NotAllowed;
			grid.DisplayLayout.Override.ColumnSizingArea = ColumnSizingArea.CellsOnly;
			grid.DisplayLayout.Override.ResetActiveCellAppearance();
			grid.DisplayLayout.Override.ResetActiveRowAppearance();

			// Set the ExcludeFromColumnChooser property for all Columns to ExcludeFromColumnChooser.True
			// Set the SortIndicator property for all Columns to SortIndicator.Disabled
			foreach (UltraGridColumn column in grid.DisplayLayout.Bands[0].Columns)
			{
				column.ExcludeFromColumnChooser = ExcludeFromColumnChooser.True;
				column.SortIndicator = SortIndicator.Disabled;
			}

			grid.DisplayLayout.Bands[0].Columns["Type"].Hidden = true;
			grid.DisplayLayout.Bands[0].Columns["Item"].CellAppearance.TextHAlign = HAlign.Left;
			grid.DisplayLayout.Bands[0].Columns["Value"].CellAppearance.TextHAlign = HAlign.Left;

			grid.LockGridColumns = true;

			grid.ColumnRatios.Clear();
			grid.ColumnRatios.Add(1.0);
			grid.ColumnRatios.Add(1.0);
			grid.ColumnRatios.Add(1.0);
		}

		#endregion
		#region OnAlwaysOnTopClick

		private void OnAlwaysOnTopClick(object sender, EventArgs e)
		{
			mnuAlwaysOnTop.Checked = !mnuAlwaysOnTop.Checked;
			TopMost = mnuAlwaysOnTop.Checked;
		}

		#endregion
		#region OnAutoSizeClick

		/// <summary>
		/// With auto size on, scrollbars are turned off because the form is resized to hold every
		/// visible row. DoEvents lets pending messages run before the grid repaints and resizes.
		/// </summary>
		private void OnAutoSizeClick(object sender, EventArgs e)
		{
			mnuAutoSize.Checked = !mnuAutoSize.Checked;
			autoSize = mnuAutoSize.Checked;

			if (autoSize)
			{
				grid.DisplayLayout.Scrollbars = Scrollbars.None;

				HeightAutoSize();
			}
			else
			{
				grid.DisplayLayout.Scrollbars = Scrollbars.Automatic;
			}

			Application.DoEvents();
			grid.Invalidate();
			grid.ForceResize();
		}

		#endregion
		#region OnChartDataBoxClosing

		/// <summary>
		/// Cancelling and hiding keeps the single instance alive for reuse. The close goes through
		/// only while the application is exiting.
		/// </summary>
		private void OnChartDataBoxClosing(object sender, CancelEventArgs e)
		{
			if (!Globals.ApplicationExiting)
			{
				this.Visible = false;
				e.Cancel = true;
			}
		}

		#endregion
		#region OnFormClosing

		/// <summary>
		/// Saves the window placement to the current workspace document.
		/// </summary>
		private void OnFormClosing(object sender, FormClosingEventArgs e)
		{
			WorkspaceOptions.SaveSingletonForm(WorkspaceOptions.GetCurrentDocument(), this, false);
		}

		#endregion
		#region OnLoad

		/// <summary>
		/// Restores the placement first. It then applies a font saved in the UI file under the
		/// product name and ChartDataBox; if parsing fails, the current font is kept. Finally it
		/// syncs the menu checks with the restored TopMost and autoSize values.
		/// </summary>
		private void OnLoad(object sender, EventArgs e)
		{
			WorkspaceOptions.RestoreSingletonForm(WorkspaceOptions.GetCurrentDocument(), this, false);

			if (Globals.UIFile[VeltaLia.Cbi.Globals.ProductName] != null && Globals.UIFile[VeltaLia.Cbi.Globals.ProductName]["ChartDataBox"] != null && Globals.UIFile[VeltaLia.Cbi.Globals.ProductName]["ChartDataBox"]["Font"] != null)
			{
				try
				{
					Font font = VeltaLia.Gui.Design.SerializableFont.FromString(Convert.ToString(Globals.UIFile[VeltaLia.Cbi.Globals.ProductName]["ChartDataBox"].InnerText));
					grid.Font = font;
				}
				catch
				{}
			}

			mnuAlwaysOnTop.Checked = TopMost;
			mnuAutoSize.Checked = autoSize;
		}

		#endregion
		#region OnShowDataSeriesLabels

		/// <summary>
		/// The check is flipped first: checked means the rows are shown, so the NotEquals "Label"
		/// condition is removed; unchecked adds it back.
		/// </summary>
		private void OnShowDataSeriesLabels(object sender, EventArgs e)
		{
			mnuDataSeriesLabels.Checked = !mnuDataSeriesLabels.Checked;

			if (mnuDataSeriesLabels.Checked)
				grid.Rows.ColumnFilters["Type"].FilterConditions.Remove(dataSeriesLabelCondition);
			else
				grid.Rows.ColumnFilters["Type"].FilterConditions.Add(dataSeriesLabelCondition);

			if (autoSize)
				HeightAutoSize();
		}

		#endregion
		#region OnShowFont

		/// <summary>
		/// The chosen font is written to UI.xml in the user data directory. HeightAutoSize runs
		/// even when auto size is off, because row heights change with the font.
		/// </summary>
		private void OnShowFont(object sender, EventArgs e)
		{
			FontDialog dlg = new FontDialog();
			dlg.Font = grid.Font;
			dlg.ShowApply = false;
			dlg.ShowColor = false;

			if (dlg.ShowDialog() == DialogResult.OK)
			{
				grid.Font = dlg.Font;
				Serializer serialize = new Serializer(Globals.UIFile, new string[] {"ChartDataBox","Font"}, VeltaLia.Gui.Design.SerializableFont.ToString(dlg.Font));
				serialize.Serialize();
				Globals.UIFile.Save(VeltaLia.Cbi.Core.UserDataDir + "UI.xml");

				HeightAutoSize();

			}
		}

		#endregion
		#region OnShowIndicatorLabels

		/// <summary>
		/// Same toggle pattern, using the "Indicator|Label" condition that the constructor adds at
		/// start-up.
		/// </summary>
		private void OnShowIndicatorLabels(object sender, EventArgs e)
		{
			mnuIndicatorLabels.Checked = !mnuIndicatorLabels.Checked;

			if (mnuIndicatorLabels.Checked)
				grid.Rows.ColumnFilters["Type"].FilterConditions.Remove(indicatorLabelsCondition);
			else
				grid.Rows.ColumnFilters["Type"].FilterConditions.Add(indicatorLabelsCondition);

			if (autoSize)
				HeightAutoSize();
		}

		#endregion
		#region OnShowPanelNumbers

		/// <summary>
		/// Same toggle pattern for rows whose Type is "Panel".
		/// </summary>
		private void OnShowPanelNumbers(object sender, EventArgs e)
		{
			mnuPanelNumbers.Checked = !mnuPanelNumbers.Checked;

			if (mnuPanelNumbers.Checked)
				grid.Rows.ColumnFilters["Type"].FilterConditions.Remove(panelLabelCondition);
			else
				grid.Rows.ColumnFilters["Type"].FilterConditions.Add(panelLabelCondition);

			if (autoSize)
				HeightAutoSize();
		}

		#endregion
		#region Register

		/// <summary>
		/// Only counts users; pairs with Unregister.
		/// </summary>
		internal void Register(ChartControl control)
		{
			usingChartDataBox ++;
		}

		#endregion
		#region RestoreRowFilters

		/// <summary>
		/// Adds the condition for each option that is off. It does not check for conditions already
		/// present, so it matches the menu state only when the Type filter holds none of them
		/// beforehand.
		/// </summary>
		internal void RestoreRowFilters()
		{
			if (!mnuDataSeriesLabels.Checked)
				grid.Rows.ColumnFilters["Type"].FilterConditions.Add(dataSeriesLabelCondition);

			if (!mnuIndicatorLabels.Checked)
				grid.Rows.ColumnFilters["Type"].FilterConditions.Add(indicatorLabelsCondition);

			if (!mnuPanelNumbers.Checked)
				grid.Rows.ColumnFilters["Type"].FilterConditions.Add(panelLabelCondition);
		}

		#endregion
		#region SpanningRows

		/// <summary>
		/// The setter swaps the list that the creation filter reads on the next element creation.
		/// </summary>
		internal ArrayList SpanningRows
		{
			get { return colSpan.spanRows; }
			set { colSpan.spanRows = value; }
		}

		#endregion
		#region Unregister

		/// <summary>
		/// The count can go below zero if Unregister is called more often than Register; the window
		/// then stays hidden.
		/// </summary>
		internal void Unregister(ChartControl control)
		{
			// The window is hidden once no chart uses it any more.
			if (--usingChartDataBox <= 0)
				this.Visible = false;
		}

		#endregion
		#region UpdateWidths

		/// <summary>
		/// Reapplies the layout settings, which resets the column ratios to equal thirds.
		/// </summary>
		internal void UpdateWidths()
		{
			OnAfterInitializeLayout(null, null);
		}

		#endregion
	}
}
