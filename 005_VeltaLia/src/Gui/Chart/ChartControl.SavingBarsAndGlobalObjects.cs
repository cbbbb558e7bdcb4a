/*
 * Writes a chart's bar series and the drawing objects tied to them into an XML element, and writes
 * instrument-wide chart objects to one XML file per instrument. SaveBarsDataToXml rebuilds the
 * "Bars" child from scratch and gives each series a "Bars{i}" node. Each node gets an edited copy
 * of that series' BarsData, then either the chart objects attached to it or, for templates, the
 * BarsData with its series-specific fields stripped. Each stage has its own try/catch, so a
 * failure is logged and later stages and series still run. SaveGlobalChartObjects deletes each
 * instrument's old file before writing a new one.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Xml;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui.Chart;
using VeltaLia.Gui;
using Cursors = System.Windows.Forms.Cursors;

namespace VeltaLia.Gui.Chart
{
	public partial class ChartControl : System.Windows.Forms.UserControl, System.ICloneable, IChartData, IHotKeyProcessor
	{
		/// <summary>
		/// When asTemplate is true, chart objects are skipped and the series-specific fields are
		/// removed from the output, so only settings that can be reused remain.
		/// </summary>
		internal void SaveBarsDataToXml(XmlDocument document, XmlElement element, bool asTemplate)
		{
			// Dropping any earlier "Bars" child first means repeated saves into the same element
			// replace the data instead of adding to it.
			if (element["Bars"] != null)
				element.RemoveChild(element["Bars"]);
			element.AppendChild(document.CreateElement("Bars"));
			
			Trace.Assert(BarsArray.Length > 0, "BarsArray.Length == 0");
			
			for (int i = 0; i < BarsArray.Length; i++)
			{
				XmlElement template = null;
				Bars bars = null;
				
				// save bars data
				try
				{
					bars = BarsArray[i];
					
					// lock the bars object against concurrent modification whilst serializing
					BarsData barsData = null;
					// The copy is edited below (From, To), so the live series keeps its real range
					// while the saved one is adjusted.
					lock (inOnPaintLock) barsData = (BarsData)bars.barsData.Clone();
					template = document.CreateElement("Bars" + i);

					element["Bars"].AppendChild(template);
					// Serializer path relative to element (set as Root), so the data lands under
					// Bars/Bars{i}/Bars; the template stage later looks for BarsData at that spot.
					string[] paths = new string[3] {"Bars", "Bars" + i, "Bars"};
						
					// Rolls the start forward only if it stays within the range: From day 1, To
					// day 30, 10 days gives From day 11; with To day 8 the start is left
					// unchanged.
					if (barsData.RangeType == RangeType.CustomRange && barsData.ToRolledForwardDays > 0)
						if (barsData.From.AddDays(barsData.ToRolledForwardDays) <= barsData.To)
							barsData.From = barsData.From.AddDays(barsData.ToRolledForwardDays);

					// A range ending today, or a chart opened in realtime, is stored with the
					// open-ended Globals.MaxDate instead of a fixed end.
					barsData.To = barsData.To.Date == DateTime.Now.Date || OpenedRealtime ? Globals.MaxDate : barsData.To;
					new Serializer(document, paths, barsData) { Root = element }.Serialize();
				}
				catch (Exception e)
				{
					Trace.WriteLine("Gui.Chart.ChartControl.SaveBarsDataToXml: " + e);
					LogEventArgs.ProcessEventArgs(new LogEventArgs("Error on storing bars data (1): " + e.Message, LogLevel.Alert, LogCategory.Default));
				}
				
				// save chart objects attached to this bars object
				try
				{
					if (asTemplate == false)
					{
						if (template["ChartObjects"] != null)
							template.RemoveChild(template["ChartObjects"]);
						template.AppendChild(document.CreateElement("ChartObjects"));
						string[] paths2 = new string[2] { "Bars", "Bars" + i };
						
						// Locking the collection keeps the index j stable while the objects are
						// written.
						lock (ChartObjects)
							for (int j = 0; j < ChartObjects.Count; j++)
							{
								ChartObject o = ChartObjects[j];
								// Only persistent objects attached to this exact series are
								// written, and executions are always left out.
								if (o.AttachedTo != null && o.AttachedTo is Bars && ((Bars)o.AttachedTo) == bars && ! (o is ChartExecution) && o.Persist)
								{
									// LastSeen is stamped only for objects whose MaxTime reaches
									// the loaded start and that are shown on this series'
									// instrument.
									if (o.MaxTime >= bars.From && o.VisibleOnInstrument == bars.Instrument.FullName)
										o.LastSeen = DateTime.Now;
									
									// save how the object appears to end users
									template["ChartObjects"].AppendChild(document.CreateElement("ChartObject" + j));
									// Element names use j from the whole collection, so numbers
									// skip filtered objects (for example ChartObject0,
									// ChartObject3); ClassName records the runtime type's full
									// name.
									template["ChartObjects"]["ChartObject" + j].AppendChild(document.CreateElement("ClassName"));
									template["ChartObjects"]["ChartObject" + j]["ClassName"].InnerText = o.GetType().FullName;
									
									// Five entries: Bars, Bars{i}, ChartObjects, ChartObject{j},
									// ChartObject.
									string[] paths = new string[2 + paths2.Length + 1];
									paths2.CopyTo(paths, 0);
									paths[paths.Length - 3] = "ChartObjects";
									paths[paths.Length - 2] = "ChartObject" + j;
									paths[paths.Length - 1] = "ChartObject";
									new Serializer(document, paths, o) { Root = element }.Serialize();
								}
							}
					}
				}
				catch (Exception e)
				{
					Trace.WriteLine("Gui.Chart.ChartControl.SaveBarsDataToXml: " + e);
					LogEventArgs.ProcessEventArgs(new LogEventArgs("Error on storing bars data (2): " + e.Message, LogLevel.Alert, LogCategory.Default));
				}
				
				// remove open bars data from template so its not serialized as such
				try
				{
					if (asTemplate)
					{
						// Matching children are collected first and removed afterwards, because
						// removing nodes while enumerating the same child list would disturb the
						// enumeration.
						ArrayList remove = new ArrayList();
						if (template["Bars"] != null && template["Bars"]["BarsData"] != null)
						{
							foreach (XmlElement close in template["Bars"]["BarsData"])
								if (close.Name == "Instrument" || close.Name == "Period" || close.Name == "RangeType"
									|| close.Name == "BarsBack" || close.Name == "DaysBack"
									|| close.Name == "From" || close.Name == "To"
									|| close.Name == "IsPrimarySeries" || close.Name == "Label" || close.Name == "ToRolledForwardDays" || close.Name == "ZOrder")
								{
									remove.Add(close);
								}
							foreach (XmlElement remover in remove)
								template["Bars"]["BarsData"].RemoveChild(remover);
						}
					}
				}
				catch (Exception e)
				{
					Trace.WriteLine("Gui.Chart.ChartControl.SaveBarsDataToXml: " + e);
					LogEventArgs.ProcessEventArgs(new LogEventArgs("Error on storing bars data (3): " + e.Message, LogLevel.Alert, LogCategory.Default));
				}
			}

			try
			{
				// Diagnostic only: if nothing was written, each series is traced before the
				// assertions below fire.
				if ((element["Bars"] == null || element["Bars"].ChildNodes == null || element["Bars"].ChildNodes.Count == 0))
					foreach (Bars b in BarsArray)
						Trace.WriteLine(b.ToString());
			}
			catch (Exception e)
			{
				Trace.WriteLine("Gui.Chart.ChartControl.SaveBarsDataToXml: " + e);
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Error on storing bars data (4): " + e.Message, LogLevel.Alert, LogCategory.Default));
			}
			Trace.Assert(element["Bars"] != null, "Bars element is null");
			Trace.Assert(element["Bars"].ChildNodes != null, "Bars.ChildNodes is null");
			Trace.Assert(element["Bars"].ChildNodes.Count > 0, "Bars.ChildNodes.Count is 0");
		}

		/// <summary>
		/// Static; it works per instrument and is not tied to any one chart.
		/// </summary>
		internal static void SaveGlobalChartObjects()
		{
			string[] instruments = (string[]) GetChartObjectInstruments().ToArray(typeof(string));
			foreach (string ins in instruments)
			{
				ChartObjectCollection gChartObjects = GetGlobalChartObjects(ins);
				// One file per instrument, named after the instrument string, under the user's
				// templates\GlobalChartObject folder.
				string file = Core.UserDataDir + "templates\\GlobalChartObject\\" + ins + ".xml";

				if (File.Exists(file))
				{
					// If the old file cannot be deleted, the user is told and that instrument is
					// skipped, so its old file stays as it was.
					try { File.Delete(file); }
					catch (Exception e)
					{
						MessageBox.Show("Unable to delete existing object definition file '" + file + "': " + e.Message, "Chart Objects", MessageBoxButtons.OK, MessageBoxIcon.Error);
						continue;
					}
				}
				
				// Since the file was already deleted, an instrument without objects ends up with
				// no file at all.
				if (gChartObjects.Count == 0)
					continue;
				
				XmlDocument template = new XmlDocument();
				// The root is named after Globals.ProductName and holds the assembly version of
				// Connection.
				template.AppendChild(template.CreateElement(Globals.ProductName));
				template[Globals.ProductName].AppendChild(template.CreateElement("Version"));
				template[Globals.ProductName]["Version"].InnerText = typeof(Connection).Assembly.GetName().Version.ToString();
				
				if (template[Globals.ProductName]["ChartObjects"] != null)
					template.RemoveChild(template[Globals.ProductName]["ChartObjects"]);
				template[Globals.ProductName].AppendChild(template.CreateElement("ChartObjects"));
				XmlElement templateRoot = template[Globals.ProductName];

				ChartObjectCollection chartObjects = GetGlobalChartObjects(ins);
				// Only persistent objects attached to an Instrument are written; j again numbers
				// the elements, with gaps where objects are skipped.
				for (int j = 0; j < chartObjects.Count; j++)
				{
					ChartObject o = chartObjects[j];
					if (o.AttachedTo != null && o.AttachedTo is Instrument && o.Persist)
					{
						// save how the object appears to end users
						templateRoot["ChartObjects"].AppendChild(template.CreateElement("ChartObject" + j));
						templateRoot["ChartObjects"]["ChartObject" + j].AppendChild(template.CreateElement("ClassName"));
						templateRoot["ChartObjects"]["ChartObject" + j]["ClassName"].InnerText = o.GetType().FullName;
						
						string[] paths2 = new string[0];
						// Three entries: ChartObjects, ChartObject{j}, ChartObject, resolved under
						// the product root element.
						string[] paths = new string[2 + paths2.Length + 1];
						paths2.CopyTo(paths, 0);
						paths[paths.Length - 3] = "ChartObjects";
						paths[paths.Length - 2] = "ChartObject" + j;
						paths[paths.Length - 1] = "ChartObject";
						Serializer s = new Serializer(template, paths, o);
						s = new Serializer(template, paths, o);
						s.Root = templateRoot;
						s.Serialize();
					}
				}
				// Writes the finished document to the path that was cleared above.
				template.Save(file);
			}
		}
	}
}
