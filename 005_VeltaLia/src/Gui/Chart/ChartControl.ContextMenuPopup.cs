/*
 * Reshapes the chart's right-click menu each time it opens and handles related user and trading
 * events. The popup handler reads the mouse position and shared state (mouseY, isInYAxisArea,
 * selectedObject, editMode, the drag flags) and builds one of two menus. Over the y axis only the
 * panel items show. Over the chart it shows order-entry items priced at the cursor, a reload item
 * gated on connection features, and Copy/Lock/Remove/Properties items for the selected object.
 * Copy puts the selected object on the clipboard as XML, and paste is enabled only if that
 * clipboard data can be read back into a chart object.
 */
#region Using declarations
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Xml;
using System.Windows.Forms;
using Infragistics.Win;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinDock;
using Infragistics.Win.UltraWinEditors;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui;
using VeltaLia.Indicator;
using VeltaLia.Strategy;
#endregion

namespace VeltaLia.Gui.Chart
{
	public partial class ChartControl : System.Windows.Forms.UserControl, ICloneable, IChartData, VeltaLia.Data.IHotKeyProcessor
	{
		#region Methods

		/// <summary>
		/// Setting e.Cancel keeps the menu from showing. The steps run in order: the cursor state
		/// is restored, the menu is split by area, and the Remove and Properties items from the
		/// previous popup are dropped before new ones are inserted, so the strip never holds two of
		/// either.
		/// </summary>
		private void OnContextMenuPopup(object sender, CancelEventArgs e)
		{
			// With no bars loaded there is nothing to act on, so the menu is suppressed.
			if (BarsArray.Length == 0)
			{
				e.Cancel = true;
				return;
			}

			// editMode is not suppported at this time.
			if (editMode != DrawType.Normal || zoomModeCanvas)
			{ DeselectAndEscapeDrawingMode(); e.Cancel = true; return; }

			// A right-click during a drag, or while the forbidden cursor shows, brings back the
			// saved cursor so the pointer does not stay in that state after the menu closes.
			if (objectDragging)
			{
				pnlChart.Cursor = currentCursor;
				objectDragging = false;
			}
			else if (showForbiddenCursor)
			{
				pnlChart.Cursor = currentCursor;
				showForbiddenCursor = false;
			}

			// If mouseY lies in no panel, the method returns without cancelling, so the menu opens
			// with the visibility left from the last popup.
			ChartPanel panel = this.GetPanel(mouseY);
			if (panel == null) return;

			// Kept in a field so the panel menu handlers know which panel to act on after the user
			// picks an item.
			contextMenuOnPanelIdx = panel.panel;

			// Items are split by Tag: those tagged "panelMenu" show only over the y axis and all
			// others show only over the chart area. The cast expects every item's Tag to be a
			// string or null.
			foreach (System.Windows.Forms.ToolStripItem item in this.ContextMenuStrip.Items)
				item.Visible = isInYAxisArea ? (string) item.Tag == "panelMenu" : (string) item.Tag != "panelMenu";

			// if the mouse is in the y axis area display only panel menu
			if (isInYAxisArea)
			{
				panelArrangeAll.Enabled = (Panels.Length > 1);
				// Move buttons follow the panel index. With three panels, index 0 can only move
				// down and index 2 can only move up.
				panelDownMenuItem.Enabled = GetPanel(mouseY).panel < (Panels.Length - 1);
				panelUpMenuItem.Enabled = GetPanel(mouseY).panel > 0;
				bool isPanelMaximized = false; 
				foreach (ChartPanel cp in Panels)
					if (cp.PanelData.Maximized)
						isPanelMaximized = true;
				// Maximize is offered only when no panel is maximized yet and there is more than
				// one panel. Restore is offered only if the clicked panel itself is the maximized
				// one.
				panelMaxMenuItem.Enabled = isPanelMaximized == false && Panels.Length > 1;
				panelRestoreMenuItem.Enabled = Panels[contextMenuOnPanelIdx].PanelData.Maximized;
				// A panel that holds the primary series cannot be removed.
				bool isPrimarySeriesInPanel = false; foreach (Bars b in Panels[contextMenuOnPanelIdx].barsArray) if (b.barsData.IsPrimarySeries) { isPrimarySeriesInPanel = true; break; }
				panelRemoveMenuItem.Enabled = isPrimarySeriesInPanel ? false : true;
			}
			// otherwise display the charting/strategy menu
			else
			{
				chartTrader.ResetCursor();
				chartTrader.ResetSelected();

				strategyPerformanceMenuItem.Enabled = (Strategies.Length > 0);

				popupActivated = true;

				// Remove and Properties are created again below whenever an object is selected, so
				// the earlier instances are taken out here first.
				if (removeObjectMenuItem != null && this.ContextMenuStrip.Items.Contains(removeObjectMenuItem))
					this.ContextMenuStrip.Items.RemoveAt(this.ContextMenuStrip.Items.IndexOf(removeObjectMenuItem));
				if (objectPropertiesMenuItem != null && this.ContextMenuStrip.Items.Contains(objectPropertiesMenuItem))
					this.ContextMenuStrip.Items.RemoveAt(this.ContextMenuStrip.Items.IndexOf(objectPropertiesMenuItem));

				// ask is the reference price used to choose between Buy and Sell. For one provider
				// always, and for the others listed only with currency instruments, it is the ask
				// minus half a tick: ask 1.2505 with tick 0.0001 gives 1.25045. Otherwise it is
				// the last traded price. A missing quote gives 0.
				double ask;
				Bars bars = this.GetPrimarySeries();
				if (bars != null)
				{
					// If provider is gain mid-point of the spread should be used and rounded to nearest tick size
					if ((ctrChartTraderControl.Account != null) && (bars.MarketData != null)
						&& ((ctrChartTraderControl.Account.Connection.Options.Provider == Provider.Gain)
						|| ((ctrChartTraderControl.Account.Connection.Options.Provider == Provider.Hosted) && (bars.Instrument.MasterInstrument.InstrumentType == InstrumentType.Currency))
						|| ((ctrChartTraderControl.Account.Connection.Options.Provider == Provider.InteractiveBrokers) && (bars.Instrument.MasterInstrument.InstrumentType == InstrumentType.Currency))
						|| ((ctrChartTraderControl.Account.Connection.Options.Provider == Provider.MBTrading) && (bars.Instrument.MasterInstrument.InstrumentType == InstrumentType.Currency))
						|| ((ctrChartTraderControl.Account.Connection.Options.Provider == Provider.Patsystems) && (bars.Instrument.MasterInstrument.InstrumentType == InstrumentType.Currency))
						|| ((ctrChartTraderControl.Account.Connection.Options.Provider == Provider.Provider1) && (bars.Instrument.MasterInstrument.InstrumentType == InstrumentType.Currency))
						|| ((ctrChartTraderControl.Account.Connection.Options.Provider == Provider.Provider4) && (bars.Instrument.MasterInstrument.InstrumentType == InstrumentType.Currency))
						|| ((ctrChartTraderControl.Account.Connection.Options.Provider == Provider.Provider5) && (bars.Instrument.MasterInstrument.InstrumentType == InstrumentType.Currency))
						|| ((ctrChartTraderControl.Account.Connection.Options.Provider == Provider.Provider6) && (bars.Instrument.MasterInstrument.InstrumentType == InstrumentType.Currency))
						|| ((ctrChartTraderControl.Account.Connection.Options.Provider == Provider.Provider8) && (bars.Instrument.MasterInstrument.InstrumentType == InstrumentType.Currency))
						|| ((ctrChartTraderControl.Account.Connection.Options.Provider == Provider.Provider10) && (bars.Instrument.MasterInstrument.InstrumentType == InstrumentType.Currency))
						|| ((ctrChartTraderControl.Account.Connection.Options.Provider == Provider.Provider11) && (bars.Instrument.MasterInstrument.InstrumentType == InstrumentType.Currency))
						|| ((ctrChartTraderControl.Account.Connection.Options.Provider == Provider.Provider12) && (bars.Instrument.MasterInstrument.InstrumentType == InstrumentType.Currency))
						|| ((ctrChartTraderControl.Account.Connection.Options.Provider == Provider.Provider14) && (bars.Instrument.MasterInstrument.InstrumentType == InstrumentType.Currency))
						|| ((ctrChartTraderControl.Account.Connection.Options.Provider == Provider.Provider16) && (bars.Instrument.MasterInstrument.InstrumentType == InstrumentType.Currency))
						|| ((ctrChartTraderControl.Account.Connection.Options.Provider == Provider.Provider18) && (bars.Instrument.MasterInstrument.InstrumentType == InstrumentType.Currency))
						|| ((ctrChartTraderControl.Account.Connection.Options.Provider == Provider.Provider19) && (bars.Instrument.MasterInstrument.InstrumentType == InstrumentType.Currency))
						|| ((ctrChartTraderControl.Account.Connection.Options.Provider == Provider.Provider21) && (bars.Instrument.MasterInstrument.InstrumentType == InstrumentType.Currency))))
					{
						if (bars.MarketData.Ask == null)
							ask = 0;
						else
							ask = bars.MarketData.Ask.Price - bars.Instrument.MasterInstrument.TickSize / 2;
					}
					else
						ask = bars.MarketData == null || bars.MarketData.Last == null ? 0 : bars.MarketData.Last.Price;
				}
				else
					ask = 0;

				// Order items appear only when chart trader is on, the click is on the primary
				// series' panel, and a reference price exists (ask != 0).
				if (ChartTraderEnabled && Panels.Length > 0 && bars != null && panel.panel == bars.Panel && bars.MarketData != null && ask != 0)
				{
					string buySell = "Buy";
					double m_cursorValue = panel.GetValueByY(mouseY);
					// In Dynamic mode a cursor above the reference price gives a Sell limit, and a
					// cursor at or below it gives a Buy. Sell mode always sells and other modes
					// buy. The stop items take the opposite side, so a Buy limit pairs with a Sell
					// Stop.
					if (OrderEntryMode == OrderEntryModeType.Dynamic && m_cursorValue > ask
						|| OrderEntryMode == OrderEntryModeType.Sell)
						buySell = "Sell";

					// The quantity comes from the chart trader quantity box, truncated to int.
					limitOrderMenuItem.Text = buySell + " Limit " + VeltaLia.Gui.Globals.FormatQuantity((int)ctrChartTraderControl.nudQuantity.Value, false) + " @ " + bars.Instrument.MasterInstrument.FormatPrice(m_cursorValue);
					stopMarketMenuItem.Text = (buySell == "Buy" ? "Sell" : "Buy") + " Stop " + VeltaLia.Gui.Globals.FormatQuantity((int)ctrChartTraderControl.nudQuantity.Value, false) +" @ "+bars.Instrument.MasterInstrument.FormatPrice(m_cursorValue);
					stopLimitMenuItem.Text = (buySell == "Buy" ? "Sell" : "Buy") + " Stop Limit " + VeltaLia.Gui.Globals.FormatQuantity((int)ctrChartTraderControl.nudQuantity.Value, false) + " @ " + bars.Instrument.MasterInstrument.FormatPrice(m_cursorValue);
					// For these four providers the stop-limit item is never shown, and the
					// stop-market item shows only outside the spread.
					if(ctrChartTraderControl.Account != null && (ctrChartTraderControl.Account.Connection.Options.Provider == Provider.Gain || ctrChartTraderControl.Account.Connection.Options.Provider == Provider.Provider6  || ctrChartTraderControl.Account.Connection.Options.Provider == Provider.Provider10 || ctrChartTraderControl.Account.Connection.Options.Provider == Provider.Provider21))
					{
						// A cursor within the spread, pulled in by half a tick on each side, hides
						// every order item. With bid 100.00, ask 100.50 and tick 0.25, any cursor
						// from 100.125 to 100.375 hides them all.
						if((bars.MarketData.Bid != null && m_cursorValue >= bars.MarketData.Bid.Price + bars.Instrument.MasterInstrument.TickSize/2) && (bars.MarketData.Ask != null && m_cursorValue <= bars.MarketData.Ask.Price - bars.Instrument.MasterInstrument.TickSize/2))
						{
							orderSperatorMenuItem.Visible = false;

							limitOrderMenuItem.Visible = false;
							stopLimitMenuItem.Visible = false;
							stopMarketMenuItem.Visible = false;
						}
						else 
						{
							orderSperatorMenuItem.Visible = true;

							limitOrderMenuItem.Visible = true;
							stopLimitMenuItem.Visible = false;
							stopMarketMenuItem.Visible = false;

							// Stop market needs the cursor to be more than half a tick beyond the
							// quote. With bid 100.00 and tick 0.25, a cursor at 99.75 shows it and
							// one at 99.90 does not.
							if(bars.MarketData.Bid != null && m_cursorValue < bars.MarketData.Bid.Price - bars.Instrument.MasterInstrument.TickSize/2)
							{
								stopMarketMenuItem.Visible = true;
							}
							else if(bars.MarketData.Ask != null && m_cursorValue > bars.MarketData.Ask.Price + bars.Instrument.MasterInstrument.TickSize/2)
							{
								stopMarketMenuItem.Visible = true;
							}
						}

					}
					else
					{
						orderSperatorMenuItem.Visible = true;

						limitOrderMenuItem.Visible = true;
						stopMarketMenuItem.Visible = true;
						stopLimitMenuItem.Visible = true;
					}
				}
				else
				{
					orderSperatorMenuItem.Visible = false;

					limitOrderMenuItem.Visible = false;
					stopMarketMenuItem.Visible = false;
					stopLimitMenuItem.Visible = false;
				}

				// Reload is enabled when any connection that is Connected or ConnectionLost lists
				// a feature that can supply history for at least one series on this chart. The
				// shared connection list is locked while it is enumerated.
				bool reload = false;
				lock (VeltaLia.Cbi.Globals.Connections) foreach(Connection c in VeltaLia.Cbi.Globals.Connections)
					if (c.Status == ConnectionStatus.Connected || c.Status == ConnectionStatus.ConnectionLost)
					{
						bool continueReload = false;

						foreach (Bars b in this.BarsArray)
						{
							PeriodSettings ps = GetPeriodSettingsFromChart(b);

							// Matching goes by the base period the bar type is built from. Daily
							// last-price series need BarsDaily, and minute or tick series need
							// Bars1Minute or BarsTick. As grouped here, the ask/bid test applies
							// only to the QuotesDaily check, while Quotes1Minute and QuotesTick
							// match by period alone.
							if ((ps.marketDataType == MarketDataType.Last && BarsType.GetInstance(ps.period).BuiltFrom == PeriodType.Day && Array.IndexOf(c.Features, Feature.BarsDaily) >= 0)
								|| (BarsType.GetInstance(ps.period).BuiltFrom == PeriodType.Minute && Array.IndexOf(c.Features, Feature.Bars1Minute) >= 0)
								|| (BarsType.GetInstance(ps.period).BuiltFrom == PeriodType.Tick && Array.IndexOf(c.Features, Feature.BarsTick) >= 0)
								|| (((ps.marketDataType == MarketDataType.Ask || ps.marketDataType == MarketDataType.Bid) &&
								(BarsType.GetInstance(ps.period).BuiltFrom == PeriodType.Day && Array.IndexOf(c.Features, Feature.QuotesDaily) >= 0)
								|| (BarsType.GetInstance(ps.period).BuiltFrom == PeriodType.Minute && Array.IndexOf(c.Features, Feature.Quotes1Minute) >= 0)
								|| (BarsType.GetInstance(ps.period).BuiltFrom == PeriodType.Tick && Array.IndexOf(c.Features, Feature.QuotesTick) >= 0))))
							{
								// The inner break stops at the first series that matches, and
								// continueReload then ends the connection loop too.
								reload = true;
								continueReload = true;
								break;
							}
						}

						if (continueReload == true)
							break;
					}
				// Reload also stays disabled while a reload is running or when the menu is
				// restricted.
				reloadHistoricalData.Enabled = reload && !barsReloadInProgress && !this.RestrictedMenu;


				// Any selected object gets a Remove item. It is disabled only when the selection
				// is the primary bars series.
				bool showRemove = false; bool removeEnabled = true;
				if (this.selectedObject is ChartSeriesContainer && (this.selectedObject as ChartSeriesContainer).barsArray != null)
				{
					showRemove = true; removeEnabled = !(this.selectedObject as ChartSeriesContainer).barsArray.barsData.IsPrimarySeries;
				}
				else if (this.selectedObject is ChartSeriesContainer && (this.selectedObject as ChartSeriesContainer).indicator != null)
					showRemove = true;
				else if (this.selectedObject != null)
					showRemove = true;

				// 2007-09-26: clip board copy and past
				copyObjectMenuItem.Visible = (this.selectedObject != null) && !(this.selectedObject is ChartSeriesContainer);
				copyObjectMenuItem.Enabled = this.selectedObject == null ? false : true;
				// Paste is enabled by trying to build an object from the clipboard, not by
				// checking a flag.
				pasteObjectMenuItem.Enabled = GetDeserializedChartObject(false, null) != null;

				removeSeperatorMenu1.Visible = showRemove;

				lockedMenuItem.Visible = (this.selectedObject != null) && !(this.selectedObject is ChartSeriesContainer);
				lockedMenuItem.Enabled = this.selectedObject == null ? false : true;
				lockedMenuItem.Checked = this.selectedObject != null && this.selectedObject.Locked == true ? true : false;
				lockedSeperatorMenu.Visible = (this.selectedObject != null) && !(this.selectedObject is ChartSeriesContainer);

				// With an object selected the menu narrows. All menu items and separators are
				// hidden except Copy, Lock and their two separators, so object items reappear only
				// through the inserts below.
				if (this.selectedObject != null)
				{
					foreach (System.Windows.Forms.ToolStripItem item in this.ContextMenuStrip.Items)
					{ 
						if (item is System.Windows.Forms.ToolStripMenuItem 
							&& (item as System.Windows.Forms.ToolStripMenuItem) != this.copyObjectMenuItem
							&& (item as System.Windows.Forms.ToolStripMenuItem) != this.lockedMenuItem)
							item.Visible = false;
						else if (item is System.Windows.Forms.ToolStripSeparator 
							&& (item as System.Windows.Forms.ToolStripSeparator) != this.lockedSeperatorMenu
							&& (item as System.Windows.Forms.ToolStripSeparator) != this.removeSeperatorMenu1)
							item.Visible = false;
					}

					if (showRemove)
					{
						// Remove goes right after Copy, or at the top if Copy is not in the strip.
						int insertAtIndex = this.ContextMenuStrip.Items.IndexOf(this.copyObjectMenuItem) == -1 ? 0 : this.ContextMenuStrip.Items.IndexOf(this.copyObjectMenuItem) + 1;
						this.ContextMenuStrip.Items.Insert(insertAtIndex, this.removeObjectMenuItem = new System.Windows.Forms.ToolStripMenuItem("Remove", null, new EventHandler(OnMenuItem)));
						removeObjectMenuItem.Enabled = removeEnabled;
					}

					// Properties is inserted just before the current last item of the strip.
					this.ContextMenuStrip.Items.Insert(this.ContextMenuStrip.Items.Count - 1, this.objectPropertiesMenuItem = new System.Windows.Forms.ToolStripMenuItem("Properties...", null, new EventHandler(OnMenuItem)));
					// With a restricted menu, bars series properties stay visible but cannot be
					// opened.
					if (this.RestrictedMenu && this.selectedObject is ChartSeriesContainer && (this.selectedObject as ChartSeriesContainer).barsArray != null)
						objectPropertiesMenuItem.Enabled = false;
				}
			}
		}

		/// <summary>
		/// Only drawing objects are copied, not series containers. The XML has a root element named
		/// after the product, holding ChartObjectType (the object's full type name) and Anchors
		/// (filled by SetAnchorsInXml). The serializer then writes the object's properties under
		/// the same root. The paste offset counter is reset for each new copy.
		/// </summary>
		private void OnCopy(object sender, EventArgs e)
		{
			if (this.selectedObject != null && !(this.selectedObject is ChartSeriesContainer))
			{
				this.pasteOffsetCounter[0] = 0;

				XmlDocument chartObjectsDoc = new XmlDocument();
				chartObjectsDoc.AppendChild(chartObjectsDoc.CreateElement(VeltaLia.Cbi.Globals.ProductName));
				chartObjectsDoc[VeltaLia.Cbi.Globals.ProductName].AppendChild(chartObjectsDoc.CreateElement("ChartObjectType"));
				chartObjectsDoc[VeltaLia.Cbi.Globals.ProductName]["ChartObjectType"].InnerText = this.selectedObject.GetType().FullName;
				chartObjectsDoc[VeltaLia.Cbi.Globals.ProductName].AppendChild(chartObjectsDoc.CreateElement("Anchors"));
				this.selectedObject.SetAnchorsInXml(chartObjectsDoc, this);

				// copy instrument
				if (this.selectedObject.AttachedTo is Bars)
					this.selectedObject.InstrumentOnCopyPaste = "0;" + (this.selectedObject.AttachedTo as Bars).Instrument.FullName;
				else if (this.selectedObject.AttachedTo is IndicatorBase)
					this.selectedObject.InstrumentOnCopyPaste = "1;" + (this.selectedObject.AttachedTo as IndicatorBase).Instrument.FullName;
				else if (this.selectedObject.AttachedTo is Instrument)
					this.selectedObject.InstrumentOnCopyPaste = "2;" + (this.selectedObject.AttachedTo as Instrument).FullName;

				VeltaLia.Cbi.Serializer sirializer = new VeltaLia.Cbi.Serializer(chartObjectsDoc, new string[] { this.selectedObject.GetType().FullName }, this.selectedObject);
				sirializer.Root = chartObjectsDoc[VeltaLia.Cbi.Globals.ProductName];
				sirializer.Serialize();

				// xml
				System.Windows.Forms.Clipboard.SetDataObject(chartObjectsDoc.InnerXml);
			}

			// Runs even when nothing was copied, so the paste item matches whatever the clipboard
			// holds now.
			this.pasteObjectMenuItem.Enabled = GetDeserializedChartObject(false, null) != null;
		}

		private void OnDataSeries(object sender, EventArgs e)
		{
			if (BarsArray.Length == 0) return;

			// Always opens the properties of the first series in BarsArray.
			ShowBarsProperties(BarsArray[0]);
		}

		private void OnDeactivate(object sender, EventArgs e)
		{
			activated = false;

			// if direct entry is on, but without a confirm and the window focus changes, kill direct entry
			if (ChartTraderEnabled && ctrChartTraderControl.chkDirectChartEntry.Checked && !ConfirmDirectEntry)
				ctrChartTraderControl.chkDirectChartEntry.Checked = false;
		}

		private void OnDoubleClick(object sender, EventArgs e)
		{
			// The event args are cast to MouseEventArgs. Middle and right double-clicks are
			// ignored, and so are left ones while drawing with StayInDrawMode.
			if ((e as MouseEventArgs).Button == MouseButtons.Middle) return;
			if ((e as MouseEventArgs).Button == MouseButtons.Right) return;
			if ((e as MouseEventArgs).Button == MouseButtons.Left && this.StayInDrawMode && this.editMode != DrawType.Normal) return;

			// y axis
			if ((e as MouseEventArgs).Y < CanvasBottom && ((e as MouseEventArgs).X >= CanvasRight || (e as MouseEventArgs).X <= CanvasLeft))
			{
				contextMenuOnPanelIdx = this.GetPanel((e as MouseEventArgs).Y).panel;
				ShowPanelProperties();
			}

			// indicator
			else if (this.selectedObject != null && this.selectedObject is ChartSeriesContainer && (this.selectedObject as ChartSeriesContainer).indicator != null)
				ShowIndicatorProperties((this.selectedObject as ChartSeriesContainer).indicator);

			// bars
			else if (this.selectedObject != null && this.selectedObject is ChartSeriesContainer && (this.selectedObject as ChartSeriesContainer).barsArray != null && !this.RestrictedMenu)
				ShowBarsProperties((this.selectedObject as ChartSeriesContainer).barsArray);

			// drawing objects
			else if (this.selectedObject != null)
				ShowObjectProperties();
		}

		private void OnExecutionUpdate(object sender, ExecutionUpdateEventArgs e)
		{
			if (disposed) return;

			// Only newly inserted executions get markers, and none are added when strategies run
			// on the chart.
			if (e.Operation != Operation.Insert) return;
			if (Strategies.Length > 0) return;

			// ignore executions not for this account if we are working in chart trader mode
			if (ChartTraderEnabled && ctrChartTraderControl.Account != null && ctrChartTraderControl.Account.Id != e.Account.Id)
				return;

			// A marker is added for each series whose instrument matches, so an instrument shown
			// in two series gets two markers, each on its own panel and scale.
			foreach (Bars b in BarsArray)
			{
				int panel = b.Panel;

				if (!b.Instrument.IsEqual(e.Instrument)) continue;

				ChartExecution chartExecution = new ChartExecution(e.Execution, b.GetBar(e.Execution.Time, true));
				chartExecution.Panel = panel;
				chartExecution.ScaleJustification = b.ScaleJustification;
				chartExecution.globalObjectBarSeries = b;
			
				lock (ChartObjects) ChartObjects.Add(chartExecution);

				// update anything on this execution bar
				int basketIdx = this.GetFirstBasketIdx(chartExecution.Time);
				// Text on the execution's bar is updated only when a basket exists at that index.
				if (this.chartObjectBaskets.Count > basketIdx)
					lock (this.chartObjectBaskets)
					{
						ChartExecution.UpdateTextOnSameBar((ArrayList) chartObjectBaskets[basketIdx], b, b.GetBar(chartExecution.Time));
					}

				// Arrange runs once for each matching series.
				Arrange();
			}
		}

		#endregion
	}
}
