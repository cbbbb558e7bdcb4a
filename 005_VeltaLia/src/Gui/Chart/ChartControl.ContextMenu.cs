/*
 * Handles every click from the chart's context menus, toolbar buttons and view/tools menus through
 * one handler, which picks the action from the clicked item's text or, for some items, from which
 * item sent the event. Chart style names are checked first, then a long chain of branches covers
 * spacing and width zoom, the data box, snap and cursor modes, drawing tools, panel layout,
 * removal, reload, strategies, templates, image export and zoom history. The branches share the
 * control's selection, edit-mode, cursor and zoom fields, so a change made here is what later
 * mouse handling and painting read. Most branches end with the final Arrange call, while branches
 * that return early either arrange on their own or change nothing that needs a relayout.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Strategy;
using VeltaLia.Gui.Chart;
using VeltaLia.Gui.Design;
using System.Xml;

namespace VeltaLia.Gui.Chart
{
	public partial class ChartControl : System.Windows.Forms.UserControl, System.ICloneable, VeltaLia.Gui.Chart.IChartData, VeltaLia.Data.IHotKeyProcessor
	{

		#region Events
		/// <summary>
		/// Entry point for menu and toolbar items; the sender must be a ToolStripItem or a legacy
		/// MenuItem, since its Text is read to build the dispatch tag.
		/// </summary>
		internal void OnMenuItem( object sender, EventArgs e )
		{
			// The chart trader's cursor and selection are cleared before any action, so a menu
			// choice never leaves a half-finished trader interaction behind.
			chartTrader.ResetCursor();
			chartTrader.ResetSelected();

			// Ampersands are stripped so that mnemonic markers in the item text do not stop the
			// text matching the plain strings compared below.
			string tag = (sender is ToolStripItem ? (sender as ToolStripItem).Text : (sender as MenuItem).Text).Replace("&", string.Empty);

			// chart style setting
			foreach (ChartStyleType type in ChartStyle.Supported)
			{
				// A tag matching any supported style's display name is handled here and returns at
				// once, so style names are matched before every other branch.
				if (tag == ChartStyle.GetInstance(type).DisplayName)
				{
					// The style goes to the selected series when a series container with bars is
					// selected, otherwise to the primary series.
					VeltaLia.Data.Bars bars = selectedObject is ChartSeriesContainer && (selectedObject as ChartSeriesContainer).barsArray != null ? (selectedObject as ChartSeriesContainer).barsArray : GetPrimarySeries();
					if (bars != null)
					{
						bars.BarsData.ChartStyleType = type;
						Arrange();
					}
					return;
				}
			}

			// off chart menu context handling
			if (tag == "Remove Drawing Objects...")
			{
				// On OK the selection is cleared, because the selected object may have been one of
				// the removed drawings.
				RemoveDrawingObjects f = new RemoveDrawingObjects(this, ChartObjects);
				DialogResult dr = f.ShowDialog();
				if (dr == DialogResult.OK)
					selectedObject = null;
			}

			else if (tag == "Bar Spacing +")
			{
				// Scales bar spacing up by one unit; the ratio is larger than 1 for a positive
				// spacing and is later used to shrink the visible time span.
				double ratio = (chartData.barSpace + 1) / chartData.barSpace;

				// Growing is allowed only while there is room: with equidistant bars the first
				// painted bar must lie before the last bar (or there are no bars), and with
				// time-based bars the first painted time must lie before the session's last bar
				// time. A ratio of 1 or less skips both checks.
				if (ratio <= 1 || ((!EquidistantBars || BarsArray.Length == 0 || FirstBarPainted < BarsArray[0].Count - 1) && (EquidistantBars || FirstBarTimePainted < commonSession.BarsMaxTime)))
				{
					// The painted time span is saved before zooming so it can be rescaled by the
					// final ratio.
					saveNetTimePainted = NetTimePainted;

					// Collects each series' current bar width in BarsArray order so
					// ZoomInOutSmooth gets one width per series.
					ArrayList widthArray = new ArrayList();
					for (int idx = 0; idx < BarsArray.Length; idx++)
					{
						widthArray.Add(BarsArray[idx].barsData.ChartStyle.BarWidth);

						// symbology: fix for kagi chart when resizing
						if (BarsArray[idx].barsData.Period.Id == PeriodType.Kagi)
						{
							// Kagi lines are thickened along with the spacing: the first pen grows
							// by 2 and the second by 1.
							BarsArray[idx].barsData.ChartStyle.Pen.Width  = BarsArray[idx].barsData.ChartStyle.Pen.Width  + 2;
							BarsArray[idx].barsData.ChartStyle.Pen2.Width = BarsArray[idx].barsData.ChartStyle.Pen2.Width + 1;
						}
					}

					// ratio is passed by reference, so the value that rescales the time span below
					// is whatever ZoomInOutSmooth leaves in it; nothing is rescaled when it
					// returns false.
					if (ZoomInOutSmooth(chartData.barSpace, widthArray, ref ratio))
					{
						// The visible time span shrinks by the ratio; with 3600 saved seconds and
						// a ratio of 1.25 it becomes 2880 seconds, truncated to whole seconds.
						NetTimePainted = new TimeSpan(0, 0, (int) (saveNetTimePainted.TotalSeconds / ratio));
						doRefreshDrawingOrder = true;
						Arrange();
					}
				}
			}

			else if (tag == "Bar Spacing -")
			{
				// Unlike Bar Spacing +, shrinking has no guard on the painted range; it relies on
				// ZoomInOutSmooth's result alone.
				saveNetTimePainted = NetTimePainted;

				// A ratio below 1, so dividing by it below widens the visible time span.
				double ratio = (chartData.barSpace - 1) / chartData.barSpace;

				ArrayList widthArray = new ArrayList();
				for (int idx = 0; idx < BarsArray.Length; idx++)
				{
					widthArray.Add(BarsArray[idx].barsData.ChartStyle.BarWidth);

					// symbology: fix for kagi chart when resizing
					if (BarsArray[idx].barsData.Period.Id == PeriodType.Kagi)
					{
						// Kagi pens thin in step with the spacing but never go below 2 and 1
						// pixels.
						BarsArray[idx].barsData.ChartStyle.Pen.Width  = Math.Max(2, BarsArray[idx].barsData.ChartStyle.Pen.Width - 2);
						BarsArray[idx].barsData.ChartStyle.Pen2.Width = Math.Max(1, BarsArray[idx].barsData.ChartStyle.Pen2.Width - 1);
					}
				}

				if (ZoomInOutSmooth(chartData.barSpace, widthArray, ref ratio))
				{
					// With 3600 saved seconds and a ratio of 0.8 the span grows to 4500 seconds.
					NetTimePainted = new TimeSpan(0, 0, (int) (saveNetTimePainted.TotalSeconds / ratio));
					doRefreshDrawingOrder = true;
					Arrange();
				}
			}

			else if (tag == "Bar Width +")
			{
				// Width changes go to the selected series when a series container with bars is
				// selected, otherwise to the primary series.
				VeltaLia.Data.Bars bars = null;
				if (selectedObject != null && selectedObject is ChartSeriesContainer && (selectedObject as ChartSeriesContainer).barsArray != null)
					bars = (selectedObject as ChartSeriesContainer).barsArray;
				else
					bars = GetPrimarySeries();

				if (bars != null)
				{
					// Changes the user-facing width by one unit; Arrange below still runs even
					// when no series was found.
					bars.barsData.ChartStyle.BarWidthUI = bars.barsData.ChartStyle.BarWidthUI  + 1;

					// symbology: fix for kagi chart when resizing
					if (bars.Period.Id == PeriodType.Kagi)
					{
						bars.barsData.ChartStyle.Pen.Width  = bars.barsData.ChartStyle.Pen.Width + 2;
						bars.barsData.ChartStyle.Pen2.Width = bars.barsData.ChartStyle.Pen2.Width + 1;
					}
				}

				Arrange();
			}

			else if (tag == "Bar Width -")
			{
				VeltaLia.Data.Bars bars = null;
				if (selectedObject != null && selectedObject is ChartSeriesContainer && (selectedObject as ChartSeriesContainer).barsArray != null)
					bars = (selectedObject as ChartSeriesContainer).barsArray;
				else
					bars = GetPrimarySeries();

				if (bars != null)
				{
					bars.barsData.ChartStyle.BarWidthUI = bars.barsData.ChartStyle.BarWidthUI - 1;

					// symbology: fix for kagi chart when resizing
					if (bars.Period.Id == PeriodType.Kagi)
					{
						// Same floors of 2 and 1 as the spacing shrink, so Kagi lines stay
						// visible.
						bars.barsData.ChartStyle.Pen.Width  = Math.Max(2, bars.barsData.ChartStyle.Pen.Width - 2);
						bars.barsData.ChartStyle.Pen2.Width = Math.Max(1, bars.barsData.ChartStyle.Pen2.Width - 1);
					}
				}

				Arrange();
			}

			else if (tag == "Show Data Box")
			{
				// Acts as a toggle on the shared data box: hides it when shown, otherwise shows it
				// and, with auto-size on, fits its height.
				if (VeltaLia.Gui.Globals.ChartDataBox.Visible)
					VeltaLia.Gui.Globals.ChartDataBox.Visible = false;
				else
				{
					ShowDataBox();

					if (VeltaLia.Gui.Globals.ChartDataBox.autoSize)
						VeltaLia.Gui.Globals.ChartDataBox.HeightAutoSize();
				}
				Arrange();
				VeltaLia.Gui.Globals.ChartDataBox.BringToFront();
				// Focus returns to the chart so keyboard handling keeps working after the data box
				// is shown.
				this.Focus();
			}

			// on chart menu context handling
			else if (sender == (object) objectPropertiesMenuItem)
			{
				// Two independent checks: a container with an indicator opens the indicator
				// dialog, and then the container's bars dialog opens when it has bars, otherwise
				// the generic object dialog opens.
				if (selectedObject != null && selectedObject is ChartSeriesContainer && (selectedObject as ChartSeriesContainer).indicator != null)
					ShowIndicatorProperties((selectedObject as ChartSeriesContainer).indicator);

				if (selectedObject != null && selectedObject is ChartSeriesContainer && (selectedObject as ChartSeriesContainer).barsArray != null)
					ShowBarsProperties((selectedObject as ChartSeriesContainer).barsArray);
				else
					ShowObjectProperties();

				Arrange();
			}
			else if (sender == (object) removeObjectMenuItem)
			{
				if (selectedObject != null)
				{
					bool contains = false;
					// Membership is tested under the ChartObjects lock, and removal goes ahead
					// only for an object still held by the chart.
					lock (ChartObjects)						contains = ChartObjects.Contains(selectedObject);
					if (contains)
					{
						if (selectedObject is ChartSeriesContainer && (selectedObject as ChartSeriesContainer).barsArray != null)
						{
							// Bars are not removed while a bars load is pending; the user gets the
							// loading message instead.
							if (pendingBarsToLoad > 0)
								ShowLoadingDataMessage();
							else
							{
								// remove bars but remove dependend objects also (indicators that use bars)
								RemoveBarsAndDependendObjects((selectedObject as ChartSeriesContainer).barsArray, true);
							}
						}
						else if (selectedObject is ChartSeriesContainer && (selectedObject as ChartSeriesContainer).indicator != null)
							RemoveAndHandleDependendObjects((selectedObject as ChartSeriesContainer).indicator);
						else
							RemoveIndicatorStrategyOrObject();
					}
				}
				// After any removal attempt the edit mode is reset where it may be switched, then
				// the chart is laid out.
				ResetEditModeSwitchable();
				Arrange();
			}
			else if (tag == "Always On Top")
			{
				// Flips the menu check, stores it in the chart settings and applies it to the
				// hosting window only when the parent is a Form.
				chartData.AlwaysOnTop = alwaysOnTop.Checked = !alwaysOnTop.Checked;
				if (Parent is Form)
					((Form)Parent).TopMost = chartData.AlwaysOnTop;
			}
			else if (tag == "Disabled")
			{
				// The four snap items map onto two flags: Disabled clears both, Bar and Price set
				// one each, Bar And Price sets both.
				SnapModeBar	 = false;
				SnapModePrice = false;
			}
			else if (tag == "Bar")
			{
				SnapModeBar	 = true;
				SnapModePrice = false;
			}
			else if (tag == "Price")
			{
				SnapModeBar	 = false;
				SnapModePrice = true;
			}
			else if (tag == "Bar And Price")
			{
				SnapModeBar	 = true;
				SnapModePrice = true;
			}
			else if (tag == "Stay In Draw Mode")
			{
				// The new state is the inverse of the context item's check, then copied to the
				// settings and to both menu items so they stay in step.
				bool stayInMode = !stayInDrawMode.Checked;

				chartData.StayInDrawMode = stayInMode;
				mnuStayInDrawMode.Checked = stayInMode;
				stayInDrawMode.Checked = stayInMode;

				// Leaving sticky draw mode drops any active drawing tool at once.
				if (!stayInMode)
					ResetEditModeAlways();
			}

			// edit mode menu context handling
			else if (tag == "Cross Hair")
			{
				// Cursor choices also leave canvas zoom mode, so a pending zoom rectangle does not
				// continue under the new cursor.
				ChartCursor = ChartCursor.CrossHair;
				zoomModeCanvas = false;
			}
			else if (tag == "Global Cross Hair")
			{
				ChartCursor = ChartCursor.GlobalCrossHair;
				zoomModeCanvas = false;
			}
			else if (tag == "Pointer")
			{
				ChartCursor = ChartCursor.Pointer;
				zoomModeCanvas = false;
			}
			else if (tag == "Triangle")
			{
				// Each drawing-tool branch sets the draw type, loads the line cursor from the
				// assembly's embedded resources, clears the selection so the next click starts a
				// new drawing, and leaves zoom mode.
				editMode = DrawType.Triangle;
				pnlChart.Cursor = currentCursor = new Cursor(Assembly.GetExecutingAssembly().GetManifestResourceStream("VeltaLia.Gui.Icons.LineCursor.cur"));
				selectedObject = null;
				zoomModeCanvas = false;
			}
			else if (tag == "Arc")
			{
				editMode = DrawType.Arc;
				pnlChart.Cursor = currentCursor = new Cursor(Assembly.GetExecutingAssembly().GetManifestResourceStream("VeltaLia.Gui.Icons.LineCursor.cur"));
				selectedObject = null;
				zoomModeCanvas = false;
			}
			else if (tag == "Andrew's Pitchfork")
			{
				editMode = DrawType.AndrewsPitchfork;
				pnlChart.Cursor = currentCursor = new Cursor(Assembly.GetExecutingAssembly().GetManifestResourceStream("VeltaLia.Gui.Icons.LineCursor.cur"));
				selectedObject = null;
				zoomModeCanvas = false;
			}
			else if (tag == "Arrow Down")
			{
				editMode = DrawType.ArrowDown;
				pnlChart.Cursor = currentCursor = new Cursor(Assembly.GetExecutingAssembly().GetManifestResourceStream("VeltaLia.Gui.Icons.LineCursor.cur"));
				selectedObject = null;
				zoomModeCanvas = false;
			}
			else if (tag == "Arrow Line")
			{
				editMode = DrawType.ArrowLine;
				pnlChart.Cursor = currentCursor = new Cursor(Assembly.GetExecutingAssembly().GetManifestResourceStream("VeltaLia.Gui.Icons.LineCursor.cur"));
				selectedObject = null;
				zoomModeCanvas = false;
			}
			else if (tag == "Arrow Up")
			{
				editMode = DrawType.ArrowUp;
				pnlChart.Cursor = currentCursor = new Cursor(Assembly.GetExecutingAssembly().GetManifestResourceStream("VeltaLia.Gui.Icons.LineCursor.cur"));
				selectedObject = null;
				zoomModeCanvas = false;
			}
			else if (tag == "Diamond")
			{
				editMode = DrawType.Diamond;
				pnlChart.Cursor = currentCursor = new Cursor(Assembly.GetExecutingAssembly().GetManifestResourceStream("VeltaLia.Gui.Icons.LineCursor.cur"));
				selectedObject = null;
				zoomModeCanvas = false;
			}
			else if (tag == "Dot")
			{
				editMode = DrawType.Dot;
				pnlChart.Cursor = currentCursor = new Cursor(Assembly.GetExecutingAssembly().GetManifestResourceStream("VeltaLia.Gui.Icons.LineCursor.cur"));
				selectedObject = null;
				zoomModeCanvas = false;
			}
			else if (tag == "Ellipse")
			{
				editMode = DrawType.Ellipse;
				pnlChart.Cursor = currentCursor = new Cursor(Assembly.GetExecutingAssembly().GetManifestResourceStream("VeltaLia.Gui.Icons.LineCursor.cur"));
				selectedObject = null;
				zoomModeCanvas = false;
			}
			else if (tag == "Extended Line")
			{
				editMode = DrawType.ExtendedLine;
				pnlChart.Cursor = currentCursor = new Cursor(Assembly.GetExecutingAssembly().GetManifestResourceStream("VeltaLia.Gui.Icons.LineCursor.cur"));
				selectedObject = null;
				zoomModeCanvas = false;
			}
			else if (tag == "Fibonacci Circle")
			{
				editMode = DrawType.FibonacciCircle;
				pnlChart.Cursor = currentCursor = new Cursor(Assembly.GetExecutingAssembly().GetManifestResourceStream("VeltaLia.Gui.Icons.LineCursor.cur"));
				selectedObject = null;
				zoomModeCanvas = false;
			}
			else if (tag == "Fibonacci Extensions")
			{
				editMode = DrawType.FibonacciExtensions;
				pnlChart.Cursor = currentCursor = new Cursor(Assembly.GetExecutingAssembly().GetManifestResourceStream("VeltaLia.Gui.Icons.LineCursor.cur"));
				selectedObject = null;
				zoomModeCanvas = false;
			}
			else if (tag == "Fibonacci Retracements")
			{
				editMode = DrawType.FibonacciRetracements;
				pnlChart.Cursor = currentCursor = new Cursor(Assembly.GetExecutingAssembly().GetManifestResourceStream("VeltaLia.Gui.Icons.LineCursor.cur"));
				selectedObject = null;
				zoomModeCanvas = false;
			}
			else if (tag == "Fibonacci Time Extensions")
			{
				editMode = DrawType.FibonacciTimeExtensions;
				pnlChart.Cursor = currentCursor = new Cursor(Assembly.GetExecutingAssembly().GetManifestResourceStream("VeltaLia.Gui.Icons.LineCursor.cur"));
				selectedObject = null;
				zoomModeCanvas = false;
			}
			else if (tag == "Gann Fan")
			{
				editMode = DrawType.GannFan;
				pnlChart.Cursor = currentCursor = new Cursor(Assembly.GetExecutingAssembly().GetManifestResourceStream("VeltaLia.Gui.Icons.LineCursor.cur"));
				selectedObject = null;
				zoomModeCanvas = false;
			}
			else if (tag == "Horizontal Line")
			{
				editMode = DrawType.HorizontalLine;
				pnlChart.Cursor = currentCursor = new Cursor(Assembly.GetExecutingAssembly().GetManifestResourceStream("VeltaLia.Gui.Icons.LineCursor.cur"));
				selectedObject = null;
				zoomModeCanvas = false;
			}
			else if (tag == "Indicators...")
			{
				// Passing null opens the indicator dialog without a preselected indicator.
				ShowIndicatorProperties(null);
			}
			else if (tag == "Line")
			{
				editMode = DrawType.Line;
				pnlChart.Cursor = currentCursor = new Cursor(Assembly.GetExecutingAssembly().GetManifestResourceStream("VeltaLia.Gui.Icons.LineCursor.cur"));
				selectedObject = null;
				zoomModeCanvas = false;
			}
			else if (sender == (object) emailImageContextItem)
			{
				// The mail dialog is prefilled with a title, message and subject built from the
				// product name; a cancel returns without the final Arrange.
				MailTo mailTo = new MailTo();
				mailTo.Text = "Email Chart Image";
				mailTo.txtMessage.Text = "Please see the attached chart.";
				mailTo.txtSubject.Text = VeltaLia.Cbi.Globals.ProductName +" chart";
				DialogResult diagResult = mailTo.ShowDialog();
				if (DialogResult.OK == diagResult)
				{
					// The one-time usage log is guarded by a lock on the ChartControl type and a
					// flag, so it is written only once while loggedMail stays true.
					lock (typeof(ChartControl))
					{
						if (!loggedMail)
						{
							License.Log("MailingChart");
							loggedMail = true;
						}
					}

					string footer = "This chart was created by "+ VeltaLia.Cbi.Globals.ProductName +". "+ VeltaLia.Cbi.Globals.ProductName +" is a FREE application for advanced charting, market analytics, automated strategy development and trade "+
						"simulation. Download it now at "+ VeltaLia.Cbi.Globals.WebSite;
	
					// The image goes to the user data directory's tmp folder under a file name
					// built from the chart caption.
					string file = VeltaLia.Cbi.Core.UserDataDir +"\\tmp\\"+ VeltaLia.Gui.Globals.ToFileName(GetChartCaption(false)) +".jpg";
					try
					{
						// Any earlier file is deleted first, so opening with Append starts from an
						// empty file.
						if (File.Exists(file))
							File.Delete(file);

						using (FileStream stream = new FileStream(file, FileMode.Append))
						{
							// The chart is rendered to a bitmap, written as JPEG and disposed
							// before the stream closes.
							Bitmap bitmap = GetBitmap();
							bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Jpeg);
							bitmap.Dispose();
						}

						bool   isHtml  = true;
						string from    = mailTo.txtFrom.Text;
						string to      = mailTo.txtTo.Text;
						string cc      = string.Empty;
						string subject = mailTo.txtSubject.Text;
						// The typed message is followed by a blank line and the fixed footer; the
						// image file is the only attachment.
						string body    = mailTo.txtMessage.Text + "\r\n\r\n"+ footer;
						VeltaLia.Cbi.Globals.SendMailNow(isHtml, from, to, cc, subject, body, new string[] { file });
					}
					catch (Exception ex)
					{
						string message = string.Empty;
						// Walks the InnerException chain so every nested message appears, one per
						// line, in the error box.
						while (ex != null) { message += ex.Message + "\r\n"; ex = ex.InnerException; }

						MessageBox.Show("Failed to send mail\r\n\r\n"+ message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
					}

					// The temporary image is deleted whether sending succeeded or failed.
					if (File.Exists(file))
						File.Delete(file);
				}
				else
					return;

			}

			// panel context menu items
			else if (tag == "Move Up")
			{
				// Move Up is done by moving the panel above the clicked one down by one place.
				MoveDownPanel(contextMenuOnPanelIdx - 1);
			}
			else if (tag == "Move Down")
			{
				// contextMenuOnPanelIdx holds the panel the context menu was opened on.
				MoveDownPanel(contextMenuOnPanelIdx);
			}
			else if (tag == "Maximize")
			{
				// Maximize and Restore only flip the panel's flag; DoSizeChanged recomputes the
				// layout from it.
				Panels[contextMenuOnPanelIdx].PanelData.Maximized = true;
				DoSizeChanged();
			}
			else if (tag == "Restore")
			{
				Panels[contextMenuOnPanelIdx].PanelData.Maximized = false;
				DoSizeChanged();
			}
			else if (tag == "Ruler")
			{
				editMode = DrawType.Ruler;
				// The ruler keeps a selected series as its reference in selectedSeries while
				// clearing the drawing selection; with any other selection both are cleared.
				pnlChart.Cursor = currentCursor = new Cursor(Assembly.GetExecutingAssembly().GetManifestResourceStream("VeltaLia.Gui.Icons.LineCursor.cur"));

				if (selectedObject is ChartSeriesContainer)
				{
					selectedSeries = selectedObject;
					selectedObject = null;
				}
				else
				{
					selectedSeries = null;
					selectedObject = null;
				}
				zoomModeCanvas = false;
			}
			else if (tag == "Arrange All")
			{
				// Panel heights are reset, and the Arrange All item is disabled until the layout
				// changes again.
				ReadjustPanelHeightRatios(false, null);
				panelArrangeAll.Enabled = false;
				DoSizeChanged();
			}
			else if (tag == "Remove")
			{

				// A panel that owns bars cannot be removed while bars are still loading.
				if (pendingBarsToLoad > 0 && contextMenuOnPanelIdx < Panels.Length && Panels[contextMenuOnPanelIdx].barsArray.Length > 0)
				{
					ShowLoadingDataMessage();
					return;
				}
				// The control is disabled during removal so no input reaches it while the panel is
				// torn down.
				Enabled = false;
				RemovePanel(contextMenuOnPanelIdx);
				Enabled = true;

				DoSizeChanged();
			}

			// global menu context handling
			else if (sender == (object)propertiesContextItem || sender == (object)btnProperties)
			{
				ShowChartProperties();
			}
			else if (tag == "Lock")
			{
				// Lock state is set to the inverse of the item's current check.
				selectedObject.Locked = !(sender as ToolStripMenuItem).Checked;
			}
			else if (sender == (object)printContextItem)
			{
				Print(sender, e);
			}
			else if (tag == "Ray")
			{
				editMode = DrawType.Ray;
				pnlChart.Cursor = currentCursor = new Cursor(Assembly.GetExecutingAssembly().GetManifestResourceStream("VeltaLia.Gui.Icons.LineCursor.cur"));
				selectedObject = null;
				zoomModeCanvas = false;
			}
			else if (tag == "Rectangle")
			{
				editMode = DrawType.Rectangle;
				pnlChart.Cursor = currentCursor = new Cursor(Assembly.GetExecutingAssembly().GetManifestResourceStream("VeltaLia.Gui.Icons.LineCursor.cur"));
				selectedObject = null;
				zoomModeCanvas = false;
			}
			else if (tag == "Regression Channel")
			{
				editMode = DrawType.RegressionChannel;
				pnlChart.Cursor = currentCursor = new Cursor(Assembly.GetExecutingAssembly().GetManifestResourceStream("VeltaLia.Gui.Icons.LineCursor.cur"));
				selectedObject = null;
				zoomModeCanvas = false;
			}
			else if (sender == (object)reloadHistoricalData)
			{
				// Reload is refused while an earlier bars load is still pending.
				if (pendingBarsToLoad > 0)
				{
					ShowLoadingDataMessage();
					return;
				}

				DialogResult dr = DialogResult.None;
				// Scans running script strategies that belong to a chart, trade the same
				// instrument as a charted series, and use a period type that matches the one the
				// series is built from (day, minute or tick).
				foreach (VeltaLia.Data.Bars bars in BarsArray)
				{
					foreach (Connection c in VeltaLia.Cbi.Globals.Connections)
					{
						foreach (Account a in c.Accounts)
						{
							foreach (StrategyBase s in a.Strategies)
							{
								if (s.IsNinjaScript && s.chartControl != null && s.Running && s.Instrument.FullName == bars.Instrument.FullName)
								{
									if (bars.BarsType.BuiltFrom == PeriodType.Day && s.BarsPeriod.Id == PeriodType.Day || bars.BarsType.BuiltFrom == PeriodType.Minute && s.BarsPeriod.Id == PeriodType.Minute || bars.BarsType.BuiltFrom == PeriodType.Tick && s.BarsPeriod.Id == PeriodType.Tick)
									{
										// The warning appears at most once: after a Yes, dr is no
										// longer None and later matches skip the prompt; No
										// cancels the whole reload.
										if (dr == DialogResult.None)
										{
											dr = MessageBox.Show("You have an active strategy(s) running on the Instrument selected for historical data reload. Reloading data will terminate and restart these active strategy(s). Do you wish to continue?", "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
											if (dr == DialogResult.No)
												return;
										}
									}
								}
							}
						}
					}
				}
				ArrayList brRequested = new ArrayList();
				foreach ( VeltaLia.Data.Bars bars in BarsArray )
				{
					// Turns on the loading message so the chart shows that data is being fetched.
					displayLoadingMessage = true;

					// The request range is widened to cover bars already loaded: a first bar
					// earlier than From moves the start to that bar's date, and a last bar later
					// than To moves the end to that bar's date.
					DateTime dtFrom = bars.Count > 0 && bars.GetTime(0) < bars.From ? bars.GetTime(0).Date : bars.From;
					DateTime dtTo 	= bars.Count > 0 && bars.GetTime(bars.Count - 1) > bars.To ? bars.GetTime(bars.Count - 1).Date : bars.To;

					Data.HistoricalDataManager.BarsRequested bRequested = new Data.HistoricalDataManager.BarsRequested(
						bars.Instrument, bars.Period, dtFrom, dtTo);
					bRequested.Session = bars.Session;
					brRequested.Add(bRequested);
				}
				// All series are sent to the provider in one reload request rather than one per
				// series.
				Data.HistoricalDataManager.RequestBarsFromProvider rBarsProvider = new VeltaLia.Data.HistoricalDataManager.RequestBarsFromProvider(null);
				rBarsProvider.DoReloadFromProvider(brRequested);
			}
			else if (sender == (object)reloadNinjaScript)
			{
                // RELOAD SCRIPTS FUNCTION
				if (updatingIndicators < 1 || inReloadNinjaScript)
					return;
				inReloadNinjaScript = true;

				try
				{
					int connectionCount = 0;
					// Counts connections that are connected or have lost their connection, under
					// the collection's lock.
					lock (VeltaLia.Cbi.Globals.Connections)
					{
						foreach (Connection c in VeltaLia.Cbi.Globals.Connections)
							if (c.Status == ConnectionStatus.Connected || c.Status == ConnectionStatus.ConnectionLost)
								connectionCount++;
					}

					int strategyCount = 0;
					foreach (StrategyBase s in Strategies)
						if (s.Enabled)
							strategyCount++;

					// The restart warning appears only when enabled strategies and live
					// connections both exist; its default button is No, and any answer but Yes
					// cancels.
					if (strategyCount > 0 && connectionCount > 0 && MessageBox.Show("Reloading NinjaScript will stop and restart your running strategies.\r\nDo you want to proceed?", "Reload NinjaScript", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
						return;

					ApplyIndicatorsStrategies();
				}
				finally
				{
					// The flag is cleared in finally, so a cancel or an exception does not block
					// later reloads.
					inReloadNinjaScript = false;
				}
			}
			else if (tag == "Square")
			{
				editMode = DrawType.Square;
				pnlChart.Cursor = currentCursor = new Cursor(Assembly.GetExecutingAssembly().GetManifestResourceStream("VeltaLia.Gui.Icons.LineCursor.cur"));
				selectedObject = null;
				zoomModeCanvas = false;
			}

			// tools menu
			else if (tag == "Strategies...")
			{
				// Strategies cannot be edited while the item is disabled, while bars are loading,
				// or on a chart with no bars.
				if (!strategiesMenuItem.Enabled)
					return;
				if (pendingBarsToLoad > 0)
				{
					MessageBox.Show("You cannot add/change/remove a strategy until your prior request has completed loading historical data.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					return;
				}

				if (BarsArray.Length == 0)
					return;

				// The list editor reads the chart through this static field during the dialog; it
				// is cleared once the dialog is disposed.
				ListEditorControl.currentChartControl = this;
				ChartStrategies chartStrategies					= new ChartStrategies();
				// Sets the editor up for live chart use: an account can be picked, one instrument
				// is used, and backtest, optimize and walk-forward options are off.
				chartStrategies.strategyListEditor.propertyBacktest			= false;
				chartStrategies.strategyListEditor.propertyOnChart			= true;
				chartStrategies.strategyListEditor.propertyOptimize			= false;
				chartStrategies.strategyListEditor.propertySelectAccount	= true;
				chartStrategies.strategyListEditor.propertySelectedInstruments	= 1;
				chartStrategies.strategyListEditor.propertyUp2CurrentDate	= false;
				chartStrategies.strategyListEditor.propertyWalkForward		= false;
				chartStrategies.ChartControl								= this;
				chartStrategies.TopMost										= AlwaysOnTop;
				chartStrategies.ShowDialog();
				chartStrategies.Dispose();
				ListEditorControl.currentChartControl = null;

				// Strategy performance is available only once the chart has at least one strategy.
				strategyPerformanceMenuItem.Enabled = Strategies.Length > 0;
				SetFocus();
				Arrange();
			}
			else if (tag == "Trend Channel")
			{
				editMode = DrawType.TrendChannel;
				pnlChart.Cursor = currentCursor = new Cursor(Assembly.GetExecutingAssembly().GetManifestResourceStream("VeltaLia.Gui.Icons.LineCursor.cur"));
				selectedObject = null;
				zoomModeCanvas = false;
			}
			else if (tag == "Triangle Down")
			{
				editMode = DrawType.TriangleDown;
				pnlChart.Cursor = currentCursor = new Cursor(Assembly.GetExecutingAssembly().GetManifestResourceStream("VeltaLia.Gui.Icons.LineCursor.cur"));
				selectedObject = null;
				zoomModeCanvas = false;
			}
			else if (tag == "Triangle Up")
			{
				editMode = DrawType.TriangleUp;
				pnlChart.Cursor = currentCursor = new Cursor(Assembly.GetExecutingAssembly().GetManifestResourceStream("VeltaLia.Gui.Icons.LineCursor.cur"));
				selectedObject = null;
				zoomModeCanvas = false;
			}
			else if (tag == "Load...")
			{
				// true opens the template form for loading, and the drop-down list style allows
				// picking only existing names; the branch returns without the final Arrange.
				ChartTemplateForm form = new ChartTemplateForm(true);
				form.ChartControl	= this;
				form.cboName.DropDownStyle = ComboBoxStyle.DropDownList;
				form.TopMost		= AlwaysOnTop;
				form.ShowDialog();
				return;
			}
			else if (sender == (object) saveAsChartTemplateContextItem)
			{
				// false opens the same form for saving a template under a typed name.
				ChartTemplateForm form = new ChartTemplateForm(false);
				form.ChartControl	= this;
				form.TopMost		= AlwaysOnTop;
				form.ShowDialog();
				return;
			}
			else if (sender == (object) saveAsImageContextItem)
			{
				// The bitmap is rendered before the dialog opens and disposed after it closes,
				// whether or not anything was saved.
				Bitmap bitmap					= this.GetBitmap();
				SaveFileDialog saveFileDialog	= new SaveFileDialog();
				saveFileDialog.FileName			= VeltaLia.Gui.Globals.ToFileName(GetChartCaption(false));
				saveFileDialog.Filter			= "JPEG (*.jpg)|*.jpg|Windows Bitmap (*.bmp)|*.bmp|CompuServe GIF (*.gif)|*.gif|Portable Network Graphics (*.png)|*.png";
				saveFileDialog.Title			= "Save Image";

				if ( saveFileDialog.ShowDialog() == DialogResult.OK && saveFileDialog.FileName != "" )
				{
					try
					{
						using (Stream stream = saveFileDialog.OpenFile())
						{
							// FilterIndex is 1-based and follows the order of the Filter string: 1
							// JPEG, 2 BMP, 3 GIF, 4 PNG.
							switch( saveFileDialog.FilterIndex )
							{
								case 1:
									bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Jpeg);
									break;
								case 2:
									bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Bmp);
									break;
								case 3:
									bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Gif);
									break;
								case 4:
									bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
									break;
							}
						}
					}
					catch (Exception ex) { MessageBox.Show("Error on saving chart image: "+ ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error); }
				}

				bitmap.Dispose();
			}
			else if (tag == "Save As Default")
			{
				// A default template is written only when the chart has bars.
				if (BarsArray.Length > 0)
				{
					XmlDocument doc = new XmlDocument();
					doc.AppendChild(doc.CreateElement(VeltaLia.Cbi.Globals.ProductName));
					doc[VeltaLia.Cbi.Globals.ProductName].AppendChild(doc.CreateElement("Version"));
					// The root element takes the product name and holds a Version element with the
					// version of the assembly that defines Connection, ahead of the chart settings
					// and bars data.
					doc[VeltaLia.Cbi.Globals.ProductName]["Version"].InnerText = typeof(Connection).Assembly.GetName().Version.ToString();
					SaveToXml(doc, doc[VeltaLia.Cbi.Globals.ProductName], new string[0], true);
					SaveBarsDataToXml(doc, doc[VeltaLia.Cbi.Globals.ProductName], true);
					// Overwrites Default.xml in the user data directory's chart templates folder.
					doc.Save(VeltaLia.Cbi.Core.UserDataDir + "templates\\Chart\\Default.xml");
				}
			}
			else if (tag == "Text")
			{
				editMode = DrawType.Text;
				// Text drawing uses the text cursor instead of the line cursor used by the other
				// tools.
				pnlChart.Cursor = currentCursor = new Cursor(Assembly.GetExecutingAssembly().GetManifestResourceStream("VeltaLia.Gui.Icons.TextCursor.cur"));
				selectedObject = null;
				zoomModeCanvas = false;
			}
			else if (tag == "Vertical Line")
			{
				editMode = DrawType.VerticalLine;
				pnlChart.Cursor = currentCursor = new Cursor(Assembly.GetExecutingAssembly().GetManifestResourceStream("VeltaLia.Gui.Icons.LineCursor.cur"));
				selectedObject = null;
				zoomModeCanvas = false;
			}

			// view menu
			else if (tag == "Zoom In")
			{
				// Zoom In only arms canvas zoom mode and keeps the cursor that was active before;
				// it returns at once when zoom mode is already on.
				if (zoomModeCanvas)
					return;

				zoomModeCanvas = true;
				cursorBeforeZoom = currentCursor;
				pnlChart.Cursor = currentCursor = new Cursor(Assembly.GetExecutingAssembly().GetManifestResourceStream("VeltaLia.Gui.Icons.zoom_in.ico"));
			}
			else if (tag == "Zoom Out")
			{
				// Zoom Out restores the most recent entry of the zoom history and does nothing
				// when the history is empty.
				if (zoomSaveList.Count == 0)
					return;
				if (zoomSaveList.Count > 0)
				{
					TimeSpan saveTimePainted = NetTimePainted;
					ZoomSaveSettings zoomsetting = (ZoomSaveSettings)zoomSaveList[zoomSaveList.Count-1];
					// factor is the current spacing over the saved one; with current spacing 8 and
					// saved spacing 4 it is 2, so a painted span of 1800 seconds becomes 3600
					// seconds.
					double factor = chartData.barSpace / zoomsetting.space;
					chartData.barSpace = zoomsetting.space;
					// Saved widths are restored by index, in the same order the zoom code recorded
					// them.
					for (int i = 0; i < BarsArray.Length; i++)
					BarsArray[i].barsData.ChartStyle.BarWidth= (double) zoomsetting.widthArray[i];

                    if (EquidistantBars)
                        LastBarPainted = Math.Min(zoomsetting.lastBar, BarsArray[0].Count -1 + BarsPainted);
                    else
                    {
						// The restored last time is clamped between the session's first and last
						// bar times.
						LastBarTimePainted = new DateTime(
						Math.Min(Math.Max(zoomsetting.lastTime.Ticks, commonSession.BarsMinTime.Ticks), commonSession.BarsMaxTime.Ticks));
						NetTimePainted	= new TimeSpan(0, 0, (int)(saveTimePainted.TotalSeconds * factor));

					}

					// The used entry is popped, and both zoom-out controls are disabled once the
					// history is empty.
					zoomSaveList.RemoveAt(zoomSaveList.Count-1);
					btnZoomOut.Enabled = zoomOutMenuItem.Enabled = zoomSaveList.Count>0;
					ResetEditModeAlways();
					zoomModeCanvas = false;
					doRefreshDrawingOrder = true;
					Arrange();
				}
			}
			// Runs after every branch that does not return early, so branches that already
			// arranged are laid out a second time.
			Arrange();
		}
		
		#endregion
	}
}
