/*
 * Draws and erases the mouse crosshair, and manages the chart-trader panel and the chart-wide
 * settings stored in chartData. CrossHairSet first copies the screen pixels under the vertical
 * line and its labels into bitmaps with BitBlt, then draws over them. CrossHairReset draws those
 * bitmaps back and clears them, so a new crosshair is drawn only after the old one is erased. On a
 * global crosshair, the chart under the mouse computes the values and raises a shared event. Other
 * charts reuse the stored values. DoPaint draws the axes, the panels, the maximized-panel buttons
 * and the panel splitters.
 */
#region Using declarations
using System;
using System.IO;
using System.Xml;
using System.Drawing;
using System.Collections;
using System.Drawing.Text;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.ComponentModel;
using System.Windows.Forms;
using VeltaLia.Data;
using VeltaLia.Cbi;
using VeltaLia.Gui.Design;
using VeltaLia.Indicator;
using License = VeltaLia.Cbi.License;
#endregion

namespace VeltaLia.Gui.Chart
{
	public partial class ChartControl : UserControl, ICloneable, IChartData, IHotKeyProcessor
	{
		[Description("Enables full chart trading capabilities within the chart.")]
		[Category("Window")]
		[VeltaLia.Gui.Design.DisplayName("Show chart trader")]
		[RefreshProperties(RefreshProperties.All)]
		public bool ChartTraderEnabled
		{
			get { return chartData.ChartTraderEnabled; }
			set
			{
				// The guards run in order. An unchanged value, enabling while strategies are
				// loaded, running under the checked host executable, or enabling when chart trader
				// is unsupported each return before any state or UI changes.
				if (chartData.ChartTraderEnabled == value)
					return;

				if (Strategies.Length > 0)
					if (value)
						return;

				if (Application.ExecutablePath.ToLower().IndexOf("devenv.exe") > -1)
					return;

				if (!ChartTraderSupported)
					if (value)
						return;

				if (btnChartTrader.Checked != value)
					btnChartTrader.Checked = value;

				chartData.ChartTraderEnabled = value;
				
				pnlChartTrader.Visible = value;

				// Strategies can be chosen only while chart trader is off, at least one account
				// exists and the license is not Direct. The performance item also needs a loaded
				// strategy.
				strategiesMenuItem.Enabled =
					btnStrategies.Enabled = 
					!value && Cbi.Globals.Accounts.Count > 0 && !License.IsDirect;

				strategyPerformanceMenuItem.Enabled = strategiesMenuItem.Enabled && Strategies.Length > 0;
				btnStrategies.ToolTipText = License.IsDirect ? strategyDisabledTextDirect : strategiesMenuItem.Enabled ? "Strategies" : strategyDisabledText;

				chartTrader.ResetDisplay();

				// When the trader is collapsed, its panel goes inside pnlChart. There it shows
				// only its toggle button, which ChartTraderVisible positions.
				if (ChartTraderEnabled)
				{
					if (ChartTraderVisible)
					{
						// move it forward so it shows up above the chart control
						Controls.Remove(pnlChartTrader);
						Controls.Remove(tsrTool);
						Controls.Add(pnlChartTrader);
						Controls.Add(tsrTool);
					}
					else
					{
						Controls.Remove(pnlChartTrader);
                        pnlChart.Controls.Add(pnlChartTrader);
					}
				
					Bars barsPrimarySeries = GetPrimarySeries();
					if (barsPrimarySeries != null)
						chartTrader.Instrument = barsPrimarySeries.Instrument;
				}

				DoSizeChanged();

				// Executions are cleared first and then reloaded once per distinct instrument,
				// which the ArrayList check keeps unique. They are loaded for the trader's account
				// when enabling and with a null account when disabling. This happens only when no
				// strategy is loaded.
				RemoveExecutionsByAccount(null);
				
				if (Strategies.Length == 0)
				{
					System.Collections.ArrayList instrumentsToLoad=new System.Collections.ArrayList();
					
					foreach (Bars bars in BarsArray)
					{
						if (!instrumentsToLoad.Contains(bars.Instrument))
								instrumentsToLoad.Add(bars.Instrument);
					}

					foreach (Instrument instrument in instrumentsToLoad)
						LoadExecutionsByAccount(value ? ctrChartTraderControl.Account : null, instrument);
				}


			}
		}

		public bool ChartTraderSupported
		{
			get { return chartData.ChartTraderSupported; }
			set 
			{ 
				chartData.ChartTraderSupported = value;

				// "No license" means a Direct license that is not the legacy Direct kind. In that
				// case the button is disabled with an upgrade message, whatever value is being
				// set.
				bool isNoLicense = License.IsDirect && !License.IsDirectLegacy;

				if (Strategies.Length == 0 && isNoLicense)
				{
					btnChartTrader.Enabled = false;
					btnChartTrader.Text = "Chart Trader is not available. Please upgrade at veltalia.example";
				}
				else if (Strategies.Length <= 0 && value)
				{
					btnChartTrader.Enabled = true;
					btnChartTrader.Text = chartTraderText;
				}
				else
				{
					btnChartTrader.Enabled = false;
					btnChartTrader.Text = chartTraderText;
				}


				// This runs after the button state is set. It turns chart trader off whenever it
				// is unsupported or unlicensed.
				if (!ChartTraderSupported || isNoLicense)
					ChartTraderEnabled = false;
			}
		}

		[Browsable(false)]
		public bool ChartTraderVisible
		{
			get { return chartData.ChartTraderVisible; }
			set
			{
				if (chartData.ChartTraderVisible == value)
					return;

				chartData.ChartTraderVisible = value;

				// Expanded means the panel is docked to the right at 168 px with a 3D border, and
				// the quantity selector is hidden. The toggle button sits at the panel's top-right
				// corner.
				if (chartData.ChartTraderVisible)
				{
					chartTrader.quantitySelector.Visible = false;

					pnlChart.Controls.Remove(pnlChartTrader);
					Controls.Remove(tsrTool);
					Controls.Add(pnlChartTrader);
					Controls.Add(tsrTool);

					pnlChartTrader.BorderStyle = BorderStyle.Fixed3D;
					pnlChartTrader.Dock        = DockStyle.Right;
					pnlChartTrader.Width       = 168;

					ctrChartTraderControl.BackColor = Color.FromKnownColor(KnownColor.Control);
					
					ctrChartTraderControl.btnChartTraderVisible.Location  = new Point(pnlChartTrader.Width - ctrChartTraderControl.btnChartTraderVisible.Width, 0);
					ctrChartTraderControl.btnChartTraderVisible.Image     = new Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("VeltaLia.Gui.Icons.Up.ico"));

					ctrChartTraderControl.ResetDisplay();
					ctrChartTraderControl.CalculateProfitLoss();
				}
				else
				{
					// Collapsed means the panel shrinks to the toggle button's size at pnlChart's
					// top-right corner. For example, if pnlChart is 600 wide and the button is 20
					// wide, the panel sits at x 580.
					Controls.Remove(pnlChartTrader);
					pnlChart.Controls.Add(pnlChartTrader);

					pnlChartTrader.BorderStyle					= BorderStyle.None;
					pnlChartTrader.Dock							= DockStyle.None;
					pnlChartTrader.Size							= ctrChartTraderControl.btnChartTraderVisible.Size;
					pnlChartTrader.Location						= new Point(pnlChart.Width - pnlChartTrader.Width, 0);

					ctrChartTraderControl.BackColor				= this.BackColor;
					ctrChartTraderControl.btnChartTraderVisible.BackColor = Color.FromKnownColor(KnownColor.Control);
					ctrChartTraderControl.btnChartTraderVisible.Location  = new Point(0,0);
					ctrChartTraderControl.btnChartTraderVisible.Image     = new Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("VeltaLia.Gui.Icons.Down.ico"));
				}
			}
		}

		/// <summary>
		/// Returns true only when the template file exists and its Bars element has exactly
		/// barsOnChart child nodes. If the file is missing, it returns false silently. If the count
		/// is zero, it logs an alert. If the count differs, it shows a message box whose wording
		/// depends on fromChartBarsDlg.
		/// </summary>
		internal static bool CheckIsChartTemplateMatching(string chartTemplateName, int barsOnChart, bool fromChartBarsDlg)
		{
			if (!File.Exists(Core.UserDataDir + "templates\\Chart\\"+ chartTemplateName +".xml"))
				return false;

			XmlDocument chartTemplateFile = new XmlDocument();
			
			XmlTextReader reader = new XmlTextReader(Core.UserDataDir + "templates\\Chart\\"+ chartTemplateName +".xml");
			// With a null resolver, no external DTDs or entities are fetched while the template
			// loads.
			reader.XmlResolver = null;
			chartTemplateFile.Load(reader);
			reader.Close();
			
			int barsInTemplate = 0;
			
			if(chartTemplateFile[Cbi.Globals.ProductName]["Bars"] != null)
				foreach (XmlNode node1 in chartTemplateFile[Cbi.Globals.ProductName]["Bars"])
				{
					XmlElement barsElement = (XmlElement) node1;
					++barsInTemplate;
				}

			if (barsInTemplate == 0)
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs(String.Format("Unable to open chart template '{0}'. Chart templates made from versions prior to VeltaLia 7 are incompatible and need to be remade.", chartTemplateName), LogLevel.Alert));
				return false;
			}
			else
			{
				if (barsInTemplate != barsOnChart)
				{
					string messageText;
					int numBars;

					if (fromChartBarsDlg)
					{
						// numBars is the template count minus the chart count. For example, a
						// template with 2 series and a chart with 3 gives -1, so the user is told
						// to remove 1 series. A template with 3 and a chart with 1 gives 2, so the
						// user is told to add 2.
						numBars = barsInTemplate - barsOnChart;

						if (numBars < 0)
							messageText = "The chart template '" + chartTemplateName + "' requires only '" + barsInTemplate + "' Data Series. Please remove '" + Math.Abs(numBars) + "' Data Series from the lower left section of the Format Data Series window before applying this chart template.";
						else
							messageText = "The chart template '" + chartTemplateName + "' requires '" + barsInTemplate + "' Data Series. Please add '" + Math.Abs(numBars) + "' more Data Series to the lower left section of the Format Data Series window before applying this chart template.";
					}
					else
					{
						numBars = barsInTemplate - barsOnChart;

						if (numBars < 0)
							messageText = "The chart template '" + chartTemplateName + "' requires only '" + barsInTemplate + "' Data Series. Please remove '" + Math.Abs(numBars) + "' Data Series from you chart before loading this chart template.";
						else
							messageText = "The chart template '" + chartTemplateName + "' requires '" + barsInTemplate + "' Data Series. Please add '" + Math.Abs(numBars) + "' more Data Series to your chart before loading this chart template.";
					}

					MessageBox.Show(messageText, "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

					return false;
				}			
			}

			return true;
		}

		/// <summary>
		/// Keeps only chart objects that are series containers with a bars array. It drops drawing
		/// objects and renumbers the survivors' ZOrder from 0 in their existing order.
		/// </summary>
		internal void ClearChartObjects()
		{
			int 				zOrder   = 0;
			ArrayList			newList  = new ArrayList();

			lock (ChartObjects)
			{
				foreach (ChartObject chartObject in ChartObjects)
					if (chartObject is ChartSeriesContainer && chartObject as ChartSeriesContainer != null && ((chartObject as ChartSeriesContainer)).barsArray != null)
						newList.Add(chartObject);
			}
			
			lock (ChartObjects)
				ChartObjects.Clear();

			lock (ChartObjects)
				foreach (ChartObject o in newList)
				{
					o.ZOrder = zOrder++;
					ChartObjects.Add(o);
				}
		}

		/// <summary>
		/// The copy starts disabled. It receives the context-menu panel's axis flags only when
		/// contextMenuOnPanelIdx is a valid panel index, and otherwise all three are false.
		/// Indicators and strategies are applied after the data copy and the bars count are set.
		/// </summary>
		public object Clone()
		{
			ChartControl chart = new ChartControl();
			chart.Enabled = false;

			ChartData.Copy(this, chart);

			chart.contextMenuOnPanelIdx = contextMenuOnPanelIdx;
			chart.panelHasLeftYAxis     = contextMenuOnPanelIdx >= 0 && contextMenuOnPanelIdx < Panels.Length && Panels[contextMenuOnPanelIdx].HasLeftYAxis;
			chart.panelHasOverlayScale  = contextMenuOnPanelIdx >= 0 && contextMenuOnPanelIdx < Panels.Length && Panels[contextMenuOnPanelIdx].HasOverlayScale;
			chart.panelHasRightYAxis    = contextMenuOnPanelIdx >= 0 && contextMenuOnPanelIdx < Panels.Length && Panels[contextMenuOnPanelIdx].HasRightYAxis;

			chart.barsArrayLength       = BarsArray.Length;

			chart.ApplyIndicatorsStrategies();

			return chart;
		}

		public bool ConfirmDirectEntry
		{
			get { return chartData.ConfirmDirectEntry; }
			set { chartData.ConfirmDirectEntry = value; }
		}
		
		/// <summary>
		/// Pushes each indicator's grid-line and session-break settings onto the panel it is drawn
		/// in. It skips indicators whose panel index is past the end of Panels.
		/// </summary>
		internal void CopyDelayedPropertiesFromIndicators()
		{
			foreach (IndicatorBase i in Indicators)
			{
				if (GetPanelIdx(i) < Panels.Length)
					Panels[GetPanelIdx(i)].horizontalGridLines = i.HorizontalGridLines;
			
				if (GetPanelIdx(i) < Panels.Length)
					Panels[GetPanelIdx(i)].verticalGridLines = i.VerticalGridLines;
				
				if (GetPanelIdx(i) < Panels.Length)
					Panels[GetPanelIdx(i)].sessionBreakLines = i.SessionBreakLines;
			}
		}

		public Color CrossHairBuyColor
		{
			get { return chartData.CrossHairBuyColor; }
			set { chartData.CrossHairBuyColor = value; }
		}

		///<summary>
		///The Cross Hair label's background color.
		///</summary>
		[Description("Color for cross hair label background.")]
		[Category("Window")]
		[VeltaLia.Gui.Design.DisplayName("Color for cross hair label")]
		public Color CrossHairLabelColor
		{
			get { return chartData.CrossHairLabelColor; }
			set
			{
				chartData.CrossHairLabelColor = value;
				// Arrange is called so the new label color takes effect in the chart layout.
				Arrange();
			}
		}

		/// <summary>
		/// Undoes CrossHairSet. It draws back the saved strip under the vertical line, the x-axis
		/// label area and the Buy/Sell label area, then lets each panel restore its own horizontal
		/// line. Nulling crossImageX is what allows the next CrossHairSet to draw again.
		/// </summary>
		private void CrossHairReset(Graphics graphics)
		{
			if (crossImageX != null)
				graphics.DrawImage(crossImageX, crossHairX, CanvasTop);

			if (crossImageXLabel != null)
				graphics.DrawImage(crossImageXLabel, crossHairXLabelX, crossHairXLabelY);

			if (chartTraderActionLabel != null)
				graphics.DrawImage(chartTraderActionLabel, chartTraderActionX, chartTraderActionY);
			
			crossImageXLabel = null;
			crossImageX = null;
			chartTraderActionLabel = null;

			for (int i = 0; i < Panels.Length; ++i)
				Panels[i].CrossHairYReset(graphics);
		}
		
		public Color CrossHairSellColor
		{
			get { return chartData.CrossHairSellColor; }
			set { chartData.CrossHairSellColor = value; }
		}
		
		/// <summary>
		/// Does nothing while crossImageX holds a saved strip, so CrossHairReset must run before
		/// each redraw. isSendingChart is true for the chart under the mouse. That chart reads
		/// prices from mouseY and stores them, while receiving charts place the line from the
		/// stored crossHairValueRight.
		/// </summary>
		private void CrossHairSet(Graphics graphics, bool isSendingChart)
		{
			if (graphics == null || !Globals.ApplicationStarted)
				return;

			if (crossImageX == null) // cross hair not set
			{
				isGlobalCrossHairSendingChart = isSendingChart;

				if (BarsArray.Length > 0)
				{
					if (ChartCursor == ChartCursor.CrossHair || ChartCursor == ChartCursor.GlobalCrossHair)
					{
						if (CanvasLeft <= actualMouseX && actualMouseX <= CanvasRight)
						{
							ChartPanel panel = GetPanel(actualMouseY);
							IntPtr src = graphics.GetHdc();

							double crossHairValueRightTemp;
							double crossHairValueLeftTemp;

							if (isSendingChart)
							{
								// double.MinValue stands for "no value" when there is no panel
								// under the mouse or the panel lacks that axis. The stored values
								// change only when a panel was found.
								crossHairValueRightTemp 
									= (panel == null ? double.MinValue : (panel.HasRightYAxis ? panel.GetValueByY(mouseY, ScaleJustification.Right) : double.MinValue));
								
								crossHairValueLeftTemp  
									= (panel == null ? double.MinValue : (panel.HasLeftYAxis  ? panel.GetValueByY(mouseY, ScaleJustification.Left)  : double.MinValue));

								if (panel != null)
								{
									crossHairValueRight = crossHairValueRightTemp;
									crossHairValueLeft = crossHairValueLeftTemp;
								}
							}
							else
							{
								crossHairValueRightTemp = crossHairValueRight;
								crossHairValueLeftTemp = crossHairValueLeft;
							}

							int crosshairValueY = 
								isSendingChart ? mouseY : (panel == null ? 0 : panel.GetYByValue(crossHairValueRightTemp));
						
							crossHairX = mouseX;

							// Centers the label on the line and then clamps it inside the control.
							// For example, with xLabelWidth 80 and Width 500, mouseX 20 gives -20,
							// which becomes 0, and mouseX 490 gives 450, which becomes 420.
							crossHairXLabelX = crossHairX - xLabelWidth / 2;
						
							if (crossHairXLabelX < 0)
								crossHairXLabelX = 0;
							else if (crossHairXLabelX > Width - xLabelWidth)
								crossHairXLabelX = Width - xLabelWidth;
						
							crossHairXLabelY = PanelHeight - (int)(tickLength + 1.5 * textHeight) - MarginBottom - axisWidth + 2 + tickLength;
						
							chartTraderActionX = mouseX - chartTraderLabelSize.Width;
							chartTraderActionY = mouseY;
						
							// backup area below cross hair x axis and inside canvas (y axis was saved in ChartPanel).

							crossImageX = new Bitmap(1, Math.Max(1, CanvasBottom - CanvasTop));
							
							Graphics meory1Graph = Graphics.FromImage(crossImageX);
							IntPtr dst = meory1Graph.GetHdc();
							BitBlt(dst, 0, 0, crossImageX.Width, crossImageX.Height, src, crossHairX, CanvasTop, SRCCOPY);
							meory1Graph.ReleaseHdc(dst);
							meory1Graph.Dispose();
						
							// backup area under cross hair label

							crossImageXLabel = new Bitmap(Math.Max(1, xLabelWidth), Math.Max(1, textHeight));

							Graphics meory2Graph = Graphics.FromImage(crossImageXLabel);
							dst = meory2Graph.GetHdc();
							BitBlt(dst, 0, 0, crossImageXLabel.Width, crossImageXLabel.Height, src, crossHairXLabelX, crossHairXLabelY, SRCCOPY);
							meory2Graph.ReleaseHdc(dst);
							meory2Graph.Dispose();

							// The line uses a black pen on light backgrounds (brightness of at
							// least 0.5) and a white pen on dark ones. The Buy/Sell block below
							// may replace it with the buy or sell pen.
							Pen pen = BackColor.GetBrightness() >= 0.5 ? crossHairPenBlack : crossHairPenWhite;

							// No Buy/Sell label is drawn where the chart trader already shows a
							// price row at this point. The label is also limited to the first
							// panel, direct chart entry, and a primary series that has a last
							// price.
							bool isPriceRowAtThisPrice = chartTrader.GetPriceLevel(crossHairX, crosshairValueY) != null;
							Bars barsPrimarySeries = GetPrimarySeries();

							bool canShowChartTraderLabel = panel != null && CanvasTop <= actualMouseY && 
								actualMouseY <= PanelHeight - XAxisOffset - MarginBottom;

							if (!isPriceRowAtThisPrice && ChartTraderEnabled && DirectChartEntry && Panels.Length > 0)
								if (canShowChartTraderLabel && panel != null && panel == Panels[0] && barsPrimarySeries != null && barsPrimarySeries.MarketData != null && barsPrimarySeries.MarketData.Last != null)
								{
									chartTraderActionLabel = new Bitmap(Math.Max(1, chartTraderLabelSize.Width), chartTraderLabelSize.Height+1);

									Graphics meory3Graph = Graphics.FromImage(chartTraderActionLabel);
									dst = meory3Graph.GetHdc();
									BitBlt(dst, 0, 0, chartTraderActionLabel.Width, chartTraderActionLabel.Height, src, chartTraderActionX, chartTraderActionY, SRCCOPY);
									meory3Graph.ReleaseHdc(dst);
									meory3Graph.Dispose();
								}

							// draw Cross Hair x axis and inside canvas
							graphics.ReleaseHdc(src);

							for (int i = 0; i < Panels.Length; ++i)
							{
								// On the sending chart, the loop stops when the mouse is in the
								// gap between panel i and panel i+1. It also skips panels other
								// than the one under the mouse. Receiving charts draw the
								// horizontal line in every panel.
								if (isSendingChart && i < Panels.Length - 1 && mouseY >= Panels[i].Y + Panels[i].bounds.Height && mouseY <= Panels[i + 1].Y)
									break;
								
								if (isSendingChart && panel != null && Panels[i].panel != panel.panel)
									continue;
								
								Panels[i].CrossHairYSet(graphics);
							}

							if (!isPriceRowAtThisPrice && ChartTraderEnabled && DirectChartEntry && Panels.Length > 0)
								if (canShowChartTraderLabel && panel != null && panel == Panels[0] && BarsArray.Length > 0 && barsPrimarySeries != null && barsPrimarySeries.MarketData != null && barsPrimarySeries.MarketData.Last != null)
								{
									string buyOrSell = "Buy";
									double price = panel.GetValueByY(crosshairValueY);
									pen = chartData.crossHairBuyPen;

									// && binds tighter than ||. The label reads Sell in Sell mode,
									// or in Dynamic mode when the price is above the last price,
									// and Buy otherwise, including Dynamic mode at or below the
									// last price.
									if (OrderEntryMode == OrderEntryModeType.Dynamic && price > barsPrimarySeries.MarketData.Last.Price || OrderEntryMode == OrderEntryModeType.Sell)
									{
										buyOrSell = "Sell";
										pen = chartData.crossHairSellPen;
									}
										
									graphics.FillRectangle(chartData.crossHairLabelBrush, chartTraderActionX, chartTraderActionY, chartTraderLabelSize.Width, chartTraderLabelSize.Height);
									graphics.DrawRectangle(pen, chartTraderActionX, chartTraderActionY, chartTraderLabelSize.Width, chartTraderLabelSize.Height);
									graphics.DrawString(buyOrSell, Font, GetAxisBrush(chartData.crossHairLabelBrush.Color), chartTraderActionX, chartTraderActionY, stringFormatAxisYRight);
								}

							// draw Cross Hair x label background and lable
							if (EquidistantBars)
								CurrentBar = GetBar(mouseX);
							else
								CurrentTime = GetTimeByX(mouseX);

							string s = "";
							
							if (EquidistantBars && BarsArray[0].Count > 0 || !EquidistantBars && GetBarsArrayBarsCount() > 0)
							{
								DateTime currentTime11 = Cbi.Globals.MinDate;
								Bars minBars = GetBarsMinPeriod();
								
								// The label time comes from crossHairTime when set. Otherwise
								// equidistant charts clamp CurrentBar to 0..LastBarPainted and use
								// the bar's end time for intraday or daily bars and its start time
								// for other bars. Time-based charts use the time at mouseX.
								if (crossHairTime != Cbi.Globals.MinDate)
									currentTime11 = crossHairTime;
								else if (EquidistantBars)
								{
									int idx = Math.Max(0, Math.Min(CurrentBar, LastBarPainted));
									currentTime11 = minBars.BarsType.IsIntraday || minBars.Period.Id == PeriodType.Day ? BarsArray[0].GetTimeEnd(idx) : BarsArray[0].GetTime(idx); 
								}
								else
									currentTime11 = GetTimeByX(mouseX);
								
								// Bars built from ticks show the raw time in LabelFormatSecond.
								// Other bar types format their own label.
								if (minBars.BarsType.BuiltFrom != PeriodType.Tick)
									s = minBars.BarsType.ChartLabel(this, currentTime11);
								else
									s = currentTime11.ToString(LabelFormatSecond, Cbi.Globals.CurrentCulture);

								// Only the chart under the mouse broadcasts a global crosshair,
								// and only when the mouse is over a panel, within the vertical
								// canvas range and on the chart. This stops receiving charts from
								// re-raising the event.
								if (ChartCursor == ChartCursor.GlobalCrossHair)
									if (isSendingChart)
										if (VeltaLia.Gui.Globals.crossHairChangedEventHandler != null)
											if (panel != null)
												if (canShowChartTraderLabel && isMouseOnChart)
													VeltaLia.Gui.Globals.crossHairChangedEventHandler.Invoke(this, new CrosshairChangedEventArgs(currentTime11, crossHairValueRightTemp, crossHairValueLeftTemp));
							}
							graphics.FillRectangle(chartData.crossHairLabelBrush, crossHairXLabelX, crossHairXLabelY, xLabelWidth, textHeight);
							graphics.DrawString(s, Font, GetAxisBrush(chartData.crossHairLabelBrush.Color), crossHairXLabelX + xLabelWidth / 2, crossHairXLabelY, stringFormatAxisX);
							graphics.DrawLine(pen, crossHairX, CanvasTop, crossHairX, CanvasBottom-1);
						} // if mouse is inside canvas
					} // normal chart cursor or crosshair cursor
				}

				// X chart cursor, handled independently as to not display a price marker on the y axis when the mouse
				// is located in the x axis area
				if (BarsArray.Length > 0)
				{
					if (ChartCursor == ChartCursor.CrossHair || (ChartCursor == ChartCursor.GlobalCrossHair))
					{
						// These charts draw only the horizontal lines when the mouse x is left or
						// right of the canvas. Like the block above, this runs only when no
						// crosshair was saved.
						if (actualMouseX < CanvasLeft || actualMouseX > CanvasRight)
						{
							if (!isSendingChart)
								for (int i = 0; i < Panels.Length; ++i)
									Panels[i].CrossHairYSet(graphics);
						}
					}
				}

				// A full collection is forced every 400 crosshair draws, or when GDI object usage
				// (flag 0) exceeds 8000, so GDI handles held by released bitmaps get freed. The usage
				// is Windows' (user32): under Mono there is no such count, only the 400 draws.
				if(runGC++ > 400 || Environment.OSVersion.Platform == PlatformID.Win32NT && GetGuiResources(Process.GetCurrentProcess().Handle, 0) > 8000) // 8000 found out to be arbitrary gdi max resource usage to provide better stability
				{
					GC.Collect();
					runGC = 0;
				}
			} // cross hair is set
		}

		internal int CurrentBar
		{
			get { return currentBar; }
			set { currentBar = value; }
		}

		internal DateTime CurrentTime
		{
			get { return currentTime; }
			set { currentTime = value; }
		}
		
		/// <summary>
		/// In Normal mode the selected object is only deselected. In a drawing mode it is an
		/// unfinished drawing, so it is detached from its instrument, removed from both object
		/// lists and disposed. Edit mode and canvas zoom mode are then always cleared.
		/// </summary>
		private void DeselectAndEscapeDrawingMode()
		{
			if (selectedSeries != null)
				selectedSeries = null;

			if (selectedObject != null && editMode == DrawType.Normal)
				selectedObject = null;
			else if (selectedObject != null && editMode != DrawType.Normal)
			{
				if (IsChartObjectOnInstrument(selectedObject))
					DetachChartObjectFromInstrument(selectedObject);

				lock (ChartObjects)
				{
					if (ChartObjects.Contains(selectedObject))
					{
						sortedChartObjectsForDrawing.Remove(selectedObject);
						ChartObjects.Remove(selectedObject);
						selectedObject.Dispose();
					}
				}

				
			}

			ResetEditModeAlways();
			
			if (zoomModeCanvas)
			{
				zoomModeCanvas = false;
				pnlChart.Cursor = currentCursor = cursorBeforeEdit;
			}
		}

		/// <summary>
		/// Finds the first instrument collection holding this object's global counterpart. It
		/// raises a Removed event for that instrument and removes the counterpart there. The
		/// chart's own copy is then re-added with a fresh auto tag and its global link is cleared,
		/// so it stays only on this chart.
		/// </summary>
		internal void DetachChartObjectFromInstrument(ChartObject objectOnChart)
		{
			ChartObject globalObject = objectOnChart.globalObject;

			foreach (DictionaryEntry de in globalChartObjects)
				if (((ChartObjectCollection)de.Value).Contains(globalObject))
				{
					lock (de.Value)
					{
						globalChartObjectChangedEventHandler.Invoke(this, new GlobalChartObjectChangedEventArgs(Instrument.GetObject((string)de.Key), objectOnChart, ChangedAction.Removed));
						((ChartObjectCollection)de.Value).Remove(globalObject);
					}
					break;
				}

			
			lock (ChartObjects)
				if (ChartObjects.Contains(objectOnChart))
				{
					ChartObjects.Remove(objectOnChart);
					objectOnChart.Tag = GetNewAutoTag();
					ChartObjects.Add(objectOnChart);
				}

			objectOnChart.globalObject = null;
		}

		public bool DirectChartEntry
		{
			get { return chartData.DirectChartEntry; }
			set
			{
				if (Application.ExecutablePath.ToLower().IndexOf("devenv.exe") > -1)
					return;
				
				chartData.DirectChartEntry = value;
				
				// The second context-menu item is usable only while direct chart entry is off. The
				// order-entry-mode group and its checkbox follow the new value.
				ContextMenuStrip.Items[1].Enabled = !chartData.DirectChartEntry;
				
				ctrChartTraderControl.grpOrderEntryMode.Enabled = ctrChartTraderControl.chkDirectChartEntry.Checked = chartData.DirectChartEntry;
			}
		}

		/// <summary>
		/// Expects selectedObject to be set. It swaps the selected object's ZOrder with the next
		/// higher level among the panel's objects. An object already at the top level is left as
		/// is, but both orders are still marked for refresh.
		/// </summary>
		private void DoBringForward(int panelIdx)
		{
			ArrayList drawObjects = BarsArray.Length == 0 ? new ArrayList() : GetSortedObjectsForSelecting(GetBarsArrayInstruments(), panelIdx);
			
			ArrayList zOrderLevels = GetZOrderLevels(drawObjects);

			int idx = zOrderLevels.IndexOf(selectedObject.ZOrder);

			if (idx >= 0 && idx < zOrderLevels.Count - 1)
				SwapZOrder(drawObjects, selectedObject.ZOrder, (int)zOrderLevels[idx + 1]);

			doRefreshDrawingOrder = true;
			doRefreshSelectingOrder = true;
		}

		private void DoPaint(Graphics graphics)
		{
			if (BarsArray.Length > 0)
			{
				// The x-axis line and its tick marks are drawn only when a series is loaded. Ticks
				// appear only for labels whose date type is not None.
				graphics.DrawLine(axisPen, CanvasLeft, PanelHeight - XAxisOffset - MarginBottom - axisWidth + 1, CanvasRight, PanelHeight - XAxisOffset - MarginBottom - axisWidth + 1);

				for (int i = 0; i < xLabels; ++i)
				{
					if (xDateLabelType[i] == DateLabelType.None)
						continue;
	
					int x = xLabelBarPos[i];
	
					graphics.DrawLine(axisPen, x, PanelHeight - XAxisOffset - MarginBottom - axisWidth + 2, x, PanelHeight - XAxisOffset - MarginBottom - axisWidth + 2 + tickLength);
				}
			}

			if (HasRightYAxis && yAxisOffsetRight != 0 && BarsArray.Length > 0)
				graphics.DrawLine(axisPen, CanvasRight, CanvasTop, CanvasRight, PanelHeight - XAxisOffset - MarginBottom);

			if (HasLeftYAxis && yAxisOffsetLeft != 0 && BarsArray.Length > 0)
				graphics.DrawLine(axisPen, CanvasLeft - 1, CanvasTop, CanvasLeft - 1, PanelHeight - XAxisOffset - MarginBottom);

			// chartObjectsDrawn is cleared before the panels paint, which presumably repopulates
			// it for this pass.
			chartObjectsDrawn.Clear();

			for (int i = 0; i < Panels.Length; ++i)
				if (Panels[i].HasRightYAxis && yAxisOffsetRight != 0 || Panels[i].HasLeftYAxis && yAxisOffsetLeft != 0 || (!Panels[i].HasRightYAxis && !Panels[i].HasLeftYAxis))
				Panels[i].DoPaint(graphics);

			#region maximzed panel?

			bool hasMaximizedPanel = false;
			maximizedPanelIdx      = -1;

			// Only the first maximized panel counts. Its M, > and < boxes are laid out right to
			// left, each fBoxSize apart, starting at the right margin on the x-axis label row.
			for (int i = 0; i < Panels.Length; ++i)
				if (Panels[i].PanelData.Maximized)
				{
					maximizedPanelIdx = i;
					hasMaximizedPanel = true;
					break;
				}

			if (maximizedPanelIdx >= 0)
			{
				maximizedBoxX = PanelWidth - marginRight - fBoxSize - 2;
				maximizedBoxY = PanelHeight - XAxisOffset - MarginBottom - axisWidth + 2 + tickLength;
	
				PaintClickableBox(graphics, maximizedBoxX, maximizedBoxY, "M");
				PaintClickableBox(graphics, maximizedBoxX - fBoxSize - fBoxSize, maximizedBoxY, "<");
				PaintClickableBox(graphics, maximizedBoxX - fBoxSize, maximizedBoxY, ">");
			}
			
			#endregion
			
			if (highlightNewPanelSplitter)
			{
				// A half-transparent blue band, newPanelMargin high, marks the spot just above the
				// highlighted panel where a new panel would be inserted.
				Rectangle bounds = Panels[highlightNewPanelSplitterIdx].bounds;
				
				using (SolidBrush brush = new SolidBrush(Color.FromArgb(128, Color.Blue)))
					graphics.FillRectangle(brush, bounds.X, bounds.Y - newPanelMargin, bounds.Width, newPanelMargin);
			}
			
			if (!hasMaximizedPanel && BarsArray.Length > 0)
			{
				for (int i = 0; i < Panels.Length; ++i)
				{
					// A splitter line is drawn above every panel except the first. The pen is
					// widened by 2 only while that panel's splitter is being dragged, then
					// narrowed back, because the same pen is shared by all splitters.
					if (Panels.Length > 1 && i > 0)
					{
						if (splitterDraging && splitterPanel == Panels[i])
							SplitterPen.Width += 2.0f;

						graphics.DrawLine(SplitterPen, 0, Panels[i].Y - splitterHeight / 2 - SplitterPen.Width / 2.0f, PanelWidth, Panels[i].Y - splitterHeight / 2 - SplitterPen.Width / 2.0f);
						
						if (splitterDraging && splitterPanel == Panels[i])
							SplitterPen.Width -= 2.0f;
					}
				}
			} // if (BarsArray.Length > 0)
		}
	}
}
