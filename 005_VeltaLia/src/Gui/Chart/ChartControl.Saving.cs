/*
 * Writes a chart's persistent state into an XML document, and also holds chart property accessors
 * and helpers that act on the selected chart object. SaveToXml first serializes chartData under a
 * "Layout" element. Unless it is saving a template, it then records the chart trader strategy and
 * the strategy ids. It next writes the chart's own indicators with their inputs, bars index,
 * properties and attached drawings, then the panel settings, then free-standing chart objects. The
 * Strategies, Indicators, Panels and ChartObjects sections are removed and rebuilt on each save,
 * so saving again into the same document replaces them instead of adding to them. The properties
 * store into chartData and refresh trader buttons or menu check marks.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Timers;
using System.Windows.Forms;
using System.Xml;
using Infragistics.Win.UltraWinDataSource;
using Infragistics.Win.UltraWinGrid.ExcelExport;
using Infragistics.Win.UltraWinTree;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui.Design;
using VeltaLia.Indicator;
using VeltaLia.Strategy;

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// Interactive charts for displaying historical data and realtime data.
	/// </summary>
	public partial class ChartControl : UserControl, ICloneable, IChartData, IHotKeyProcessor
	{
		/// <summary>
		/// elements is the chain of child names leading from element down to the chart's node.
		/// asTemplate leaves out the trader strategy, the strategy ids and every drawing object.
		/// The walks below index node[name] for each entry, so every named element must exist once
		/// the first Serialize call returns; a missing one leaves the node null.
		/// </summary>
		internal void SaveToXml(XmlDocument doc, XmlElement element, string[] elements, bool asTemplate)
		{
			Trace.Assert(BarsArray.Length > 0, "BarsArray.Length == 0");

			// The layout path is elements plus "Layout". For example, {"Chart"} becomes
			// {"Chart","Layout"}, so chartData is written under element/Chart/Layout.
			string[] chartElements = new string[elements.Length + 1];
			elements.CopyTo(chartElements, 0);
			chartElements[chartElements.Length - 1] = "Layout";
			// panelData is read by panel index in the Panels loop below, so it needs at least as
			// many entries as Panels.
			ArrayList panelData = chartData.panelData;
			Serializer serializer = new Serializer(doc, chartElements, chartData);
			// Serializer paths are resolved from Root, so the chart layout, the indicator
			// properties and the free chart objects below all share element as their root.
			serializer.Root = element;
			serializer.Serialize();
	
			if (!asTemplate)
			{
				XmlElement node = element;
				foreach (string name in elements)
				{
					node = node[name];
				}

				// An existing ChartTraderStrategy element is reused, so a repeated save overwrites
				// its text instead of adding a second element. The combo box must have a selected
				// item at this point.
				if (node["ChartTraderStrategy"] == null)
					node.AppendChild(doc.CreateElement("ChartTraderStrategy"));
				node["ChartTraderStrategy"].InnerText = ctrChartTraderControl.cboStrategy.SelectedItem.ToString();
			}

			XmlElement chartNode = element;
			foreach (string name in elements)
				chartNode = chartNode[name];

			// first delete strategies saved before in chart
			// this will be recreated for new template based charts
			if (!asTemplate)
			{
				// Strategy ids are stored as Strategy0..StrategyN-1 in the order of Strategies. A
				// template save leaves any Strategies element already in the document untouched.
				if (chartNode["Strategies"] != null)
					chartNode.RemoveChild(chartNode["Strategies"]);
				chartNode.AppendChild(doc.CreateElement("Strategies"));

				for (int i = 0; i < Strategies.Length; i++)
				{
					chartNode["Strategies"].AppendChild(doc.CreateElement("Strategy" + i.ToString()));
					chartNode["Strategies"]["Strategy" + i.ToString()].InnerText = Strategies[i].Id;
				}
			}

			if (chartNode["Indicators"] != null)
				chartNode.RemoveChild(chartNode["Indicators"]);
			chartNode.AppendChild(doc.CreateElement("Indicators"));

			// Only indicators that no strategy lists are kept; the match is by reference across
			// every strategy's Indicators. For example, with chart indicators A, B and C where B
			// belongs to a strategy, only A and C are written.
			IndicatorCollection indicatorsToSave = new IndicatorCollection();
			foreach (IndicatorBase indicator in indicators)
			{
				bool found = false;
				foreach (StrategyBase strategy in Strategies)
				{
					foreach (IndicatorBase strategyIndicator in strategy.Indicators)
					{
						if (indicator == strategyIndicator)
							found = true;
					}
				}
				if (!found)
					indicatorsToSave.Add(indicator);
			}

			// i counts positions in indicatorsToSave, not in indicators, so names start at
			// Indicator0 and stay consecutive. A failed indicator has its node removed in the
			// catch, which leaves a gap, e.g. Indicator0 and Indicator2.
			for (int i = 0; i < indicatorsToSave.Count; i++)
			{
				XmlElement indicator = doc.CreateElement("Indicator" + i.ToString());

				// Each indicator gets its own try block, so one that cannot be serialized is
				// dropped and logged while the rest of the save continues.
				try
				{
					chartNode["Indicators"].AppendChild(indicator);

					chartNode["Indicators"]["Indicator" + i.ToString()].AppendChild(doc.CreateElement("ClassName"));
					chartNode["Indicators"]["Indicator" + i.ToString()]["ClassName"].InnerText = indicatorsToSave[i].GetType().FullName;

					chartNode["Indicators"]["Indicator" + i.ToString()].AppendChild(doc.CreateElement("Input"));
					// SaveInputToXml builds the indicator's input description as a node, which is
					// placed under Input.
					chartNode["Indicators"]["Indicator" + i.ToString()]["Input"].AppendChild(indicatorsToSave[i].SaveInputToXml(doc));
					
					chartNode["Indicators"]["Indicator" + i.ToString()].AppendChild(doc.CreateElement("BarsSeriesIdx"));
					// The bars index is found by comparing the DisplayText of the indicator's
					// first bars series with the chart's series; the first match wins. If nothing
					// matches, BarsSeriesIdx stays empty.
					for (int j = 0; j < BarsArray.Length; j++)
					{
						if (indicatorsToSave[i].BarsArray[0].DisplayText == BarsArray[j].DisplayText)
						{
							chartNode["Indicators"]["Indicator" + i.ToString()]["BarsSeriesIdx"].InnerText = j.ToString();
							break;
						}
					}
					
					// save indicator properties
					
					string[] indicatorElements = new string[elements.Length + 3];
					// The property path is elements + Indicators/IndicatorN/Indicator, resolved
					// from element. For example, {"Chart"} with i = 0 gives
					// {"Chart","Indicators","Indicator0","Indicator"}.
					elements.CopyTo(indicatorElements, 0);
					indicatorElements[indicatorElements.Length - 3] = "Indicators";
					indicatorElements[indicatorElements.Length - 2] = "Indicator" + i.ToString();
					indicatorElements[indicatorElements.Length - 1] = "Indicator";
					serializer = new Serializer(doc, indicatorElements, indicatorsToSave[i]);
					serializer.Root = element;
					serializer.Serialize();
						
					// save indicator drawing objects

					XmlElement indicatorNode = chartNode["Indicators"]["Indicator" + i.ToString()];

					// Any ChartObjects child is dropped and then recreated only for non-template
					// saves, so templates never carry drawings attached to an indicator.
					if (indicatorNode["ChartObjects"] != null)
						indicatorNode.RemoveChild(indicatorNode["ChartObjects"]);

					if (!asTemplate)
					{
						indicatorNode.AppendChild(doc.CreateElement("ChartObjects"));
						// prepare the connections between indicators and chartObjects
						string[] emptyDrawingToolElements = new string[0];
						// Enumeration happens under the same lock used when objects are removed,
						// for example in ShowObjectProperties.
						lock (ChartObjects)
						{
							for (int idx = 0; idx < ChartObjects.Count; idx++)
							{
								ChartObject obj = ChartObjects[idx];
								// Only persistent objects attached to exactly this indicator are
								// written here; executions are excluded even when attached to it.
								if (obj.AttachedTo != null
									&& obj.AttachedTo is IndicatorBase
									&& (IndicatorBase) obj.AttachedTo == indicatorsToSave[i]
									// if an indicator and executions are attached to the same chart, the executions are saved as an indicator because of lastchartbarcount
									&& !(obj is ChartExecution)
									&& obj.Persist)
								{
									// LastSeen is refreshed only when the object reaches into the
									// loaded bar range and its instrument is one of the chart's
									// instruments.
									if (obj.MaxTime >= commonSession.BarsMinTime
										&& GetBarsArrayInstruments().Contains(obj.VisibleOnInstrument))
									{
										obj.LastSeen = DateTime.Now;
									}

									// Names use idx, the object's position in ChartObjects, not a
									// running count, so numbers can skip. Objects at positions 0
									// and 3 are written as ChartObject0 and ChartObject3.
									indicatorNode["ChartObjects"].AppendChild(doc.CreateElement("ChartObject" + idx.ToString()));
									indicatorNode["ChartObjects"]["ChartObject" + idx.ToString()].AppendChild(doc.CreateElement("ClassName"));
									indicatorNode["ChartObjects"]["ChartObject" + idx.ToString()]["ClassName"].InnerText = obj.GetType().FullName;

									string[] drawingToolElements = new string[emptyDrawingToolElements.Length + 3];
									emptyDrawingToolElements.CopyTo(drawingToolElements, 0);
									drawingToolElements[drawingToolElements.Length - 3] = "ChartObjects";
									drawingToolElements[drawingToolElements.Length - 2] = "ChartObject" + idx.ToString();
									drawingToolElements[drawingToolElements.Length - 1] = "ChartObject";
									serializer = new Serializer(doc, drawingToolElements, obj);
									serializer.Root = indicatorNode;
									serializer.Serialize();
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					Trace.WriteLine("Gui.Chart.ChartControl.SaveToXml: indicator=" + indicatorsToSave[i].GetType().FullName
						+ ": " + ex);
					// Removing the partly built node keeps the Indicators section free of
					// half-written entries; the indicators already saved stay in place.
					chartNode["Indicators"].RemoveChild(indicator);

					// Besides the trace line, the failure is raised as an Alert-level log event,
					// so the user is told which indicator type was skipped.
					LogEventArgs args = new LogEventArgs("Indicator '" + indicatorsToSave[i].GetType().FullName
						+ "' could not be serialized. Please refer help for more information on serializing indicators.", LogLevel.Alert);
					LogEventArgs.ProcessEventArgs(args);
				}
			}

			// Panels are rewritten on every save, templates included.
			if (chartNode["Panels"] != null)
				chartNode.RemoveChild(chartNode["Panels"]);
			chartNode.AppendChild(doc.CreateElement("Panels"));

			// save panel information
			for (int panelIdx = 0; panelIdx < Panels.Length; panelIdx++)
			{
				// Every child element is created before any values are assigned, because the
				// indexer lookups below return null for a name that was never appended.
				XmlElement panel = doc.CreateElement("Panel" + panelIdx.ToString());

				panel.AppendChild(doc.CreateElement("HeightRatio"));
				panel.AppendChild(doc.CreateElement("Index"));
				panel.AppendChild(doc.CreateElement("Maximized"));
				panel.AppendChild(doc.CreateElement("AutoScaleDateRangeTypeRight"));
				panel.AppendChild(doc.CreateElement("AutoScaleMarginLowerRight"));
				panel.AppendChild(doc.CreateElement("AutoScaleMarginTypeRight"));
				panel.AppendChild(doc.CreateElement("AutoScaleMarginUpperRight"));
				panel.AppendChild(doc.CreateElement("YAxisRangeTypeRight"));
				panel.AppendChild(doc.CreateElement("FixedPanelMaxRight"));
				panel.AppendChild(doc.CreateElement("FixedPanelMinRight"));
				panel.AppendChild(doc.CreateElement("YAxisScalingTypeRight"));
				panel.AppendChild(doc.CreateElement("HorizontalGridLinesIntervalRight"));
				panel.AppendChild(doc.CreateElement("HorizontalGridLinesIntervalTypeRight"));
				panel.AppendChild(doc.CreateElement("AutoScaleDateRangeTypeLeft"));
				panel.AppendChild(doc.CreateElement("AutoScaleMarginLowerLeft"));
				panel.AppendChild(doc.CreateElement("AutoScaleMarginTypeLeft"));
				panel.AppendChild(doc.CreateElement("AutoScaleMarginUpperLeft"));
				panel.AppendChild(doc.CreateElement("YAxisRangeTypeLeft"));
				panel.AppendChild(doc.CreateElement("FixedPanelMaxLeft"));
				panel.AppendChild(doc.CreateElement("FixedPanelMinLeft"));
				panel.AppendChild(doc.CreateElement("YAxisScalingTypeLeft"));
				panel.AppendChild(doc.CreateElement("HorizontalGridLinesIntervalLeft"));
				panel.AppendChild(doc.CreateElement("HorizontalGridLinesIntervalTypeLeft"));
				panel.AppendChild(doc.CreateElement("AutoScaleDateRangeTypeOver"));
				panel.AppendChild(doc.CreateElement("AutoScaleMarginLowerOver"));
				panel.AppendChild(doc.CreateElement("AutoScaleMarginTypeOver"));
				panel.AppendChild(doc.CreateElement("AutoScaleMarginUpperOver"));
				panel.AppendChild(doc.CreateElement("YAxisRangeTypeOver"));
				panel.AppendChild(doc.CreateElement("FixedPanelMaxOver"));
				panel.AppendChild(doc.CreateElement("FixedPanelMinOver"));
				panel.AppendChild(doc.CreateElement("YAxisScalingTypeOver"));

				PanelData data = (PanelData) panelData[panelIdx];
				// Numeric values are formatted with InvariantCulture, so the decimal separator
				// does not depend on the user's locale. The other values are written with their
				// plain ToString form.
				panel["HeightRatio"].InnerText = data.HeightRatio.ToString(CultureInfo.InvariantCulture);

				// Index records the loop position, which is also the position used to read
				// panelData.
				panel["Index"].InnerText = panelIdx.ToString();

				panel["AutoScaleDateRangeTypeRight"].InnerText = data.AutoScaleDateRangeTypeRight.ToString();
				panel["AutoScaleDateRangeTypeLeft"].InnerText = data.AutoScaleDateRangeTypeLeft.ToString();
				panel["AutoScaleDateRangeTypeOver"].InnerText = data.AutoScaleDateRangeTypeOver.ToString();

				panel["AutoScaleMarginLowerRight"].InnerText = data.AutoScaleMarginLowerRight.ToString(CultureInfo.InvariantCulture);
				panel["AutoScaleMarginLowerLeft"].InnerText = data.AutoScaleMarginLowerLeft.ToString(CultureInfo.InvariantCulture);
				panel["AutoScaleMarginLowerOver"].InnerText = data.AutoScaleMarginLowerOver.ToString(CultureInfo.InvariantCulture);

				panel["AutoScaleMarginUpperRight"].InnerText = data.AutoScaleMarginUpperRight.ToString(CultureInfo.InvariantCulture);
				panel["AutoScaleMarginUpperLeft"].InnerText = data.AutoScaleMarginUpperLeft.ToString(CultureInfo.InvariantCulture);
				panel["AutoScaleMarginUpperOver"].InnerText = data.AutoScaleMarginUpperOver.ToString(CultureInfo.InvariantCulture);

				panel["AutoScaleMarginTypeRight"].InnerText = data.AutoScaleMarginTypeRight.ToString();
				panel["AutoScaleMarginTypeLeft"].InnerText = data.AutoScaleMarginTypeLeft.ToString();
				panel["AutoScaleMarginTypeOver"].InnerText = data.AutoScaleMarginTypeOver.ToString();

				panel["FixedPanelMaxLeft"].InnerText = data.FixedPanelMaxLeft.ToString(CultureInfo.InvariantCulture);
				panel["FixedPanelMaxOver"].InnerText = data.FixedPanelMaxOver.ToString(CultureInfo.InvariantCulture);
				panel["FixedPanelMaxRight"].InnerText = data.FixedPanelMaxRight.ToString(CultureInfo.InvariantCulture);

				panel["FixedPanelMinLeft"].InnerText = data.FixedPanelMinLeft.ToString(CultureInfo.InvariantCulture);
				panel["FixedPanelMinOver"].InnerText = data.FixedPanelMinOver.ToString(CultureInfo.InvariantCulture);
				panel["FixedPanelMinRight"].InnerText = data.FixedPanelMinRight.ToString(CultureInfo.InvariantCulture);

				panel["Maximized"].InnerText = data.Maximized.ToString();

				panel["HorizontalGridLinesIntervalLeft"].InnerText = data.HorizontalGridLinesIntervalLeft.ToString(CultureInfo.InvariantCulture);
				panel["HorizontalGridLinesIntervalRight"].InnerText = data.HorizontalGridLinesIntervalRight.ToString(CultureInfo.InvariantCulture);
				panel["HorizontalGridLinesIntervalTypeLeft"].InnerText = data.HorizontalGridLinesIntervalTypeLeft.ToString();
				panel["HorizontalGridLinesIntervalTypeRight"].InnerText = data.HorizontalGridLinesIntervalTypeRight.ToString();

				panel["YAxisRangeTypeLeft"].InnerText = data.YAxisRangeTypeLeft.ToString();
				panel["YAxisRangeTypeOver"].InnerText = data.YAxisRangeTypeOver.ToString();
				panel["YAxisRangeTypeRight"].InnerText = data.YAxisRangeTypeRight.ToString();

				panel["YAxisScalingTypeLeft"].InnerText = data.YAxisScalingTypeLeft.ToString();
				panel["YAxisScalingTypeOver"].InnerText = data.YAxisScalingTypeOver.ToString();
				panel["YAxisScalingTypeRight"].InnerText = data.YAxisScalingTypeRight.ToString();
				
				chartNode["Panels"].AppendChild(panel);
			}

			
			// Free-standing drawings are written only for non-template saves, under
			// element/…/ChartObjects.
			if (!asTemplate)
			{
				if (chartNode["ChartObjects"] != null)
					chartNode.RemoveChild(chartNode["ChartObjects"]);
				chartNode.AppendChild(doc.CreateElement("ChartObjects"));

				lock (ChartObjects)
				{
					for (int idx = 0; idx < ChartObjects.Count; idx++)
					{
						ChartObject obj = ChartObjects[idx];
						// Executions, container series and non-persistent objects are never
						// written in this section.
						if (obj is ChartExecution)
							continue;
						if (obj.Persist
							&& !(obj is ChartSeriesContainer))
						{
							// Objects attached to an instrument are skipped. So are those attached
							// to one of this chart's Bars or to an indicator in Indicators. An
							// object attached to anything else, or to bars or indicators the chart
							// does not hold, falls through and is written here.
							if (obj.AttachedTo != null)
							{
								if (obj.AttachedTo is Instrument)
									continue;
								else if (obj.AttachedTo is Bars)
								{
									bool found = false;
									foreach (Bars bars in BarsArray)
									{
										if (bars == obj.AttachedTo)
										{
											found = true;
											break;
										}
									}
									// is is a drawing tool that is attached to the bars of a strategy
									if (found)
										continue;
								}
								else if (obj.AttachedTo is IndicatorBase)
								{
									bool found = false;
									foreach(IndicatorBase indicator in Indicators)
									{
										if (obj.AttachedTo == indicator)
										{
											found = true;
											break;
										}
									}

									// this is a drawing tool that is attached to the indicator of a strategy
									if (found)
										continue;
								}
							}
							
							// MinDate as MaxTime marks an object with no time extent; only such
							// objects get LastSeen stamped in this section.
							if (obj.MaxTime == Cbi.Globals.MinDate)
								obj.LastSeen = DateTime.Now;	// the object will be deleted if it is not updated
							
							chartNode["ChartObjects"].AppendChild(doc.CreateElement("ChartObject" + idx.ToString()));
							chartNode["ChartObjects"]["ChartObject" + idx.ToString()].AppendChild(doc.CreateElement("ClassName"));
							chartNode["ChartObjects"]["ChartObject" + idx.ToString()]["ClassName"].InnerText = obj.GetType().FullName;

							// The path is resolved from element. For example, {"Chart"} at idx 2
							// gives {"Chart","ChartObjects","ChartObject2","ChartObject"}.
							string[] drawingToolElements = new string[elements.Length + 3];
							elements.CopyTo(drawingToolElements, 0);
							drawingToolElements[drawingToolElements.Length - 3] = "ChartObjects";
							drawingToolElements[drawingToolElements.Length - 2] = "ChartObject" + idx.ToString();
							drawingToolElements[drawingToolElements.Length - 1] = "ChartObject";
							serializer = new Serializer(doc, drawingToolElements, obj);
							serializer.Root = element;
							serializer.Serialize();
						}
					}
				}
			}
		}

		#region Properties
		[Gui.Design.DisplayName("Scale quantity")]
		[Description("Sets the value used for scaling into and out of a strategy.")]
		[Category("\tGeneral")]
		public int ScaleQuantity
		{
			get { return chartData.ScaleQuantity; }
			set { chartData.ScaleQuantity = value; }
		}

		[Description("Back color to paint all sell buttons")]
		[Gui.Design.DisplayName("Sell buttons color")]
		[Category("\tColor / Display")]
		public Color SellColor
		{
			get { return chartData.SellColor; }
			// Stores the color and repaints the three sell buttons at once; the buy buttons are
			// not touched.
			set
			{
				chartData.SellColor = value;
				ctrChartTraderControl.btnSellAsk.BackColor = value;
				ctrChartTraderControl.btnSellBid.BackColor = value;
				ctrChartTraderControl.btnSellMarket.BackColor = value;
			}
		}

		/// <summary>
		/// Moves selectedObject to the back among the selectable objects of a panel, so
		/// selectedObject must be set. With no bars, the list is empty and no swaps happen. The
		/// loop runs while the selected object's current z-order sits at a position above 0 in
		/// zOrderArr, swapping it with the entry just before it. It stops at position 0, or when
		/// IndexOf returns -1. Both refresh flags are raised so the drawing and selecting orders
		/// are rebuilt afterwards.
		/// </summary>
		private void SendObjectToBack(int panelIdx)
		{
			ArrayList sortedObjects = 
				(BarsArray.Length == 0)
					? new ArrayList()
					: GetSortedObjectsForSelecting(GetBarsArrayInstruments(), panelIdx);

			// Distinct z-orders are kept in the order the sorted objects yield them; objects with
			// z-orders 5, 5 and 7 give [5, 7].
			ArrayList zOrderArr = new ArrayList();
			foreach (ChartObject cObj in sortedObjects)
			{
				if (!zOrderArr.Contains(cObj.ZOrder))
					zOrderArr.Add(cObj.ZOrder);
			}

			// change the zOrder of the selected object to a value that cannot be determined by all other chart objects
			SwapZOrder(sortedObjects, selectedObject.ZOrder, tmpZOrder);
			
			int minZOrder = 0;
			// determines the smallest zOrder of all selectable chart objects smaller than the zOrder of the selected object
			while ((minZOrder = zOrderArr.IndexOf(selectedObject.ZOrder)) > 0) 
			{
				// swap the zOrder of the selected object with the chart object with the next smaller zOrder 
				SwapZOrder(sortedObjects, selectedObject.ZOrder, (int)zOrderArr[minZOrder - 1]);
			}
			
			// change the zOrder of the selected object from the temporary value back to the original value
			SwapZOrder(sortedObjects, tmpZOrder, selectedObject.ZOrder);
			
			doRefreshDrawingOrder = true;
			doRefreshSelectingOrder = true;
		}

		/// <summary>
		/// Nothing happens while the control is not activated. A visible quantity selector takes
		/// focus ahead of the chart panel, and the panel is focused only while the mouse is over
		/// the chart.
		/// </summary>
		private void SetFocus()
		{
			if (!activated)
				return;

			if (chartTrader.quantitySelector.Visible)
			{
				chartTrader.quantitySelector.Focus();
				return;
			}

			if (isMouseOnChart)
				pnlChart.Focus();
		}

		/// <summary>
		/// Shows the shared data box, fills it through InitDataBox, then returns focus to this
		/// control so key handling stays here.
		/// </summary>
		private void ShowDataBox()
		{
			Globals.ChartDataBox.Visible = true;
			Globals.ChartDataBox.BringToFront();
			InitDataBox();
			Focus();
		}

		/// <summary>
		/// The type checks run in order and the first match wins, so a type that matches several
		/// checks is handled by the earliest one. Each dialog is modal and bound to the panel under
		/// mouseY. After any branch, or none, the selection is cleared and the saved cursor is
		/// restored.
		/// </summary>
		private void ShowObjectProperties()
		{
			if (selectedObject == null)
				return;

			if (selectedObject is ChartLine)
			{
				ChartLineProperties f = new ChartLineProperties(
					this, 
					GetPanel(mouseY).panel,
					selectedObject.Name);

				f.ChartLine = (ChartLine) selectedObject;				
				f.TopMost = AlwaysOnTop;
				f.ShowDialog();
			}
			else if (selectedObject is ChartRuler)
			{
				ChartRulerProperties f = new ChartRulerProperties(
					this, 
					GetPanel(mouseY).panel,
					selectedObject.Name);

				f.ChartRuler = (ChartRuler) selectedObject;				
				f.TopMost = AlwaysOnTop;
				f.ShowDialog();
			}
			else if (selectedObject is ChartArc)
			{
				ChartLineProperties f = new ChartLineProperties(
					this, 
					GetPanel(mouseY).panel,
					selectedObject.Name);

				((ChartLine) selectedObject).GetMiddlePoint(this);
				f.ChartLine = (ChartLine) selectedObject;				
				f.TopMost = AlwaysOnTop;
				f.ShowDialog();
			}
			else if (selectedObject is ChartMarker)
			{
				ChartMarkerProperties f = new ChartMarkerProperties(
					this, 
					GetPanel(mouseY).panel,
					selectedObject.Name);

				((ChartMarker) selectedObject).GetMiddlePoint(this);

				f.ChartControl = this;
				f.ChartMarker = (ChartMarker) selectedObject;
				f.TopMost = AlwaysOnTop;
				f.ShowDialog();
			}
			else if (selectedObject is ChartShape)
			{
				ChartShapeProperties f = new ChartShapeProperties(
					this, 
					GetPanel(mouseY).panel,
					selectedObject.Name);

				((ChartShape) selectedObject).GetMiddlePoint(this);

				f.ChartControl = this;
				f.ChartShape = (ChartShape) selectedObject;
				f.TopMost = AlwaysOnTop;
				f.ShowDialog();
			}
			else if (selectedObject is ChartText)
			{
				ChartTextProperties f = new ChartTextProperties(
					this, 
					GetPanel(mouseY).panel);

				((ChartText) selectedObject).GetBounds(this);

				f.ChartControl = this;
				f.ChartText = (ChartText) selectedObject;
				f.TopMost = AlwaysOnTop;
				// Confirming a text object with empty text deletes it. The Contains check under
				// the lock keeps an object that is already gone from being removed or disposed
				// twice.
				if (f.ShowDialog() == DialogResult.OK && ((ChartText) selectedObject).Text.Length == 0)
				{
					// delete text object
					lock (ChartObjects)
					{
						if (ChartObjects.Contains(selectedObject))
						{
							ChartObjects.Remove(selectedObject);
							selectedObject.Dispose();
						}
					}
					selectedObject = null;
				}
			}
			else if (selectedObject is FibonacciRetracements)
			{
				FibonacciProperties f = new FibonacciProperties(
					this,
					GetPanel(mouseY).panel,
					selectedObject.GetType());

				f.ChartControl = this;
				f.FibonacciRetracements = (FibonacciRetracements) selectedObject;
				f.TopMost = AlwaysOnTop;
				f.ShowDialog();
			}
			else if (selectedObject is RegressionChannel)
			{
				RegressionChannelProperties f = new RegressionChannelProperties(
					this, 
					GetPanel(mouseY).panel);

				f.ChartControl = this;
				f.RegressionChannel = (RegressionChannel) selectedObject;
				f.TopMost = AlwaysOnTop;
				f.ShowDialog();
			}
			else if (selectedObject is ChartTrendChannel)
			{
				ChartTrendChannelProperties f = new ChartTrendChannelProperties(
					this, 
					GetPanel(mouseY).panel);

				f.ChartTrendChannel = (ChartTrendChannel) selectedObject;
				f.TopMost = AlwaysOnTop;
				f.ShowDialog();
			}
			
			selectedObject = null;
			pnlChart.Cursor = currentCursor;
		}

		[Description("Displays the selected account's realized PnL when flat.")]
		[Category("\tGeneral")]
		[Gui.Design.DisplayName("Show realized PnL when flat")]
		public bool ShowRealizedProfitLoss
		{
			get { return chartData.ShowRealizedProfitLoss; }
			set
			{ 
				// Recalculates the trader's profit/loss display at once, so the new setting shows
				// without waiting for the next update.
				chartData.ShowRealizedProfitLoss = value;
				ctrChartTraderControl.CalculateProfitLoss();
			}
		}

		[Gui.Design.DisplayName("Simulated order volume trigger")]
		[Description("Volume trigger for simulated entry or exit (not stop loss) stop orders.")]
		[Category("\tGeneral")]
		public int SimulatedOrderVolumeTrigger
		{
			get { return chartData.SimulatedOrderVolumeTrigger; }
			set { chartData.SimulatedOrderVolumeTrigger = value; }
		}

		[Description("Back color when the account is a simulation account.")]
		[Gui.Design.DisplayName("Simulation color")]
		[Category("\tColor / Display")]
		public Color SimulationBackColor
		{
			get { return chartData.SimulationBackColor; }
			set
			{
				// The color is always stored but is applied to the trader panel only when an
				// account is set and it is in Simulation mode.
				chartData.SimulationBackColor = value;
				if (ctrChartTraderControl.Account != null 
					&& ctrChartTraderControl.Account.Mode == Mode.Simulation)
					ctrChartTraderControl.BackColor = value;
			}
		}

		[Browsable(false)]
		public bool SnapModeBar
		{
			get { return chartData.SnapModeBar; }
			set
			{ 
				// Assignments are ignored when the process path contains devenv.exe, so setting
				// the value from the designer changes nothing. The four menu pairs then reflect
				// the two flags, and exactly one pair is checked: both false checks Disabled, and
				// both true checks BarAndPrice.
				if (Application.ExecutablePath.ToLower().IndexOf("devenv.exe") > -1)
					return;

				chartData.SnapModeBar = value;

				mnuSnapModeDisabled.Checked = snapModeDisabledMenuItem.Checked = !chartData.SnapModeBar && !chartData.SnapModePrice;
				mnuSnapModeBar.Checked = snapModeBarMenuItem.Checked = chartData.SnapModeBar && !chartData.SnapModePrice;
				mnuSnapModePrice.Checked = snapModePriceMenuItem.Checked = !chartData.SnapModeBar && chartData.SnapModePrice;
				mnuSnapModeBarAndPrice.Checked = snapModeBarPriceMenuItem.Checked = chartData.SnapModeBar && chartData.SnapModePrice;
			}
		}

		[Browsable(false)]
		public bool SnapModePrice
		{
			get { return chartData.SnapModePrice; }
			set
			{ 
				// Mirrors SnapModeBar: the same devenv.exe guard applies, and the same four
				// check-mark rules are recomputed from both flags.
				if (Application.ExecutablePath.ToLower().IndexOf("devenv.exe") > -1)
					return;

				chartData.SnapModePrice = value;

				mnuSnapModeDisabled.Checked = snapModeDisabledMenuItem.Checked = !chartData.SnapModeBar && !chartData.SnapModePrice;
				mnuSnapModeBar.Checked = snapModeBarMenuItem.Checked = chartData.SnapModeBar && !chartData.SnapModePrice;
				mnuSnapModePrice.Checked = snapModePriceMenuItem.Checked = !chartData.SnapModeBar && chartData.SnapModePrice;
				mnuSnapModeBarAndPrice.Checked = snapModeBarPriceMenuItem.Checked = chartData.SnapModeBar && chartData.SnapModePrice;
			}
		}
		#endregion
	}	
}
