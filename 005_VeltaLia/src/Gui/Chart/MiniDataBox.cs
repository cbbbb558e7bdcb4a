/*
 * Shows a small borderless, always-on-top grid of the values under the chart cursor: a date row,
 * an optional time row, open/high/low/close/volume rows for each bar series on one chart panel,
 * and one row per visible indicator plot. The constructor creates every row once for the panel
 * found at the mouse's Y position. It then groups the rows by scale justification, moves them into
 * display order and fills them through UpdateMiniDataBox. UpdateMiniDataBox rewrites cell text by
 * list index on every call, so its row counting depends on the row layout the constructor created.
 * UpdateSortedPositions recomputes the display order of those same rows. The showTimeOnIndicator
 * and timeRowExists flags are set during construction and decide where indicator values start and
 * whether they carry their own time stamp.
 */
#region Using declarations
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.ComponentModel;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Indicator;
using VeltaLia.Gui;
using VeltaLia.Gui.Chart;
using VeltaLia.Gui.Grid;
using VeltaLia.Xml;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinDataSource;
using Infragistics.Win;
#endregion

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// Holds the grid and the two flags that tie the constructor's row layout to the row counting
	/// in UpdateMiniDataBox.
	/// </summary>
	public class MiniDataBox : Form
	{
		#region Variables
		/// <summary>
		/// Designer container that the grid is created in; Dispose releases it only when called
		/// with disposing true.
		/// </summary>
		private IContainer components;
		/// <summary>
		/// Created in the constructor; UpdateMiniDataBox passes bar times to its ChartDataBoxDate
		/// to build the D: text on daily charts.
		/// </summary>
		private VeltaLia.Data.BarsType barsTypeDay;
		/// <summary>
		/// Created in the constructor; its ChartDataBoxDate builds the W: text on daily and weekly
		/// charts.
		/// </summary>
		private VeltaLia.Data.BarsType barsTypeWeek;
		/// <summary>
		/// Panel found under the chart's mouse Y at construction; row building and
		/// UpdateSortedPositions read its barsArray and indicators, and Dispose sets it to null.
		/// </summary>
		internal ChartPanel currentPanel;
		/// <summary>
		/// Single-column grid. UpdateMiniDataBox writes to rows by their DataTable list index,
		/// while grid.Rows.Move changes only the order in which rows are displayed.
		/// </summary>
		private NTGrid2 grid;
		private Panel panel1;
		/// <summary>
		/// When true, each indicator value text gets an " @ time" suffix because the indicators do
		/// not all share the panel's bars.
		/// </summary>
		private bool showTimeOnIndicator = false;
		/// <summary>
		/// False only when the constructor leaves out the T row; list index 1 then belongs to the
		/// first indicator row, so UpdateMiniDataBox must not write a time label there.
		/// </summary>
		private bool timeRowExists = true;
		#endregion

		#region Dispose
		/// <summary>
		/// Clears the grid's rows and the panel reference on every call, whether or not disposing
		/// is true, and then runs the base Form teardown.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
				components.Dispose();

			currentPanel = null;
			grid.DataTable.Rows.Clear();
			base.Dispose(disposing);
		}
		#endregion

		#region InitializeComponent
		/// <summary>
		/// Designer layout: the grid fills a panel that fills the form, and cells are read-only
		/// with row selection on click. The form is borderless, top-most and hidden from the
		/// taskbar, with a 123 by 135 minimum size, and it is positioned through its Location
		/// rather than by Windows.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MiniDataBox));
			Infragistics.Win.Appearance appearance54 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance3 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance4 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance6 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance7 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance8 = new Infragistics.Win.Appearance();
			this.panel1 = new System.Windows.Forms.Panel();
			this.grid = new VeltaLia.Gui.Grid.NTGrid2(this.components);
			this.panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.grid);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Margin = new System.Windows.Forms.Padding(0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(123, 135);
			this.panel1.TabIndex = 1;
			// 
			// grid
			// 
			this.grid.ColumnRatios = ((System.Collections.ArrayList)(resources.GetObject("grid.ColumnRatios")));
			appearance54.BackColor = System.Drawing.Color.DarkGray;
			this.grid.DisplayLayout.Appearance = appearance54;
			this.grid.DisplayLayout.AutoFitStyle = Infragistics.Win.UltraWinGrid.AutoFitStyle.ResizeAllColumns;
			this.grid.DisplayLayout.CaptionVisible = Infragistics.Win.DefaultableBoolean.False;
			this.grid.DisplayLayout.MaxColScrollRegions = 1;
			this.grid.DisplayLayout.MaxRowScrollRegions = 1;
			appearance3.BackColor = System.Drawing.Color.White;
			appearance3.ForeColor = System.Drawing.Color.Black;
			this.grid.DisplayLayout.Override.ActiveCellAppearance = appearance3;
			appearance4.BackColor = System.Drawing.Color.LightBlue;
			appearance4.ForeColor = System.Drawing.Color.Black;
			this.grid.DisplayLayout.Override.ActiveRowAppearance = appearance4;
			this.grid.DisplayLayout.Override.AllowColMoving = Infragistics.Win.UltraWinGrid.AllowColMoving.WithinBand;
			this.grid.DisplayLayout.Override.AllowDelete = Infragistics.Win.DefaultableBoolean.False;
			this.grid.DisplayLayout.Override.AllowRowSummaries = Infragistics.Win.UltraWinGrid.AllowRowSummaries.False;
			this.grid.DisplayLayout.Override.AllowUpdate = Infragistics.Win.DefaultableBoolean.False;
			appearance6.TextVAlignAsString = "Middle";
			this.grid.DisplayLayout.Override.CellAppearance = appearance6;
			this.grid.DisplayLayout.Override.CellClickAction = Infragistics.Win.UltraWinGrid.CellClickAction.RowSelect;
			this.grid.DisplayLayout.Override.ColumnAutoSizeMode = Infragistics.Win.UltraWinGrid.ColumnAutoSizeMode.None;
			appearance7.TextVAlignAsString = "Middle";
			this.grid.DisplayLayout.Override.EditCellAppearance = appearance7;
			appearance8.TextHAlignAsString = "Left";
			appearance8.TextVAlignAsString = "Middle";
			this.grid.DisplayLayout.Override.HeaderAppearance = appearance8;
			this.grid.DisplayLayout.Override.HeaderClickAction = Infragistics.Win.UltraWinGrid.HeaderClickAction.SortSingle;
			this.grid.DisplayLayout.Override.RowSelectors = Infragistics.Win.DefaultableBoolean.False;
			this.grid.DisplayLayout.Override.SelectTypeCell = Infragistics.Win.UltraWinGrid.SelectType.ExtendedAutoDrag;
			this.grid.DisplayLayout.Override.SelectTypeCol = Infragistics.Win.UltraWinGrid.SelectType.Single;
			this.grid.DisplayLayout.Override.SelectTypeRow = Infragistics.Win.UltraWinGrid.SelectType.Single;
			this.grid.DisplayLayout.ScrollStyle = Infragistics.Win.UltraWinGrid.ScrollStyle.Immediate;
			this.grid.DisplayLayout.ViewStyle = Infragistics.Win.UltraWinGrid.ViewStyle.SingleBand;
			this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.grid.FilterColumn = "Item";
			this.grid.Location = new System.Drawing.Point(0, 0);
			this.grid.LockGridColumns = false;
			this.grid.Margin = new System.Windows.Forms.Padding(2);
			this.grid.Name = "grid";
			this.grid.RowFilter = "";
			this.grid.Size = new System.Drawing.Size(123, 135);
			this.grid.TabIndex = 0;
			this.grid.Text = "ntGrid21";
			this.grid.WorkspaceOptions = null;
			this.grid.AfterInitializeLayout += new VeltaLia.Gui.Grid.NTGrid2.AfterInitializeLayoutEventHandler(this.OnAfterInitializeLayout);
			// 
			// MiniDataBox
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(123, 135);
			this.ControlBox = false;
			this.Controls.Add(this.panel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Margin = new System.Windows.Forms.Padding(2);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(123, 135);
			this.Name = "MiniDataBox";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Mini Chart Data";
			this.TopMost = true;
			this.Load += new System.EventHandler(this.OnLoad);
			this.panel1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Creates every row the box will ever show, in list-index order: D, the optional T, the
		/// Time and O/H/L/C/V rows of each series, then one row per indicator plot. It then moves
		/// these rows into display order. Row text starts empty or as a bare label and is filled by
		/// the closing UpdateMiniDataBox call.
		/// </summary>
		public MiniDataBox(ChartControl chartControl)
		{
			// The assertion reports an empty BarsArray through Trace rather than guarding the code
			// below.
			Trace.Assert(chartControl.BarsArray.Length > 0, "chartControl.Bars.Length == 0");
			InitializeComponent();
			currentPanel = chartControl.GetPanel(chartControl.actualMouseY);
			// With no panel under the mouse Y, construction stops here, and the grid has neither
			// its Value column nor any rows.
			if (currentPanel == null)
				return;

			// These bar types are used only to format dates for the W: and D: labels in
			// UpdateMiniDataBox.
			barsTypeWeek = VeltaLia.Data.BarsType.GetInstance(new VeltaLia.Data.Period(PeriodType.Week, 1, MarketDataType.Last));
			barsTypeDay = VeltaLia.Data.BarsType.GetInstance(new VeltaLia.Data.Period(PeriodType.Day, 1, MarketDataType.Last));

			// The one string column that every row writes to; UpdateMiniDataBox addresses it by
			// the name Value.
			grid.DataTable.Band.Columns.Add("Value", typeof(string));
			
			
			// arrayListBars keeps the panel's series in order, and hashTableBars maps each series
			// to the list indices of its rows. hashTableIndicatorRows maps each shown indicator to
			// its plot-row indices, and hashTableBarIndicatorRows later maps each series to the
			// indicators computed on the same bars. By the end, arrayListIndicators holds only
			// indicators attached to no series.
			ArrayList arrayListBars = new ArrayList();
			Hashtable hashTableBars = new Hashtable();
			Hashtable hashTableBarIndicatorRows = new Hashtable();
			Hashtable hashTableIndicatorRows = new Hashtable();
			ArrayList arrayListIndicators = new ArrayList();
			// List index 0 is always the date row; once filled it reads D:, W:, M: or Y: depending
			// on the period.
			grid.DataTable.Rows.Add(false, new object[] { "D:" });
			
			
			// rowNum is the first display position for moved rows and rowNum2 the next free list
			// index; both sit just after the D row and become 2 when the T row is added.
			int rowNum = 1;
			int rowNum2 = 1;
			//only display time if there is an indicator on the panel with another than the primary bars
			if(currentPanel.barsArray.Length == 0 && currentPanel.indicators.Length > 1)
			{
				// Compares the DisplayText of each indicator's first bars with the first one seen.
				// At the first difference, indicators get their own time stamps and the shared T
				// row is dropped. Example: two indicators whose bars show different text leave
				// timeRowExists false, so indicator rows start at list index 1.
				string s = string.Empty;
				//check if certain bars are not the same otherwise there is not needed to show the time in the indicator values
				foreach(IndicatorBase indicator in currentPanel.indicators)
				{
					if(s == string.Empty)
						s = indicator.BarsArray[0].DisplayText;
					else if(s != indicator.BarsArray[0].DisplayText)
					{
						showTimeOnIndicator = true;
						timeRowExists = false;
						break;
					}
				}
				
				// When all indicators show the same bars, they share one time, so the T row is
				// kept at list index 1.
				if(timeRowExists)
				{
					grid.DataTable.Rows.Add(false, new object[] { "T:" });
					rowNum++;
					rowNum2++;
				}
			}
			else
			{
				// Any panel that holds bars, or that has at most one indicator, gets the T row.
				grid.DataTable.Rows.Add(false, new object[] { "T:" });
				rowNum++;
				rowNum2++;
			}
			
			
			
			
			//only display time in indicators if secondary bars are running
			if(!showTimeOnIndicator && currentPanel.barsArray.Length == 1 && currentPanel.indicators.Length > 0)
			{
				// With exactly one series on the panel, any indicator computed on bars with a
				// different DisplayText turns on per-indicator time stamps while the T row stays.
				string s = currentPanel.barsArray[0].DisplayText;
				foreach(IndicatorBase indicator in currentPanel.indicators)
				{
					if(s != indicator.BarsArray[0].DisplayText)
					{
						showTimeOnIndicator = true;
						break;
					}
				}
			}
			
			
			
			
			// colorCount steps the gray shade used for secondary series. Values 0 to 4 add 30 per
			// step to each channel of Gray (128), giving 128, 158, 188, 218 and 248; the count
			// then wraps to 0, so the sixth secondary series is plain gray again and no channel
			// exceeds 255.
			int colorCount = 0;
			// Rows are only appended in this loop, so each recorded index equals the row's
			// DataTable index.
			for (int idxBars = 0; idxBars < currentPanel.barsArray.Length; idxBars++)
			{
				// List indices of this series' rows, in the order Time (secondary series only), O,
				// H, L, C, V.
				ArrayList arrayListBarRows = new ArrayList();
				
				// A secondary series gets its own Time row ahead of its values, while the primary
				// series uses the shared T row. Example: the primary series takes indices 2 to 6,
				// and the second series takes 7 (Time) and 8 to 12.
				if(idxBars > 0)
				{
					arrayListBarRows.Add(rowNum2++);
					grid.DataTable.Rows.Add(false, new object[] { "Time" });
				}
				
				// Five placeholder rows for open, high, low, close and volume, in the order
				// UpdateMiniDataBox writes them.
				grid.DataTable.Rows.Add(false, new object[] { string.Empty });
				grid.DataTable.Rows.Add(false, new object[] { string.Empty });
				grid.DataTable.Rows.Add(false, new object[] { string.Empty });
				grid.DataTable.Rows.Add(false, new object[] { string.Empty });
				grid.DataTable.Rows.Add(false, new object[] { string.Empty });
				
				arrayListBarRows.Add(rowNum2++);
				arrayListBarRows.Add(rowNum2++);
				arrayListBarRows.Add(rowNum2++);
				arrayListBarRows.Add(rowNum2++);
				arrayListBarRows.Add(rowNum2++);
				
				//Otherwise the values are not valid
				grid.UpdateData();
				
				//alternate colors between the charts
				if(idxBars > 0)
				{
					// Only secondary series are tinted; the primary series keeps the grid's
					// default fore color.
					foreach(int index in arrayListBarRows)
					{
						grid.Rows.GetRowWithListIndex(index).Appearance.ForeColor = Color.FromArgb(Color.Gray.R + 30*colorCount, Color.Gray.G + 30*colorCount, Color.Gray.B + 30*colorCount);
					}
						
					if(colorCount >= 4)
						colorCount = 0;
					else
						colorCount++;
				}
				
				//disable chartstyles like volumetric and/or Market Profile
				if(currentPanel.barsArray[idxBars].DisplayInDataBox == false || currentPanel.barsArray[idxBars].barsData.ChartStyle.IsTransparent)
				{
					// A series hidden from the data box, or drawn with a transparent chart style,
					// keeps its rows but hides them, so list indices and the row counting in
					// UpdateMiniDataBox stay the same.
					for(int i = 0; i < arrayListBarRows.Count; i++)
						grid.Rows.GetRowWithListIndex((int)arrayListBarRows[i]).Hidden = true;
				}	
				

				// Hashtable.Add throws if the same Bars instance appears twice in barsArray.
				hashTableBars.Add(currentPanel.barsArray[idxBars], arrayListBarRows);
				arrayListBars.Add(currentPanel.barsArray[idxBars]);
			}
			
			grid.UpdateData();
			
			
			//hashTableBars returns a handle for each Bars on the panel
			//hashTableIndicatorRows returns a handle for each indicator on the panel
			
			foreach(IndicatorBase indicator in currentPanel.indicators)
			{
				// Indicators hidden from the data box get no rows; UpdateMiniDataBox skips them
				// the same way, which keeps its row counter in step.
				if(indicator.DisplayInDataBox == false)
					continue;
				
				// List indices of this indicator's plot rows, in plot order.
				ArrayList arrayListValueRows = new ArrayList();
				for (int j = 0; j < indicator.Values.Length; j++)
				{
					// When Plots is shorter than Values, the chart's default plot is used. A
					// transparent pen means the plot gets no row, and UpdateMiniDataBox skips such
					// plots without advancing its row counter.
					if((indicator.Plots.Length > j ? indicator.Plots[j] : chartControl.defaultPlot).Pen.Color == Color.Transparent)
						continue;
					
					// A failure here is logged, and that plot gets no row; the indicator's
					// remaining plots are still tried.
					try
					{
						Plot plot = indicator.Plots.Length > j ? indicator.Plots[j] : chartControl.defaultPlot;
						
						// Rows.Add returns the new row, whose Index is the list index recorded
						// below.
						UltraDataRow row = grid.DataTable.Rows.Add(false, new object[] { string.Empty });
						// Gives the row's first cell the plot's pen color; UpdateMiniDataBox sets
						// the Value cell's color again on each update.
						grid.Rows.GetRowWithListIndex(row.Index).Cells[0].Appearance.ForeColor = plot.Pen.Color;
						
						arrayListValueRows.Add(row.Index);
					}
					catch(Exception exp)
					{
						LogEventArgs.ProcessEventArgs(new LogEventArgs("Error on initializing chart data box for indicator '" + indicator.GetType().Name + "'. Please check the 'Name' property: " + exp.Message, LogLevel.Error));
					}
				}
				
				// An indicator whose plots are all transparent still gets an entry, holding an
				// empty list; a duplicate indicator would make Add throw.
				hashTableIndicatorRows.Add(indicator,arrayListValueRows);
				arrayListIndicators.Add(indicator);
					
			}
			
			//Otherwise the values are not valid
			grid.UpdateData();
			
			//same bars for indicators are invalid for moving
			foreach(DictionaryEntry myDE in hashTableBars)
			{
				// Every remaining indicator whose first bars show the same DisplayText as this
				// series is attached to it and removed from arrayListIndicators. Each indicator
				// therefore belongs to at most one series, and when several series share a
				// DisplayText, Hashtable enumeration order decides which one. The indicators left
				// over are static and are placed ahead of the series rows.
				ArrayList foundIndicators = new ArrayList();
				for(int i = 0; i < arrayListIndicators.Count; i++)
				{
					if( ((Bars)myDE.Key).DisplayText == ((VeltaLia.Indicator.IndicatorBase)arrayListIndicators[i]).BarsArray[0].DisplayText )
					{
						foundIndicators.Add((VeltaLia.Indicator.IndicatorBase)arrayListIndicators[i]);
					}
				}
				
				if(foundIndicators.Count != 0)
				{
					for(int i = 0; i < foundIndicators.Count; i++)
					{
						arrayListIndicators.Remove((VeltaLia.Indicator.IndicatorBase)foundIndicators[i]);
					}
				}
				
				// Every series gets an entry here, even if its list is empty.
				hashTableBarIndicatorRows.Add((Bars)myDE.Key, foundIndicators);
			}
			
			
			ArrayList arrayListLeftIndex = new ArrayList(); //contains the index for the indicator rows with the scale justification Left
			ArrayList arrayListRightIndex = new ArrayList(); //contains the index for the indicator rows with the scale justification Right
			ArrayList arrayListOverlayIndex = new ArrayList(); //contains the index for the indicator rows with the scale justification Overlay
			
			// Scratch lists for Left, Right and Overlay rows, reused and reallocated while the
			// groups are gathered.
			ArrayList arrayTemp1 = new ArrayList();
			ArrayList arrayTemp2 = new ArrayList();
			ArrayList arrayListTemp5 = new ArrayList();

			
			//check all static indicators of the panel and move them in the right order
			for(int i = 0; i < arrayListIndicators.Count; i++)
			{
				// Static indicators are sorted by their own scale justification and copied before
				// any series rows.
				VeltaLia.Indicator.IndicatorBase staticIndicator = (VeltaLia.Indicator.IndicatorBase)arrayListIndicators[i];
				ArrayList arrayListBarRows = (ArrayList)hashTableIndicatorRows[staticIndicator];
				
				
				switch( staticIndicator.ScaleJustification )
				{
					case ScaleJustification.Left:
						for(int k = 0; k < arrayListBarRows.Count; k++)
						{
							arrayTemp1.Add(arrayListBarRows[k]);
						}
						
						break;
						
					case ScaleJustification.Right:
						for(int k = 0; k < arrayListBarRows.Count; k++)
						{
							arrayTemp2.Add(arrayListBarRows[k]);
						}
						
						break;
						
					case ScaleJustification.Overlay:
						for(int k = 0; k < arrayListBarRows.Count; k++)
						{
							arrayListTemp5.Add(arrayListBarRows[k]);
						}
						
						break;
						
				}
				
			}
			
			
			
			
				
				// Because static indicator rows go in first, they lead their justification group
				// on screen.
				for(int i = 0; i < arrayTemp1.Count; i++)
				{
					arrayListLeftIndex.Add(arrayTemp1[i]);
				}
				
				for(int i = 0; i < arrayTemp2.Count; i++)
				{
					arrayListRightIndex.Add(arrayTemp2[i]);
				}
				
				for(int i = 0; i < arrayListTemp5.Count; i++)
				{
					arrayListOverlayIndex.Add(arrayListTemp5[i]);
				}
				
				arrayTemp1.Clear();
				arrayTemp2.Clear();
				arrayListTemp5.Clear();
			
			
			//check all bars of the panel and move them in the right order
			for(int i = 0; i < arrayListBars.Count; i++)
			{
				// Each series' rows join the group of the series' own scale justification,
				// followed by the rows of the indicators attached to it.
				Bars bars = (Bars)arrayListBars[i];
				
				// dynamic indicators for the corresponding bars		
				arrayListIndicators = (ArrayList)hashTableBarIndicatorRows[bars];
				ArrayList arrayListBarRows = (ArrayList)hashTableBars[bars];
					
				
				arrayTemp1.Clear();
				arrayTemp2.Clear();
				arrayListTemp5.Clear();
				
				switch( bars.ScaleJustification )
				{
					case ScaleJustification.Left:
						for(int k = 0; k < arrayListBarRows.Count; k++)
						{
							arrayListLeftIndex.Add(arrayListBarRows[k]);
						}
						
						if(arrayListIndicators == null)
							break;
						
						// In the Left case, each attached indicator's rows are appended to the
						// Left group right after the series rows, in attachment order, whatever
						// that indicator's own justification.
						for(int j = 0; j < arrayListIndicators.Count; j++)
						{
							arrayTemp1 = new ArrayList();
							arrayTemp2 = new ArrayList();
							arrayListTemp5 = new ArrayList();
							
							
							VeltaLia.Indicator.IndicatorBase staticIndicator = (VeltaLia.Indicator.IndicatorBase)arrayListIndicators[j];
							arrayListBarRows = (ArrayList)hashTableIndicatorRows[staticIndicator];
							
							switch( staticIndicator.ScaleJustification )
							{
								case ScaleJustification.Left:
									for(int k = 0; k < arrayListBarRows.Count; k++)
									{
										arrayTemp1.Add(arrayListBarRows[k]);
									}
									break;
								
								case ScaleJustification.Right:
									for(int k = 0; k < arrayListBarRows.Count; k++)
									{
										arrayTemp2.Add(arrayListBarRows[k]);
									}
									break;
								
								case ScaleJustification.Overlay:
									for(int k = 0; k < arrayListBarRows.Count; k++)
									{
										arrayListTemp5.Add(arrayListBarRows[k]);
									}
									break;
							}
							
							
							//LEFT indicators
							for(int k = 0; k < arrayTemp1.Count; k++)
							{
								arrayListLeftIndex.Add(arrayTemp1[k]);
							}
							
							//RIGHT indicators
							for(int k = 0; k < arrayTemp2.Count; k++)
							{
								arrayListLeftIndex.Add(arrayTemp2[k]);
							}
							
							//OVERLAY indicators
							for(int k = 0; k < arrayListTemp5.Count; k++)
							{
								arrayListLeftIndex.Add(arrayListTemp5[k]);
							}
						}
						
						break;
						
					// In the Right case, the scratch lists are filled inside the loop and appended
					// to the Right group once, after the loop ends.
					case ScaleJustification.Right:
						for(int k = 0; k < arrayListBarRows.Count; k++)
						{
							arrayListRightIndex.Add(arrayListBarRows[k]);
						}
						
						if(arrayListIndicators == null)
							break;
						
						for(int j = 0; j < arrayListIndicators.Count; j++)
						{
							arrayTemp1 = new ArrayList();
							arrayTemp2 = new ArrayList();
							arrayListTemp5 = new ArrayList();
							
							
							VeltaLia.Indicator.IndicatorBase staticIndicator = (VeltaLia.Indicator.IndicatorBase)arrayListIndicators[j];
							arrayListBarRows = (ArrayList)hashTableIndicatorRows[staticIndicator];
							switch( staticIndicator.ScaleJustification )
							{
								case ScaleJustification.Left:
									for(int k = 0; k < arrayListBarRows.Count; k++)
									{
										arrayTemp1.Add(arrayListBarRows[k]);
									}
									break;
								
								case ScaleJustification.Right:
									for(int k = 0; k < arrayListBarRows.Count; k++)
									{
										arrayTemp2.Add(arrayListBarRows[k]);
									}
									break;
								
								case ScaleJustification.Overlay:
									for(int k = 0; k < arrayListBarRows.Count; k++)
									{
										arrayListTemp5.Add(arrayListBarRows[k]);
									}
									break;
							}
						}
						
						//LEFT indicators
						for(int k = 0; k < arrayTemp1.Count; k++)
						{
							arrayListRightIndex.Add(arrayTemp1[k]);
						}
						
						
						//RIGHT indicators
						for(int k = 0; k < arrayTemp2.Count; k++)
						{
							arrayListRightIndex.Add(arrayTemp2[k]);
						}
						
						
						//OVERLAY indicators
						for(int k = 0; k < arrayListTemp5.Count; k++)
						{
							arrayListRightIndex.Add(arrayListTemp5[k]);
						}
						
						break;
						
					// The Overlay case gathers rows the same way as the Right case and appends
					// them to the Overlay group.
					case ScaleJustification.Overlay:
						for(int k = 0; k < arrayListBarRows.Count; k++)
						{
							arrayListOverlayIndex.Add(arrayListBarRows[k]);
						}
						
						if(arrayListIndicators == null)
							break;
						
						for(int j = 0; j < arrayListIndicators.Count; j++)
						{
							arrayTemp1 = new ArrayList();
							arrayTemp2 = new ArrayList();
							arrayListTemp5 = new ArrayList();
							
							
							VeltaLia.Indicator.IndicatorBase staticIndicator = (VeltaLia.Indicator.IndicatorBase)arrayListIndicators[j];
							arrayListBarRows = (ArrayList)hashTableIndicatorRows[staticIndicator];
							switch( staticIndicator.ScaleJustification )
							{
								case ScaleJustification.Left:
									for(int k = 0; k < arrayListBarRows.Count; k++)
									{
										arrayTemp1.Add(arrayListBarRows[k]);
									}
									break;
								
								case ScaleJustification.Right:
									for(int k = 0; k < arrayListBarRows.Count; k++)
									{
										arrayTemp2.Add(arrayListBarRows[k]);
									}
									break;
								
								case ScaleJustification.Overlay:
									for(int k = 0; k < arrayListBarRows.Count; k++)
									{
										arrayListTemp5.Add(arrayListBarRows[k]);
									}
									break;
							}
						}
						
						//LEFT indicators
						for(int k = 0; k < arrayTemp1.Count; k++)
						{
							arrayListOverlayIndex.Add(arrayTemp1[k]);
						}
						
						
						//RIGHT indicators
						for(int k = 0; k < arrayTemp2.Count; k++)
						{
							arrayListOverlayIndex.Add(arrayTemp2[k]);
						}
						
						
						//OVERLAY indicators
						for(int k = 0; k < arrayListTemp5.Count; k++)
						{
							arrayListOverlayIndex.Add(arrayListTemp5[k]);
						}
						break;
				}
				
			}
			
			// Moves rows to consecutive display positions starting at rowNum: the Left group
			// first, then Right, then Overlay. Only the display order changes; the list indices
			// that UpdateMiniDataBox writes to stay fixed. Example: a Right series at 2 to 6 with
			// an attached one-plot indicator at 7, plus a static Left indicator at 8, is shown as
			// D, T, 8, 2 to 6, 7.
			for(int i = 0; i < arrayListLeftIndex.Count; i++)
			{
				grid.Rows.Move(grid.Rows.GetRowWithListIndex((int)arrayListLeftIndex[i]),rowNum++);
			}
			
			
			for(int i = 0; i < arrayListRightIndex.Count; i++)
			{
				grid.Rows.Move(grid.Rows.GetRowWithListIndex((int)arrayListRightIndex[i]),rowNum++);
			}
			
			
			for(int i = 0; i < arrayListOverlayIndex.Count; i++)
			{
				grid.Rows.Move(grid.Rows.GetRowWithListIndex((int)arrayListOverlayIndex[i]),rowNum++);
			}
			
			// GetBrightness returns HSL lightness from 0 to 1. A chart back color at or below 0.5,
			// such as Black at 0, switches the grid to white text on black.
			Color foreColor = chartControl.BackColor;
			if(foreColor.GetBrightness() <= .5)
			{
				grid.DisplayLayout.Appearance.ForeColor = System.Drawing.Color.White;
				grid.DisplayLayout.Appearance.BackColor = System.Drawing.Color.Black;
				this.grid.DisplayLayout.Bands[0].Override.CellAppearance.BackColor = System.Drawing.Color.Black;
				this.grid.DisplayLayout.Bands[0].Override.CellAppearance.ForeColor = System.Drawing.Color.White;
			}
			
			// Fills every row once for the mouse's current X so the box opens showing values.
			UpdateMiniDataBox(chartControl, currentPanel, chartControl.actualMouseX);
		}

		/// <summary>
		/// Sizes the form once it loads. The height fits the visible rows, and the form and
		/// first-column widths are raised to what the form's font needs.
		/// </summary>
		private void OnLoad(object sender, EventArgs e)
		{
			// The new minimum height is one row's height, so the form can shrink to fit its
			// visible rows.
			this.MinimumSize = new Size(this.MinimumSize.Height, this.grid.Rows[0].Height);
			
			// Walks rows by list index and counts only visible ones, so hidden series rows and a
			// hidden date row add no height.
			int rowCount = 0;
			for(int i = 0; i < grid.DataTable.Rows.Count; i++)
			{
				if(grid.Rows.GetRowWithListIndex(i).Hidden == false)
					rowCount++;
			}
			
			// Uses the first row's height for every row. Example: 7 visible rows of 17 pixels give
			// 7 × 17 + 2 = 121.
			this.Height = rowCount*grid.Rows[0].Height + 2; 
			
			int width = 0;
			int width2 = 0;
			
			// This Graphics comes from the grid's handle and is disposed in the finally block even
			// if measuring throws.
			Graphics graphics = Graphics.FromHwnd(this.grid.Handle);
			try
			{
				//Determine MinimumSize for MiniDataBox and Column Width-0 based on control's Font.
				width = graphics.MeasureString("XXXXXX",this.Font).ToSize().Width;
				width2 = graphics.MeasureString("XXXXXXXXXX",this.Font).ToSize().Width;
				
				// The first column grows to at least the width of six X's plus 10 pixels, and the
				// form to at least six plus ten X's; neither is made smaller here.
				if(this.grid.DisplayLayout.Bands[0].Columns[0].Width < width + 10)
					this.grid.DisplayLayout.Bands[0].Columns[0].Width = width + 10;
				if(this.Width < width + width2)
					this.Width = width + width2;
			}
			finally
			{
				if(graphics!= null)
					graphics.Dispose();
			}
		}

		/// <summary>
		/// Rewrites every row's text for the bar under the mouse. A row counter walks list indices
		/// in the constructor's creation order: from 1 through each series' time and O/H/L/C/V
		/// rows, then on through the indicator plot rows, so the skip rules here must match how the
		/// constructor created rows. Rows 0 and 1 come from the series loop when it finds a bar;
		/// otherwise the first indicator with data fills them, and failing that, the chart's own
		/// time.
		/// </summary>
		internal void UpdateMiniDataBox(ChartControl chartControl, ChartPanel chartPanel, int actualMouseX)
		{
			// With no bars on the chart there is nothing to show, and the grid keeps its previous
			// text.
			if (chartControl.BarsArray.Length == 0)
				return; 

			// minPeriod comes from GetBarsMinPeriod and chooses the labels and formats for every
			// row.
			Period minPeriod = chartControl.GetBarsMinPeriod().Period; // Time level of the chart
			// idType is shared by the whole call; once replaced by a base period type, it stays
			// replaced for later series and indicators.
			PeriodType idType = minPeriod.Id;
			
			// row starts at 1, just past the date row; isInitialRow stays true until a series or
			// indicator writes real time text.
			int row = 1;
			bool isInitialRow = true;
			
			foreach (Bars bars in chartPanel.barsArray)
			{
				try
				{
					int barIdx;
					// Candlestick series find the bar from the time at the mouse X. Other styles
					// use the chart's current bar when bars are equidistant, and otherwise the bar
					// under the mouse X for this series.
					if (bars.barsData.ChartStyle.ChartStyleType == ChartStyleType.CandleStick)
						barIdx = bars.GetBarIdxByTime(chartControl, chartControl.GetTimeByX(chartControl.actualMouseX));
					else									
						barIdx = chartControl.EquidistantBars ? chartControl.CurrentBar : chartControl.GetBarIdxByXNonEquidistant(bars, chartControl.actualMouseX); // bar index under the mouse currsor
					// When there is no bar under the mouse, the rows get bare labels, and row
					// still advances by six so the next series lands on its own rows.
					if (barIdx < 0)
					{
						// Heiken Ashi, Kagi, point and figure, range, Renko and line break periods
						// are labeled using minPeriod.BasePeriodType instead of their own id.
						if (minPeriod.Id == PeriodType.HeikenAshi || minPeriod.Id == PeriodType.Kagi || minPeriod.Id == PeriodType.PointAndFigure || minPeriod.Id == PeriodType.Range || minPeriod.Id == PeriodType.Renko || minPeriod.Id == PeriodType.LineBreak)
							idType = minPeriod.BasePeriodType;

						// Each label pairs a coarser unit in row 0 with the period's own unit: Day
						// gives W and D, Week gives M and W, Month gives Y and M. Year hides row
						// 0, and every other period gives D and T.
						switch (idType)
						{
							case PeriodType.Volume :
							case PeriodType.Tick :
							case PeriodType.Range :
							case PeriodType.Second :
							case PeriodType.Minute :
							default :
							{
								grid.DataTable.Rows[0].SetCellValue("Value", "D: ");
								grid.DataTable.Rows[row].SetCellValue("Value", "T: ");
								break;
							}
							case PeriodType.Day :
							{
								grid.DataTable.Rows[0].SetCellValue("Value", "W: ");
								grid.DataTable.Rows[row].SetCellValue("Value", "D: ");	
								break;
							}
							case PeriodType.Week :
							{
								grid.DataTable.Rows[0].SetCellValue("Value", "M: ");
								grid.DataTable.Rows[row].SetCellValue("Value", "W: ");	
								break;
							}
							case PeriodType.Month :
							{
								grid.DataTable.Rows[0].SetCellValue("Value", "Y: ");
								grid.DataTable.Rows[row].SetCellValue("Value", "M: ");
								break;
							}
							case PeriodType.Year :
							{
								grid.Rows.GetRowWithListIndex(0).Hidden = true;
								grid.DataTable.Rows[row].SetCellValue("Value", "Y: ");
								break;
							}
						}
	
						// Skips the series' time row (row 1 for the primary series, its own "Time"
						// row for a secondary one), so the OHLC labels land on their own rows.
						row++;
						grid.DataTable.Rows[row++].SetCellValue("Value", "O: ");
						grid.DataTable.Rows[row++].SetCellValue("Value", "H: ");
						grid.DataTable.Rows[row++].SetCellValue("Value", "L: ");
						grid.DataTable.Rows[row++].SetCellValue("Value", "C: ");
						grid.DataTable.Rows[row++].SetCellValue("Value", "V: ");
						continue;
					}

					// An index past the last bar is clamped to the last bar.
					if (barIdx > bars.Count - 1)
						barIdx = bars.Count - 1;

					// dt is the bar's end time and dt2 its start time; with equidistant bars, both
					// come from the chart's current bar instead of barIdx.
					DateTime dt = chartControl.EquidistantBars ? bars.GetTimeEnd(chartControl.CurrentBar) : bars.GetTimeEnd(barIdx);
					DateTime dt2 = chartControl.EquidistantBars ? bars.GetTime(chartControl.CurrentBar) : bars.GetTime(barIdx);
					
					if(row == 0)
						row++;
					
					// Row 0 and this series' time row now hold real values, so the indicator code
					// must not overwrite them.
					isInitialRow = false;
					if (minPeriod.Id == PeriodType.HeikenAshi || minPeriod.Id == PeriodType.Kagi || minPeriod.Id == PeriodType.PointAndFigure || minPeriod.Id == PeriodType.Range || minPeriod.Id == PeriodType.Renko || minPeriod.Id == PeriodType.LineBreak)
						idType = minPeriod.BasePeriodType;

					// Example for a Minute chart whose bar ends at 14:35: row 0 gets D: plus the
					// short date, and the time row gets T: 14:35. Day charts show the calendar
					// week and year in row 0, while Week and Month charts read the month or year
					// from the start time dt2.
					switch (idType)
					{
						case PeriodType.Volume :
						case PeriodType.Tick :
						case PeriodType.Second :
						{
							grid.DataTable.Rows[0].SetCellValue("Value", "D: " + dt.ToShortDateString());
							grid.DataTable.Rows[row++].SetCellValue("Value", "T: " + dt.ToString("HH:mm:ss"));
							break;
						}
						case PeriodType.Range :
						default :
						{
							grid.DataTable.Rows[0].SetCellValue("Value", "D: " + dt.ToShortDateString());
							grid.DataTable.Rows[row++].SetCellValue("Value", "T: " + dt.ToString(chartControl.chartData.LabelFormatSecond, Cbi.Globals.CurrentCulture));
							break;
						}
						case PeriodType.Minute :
						{
							grid.DataTable.Rows[0].SetCellValue("Value", "D: " + dt.ToShortDateString());
							grid.DataTable.Rows[row++].SetCellValue("Value", "T: " + dt.ToString("HH:mm"));
							break;
						}
						case PeriodType.Day :
						{
							grid.DataTable.Rows[0].SetCellValue("Value", "W: " + Gui.Globals.GetCalendarWeek(dt) + "/" + dt.Year);
							grid.DataTable.Rows[row++].SetCellValue("Value", "D: " + dt.ToString(VeltaLia.Cbi.Globals.CurrentCulture.DateTimeFormat.ShortDatePattern) + " " + dt.ToString("HH:mm"));
							break;
						}
						case PeriodType.Week :
						{
							grid.DataTable.Rows[0].SetCellValue("Value", "M: " + dt2.ToString("MMMM"));
							grid.DataTable.Rows[row++].SetCellValue("Value", "W: " + barsTypeWeek.ChartDataBoxDate(dt));
							break;
						}
						case PeriodType.Month :
						{
							grid.DataTable.Rows[0].SetCellValue("Value", "Y: " + dt2.ToString("yyyy"));
							grid.DataTable.Rows[row++].SetCellValue("Value", "M: " + dt2.ToString("MMMM"));
							break;
						}
						case PeriodType.Year :
						{
							// Year charts hide row 0, and nothing in this class shows it again.
							grid.Rows.GetRowWithListIndex(0).Hidden = true;
							grid.DataTable.Rows[row++].SetCellValue("Value", "Y: " + dt2.ToString("yyyy"));
							break;
						}
					}

					// Prices go through the instrument's FormatPrice and volume through
					// FormatQuantity, each after its letter; all five values use barIdx.
					grid.DataTable.Rows[row++].SetCellValue("Value", "O: " + bars.Instrument.MasterInstrument.FormatPrice(bars.GetOpen(barIdx)));
					grid.DataTable.Rows[row++].SetCellValue("Value", "H: " + bars.Instrument.MasterInstrument.FormatPrice(bars.GetHigh(barIdx)));
					grid.DataTable.Rows[row++].SetCellValue("Value", "L: " + bars.Instrument.MasterInstrument.FormatPrice(bars.GetLow(barIdx)));
					grid.DataTable.Rows[row++].SetCellValue("Value", "C: " + bars.Instrument.MasterInstrument.FormatPrice(bars.GetClose(barIdx)));
					grid.DataTable.Rows[row++].SetCellValue("Value", "V: " + Gui.Globals.FormatQuantity(bars.GetVolume(barIdx), false));
				}
				catch (Exception ex)
				{
					// A failure in one series is logged at Alert level with the row counter and
					// grid sizes, and the loop goes on with the next series.
					LogEventArgs.ProcessEventArgs(new LogEventArgs("PANIC Gui.ChartPanel.UpdateMiniDataBox: row=" + row + " " + grid.Rows.Count + "/" + grid.DisplayLayout.Bands[0].Columns.Count + "/" + bars.Count + " " + ex.Message, LogLevel.Alert)); 
				}
			}
			
			// When the panel has no series, row is still 1; indicator rows then start at list
			// index 2 if the T row exists, and at 1 otherwise.
			if(timeRowExists && row < 2)
				row = 2;
			
			for (int i = 0; i < chartPanel.indicators.Length; i++)
			{
				IndicatorBase indicator = chartPanel.indicators[i];					

				// Indicators hidden from the data box own no rows, so they are skipped without
				// advancing row.
				if (indicator.DisplayInDataBox == false)
					continue;
				
				for (int j = 0; j < indicator.Values.Length; j++)
				{
					DataSeries series = indicator.Values[j];

					// A disabled or failed indicator still owns its rows, so row advances and the
					// old text stays.
					if (!indicator.Enabled || indicator.hadException || chartControl.BarsArray.Length <= 0)
					{
						row++;
						continue;
					}
						
					// Transparent plots own no row, so this continue also skips the row increment
					// at the end of the loop.
					if ((indicator.Plots.Length > j ? indicator.Plots[j] : chartControl.defaultPlot).Pen.Color == Color.Transparent)
					{
						continue;
					}
					
					try
					{
						//BarIndex
						int barIndex = (chartControl.EquidistantBars) ? chartControl.CurrentBar : indicator.BarsArray[0].GetBar(chartControl.CurrentTime);

						barIndex = (barIndex < 0 ? 0 : barIndex);
						DateTime time = indicator.BarsArray[0].GetTime(barIndex);
						
						string timeString = String.Empty;
					
						// A time equal to MinDate means no usable bar. Only bare labels are
						// written, and only if no series or earlier indicator has already filled
						// rows 0 and 1.
						if (time == Cbi.Globals.MinDate)
						{
							if (minPeriod.Id == PeriodType.HeikenAshi || minPeriod.Id == PeriodType.Kagi || minPeriod.Id == PeriodType.PointAndFigure || minPeriod.Id == PeriodType.Range || minPeriod.Id == PeriodType.Renko || minPeriod.Id == PeriodType.LineBreak)
								idType = minPeriod.BasePeriodType;
						
							switch (idType)
							{
								case PeriodType.Volume :
								case PeriodType.Tick :
								case PeriodType.Second :
								case PeriodType.Minute :
								{
									if (isInitialRow)
										grid.DataTable.Rows[0].SetCellValue("Value", "D:");
						
									// Row 1 is written only when it is the T row; without that
									// row, list index 1 is an indicator row.
									if (timeRowExists && isInitialRow)
										grid.DataTable.Rows[1].SetCellValue("Value", "T: ");
									break;
								}
								case PeriodType.Range :
								default :
								{
									if (isInitialRow)
										grid.DataTable.Rows[0].SetCellValue("Value", "D: ");
						
									if (timeRowExists && isInitialRow)
										grid.DataTable.Rows[1].SetCellValue("Value", "T: ");
									break;
								}
								case PeriodType.Day :
								{
						
									if (isInitialRow)
										grid.DataTable.Rows[0].SetCellValue("Value", "W: ");
						
									if (timeRowExists && isInitialRow)
										grid.DataTable.Rows[1].SetCellValue("Value", "D: ");
									break;
								}
								case PeriodType.Week :
								{
						
									if (isInitialRow)
										grid.DataTable.Rows[0].SetCellValue("Value", "M: ");
						
									if (timeRowExists && isInitialRow)
										grid.DataTable.Rows[1].SetCellValue("Value", "W: ");
									break;
								}
								case PeriodType.Month :
								{
						
									if (isInitialRow)
										grid.DataTable.Rows[0].SetCellValue("Value", "Y: ");
						
									if (timeRowExists && isInitialRow)
										grid.DataTable.Rows[1].SetCellValue("Value", "M: ");
									break;
								}
								case PeriodType.Year :
								{
						
									if (isInitialRow)
										grid.DataTable.Rows[0].SetCellValue("Value", "Y: ");
						
									if (timeRowExists)
									{
						
										if (isInitialRow)
											grid.DataTable.Rows[1].SetCellValue("Value", "Y: ");
									}
									break;
								}
							}
						}
						else 
						{
							if (minPeriod.Id == PeriodType.HeikenAshi || minPeriod.Id == PeriodType.Kagi || minPeriod.Id == PeriodType.PointAndFigure || minPeriod.Id == PeriodType.Range || minPeriod.Id == PeriodType.Renko || minPeriod.Id == PeriodType.LineBreak)
								idType = minPeriod.BasePeriodType;

							// Rows 0 and 1 take this indicator's time only while isInitialRow is
							// true; timeString is built separately, for the value suffix when
							// showTimeOnIndicator is set.
							switch (idType)
							{
								case PeriodType.Volume :
								case PeriodType.Tick :
								case PeriodType.Second :
								{
									if (isInitialRow)
										grid.DataTable.Rows[0].SetCellValue("Value", "D: " + time.ToShortDateString());
						
									if (timeRowExists)
									{
						
										if (isInitialRow)
											grid.DataTable.Rows[1].SetCellValue("Value", "T: " + time.ToString("HH:mm:ss"));
									}
									if(showTimeOnIndicator)
										timeString = time.ToString("HH:mm:ss");
									break;
								}
								case PeriodType.Range :
								default :
								{
									if (isInitialRow)
										grid.DataTable.Rows[0].SetCellValue("Value", "D: " + time.ToShortDateString());
						
									if (timeRowExists)
									{
						
										if (isInitialRow)
											grid.DataTable.Rows[1].SetCellValue("Value", "T: " + time.ToLongTimeString());
									}
									// Seconds are shown only when they are non-zero: 14:35:00
									// gives 14:35, while 14:35:20 uses the culture's long time
									// format.
									if(showTimeOnIndicator)
										timeString = time.Second == 0 ? time.ToString("HH:mm") : time.ToLongTimeString();
									break;
								}
								case PeriodType.Minute :
								{
						
									if (isInitialRow)
										grid.DataTable.Rows[0].SetCellValue("Value", "D: " + time.ToShortDateString());
						
									if (timeRowExists)
									{
						
										if (isInitialRow)
											grid.DataTable.Rows[1].SetCellValue("Value", "T: " + (time.Second == 0 ? time.ToString("HH:mm") : time.ToString("HH:mm:ss")));
									}
									if(showTimeOnIndicator)
										timeString = time.Second == 0 ? time.ToString("HH:mm") : time.ToLongTimeString();
									break;
								}
								case PeriodType.Day :
								{
						
									if (isInitialRow)
										grid.DataTable.Rows[0].SetCellValue("Value", "W: " + barsTypeWeek.ChartDataBoxDate(time));
						
									if (timeRowExists)
									{
						
										if (isInitialRow)
											grid.DataTable.Rows[1].SetCellValue("Value", "D: " + barsTypeDay.ChartDataBoxDate(time));
									}
									if(showTimeOnIndicator)
										timeString = barsTypeDay.ChartDataBoxDate(time);
									break;
								}
								case PeriodType.Week :
								{
						
									if (isInitialRow)
										grid.DataTable.Rows[0].SetCellValue("Value", "M: " + time.ToString("MMMM"));
						
									if (timeRowExists)
									{
						
										if (isInitialRow)
											grid.DataTable.Rows[1].SetCellValue("Value", "W: " + barsTypeWeek.ChartDataBoxDate(time));
									}
									if(showTimeOnIndicator)
										timeString = barsTypeWeek.ChartDataBoxDate(time);									
									break;
								}
								case PeriodType.Month :
								{
						
									if (isInitialRow)
										grid.DataTable.Rows[0].SetCellValue("Value", "Y: " + time.ToString("yyyy"));
						
									if (timeRowExists)
									{
						
										if (isInitialRow)
											grid.DataTable.Rows[1].SetCellValue("Value", "M: " + time.ToString("MMMM"));
									}
									if(showTimeOnIndicator)
										timeString = time.ToString("MMMM");
									break;
								}
								case PeriodType.Year :
								{
						
									if (isInitialRow)
										grid.DataTable.Rows[0].SetCellValue("Value", "Y: " + time.ToString("yyyy"));
						
									if (timeRowExists)
									{
						
										if (isInitialRow)
											grid.DataTable.Rows[1].SetCellValue("Value", "Y: " + time.ToString("yyyy"));
									}
									if(showTimeOnIndicator)
										timeString = time.ToString("yyyy");
									break;
								}
							}
						}					
						
						// The plot's pen color is the default, and a non-empty per-bar color from
						// PlotColors replaces it when the plot is valid at this bar.
						Color color = (indicator.Plots.Length > j ? indicator.Plots[j] : chartControl.defaultPlot).Pen.Color;
							
						// PlotColors is used only when both PlotColors and Plots have an entry at
						// index j.
						if (indicator.PlotColors.Length > 0 && j < indicator.PlotColors.Length && indicator.Plots.Length > 0 && j < indicator.Plots.Length)
						{
							ColorSeries plotColors = indicator.PlotColors[j];
							if (series.IsValidPlot(barIndex) && plotColors.Get(barIndex) != Color.Empty)	
								color = plotColors.Get(barIndex);
						}
						
						
						// The color goes on the Value cell of the row with this list index,
						// wherever that row is displayed.
						this.grid.Rows.GetRowWithListIndex(grid.DataTable.Rows[row].Index).Cells["Value"].Appearance.ForeColor = color;
						double value = series.Get(barIndex);
						
						// A plot without a name is labeled with the indicator name, plus the value
						// index in brackets when the indicator has more than one value series, as
						// in Name(1).
						string plotName = (indicator.Plots[j].Name.Length > 0) ? indicator.Plots[j].Name : indicator.Name + (indicator.Values.Length == 1 ? "" : "("+j+")");
						
						// A valid value reads as Name: value, or Name @ time: value when a time
						// suffix is set; an invalid one reads as Name: N/A. Example: a plot named
						// SMA at 14:35 gives SMA @ 14:35: followed by the text from
						// FormatPriceMarker.
						bool valid = series.IsValidPlot(barIndex);
						if (valid)
							grid.DataTable.Rows[row].SetCellValue("Value", (!indicator.Enabled || indicator.hadException) ? (plotName + ": N/A") : 
								( plotName + (timeString != string.Empty ? " @ " + timeString : string.Empty) + ": " + indicator.FormatPriceMarker(value)));
						else if (!valid || indicator.CalculateOnBarClose)
							grid.DataTable.Rows[row].SetCellValue("Value", plotName + ": N/A");
							
						// After the first indicator row is written, later indicators no longer
						// touch rows 0 and 1.
						isInitialRow = false;
					}
					catch(Exception exception)
					{
						LogEventArgs.ProcessEventArgs(new LogEventArgs("Error on plotting values to chart data box for indicator '" + indicator.GetType().Name + "'. Please check the 'OnBarUpdate' method: " + exception.Message, LogLevel.Error));
					}
					
					// row advances even after a caught failure, which keeps later indicators on
					// their own rows.
					row++;
		
				}
			
			}
			
			if (isInitialRow)	// indicators are not visible
			{
				// Falls back to the chart's own time: MinDate when there is no current bar, the
				// primary bars' time at the current bar when bars are equidistant, and otherwise
				// the time at the mouse X.
				DateTime dt = chartControl.CurrentBar < 0 ? Cbi.Globals.MinDate : (chartControl.EquidistantBars ? chartControl.BarsArray[0].GetTime(chartControl.CurrentBar): chartControl.GetTimeByX(actualMouseX));
				// Without a time, only bare labels are written, and the method ends.
				if (dt == Cbi.Globals.MinDate)
				{
					if (minPeriod.Id == PeriodType.HeikenAshi || minPeriod.Id == PeriodType.Kagi || minPeriod.Id == PeriodType.PointAndFigure || minPeriod.Id == PeriodType.Range || minPeriod.Id == PeriodType.Renko || minPeriod.Id == PeriodType.LineBreak)
						idType = minPeriod.BasePeriodType;				

					switch (idType)
					{
						case PeriodType.Volume :
						case PeriodType.Tick :
						case PeriodType.Range :
						case PeriodType.Second :
						case PeriodType.Minute :
						default :
						{
							grid.DataTable.Rows[0].SetCellValue("Value", "D: ");
							grid.DataTable.Rows[1].SetCellValue("Value", "T: ");
							break;
						}
						case PeriodType.Day :
						{
							grid.DataTable.Rows[0].SetCellValue("Value", "W: ");
							grid.DataTable.Rows[1].SetCellValue("Value", "D: ");	
							break;
						}
						case PeriodType.Week :
						{
							grid.DataTable.Rows[0].SetCellValue("Value", "M: ");
							grid.DataTable.Rows[1].SetCellValue("Value", "W: ");	
							break;
						}
						case PeriodType.Month :
						{
							grid.DataTable.Rows[0].SetCellValue("Value", "Y: ");
							grid.DataTable.Rows[1].SetCellValue("Value", "M: ");
							break;
						}
						case PeriodType.Year :
						{
							grid.Rows.GetRowWithListIndex(0).Hidden = true;
							grid.DataTable.Rows[1].SetCellValue("Value", "Y: ");
							break;
						}
					}
					return;
				}
			
				if (minPeriod.Id == PeriodType.HeikenAshi || minPeriod.Id == PeriodType.Kagi || minPeriod.Id == PeriodType.PointAndFigure || minPeriod.Id == PeriodType.Range || minPeriod.Id == PeriodType.Renko || minPeriod.Id == PeriodType.LineBreak)
					idType = minPeriod.BasePeriodType;
			
				// With a time, rows 0 and 1 get the same formats as in the indicator path; here
				// Year writes the year into both rows and does not hide row 0.
				switch (idType)
				{
					case PeriodType.Volume :
					case PeriodType.Tick :
					case PeriodType.Second :
					case PeriodType.Minute :
					{
						grid.DataTable.Rows[0].SetCellValue("Value", "D: " + dt.ToShortDateString());
						grid.DataTable.Rows[1].SetCellValue("Value", "T: " + (dt.Second == 0 ? dt.ToString("HH:mm") : dt.ToLongTimeString()));
						break;
					}
					case PeriodType.Range :
					default :
					{
						grid.DataTable.Rows[0].SetCellValue("Value", "D: " + dt.ToShortDateString());
						grid.DataTable.Rows[1].SetCellValue("Value", "T: " + dt.ToLongTimeString());
						break;
					}
					case PeriodType.Day :
					{
						grid.DataTable.Rows[0].SetCellValue("Value", "W: " + barsTypeWeek.ChartDataBoxDate(dt));
						grid.DataTable.Rows[1].SetCellValue("Value", "D: " + barsTypeDay.ChartDataBoxDate(dt));
						break;
					}
					case PeriodType.Week :
					{
						grid.DataTable.Rows[0].SetCellValue("Value", "M: " + dt.ToString("MMMM"));
						grid.DataTable.Rows[1].SetCellValue("Value", "W: " + barsTypeWeek.ChartDataBoxDate(dt));
						break;
					}
					case PeriodType.Month :
					{
						grid.DataTable.Rows[0].SetCellValue("Value", "Y: " + dt.ToString("yyyy"));
						grid.DataTable.Rows[1].SetCellValue("Value", "M: " + dt.ToString("MMMM"));
						break;
					}
					case PeriodType.Year :
					{
						grid.DataTable.Rows[0].SetCellValue("Value", "Y: " + dt.ToString("yyyy"));
						grid.DataTable.Rows[1].SetCellValue("Value", "Y: " + dt.ToString("yyyy"));
						break;
					}
				}
			}
		}
		
		/// <summary>
		/// Recomputes the display order of the existing rows for the current panel without adding
		/// any. It rebuilds the series and indicator list indices by counting, groups them by scale
		/// justification the way the constructor does, and moves them to consecutive display
		/// positions. Because the indices are counted rather than looked up, they point at the
		/// intended rows only while the panel's bars and indicators are the ones the rows were
		/// built for.
		/// </summary>
		internal void UpdateSortedPositions(ChartControl chartControl)
		{
			ArrayList arrayListBars = new ArrayList();
			Hashtable hashTableBars = new Hashtable();
			Hashtable hashTableBarIndicatorRows = new Hashtable();
			Hashtable hashTableIndicatorRows = new Hashtable();
			ArrayList arrayListIndicators = new ArrayList();
			
			// rowNum is the first display position to fill, and rowNum2 is the next list index;
			// both start just after the date row.
			int rowNum = 1;
			int rowNum2 = 1;
			
			//Setup rows for each bars of the panel
			for (int idxBars = 0; idxBars < currentPanel.barsArray.Length; idxBars++)
			{
				// Each series is given six consecutive list indices counted from 1, with no
				// separate T row in the count. Example: two series give 1 to 6 and 7 to 12.
				ArrayList arrayListBarRows = new ArrayList();
				
				arrayListBarRows.Add(rowNum2++);
				
				arrayListBarRows.Add(rowNum2++);
				arrayListBarRows.Add(rowNum2++);
				arrayListBarRows.Add(rowNum2++);
				arrayListBarRows.Add(rowNum2++);
				arrayListBarRows.Add(rowNum2++);
			
				hashTableBars.Add(currentPanel.barsArray[idxBars], arrayListBarRows);
				arrayListBars.Add(currentPanel.barsArray[idxBars]);
				
			}
						
			
			// The counters change only when the panel has no series: with a T row present, display
			// positions and indicator indices both start at 2.
			if(rowNum2 <= 1 && timeRowExists && rowNum <= 1)
				rowNum = 2;
			if(timeRowExists && rowNum2 <= 1)
				rowNum2 = 2;
			
			
			
			//Setup rows for each indicator for the panel
			foreach(IndicatorBase indicator in currentPanel.indicators)
			{
				if(indicator.DisplayInDataBox == false)
					continue;
				
				ArrayList arrayListValueRows = new ArrayList();
				for (int j = 0; j < indicator.Values.Length; j++)
				{
					// Indices skip transparent plots, matching the constructor, which created no
					// rows for them.
					if((indicator.Plots.Length > j ? indicator.Plots[j] : chartControl.defaultPlot).Pen.Color == Color.Transparent)
						continue;
					
					// Each shown plot takes the next index after all series indices, in indicator
					// and plot order.
					arrayListValueRows.Add(rowNum2++);
				}
				
				hashTableIndicatorRows.Add(indicator,arrayListValueRows);
				arrayListIndicators.Add(indicator);
					
			}
			
			
			
			//same bars for indicators are invalid for moving
			foreach(DictionaryEntry myDE in hashTableBars)
			{
				// Uses the same attachment rule as the constructor: one series per indicator,
				// chosen by Hashtable enumeration order when several match.
				ArrayList foundIndicators = new ArrayList();
				for(int i = 0; i < arrayListIndicators.Count; i++)
				{
					if( ((Bars)myDE.Key).DisplayText == ((VeltaLia.Indicator.IndicatorBase)arrayListIndicators[i]).BarsArray[0].DisplayText )
					{
						foundIndicators.Add((VeltaLia.Indicator.IndicatorBase)arrayListIndicators[i]);
					}
				}
				
				if(foundIndicators.Count != 0)
				{
					for(int i = 0; i < foundIndicators.Count; i++)
					{
						arrayListIndicators.Remove((VeltaLia.Indicator.IndicatorBase)foundIndicators[i]);
					}
				}
				
				hashTableBarIndicatorRows.Add((Bars)myDE.Key, foundIndicators);
			}

			
			ArrayList arrayListLeftIndex = new ArrayList(); //contains the index for the indicator rows with the scale justification Left
			ArrayList arrayListRightIndex = new ArrayList(); //contains the index for the indicator rows with the scale justification Right
			ArrayList arrayListOverlayIndex = new ArrayList(); //contains the index for the indicator rows with the scale justification Overlay
			
			ArrayList arrayTemp1 = new ArrayList();
			ArrayList arrayTemp2 = new ArrayList();
			ArrayList arrayListTemp5 = new ArrayList();
			
			
			
			//check all static indicators of the panel and move them in the right order
			for(int i = 0; i < arrayListIndicators.Count; i++)
			{
				VeltaLia.Indicator.IndicatorBase staticIndicator = (VeltaLia.Indicator.IndicatorBase)arrayListIndicators[i];
				ArrayList arrayListBarRows = (ArrayList)hashTableIndicatorRows[staticIndicator];
				
				
				switch( staticIndicator.ScaleJustification )
				{
					case ScaleJustification.Left:
						for(int k = 0; k < arrayListBarRows.Count; k++)
						{
							arrayTemp1.Add(arrayListBarRows[k]);
						}
						
						break;
						
					case ScaleJustification.Right:
						for(int k = 0; k < arrayListBarRows.Count; k++)
						{
							arrayTemp2.Add(arrayListBarRows[k]);
						}
						
						break;
						
					case ScaleJustification.Overlay:
						for(int k = 0; k < arrayListBarRows.Count; k++)
						{
							arrayListTemp5.Add(arrayListBarRows[k]);
						}
						
						break;
						
				}
				
			}
			
			
			
			
				
			for(int i = 0; i < arrayTemp1.Count; i++)
			{
				arrayListLeftIndex.Add(arrayTemp1[i]);
			}
				
			for(int i = 0; i < arrayTemp2.Count; i++)
			{
				arrayListRightIndex.Add(arrayTemp2[i]);
			}
				
			for(int i = 0; i < arrayListTemp5.Count; i++)
			{
				arrayListOverlayIndex.Add(arrayListTemp5[i]);
			}
				
			arrayTemp1.Clear();
			arrayTemp2.Clear();
			arrayListTemp5.Clear();
			
			
			//check all bars of the panel and move them in the right order
			for(int i = 0; i < arrayListBars.Count; i++)
			{
				Bars bars = (Bars)arrayListBars[i];
				
				// dynamic indicators for the corresponding bars		
				arrayListIndicators = (ArrayList)hashTableBarIndicatorRows[bars];
				ArrayList arrayListBarRows = (ArrayList)hashTableBars[bars];
					
				
				arrayTemp1.Clear();
				arrayTemp2.Clear();
				arrayListTemp5.Clear();
				
				switch( bars.ScaleJustification )
				{
					case ScaleJustification.Left:
						for(int k = 0; k < arrayListBarRows.Count; k++)
						{
							arrayListLeftIndex.Add(arrayListBarRows[k]);
						}
						
						if(arrayListIndicators == null)
							break;
						
						for(int j = 0; j < arrayListIndicators.Count; j++)
						{
							arrayTemp1 = new ArrayList();
							arrayTemp2 = new ArrayList();
							arrayListTemp5 = new ArrayList();
							
							
							VeltaLia.Indicator.IndicatorBase staticIndicator = (VeltaLia.Indicator.IndicatorBase)arrayListIndicators[j];
							arrayListBarRows = (ArrayList)hashTableIndicatorRows[staticIndicator];
							
							switch( staticIndicator.ScaleJustification )
							{
								case ScaleJustification.Left:
									for(int k = 0; k < arrayListBarRows.Count; k++)
									{
										arrayTemp1.Add(arrayListBarRows[k]);
									}
									break;
								
								case ScaleJustification.Right:
									for(int k = 0; k < arrayListBarRows.Count; k++)
									{
										arrayTemp2.Add(arrayListBarRows[k]);
									}
									break;
								
								case ScaleJustification.Overlay:
									for(int k = 0; k < arrayListBarRows.Count; k++)
									{
										arrayListTemp5.Add(arrayListBarRows[k]);
									}
									break;
							}
							
							
							//LEFT indicators
							for(int k = 0; k < arrayTemp1.Count; k++)
							{
								arrayListLeftIndex.Add(arrayTemp1[k]);
							}
							
							//RIGHT indicators
							for(int k = 0; k < arrayTemp2.Count; k++)
							{
								arrayListLeftIndex.Add(arrayTemp2[k]);
							}
							
							//OVERLAY indicators
							for(int k = 0; k < arrayListTemp5.Count; k++)
							{
								arrayListLeftIndex.Add(arrayListTemp5[k]);
							}
						}
						
						break;
						
					case ScaleJustification.Right:
						for(int k = 0; k < arrayListBarRows.Count; k++)
						{
							arrayListRightIndex.Add(arrayListBarRows[k]);
						}
						
						if(arrayListIndicators == null)
							break;
						
						for(int j = 0; j < arrayListIndicators.Count; j++)
						{
							arrayTemp1 = new ArrayList();
							arrayTemp2 = new ArrayList();
							arrayListTemp5 = new ArrayList();
							
							
							VeltaLia.Indicator.IndicatorBase staticIndicator = (VeltaLia.Indicator.IndicatorBase)arrayListIndicators[j];
							arrayListBarRows = (ArrayList)hashTableIndicatorRows[staticIndicator];
							switch( staticIndicator.ScaleJustification )
							{
								case ScaleJustification.Left:
									for(int k = 0; k < arrayListBarRows.Count; k++)
									{
										arrayTemp1.Add(arrayListBarRows[k]);
									}
									break;
								
								case ScaleJustification.Right:
									for(int k = 0; k < arrayListBarRows.Count; k++)
									{
										arrayTemp2.Add(arrayListBarRows[k]);
									}
									break;
								
								case ScaleJustification.Overlay:
									for(int k = 0; k < arrayListBarRows.Count; k++)
									{
										arrayListTemp5.Add(arrayListBarRows[k]);
									}
									break;
							}
						}
						
						//LEFT indicators
						for(int k = 0; k < arrayTemp1.Count; k++)
						{
							arrayListRightIndex.Add(arrayTemp1[k]);
						}
						
						
						//RIGHT indicators
						for(int k = 0; k < arrayTemp2.Count; k++)
						{
							arrayListRightIndex.Add(arrayTemp2[k]);
						}
						
						
						//OVERLAY indicators
						for(int k = 0; k < arrayListTemp5.Count; k++)
						{
							arrayListRightIndex.Add(arrayListTemp5[k]);
						}
						
						break;
						
					case ScaleJustification.Overlay:
						for(int k = 0; k < arrayListBarRows.Count; k++)
						{
							arrayListOverlayIndex.Add(arrayListBarRows[k]);
						}
						
						if(arrayListIndicators == null)
							break;
						
						for(int j = 0; j < arrayListIndicators.Count; j++)
						{
							arrayTemp1 = new ArrayList();
							arrayTemp2 = new ArrayList();
							arrayListTemp5 = new ArrayList();
							
							
							VeltaLia.Indicator.IndicatorBase staticIndicator = (VeltaLia.Indicator.IndicatorBase)arrayListIndicators[j];
							arrayListBarRows = (ArrayList)hashTableIndicatorRows[staticIndicator];
							switch( staticIndicator.ScaleJustification )
							{
								case ScaleJustification.Left:
									for(int k = 0; k < arrayListBarRows.Count; k++)
									{
										arrayTemp1.Add(arrayListBarRows[k]);
									}
									break;
								
								case ScaleJustification.Right:
									for(int k = 0; k < arrayListBarRows.Count; k++)
									{
										arrayTemp2.Add(arrayListBarRows[k]);
									}
									break;
								
								case ScaleJustification.Overlay:
									for(int k = 0; k < arrayListBarRows.Count; k++)
									{
										arrayListTemp5.Add(arrayListBarRows[k]);
									}
									break;
							}
						}
						
						//LEFT indicators
						for(int k = 0; k < arrayTemp1.Count; k++)
						{
							arrayListOverlayIndex.Add(arrayTemp1[k]);
						}
						
						
						//RIGHT indicators
						for(int k = 0; k < arrayTemp2.Count; k++)
						{
							arrayListOverlayIndex.Add(arrayTemp2[k]);
						}
						
						
						//OVERLAY indicators
						for(int k = 0; k < arrayListTemp5.Count; k++)
						{
							arrayListOverlayIndex.Add(arrayListTemp5[k]);
						}
						break;
				}
				
			}
			
			// Uses the same move order as the constructor: the Left, Right and Overlay groups,
			// from display position rowNum.
			for(int i = 0; i < arrayListLeftIndex.Count; i++)
			{
				grid.Rows.Move(grid.Rows.GetRowWithListIndex((int)arrayListLeftIndex[i]),rowNum++);
			}
			
			
			for(int i = 0; i < arrayListRightIndex.Count; i++)
			{
				grid.Rows.Move(grid.Rows.GetRowWithListIndex((int)arrayListRightIndex[i]),rowNum++);
			}
			
			
			for(int i = 0; i < arrayListOverlayIndex.Count; i++)
			{
				grid.Rows.Move(grid.Rows.GetRowWithListIndex((int)arrayListOverlayIndex[i]),rowNum++);
			}
			
		}
		
		/// <summary>
		/// Runs after the grid sets up its layout and overrides part of it: no active-cell or
		/// active-row highlighting, row selection on click, no borders, no column headers, and
		/// left-aligned text in the first column.
		/// </summary>
		private void OnAfterInitializeLayout(object sender, EventArgs e)
		{
			this.grid.DisplayLayout.Override.ResetActiveCellAppearance();
			this.grid.DisplayLayout.Override.ResetActiveRowAppearance();
			this.grid.DisplayLayout.Override.CellClickAction = Infragistics.Win.UltraWinGrid.CellClickAction.RowSelect;
			
			//hide the grid borders
			this.grid.DisplayLayout.Override.BorderStyleRow = UIElementBorderStyle.None;
			this.grid.DisplayLayout.Override.BorderStyleCell = UIElementBorderStyle.None;
			
			//disable the visible header text
			this.grid.DisplayLayout.Bands[0].ColHeadersVisible = false;
			
			//align the text 
			this.grid.DisplayLayout.Bands[0].Columns[0].CellAppearance.TextHAlign = Infragistics.Win.HAlign.Left;
		}
	}
}
