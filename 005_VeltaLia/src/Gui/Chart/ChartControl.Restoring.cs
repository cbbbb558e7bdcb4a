/*
 * Rebuilds a chart's state from saved XML and restores per-instrument global chart objects from
 * their own files. RestoreFromXml works in a fixed order: user layout, strategies, indicators with
 * their attached objects, panel geometry, then free-standing chart objects. It disables the
 * control for the whole restore and re-enables it in a finally block. RestoreGlobalChartObjects
 * loads one instrument's object file into the shared globalChartObjects table and drops objects
 * past the age limit, rewriting or deleting that file. RestrictedMenu toggles a fixed set of menu
 * items and buttons together, using one of them as the stored flag.
 */
#define TRACE
#region Using declarations
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using System.Windows.Forms;
using System.Collections;
using System.Globalization;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Security.Cryptography;
using Infragistics.Win.UltraWinDock;
using Infragistics.Win;
using Infragistics.Win.UltraWinTree;
using Infragistics.Win.UltraWinGrid;
using Wilson.ORMapper;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Db;
using VeltaLia.Gui;
using VeltaLia.Gui.Chart;
using VeltaLia.Strategy;
using VeltaLia.Indicator;
#endregion

// This namespace holds all chart objects in this project. Use this namespace for all chart object related
// classes that you make.
namespace VeltaLia.Gui.Chart
{
	public partial class ChartControl : System.Windows.Forms.UserControl, ICloneable, IChartData, IHotKeyProcessor
	{
        #region RestoreFromXml
		/// <summary>
		/// Restores into this control from element, which is the chart root because the path prefix
		/// is empty. With asTemplate true, strategies and free-standing chart objects are skipped
		/// and the template's panel list replaces the layout's. Each indicator, panel and object is
		/// restored inside its own try block, so one bad entry is skipped without aborting the
		/// rest.
		/// </summary>
		internal void RestoreFromXml(XmlDocument doc, XmlElement element, bool asTemplate)
		{
			// Every deserializer path below is built as this prefix plus fixed element names; with
			// zero entries the loop leaves chart equal to element.
			string[] path = new string[] {  };
			bool enabled = false;
			// The assignment records the current Enabled state while testing it; the finally block
			// writes it back, so a control that was already disabled stays disabled.
			if (enabled = Enabled)
			{
				Enabled = false;
			}
			try
			{
				XmlElement chart = element;
				foreach (string child in path)
				{
					if (chart == null)
						break;
					chart = chart[child];
				}
				// Only a null element stops here; returning inside the try still runs the finally
				// block but skips the license check at the end.
				if (chart == null)
					return;
				#region Restore user settings
                // Captured before any change so the panel list can later be padded back to at
                // least this many entries.
                int originalPanelCount = chartData.panelData.Count;

				// If Layout is absent or fails to deserialize, these defaults are what the later
				// panel steps build on.
				ChartData undoValues = new ChartData();
				if (chart["Layout"] != null)
				{
                    string[] pathUserSettings = new string[path.Length + 1];
                    path.CopyTo(pathUserSettings, 0);
                    pathUserSettings[pathUserSettings.Length - 1] = "Layout";
					Deserializer deserializerChartData = new Deserializer(doc, pathUserSettings, typeof(ChartData));
					deserializerChartData.Root = element;
					try
					{
						// A deserialization failure is swallowed and undoValues keeps its default
						// values.
						undoValues = (ChartData) deserializerChartData.Deserialize();
					}
					catch
					{
					}

					ComboBox cboStrategy   = ctrChartTraderControl.cboStrategy;
					ComboBox cboExitGroup = ctrChartTraderControl.EntryParameters.cboExitStrategy;
					// Both combo boxes get the same value: the saved ChartTraderStrategy text, or
					// "<None>" when that element is absent.
					object exitGroup = (chart["ChartTraderStrategy"] != null) ? chart["ChartTraderStrategy"].InnerText : "<None>";
                    cboExitGroup.SelectedItem = exitGroup;
					cboStrategy.SelectedItem = exitGroup;

					// Applies the deserialized layout to this control before strategies and
					// indicators are rebuilt.
					ChartData.Copy(undoValues, this);
				}
				#endregion

				#region Restore strategies
				// Existing strategies are always cleared, including for templates; Remove is
				// expected to shrink Strategies, otherwise this loop would not end.
				while (Strategies.Length > 0)
					Remove(Strategies[0]);
				if (!asTemplate && chart["Strategies"] != null)
				{
					foreach (XmlNode node in chart["Strategies"])
					{
						// Each child's text is used as a strategy id; single quotes are doubled so
						// the value stays inside the SQL string literal.
						SelectProcedure strategyData = new SelectProcedure(typeof(StrategyData), "select * from nt_strategy where id = '" + node.InnerText.Replace("'", "''") + "'");
						foreach (StrategyData data in VeltaLia.Db.Globals.Engine.GetObjectSet(strategyData))
						{
							// Only strategies flagged IsNinjaScript are re-added, and they come
							// back disabled and not running.
							if (data.Strategy != null && data.Strategy.IsNinjaScript)
							{
								StrategyData strategyInfo = data;
								data.Strategy.Enabled = false;
								strategyInfo.Running	  = false;
								Add(data.Strategy);
							}
						}
					}
				}
				#endregion

				#region Indicators
				// Remove all indicators
                for (int i = 0; i < Indicators.Length; i++)
                {
                    // Records the panel of every current indicator in barsPanelsToKeep while the
                    // indicators are removed below; the set is cleared right after.
                    ChartPanel p = Panels[GetPanelIdx(indicators[i])];
                    if (!barsPanelsToKeep.Contains(p))
                        barsPanelsToKeep.Add(p);
                }

				// Indicators are removed from index 0 until the array is empty, so Remove must
				// shrink the array each time.
				while (indicators.Length > 0) 
					Remove(indicators[0]);

                barsPanelsToKeep.Clear();

				// Add all of the ones we can
				if (chart["Indicators"] != null)
				{
					foreach (XmlNode node in chart["Indicators"])
					{
						try
						{
							// Get indicator settings
							string[] childPathIndicator = new string[path.Length + 3];
							path.CopyTo(childPathIndicator, 0);
							childPathIndicator[childPathIndicator.Length - 3] = "Indicators";
							childPathIndicator[childPathIndicator.Length - 2] = node.Name;
							childPathIndicator[childPathIndicator.Length - 1] = "Indicator";

							// The concrete type comes from the saved ClassName and is resolved
							// through the loaded assemblies.
							Deserializer deserializerIndicator = new Deserializer(doc, childPathIndicator, VeltaLia.Cbi.Globals.Assemblies.GetType(node["ClassName"].InnerText));
							deserializerIndicator.Root = element;
							// The deserialized instance is cloned, and that clone is what gets
							// added to the chart.
							IndicatorBase indicatorBase = (IndicatorBase) (deserializerIndicator.Deserialize() as IndicatorBase).Clone();
							if (indicatorBase == null)
								continue;
                                                                
							// Restore input and indicator properties (will restore entire tree if necessary)
							if (node["Input"] != null)
							  indicatorBase.RestoreInputFromXml(node["Input"]);

							// A missing BarsSeriesIdx element leaves the default; an empty one is
							// forced to 0 and traced; a non-numeric one throws and lands in the
							// outer catch.
							if (node["BarsSeriesIdx"] != null)
							{
								string barsSeriesIdx = node["BarsSeriesIdx"].InnerText;
								if (barsSeriesIdx != string.Empty)
										indicatorBase.chartBarsSeriesIdx = Convert.ToInt32(barsSeriesIdx);
								else
								{
									indicatorBase.chartBarsSeriesIdx = 0;
                                    Trace.WriteLine("ERROR in ChartControl.RestoreFromXml(): empty chartBarsSeriesIdx of corrupt workspace was set to bar series '0'");
								}
							}
							
							// The indicator is added before its chart objects so they can be
							// attached to it.
							AddNow(indicatorBase);

							// restore this indicators chartobjects
							XmlElement currentIndicatorXml = chart["Indicators"][node.Name];
							// Objects stored under an indicator are restored even when asTemplate
							// is true, unlike the free-standing objects further down.
							if (currentIndicatorXml["ChartObjects"] != null)
							{
								foreach (XmlNode chartObjectNode in currentIndicatorXml["ChartObjects"])
								{
									try
									{
										// Get chart object settings
										string[] childPathChartObject = new string[path.Length + 5];
										path.CopyTo(childPathChartObject, 0);
										childPathChartObject[childPathChartObject.Length - 5] = "Indicators";
										childPathChartObject[childPathChartObject.Length - 4] = node.Name;
										childPathChartObject[childPathChartObject.Length - 3] = "ChartObjects";
										childPathChartObject[childPathChartObject.Length - 2] = chartObjectNode.Name;
										childPathChartObject[childPathChartObject.Length - 1] = "ChartObject";
									
										Deserializer chartObjectDeserializer = new Deserializer(doc, childPathChartObject, typeof(ChartObject).Assembly.GetType(chartObjectNode["ClassName"].InnerText));
										chartObjectDeserializer.Root = element;
										ChartObject chartObject = (ChartObject) chartObjectDeserializer.Deserialize();
									
                            			// check for removal
                                        TimeSpan difference = DateTime.Now.Subtract(chartObject.LastSeen);
                                        // Age is whole days, rounded down. With AutoRemoveObjects
                                        // = 30, an object last seen 30.9 days ago gives 30 and is
                                        // kept, while 31.2 days gives 31 and is dropped with an
                                        // information log entry.
                                        if ((int) Math.Floor(difference.TotalDays) > ChartData.AutoRemoveObjects)
                                        {
                                            LogEventArgs.ProcessEventArgs(new LogEventArgs(string.Format("The following chart object has been removed since it is older than {0} days: {1} ({2})", ChartData.AutoRemoveObjects, chartObject.Name, chartObject.Time), LogLevel.Information));
                                            continue;
                                        }

                                        // update last seen status of object
                                        if (BarsArray.Length > 0 && (chartObject.MaxTime >= commonSession.BarsMinTime))
                                        {
                                            var barsInstruments = GetBarsArrayInstruments();
                                            if (barsInstruments.Contains(chartObject.VisibleOnInstrument))
                                                chartObject.LastSeen = DateTime.Now;
                                        }

										// attach to the indicator but keep the instrument the object was visible on
										string visibleOnInstrument = chartObject.VisibleOnInstrument;
										chartObject.AttachedTo = indicatorBase;
										chartObject.VisibleOnInstrument = visibleOnInstrument;
										// Rulers receive a reference to this control.
										if (chartObject is ChartRuler)
											(chartObject as ChartRuler).chartControl = this;
										// ChartObjects is locked for the add because the
										// collection is also locked wherever else it is changed in
										// this code.
										lock (ChartObjects)
											ChartObjects.Add(chartObject); 
									}
									catch
									{
									}
								}
							}
						}
						catch
						{
							// Failed to restore indicator. Display message that the indicator failed to restore.
							LogEventArgs.ProcessEventArgs(new LogEventArgs("Failed to restore indicator '" + node["ClassName"].InnerText + "'. Most likely (a) the implementation changed or (b) one or more properties have been renamed or removed or (c) the custom assembly which implements this indicator no longer is there.", LogLevel.Error));
						}
					}
				}
				#endregion

				#region Restore panel information
				// Panel settings are written into undoValues.panelData, which becomes
				// chartData.panelData once panels are reconciled.
				if (chart["Panels"] != null)
				{
					// For a template, the layout's panel entries are discarded so only the
					// template's panels define the list.
					if (asTemplate)
						undoValues.panelData.Clear();
					foreach (XmlNode node in chart["Panels"])
					{
						try
						{
							// Keep track of how many panels exist at our peak
							int idx = Convert.ToInt32(node["Index"].InnerText);
							while (undoValues.panelData.Count <= idx)
								undoValues.panelData.Add(new PanelData());

							PanelData panelData = (PanelData) undoValues.panelData[idx];
							// HeightRatio and Index are required; if either is missing or
							// unparsable, that panel's other settings and its AddPanel call are
							// skipped, while any padding already added remains.
							panelData.HeightRatio = Convert.ToDouble(node["HeightRatio"].InnerText, CultureInfo.InvariantCulture);
							// Each remaining setting is optional, and an absent element keeps the
							// PanelData default. Enum text must match a member name, or Enum.Parse
							// throws and the rest of this panel's settings are skipped.
							if (node["AutoScaleDateRangeTypeLeft"] != null)
								panelData.AutoScaleDateRangeTypeLeft = (AutoScaleDateRangeType) Enum.Parse(typeof(AutoScaleDateRangeType), node["AutoScaleDateRangeTypeLeft"].InnerText);
							if (node["AutoScaleDateRangeTypeOver"] != null)
								panelData.AutoScaleDateRangeTypeOver = (AutoScaleDateRangeType) Enum.Parse(typeof(AutoScaleDateRangeType), node["AutoScaleDateRangeTypeOver"].InnerText);
							if (node["AutoScaleDateRangeTypeRight"] != null)
								panelData.AutoScaleDateRangeTypeRight = (AutoScaleDateRangeType) Enum.Parse(typeof(AutoScaleDateRangeType), node["AutoScaleDateRangeTypeRight"].InnerText);
							if (node["AutoScaleMarginTypeLeft"] != null)
								panelData.AutoScaleMarginTypeLeft = (AutoScaleMarginType) Enum.Parse(typeof(AutoScaleMarginType), node["AutoScaleMarginTypeLeft"].InnerText);
							if (node["AutoScaleMarginTypeOver"] != null)
								panelData.AutoScaleMarginTypeOver = (AutoScaleMarginType) Enum.Parse(typeof(AutoScaleMarginType), node["AutoScaleMarginTypeOver"].InnerText);
							if (node["AutoScaleMarginTypeRight"] != null)
								panelData.AutoScaleMarginTypeRight = (AutoScaleMarginType) Enum.Parse(typeof(AutoScaleMarginType), node["AutoScaleMarginTypeRight"].InnerText);
							if (node["AutoScaleMarginLowerLeft"] != null)
								panelData.AutoScaleMarginLowerLeft = Convert.ToDouble(node["AutoScaleMarginLowerLeft"].InnerText, CultureInfo.InvariantCulture);
							if (node["AutoScaleMarginLowerOver"] != null)
								panelData.AutoScaleMarginLowerOver = Convert.ToDouble(node["AutoScaleMarginLowerOver"].InnerText, CultureInfo.InvariantCulture);
							if (node["AutoScaleMarginLowerRight"] != null)
								panelData.AutoScaleMarginLowerRight = Convert.ToDouble(node["AutoScaleMarginLowerRight"].InnerText, CultureInfo.InvariantCulture);
							if (node["AutoScaleMarginUpperLeft"] != null)
								panelData.AutoScaleMarginUpperLeft = Convert.ToDouble(node["AutoScaleMarginUpperLeft"].InnerText, CultureInfo.InvariantCulture);
							if (node["AutoScaleMarginUpperOver"] != null)
								panelData.AutoScaleMarginUpperOver = Convert.ToDouble(node["AutoScaleMarginUpperOver"].InnerText, CultureInfo.InvariantCulture);
							if (node["AutoScaleMarginUpperRight"] != null)
								panelData.AutoScaleMarginUpperRight = Convert.ToDouble(node["AutoScaleMarginUpperRight"].InnerText, CultureInfo.InvariantCulture);
							if (node["FixedPanelMaxLeft"] != null)
								panelData.FixedPanelMaxLeft = Convert.ToDouble(node["FixedPanelMaxLeft"].InnerText, CultureInfo.InvariantCulture);
							if (node["FixedPanelMaxOver"] != null)
								panelData.FixedPanelMaxOver = Convert.ToDouble(node["FixedPanelMaxOver"].InnerText, CultureInfo.InvariantCulture);
							if (node["FixedPanelMaxRight"] != null)
								panelData.FixedPanelMaxRight = Convert.ToDouble(node["FixedPanelMaxRight"].InnerText, CultureInfo.InvariantCulture);
							if (node["FixedPanelMinLeft"] != null)
								panelData.FixedPanelMinLeft = Convert.ToDouble(node["FixedPanelMinLeft"].InnerText, CultureInfo.InvariantCulture);
							if (node["FixedPanelMinOver"] != null)
								panelData.FixedPanelMinOver = Convert.ToDouble(node["FixedPanelMinOver"].InnerText, CultureInfo.InvariantCulture);
							if (node["FixedPanelMinRight"] != null)
								panelData.FixedPanelMinRight = Convert.ToDouble(node["FixedPanelMinRight"].InnerText, CultureInfo.InvariantCulture);
							if (node["Maximized"] != null)
								panelData.Maximized = Convert.ToBoolean(node["Maximized"].InnerText, CultureInfo.InvariantCulture);
							if (node["HorizontalGridLinesIntervalLeft"] != null)
								panelData.HorizontalGridLinesIntervalLeft = Convert.ToDouble(node["HorizontalGridLinesIntervalLeft"].InnerText, CultureInfo.InvariantCulture);
							if (node["HorizontalGridLinesIntervalRight"] != null)
								panelData.HorizontalGridLinesIntervalRight = Convert.ToDouble(node["HorizontalGridLinesIntervalRight"].InnerText, CultureInfo.InvariantCulture);
							if (node["HorizontalGridLinesIntervalTypeLeft"] != null)
								panelData.HorizontalGridLinesIntervalTypeLeft = (HorizontalGridlinesIntervalType) Enum.Parse(typeof(HorizontalGridlinesIntervalType), node["HorizontalGridLinesIntervalTypeLeft"].InnerText);
							if (node["HorizontalGridLinesIntervalTypeRight"] != null)
								panelData.HorizontalGridLinesIntervalTypeRight = (HorizontalGridlinesIntervalType) Enum.Parse(typeof(HorizontalGridlinesIntervalType), node["HorizontalGridLinesIntervalTypeRight"].InnerText);
							if (node["YAxisRangeTypeLeft"] != null)
								panelData.YAxisRangeTypeLeft = (YAxisRangeType) Enum.Parse(typeof(YAxisRangeType), node["YAxisRangeTypeLeft"].InnerText);
							if (node["YAxisRangeTypeOver"] != null)
								panelData.YAxisRangeTypeOver = (YAxisRangeType) Enum.Parse(typeof(YAxisRangeType), node["YAxisRangeTypeOver"].InnerText);
							if (node["YAxisRangeTypeRight"] != null)
								panelData.YAxisRangeTypeRight = (YAxisRangeType) Enum.Parse(typeof(YAxisRangeType), node["YAxisRangeTypeRight"].InnerText);
							if (node["YAxisScalingTypeLeft"] != null)
								panelData.YAxisScalingTypeLeft = (YAxisScalingType) Enum.Parse(typeof(YAxisScalingType), node["YAxisScalingTypeLeft"].InnerText);
							if (node["YAxisScalingTypeOver"] != null)
								panelData.YAxisScalingTypeOver = (YAxisScalingType) Enum.Parse(typeof(YAxisScalingType), node["YAxisScalingTypeOver"].InnerText);
							if (node["YAxisScalingTypeRight"] != null)
								panelData.YAxisScalingTypeRight = (YAxisScalingType) Enum.Parse(typeof(YAxisScalingType), node["YAxisScalingTypeRight"].InnerText);

							// Adds real panels until the control has one at Index.
							while (Panels.Length <= idx)
								AddPanel(false, null);
						}
						catch
						{
						}
					}

					// Pads the list to the larger of the current panel count and the count
					// captured at the start, so every existing panel has a settings entry.
					while (undoValues.panelData.Count < Panels.Length)
						undoValues.panelData.Add(new PanelData());

                    while (undoValues.panelData.Count < originalPanelCount)
                        undoValues.panelData.Add(new PanelData());
				}

				// Remove panels beyond those restored
				if (!asTemplate && Panels.Length > undoValues.panelData.Count)
				{
					// Bars on any panel beyond those restored are moved to the last restored panel, at
					// index panelData.Count - 1, before the extra panels are removed.
					int toBeRemoved = undoValues.panelData.Count;
					// Bars are collected first and moved afterwards, so BarsArray is not changed
					// while it is being enumerated.
					ArrayList barsToBeMoved = new ArrayList();
					foreach (Bars bars in BarsArray)
					{
						if (bars.Panel >= toBeRemoved)
							barsToBeMoved.Add(bars);
					}

					foreach (Bars bars in barsToBeMoved)
						RelocateBarsToPanel(bars, undoValues.panelData.Count - 1);

					while (Panels.Length > undoValues.panelData.Count)
						RemovePanel(toBeRemoved);
				}

				// ArrayList.Clone is shallow. chartData gets its own list holding the same
				// PanelData objects before undoValues is disposed.
				chartData.panelData = (ArrayList) undoValues.panelData.Clone();
				undoValues.Dispose();

				// Empty panels are removed only when no bars are still loading, because panels
				// waiting for data would otherwise look empty.
				if (pendingBarsToLoad == 0)
                    RemoveEmptyPanels();

                // Re-lays out panels for the restored height ratios.
                DoSizeChanged();
				#endregion

				#region Restore ChartObjects
				// Remove chart executions
				ArrayList toDelete = new ArrayList();
				// Execution markers are collected first and removed after the loop, because the
				// collection cannot be changed during foreach.
				lock (chartObjects)
				{
					foreach (ChartObject chartObject in chartObjects)
						if (chartObject is ChartExecution)
							toDelete.Add(chartObject);
					foreach (ChartObject chartObject in toDelete)
						chartObjects.Remove(chartObject);
				}

                // Restore chart objects
				if (!asTemplate && pendingBarsToLoad == 0 && chart["ChartObjects"] != null)
				{
					foreach (XmlNode node in chart["ChartObjects"])
					{
						try
						{
							// Path resolves to ChartObjects/<node name>/ChartObject.
							string[] childPath = new string[path.Length + 3];
							path.CopyTo(childPath, 0);
							childPath[childPath.Length - 3] = "ChartObjects";
							childPath[childPath.Length - 2] = node.Name;
							childPath[childPath.Length - 1] = "ChartObject";
						
							Deserializer deserializer = new Deserializer(doc, childPath, typeof(ChartObject).Assembly.GetType(node["ClassName"].InnerText));
							deserializer.Root = element;
							ChartObject newObject = (ChartObject) deserializer.Deserialize();
						
							// Ensure these are not rectangles being used as backgrounds for certain uses.
							if (uniqueBackgroundObjectTags.ContainsKey(newObject.Tag))
								continue;
						
							// When Visible On Instrument is not set for a ChartObject we need to set the chart to default
							if (newObject.VisibleOnInstrument == String.Empty)
								newObject.AttachedTo = Panels[newObject.Panel].barsArray.Length > 0 ? Panels[newObject.Panel].barsArray[0] : (Panels[newObject.Panel].indicators.Length > 0 ? Panels[newObject.Panel].indicators[0] : null);
						
				            // An object whose LastSeen is still MinDate has no age yet. It skips
				            // the removal check and is stamped with the current time just below.
				            if (newObject.LastSeen != VeltaLia.Cbi.Globals.MinDate)
				            {
                                // check for removal
                                TimeSpan difference = DateTime.Now.Subtract(newObject.LastSeen);
                                // Same whole-day age rule as the indicator objects: the object is
                                // dropped only when the floored day count exceeds
                                // AutoRemoveObjects.
                                if ((int)Math.Floor(difference.TotalDays) > ChartData.AutoRemoveObjects)
                                {
                                    LogEventArgs.ProcessEventArgs(new LogEventArgs(string.Format("The following chart object has been removed since it is older than {0} days: {1} ({2})", ChartData.AutoRemoveObjects, newObject.Name, newObject.Time), LogLevel.Information));
                                    continue;
                                }
				            }

                            if (newObject.LastSeen == VeltaLia.Cbi.Globals.MinDate)
                                newObject.LastSeen = DateTime.Now;

                            // A ZOrder of 0 is treated as unassigned, and the object gets a new
                            // value in the drawing-objects range.
                            if (newObject.ZOrder == 0)
                                newObject.ZOrder = GetNewZOrder((int)ZOrdersDefaults.DrawObjects);

                            lock (ChartObjects)
							{
                                ChartObjects.Add(newObject);

                                // A stale tag-to-object mapping is dropped so the tag resolves
                                // afresh to the newly added object.
                                if (tag2ChartObject.ContainsKey(newObject.Tag))
									tag2ChartObject.Remove(newObject.Tag);
							}
						
							// Hashtable.Add throws on a duplicate key; the ContainsKey check above
							// means this line is reached only for new tags.
							uniqueBackgroundObjectTags.Add(newObject.Tag, newObject.Tag);
						}
						catch {}
					}
				}
				#endregion
			}
            finally
            {
                // All cached maximum z-orders are reset to -1 whether the restore succeeds or
                // fails, so later z-order requests start from fresh values.
                maxZOrderBars = maxZOrderIndicatorsStrategies = maxZOrderGlobalObjects = maxZOrderObjects = -1;
                Enabled = enabled;
            }

            // if direct data, kick out non-advanced editions
            if (VeltaLia.Cbi.License.IsDirect && !VeltaLia.Cbi.License.IsDirectLegacy)
                ChartTraderSupported = false;
        }
		#endregion

        #region RestoreGlobalChartObjects
		/// <summary>
		/// Loads objects stored for newBars' instrument from the user's GlobalChartObject template
		/// folder. It refreshes their LastSeen and bar time, and puts them into globalChartObjects
		/// keyed by the instrument's full name.
		/// </summary>
		internal void RestoreGlobalChartObjects(Bars newBars)
		{
			string instrumentName = newBars.Instrument.FullName;
			// The file name is the instrument's full name plus .xml. With no file, the in-memory
			// entry is left untouched.
			string file = VeltaLia.Cbi.Core.UserDataDir + @"templates\GlobalChartObject\" + instrumentName + ".xml";
			if (!File.Exists(file))
				return;

			// Remove in-memory copy
			if (globalChartObjects.ContainsKey(instrumentName))
				globalChartObjects.Remove(instrumentName);

			bool objectRemoved				= false;
			bool isAtLeastOneObjectStillThere = false;
			XmlDocument xmlDocument = new XmlDocument();
			// A null XmlResolver stops the reader from fetching external resources while loading.
			XmlTextReader reader = new XmlTextReader(file);
			reader.XmlResolver = null;
			try
			{
				xmlDocument.Load(reader);
			}
			catch
			{
				return;
			}
			finally
			{
				if (reader != null) reader.Close();
			}

			// restore from workspace/template/objectfile
			// a template/file has the same structure as a workspace item
			XmlElement chart = xmlDocument[VeltaLia.Cbi.Globals.ProductName];
			if (chart["ChartObjects"] != null)
			{
				// filled here, removed out of sight, which saves writing to file twice
				ArrayList removeXmls = new ArrayList();
				foreach (XmlNode node in chart["ChartObjects"])
				{
					try
					{
						string[] childPath = new string[] {  };
						// With an empty prefix this is just ChartObjects/<node name>/ChartObject
						// relative to the root.
						childPath = new string[childPath.Length + 3];
						childPath[childPath.Length - 3] = "ChartObjects";
						childPath[childPath.Length - 2] = node.Name;
						childPath[childPath.Length - 1] = "ChartObject";

						Deserializer deserializer = new Deserializer(xmlDocument, childPath, typeof(ChartObject).Assembly.GetType(node["ClassName"].InnerText));
						deserializer.Root = chart;
						ChartObject newObject = (ChartObject) deserializer.Deserialize();

	                    // check for removal
                        TimeSpan difference = DateTime.Now.Subtract(newObject.LastSeen);
                        // Uses the same floored-day age rule as RestoreFromXml, but with no
                        // MinDate exemption here.
                        if ((int)Math.Floor(difference.TotalDays) > ChartData.AutoRemoveObjects)
                        {
                            if (xmlDocument[VeltaLia.Cbi.Globals.ProductName]["ChartObjects"][node.Name] != null)
                                removeXmls.Add(xmlDocument[VeltaLia.Cbi.Globals.ProductName]["ChartObjects"][node.Name]);

                            LogEventArgs.ProcessEventArgs(new LogEventArgs(string.Format("The following chart object has been removed since it is older than {0} days: {1} ({2})", ChartData.AutoRemoveObjects, newObject.Name, newObject.Time), LogLevel.Information));
                            objectRemoved = true;
                            continue;
                        }
                        // Objects that fail to deserialize set neither flag, so they do not keep
                        // the file from being deleted below.
                        isAtLeastOneObjectStillThere = true;

						// Reattach this chart object to global memory in-memory collection
						newObject.AttachedTo = Instrument.GetObject(instrumentName);

						if (!globalChartObjects.ContainsKey(instrumentName))
							globalChartObjects.Add(instrumentName, new ChartObjectCollection());

						ChartObjectCollection chartObjectCollection = ((ChartObjectCollection) globalChartObjects[instrumentName]);
						// The per-instrument collection is locked while the object is stamped,
						// aligned to the new bars and added.
						lock (chartObjectCollection)
						{
							newObject.LastSeen = DateTime.Now;
							newObject.UpdateBarTime(this, newBars);
							chartObjectCollection.Add(newObject);
						}
					}
					catch
					{
					}
				}

				// Remove objects with age over maximum from system
				foreach (XmlElement element in removeXmls)
					xmlDocument[VeltaLia.Cbi.Globals.ProductName]["ChartObjects"].RemoveChild(element);
			}

			// The file is written only when something expired: it is saved when at least one
			// loaded object remains, and otherwise deleted.
			if (objectRemoved)
			{
				if (isAtLeastOneObjectStillThere)
					xmlDocument.Save(file);
				else
				{
					try
					{
						File.Delete(file);
					}
					catch(Exception ex)
					{
						// A failed delete is reported to the user in a message box, and the file
						// stays on disk.
						MessageBox.Show("Unable to delete existing object definition file '" + file + "': " + ex.Message, "Chart Objects", MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
				}
			}
		}
		#endregion
        
        #region RestrictedMenu
		/// <summary>
		/// The restricted state is not stored separately; it is read back as the inverse of
		/// dataSeriesContextItem.Enabled, which the setter also writes.
		/// </summary>
		internal bool RestrictedMenu
		{
			get
			{
				return !dataSeriesContextItem.Enabled;
			}
			set
			{
				// Setting the current value does nothing, so repeated assignments do not touch the
				// controls.
				if (value == RestrictedMenu) return;
				alwaysOnTop.Enabled = alwaysOnTop.Visible = !value;
				reloadNinjaScript.Enabled = reloadNinjaScript.Visible = !value;
				reloadHistoricalData.Enabled = reloadHistoricalData.Visible = !value;
				strategiesMenuItem.Enabled									 = !value;
				btnInstrument.Enabled = instrumentsMenuItem.Enabled			 = !value;
				btnPeriod.Enabled = intervalsMenuItem.Enabled				 = !value;
				dataSeriesContextItem.Enabled = !value;
				btnDataSeries.Enabled										 = !value;
				// The strategies button also stays disabled under a Direct license, even when the
				// menu is unrestricted.
				btnStrategies.Enabled = !value && !VeltaLia.Cbi.License.IsDirect;
				// The tooltip prefers the Direct-license text. Otherwise it shows "Strategies"
				// when the strategies menu item is enabled, or the restricted text when it is not.
				btnStrategies.ToolTipText = VeltaLia.Cbi.License.IsDirect ? strategyDisabledTextDirect : strategiesMenuItem.Enabled ? "Strategies" : strategyDisabledText;
			}
		}
		#endregion

    }

}
