/*
 * Fills an export tree lazily as the user expands nodes, sets up a grid context menu from the
 * active row's status, and routes the Delete key in a data series tree. Expanding a top-level
 * instrument node scans the day, minute and tick folders under Core.DbDir for .ntd files and adds
 * one child per distinct middle name part. Expanding one of those children scans again and adds
 * one node per cycle, whose key and text gain the first and last time the files cover. Node keys
 * are '|'-joined paths, so each level's handler reads its filters back out of them.
 */
#region Using declarations
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using Infragistics.Win;
using Infragistics.Win.UltraWinEditors;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinGrid.ExcelExport;
using Infragistics.Win.UltraWinTree;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui.Grid;
#endregion
namespace VeltaLia.Data
{
	public partial class HistoricalDataManager : Form, VeltaLia.Gui.IWorkspacePersistance
	{
		private void OnBeforeExportNodeExpand(object sender, CancelableNodeEventArgs e)
        {
            e.TreeNode.Selected = true;
            exportTree.ActiveNode = e.TreeNode;
            // A node that already has children was scanned on an earlier expansion, so the folders
            // are read only once per node.
            if (e.TreeNode.Nodes.Count > 0) return;

			Cursor cur = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
			// Adding nodes can scroll the tree; the top node is saved here and restored at the end
			// so the view stays put.
			UltraTreeNode saveTopNode = exportTree.TopNode;
			
			e.TreeNode.Override.ShowExpansionIndicator = ShowExpansionIndicator.Never;
			// At level 1 the key is "instrument|part", so nodeFullKey[1] is the part used as the
			// file filter below.
			string[] nodeFullKey = e.TreeNode.Key.Split('|');
			
			if (e.TreeNode.Level == 0) // Select instrument, add file structure
			{
				UltraTreeNode node = e.TreeNode.RootNode;
				foreach (string cycleName in new string[] { "Day", "Minute", "Tick" })
				{
					// Find the file structure based on this instrument
					System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(Core.DbDir + cycleName.ToLower() + "\\" + node.Key);
					if (!dir.Exists) continue;

					// Load specific files
					System.IO.FileInfo[] fileInfo = dir.GetFiles("*.ntd");
					foreach (System.IO.FileInfo fi in fileInfo)
					{
						string fileName = fi.Name;
						string[] nameArray = fileName.Split('.');
						try
						{
							// A valid name has three dot-separated parts: a time stamp, the part
							// shown as the child node, and the extension. Any other shape is
							// logged and skipped.
							if (nameArray.Length != 3)
							{
								LogEventArgs.ProcessEventArgs(new LogEventArgs("Data.HistoricalDataManager.LoadInstruments: Corrupt data file encountered: " + fi.FullName, LogLevel.Error));
								continue;
							}
								
							// The same middle part can appear in several cycle folders; reusing an
							// existing key keeps it to one node.
							UltraTreeNode newNode = node.Nodes.IndexOf(node.Key + "|" + nameArray[1]) >= 0 ? node.Nodes[node.Key + "|" + nameArray[1]] : node.Nodes.Add(node.Key + "|" + nameArray[1], nameArray[1]);
							newNode.Override.NodeAppearance.Image = 0;
							newNode.Override.ShowExpansionIndicator = ShowExpansionIndicator.Never;
							newNode.Nodes.Override.NodeAppearance.Image = 0;
							newNode.Nodes.Override.Sort = SortType.Ascending;
						}
						catch (Exception exc) { LogEventArgs.ProcessEventArgs(new LogEventArgs("Data.HistoricalDataManager.LoadInstruments: Error creating File Structure node: " + exc.Message, LogLevel.Error)); }
					}
				}
				
				// Sorting is switched off for these children and for the root nodes before the
				// tree is re-sorted.
				node.Nodes.Override.Sort = SortType.None;
				
				exportTree.Nodes.Override.Sort = SortType.None;
				exportTree.RefreshSort();
			}
			else if (e.TreeNode.Level == 1) // Add files
			{
				UltraTreeNode rootNode = e.TreeNode.RootNode;
				UltraTreeNode parameterNode = e.TreeNode;

				// Minimums start at MaxValue and maximums at MinValue, so the first parsed stamp
				// replaces both.
				DateTime minTick   = DateTime.MaxValue;
				DateTime maxTick   = DateTime.MinValue;
				DateTime minMinute = DateTime.MaxValue;
				DateTime maxMinute = DateTime.MinValue;
				DateTime minDay    = DateTime.MaxValue;
				DateTime maxDay    = DateTime.MinValue;

				// An empty start key means no usable file was found for that cycle, and the loop
				// below skips it.
				string startKeyTick = string.Empty;
				string startKeyMinute = string.Empty;
				string startKeyDay = string.Empty;
				
				foreach (string cycleName in new string[] { "Day", "Minute", "Tick" })
				{
					// Find the file structure based on this instrument
					System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(Core.DbDir + cycleName.ToLower() + "\\" + rootNode.Key);
					if (!dir.Exists) continue;
							
					// Load specific files

					System.IO.FileInfo[] fileInfo = dir.GetFiles("*" + nodeFullKey[1] + "*.ntd");
					foreach (System.IO.FileInfo fi in fileInfo)
					{
						string fileName = fi.Name;
						string[] nameArray = fileName.Split('.');
						try
						{
							if (nameArray.Length != 3)
							{
								LogEventArgs.ProcessEventArgs(new LogEventArgs("Data.HistoricalDataManager.LoadInstruments: Corrupt data file encountered: " + fi.FullName, LogLevel.Error));
								continue;
							}
								
							// One child per cycle, keyed "instrument|part|Cycle", which is why
							// Split('|')[2] below yields the cycle name.
							if (parameterNode.Nodes.IndexOf(parameterNode.Key + "|" + cycleName) < 0)
							{
								parameterNode.Nodes.Add(parameterNode.Key + "|" + cycleName, cycleName);
								parameterNode.Nodes.Override.NodeAppearance.Image = 0;
								parameterNode.Nodes.Override.Sort = SortType.Ascending;
							}
							
							// Tick names hold an hour, minute names a day and day names a year. A
							// name that doesn't fit its format makes ParseExact throw, which the
							// catch logs before moving on to the next file.
							switch (cycleName)
							{
								case "Tick"  : DateTime test = DateTime.ParseExact(nameArray[0], "yyyyMMddHH00", CultureInfo.InvariantCulture); if (test < minTick)   minTick = test;   if (test > maxTick)   maxTick = test;   if (startKeyTick == string.Empty)   startKeyTick = parameterNode.Key + "|" + cycleName;   break;
								case "Minute": test = DateTime.ParseExact(nameArray[0], "yyyyMMdd",   CultureInfo.InvariantCulture); if (test < minMinute) minMinute = test; if (test > maxMinute) maxMinute = test; if (startKeyMinute == string.Empty) startKeyMinute = parameterNode.Key + "|" + cycleName; break;
								case "Day"   : test = DateTime.ParseExact(nameArray[0], "yyyy",       CultureInfo.InvariantCulture); if (test < minDay)    minDay = test;    if (test > maxDay)    maxDay = test;    if (startKeyDay == string.Empty)    startKeyDay = parameterNode.Key + "|" + cycleName;    break;
							}
						}
						catch (Exception exc) { LogEventArgs.ProcessEventArgs(new LogEventArgs("Data.HistoricalDataManager.LoadInstruments: Error creating File Structure node: " + exc.Message, LogLevel.Error)); }
					}
					
				}
				
				// The key now becomes "instrument|part|Cycle|start|end", both bounds formatted as
				// yyyyMMddHH00.
				foreach (string node in new string[] { startKeyTick, startKeyMinute, startKeyDay })
				{
					if (node == string.Empty) continue;
					
					UltraTreeNode currNode = parameterNode.Nodes[node];
					
					switch (node.Split('|')[2])
					{
						// The end bound is the last moment the newest file covers: a newest year Y
						// gives the last day of Y; a minute file for day D gives D at 23:59,
						// stored as D2300; a tick file for hour H gives H:59, stored with HH00 as
						// H itself.
						case "Day"   : currNode.Key = node + "|" + minDay.ToString("yyyyMMddHH00")    + "|" + maxDay.AddYears(1).AddDays(-1).ToString("yyyyMMddHH00");
									   currNode.Text = currNode.Text + " (" + minDay.ToShortDateString()    + " - " + maxDay.AddYears(1).AddDays(-1).ToShortDateString() + ")";        break;
						case "Minute": currNode.Key = node + "|" + minMinute.ToString("yyyyMMddHH00") + "|" + maxMinute.AddDays(1).AddMinutes(-1).ToString("yyyyMMddHH00");
									   currNode.Text = currNode.Text + " (" + minMinute.ToShortDateString() + " - " + maxMinute.AddDays(1).AddMinutes(-1).ToShortDateString() + ")"; break;
						case "Tick"  : currNode.Key = node + "|" + minTick.ToString("yyyyMMddHH00")   + "|" + maxTick.AddHours(1).AddMinutes(-1).ToString("yyyyMMddHH00");
									   currNode.Text = currNode.Text + " (" + minTick.ToShortDateString()   + " - " + maxTick.AddHours(1).AddMinutes(-1).ToShortDateString() + ")";  break;
					}
					
					currNode.Override.NodeAppearance.Image = 0;
				}
			}

			// Restores the scroll position and cursor saved at the start; the early return above
			// exits before either was changed.
			exportTree.TopNode = saveTopNode;
			Cursor.Current = cur;
        }

		/// <summary>
		/// Items are addressed by fixed position. With no active row, items 0 to 7 are all hidden.
		/// </summary>
		private void OnContextMenuPopup(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (grdEdit.ActiveRow == null)
			{
				grdEdit.ContextMenuStrip.Items[0].Visible = false;
				grdEdit.ContextMenuStrip.Items[1].Visible = false;
				grdEdit.ContextMenuStrip.Items[2].Visible = false;
				grdEdit.ContextMenuStrip.Items[3].Visible = false;
				grdEdit.ContextMenuStrip.Items[4].Visible = false;
				grdEdit.ContextMenuStrip.Items[5].Visible = false;
				grdEdit.ContextMenuStrip.Items[6].Visible = false;
				grdEdit.ContextMenuStrip.Items[7].Visible = false;
				return;
			}
			
			// Items 0 and 1 appear only outside edit mode; items 2 to 6 are reset so that exactly
			// one of 2 to 5 is shown below, chosen by status. Item 7 is left as it was.
			grdEdit.ContextMenuStrip.Items[0].Visible = !editNode;
			grdEdit.ContextMenuStrip.Items[1].Visible = !editNode;

			grdEdit.ContextMenuStrip.Items[2].Visible = false;
			grdEdit.ContextMenuStrip.Items[3].Visible = false;
			grdEdit.ContextMenuStrip.Items[4].Visible = false;
			grdEdit.ContextMenuStrip.Items[5].Visible = false;
			grdEdit.ContextMenuStrip.Items[6].Visible = false;

			// Any status other than Added, Excluded or Changed shows item 2.
			switch (grdEdit.ActiveRow.Cells["Status"].Text)
			{
				case "Added":
					grdEdit.ContextMenuStrip.Items[3].Visible = true;
					break;
				case "Excluded":
					grdEdit.ContextMenuStrip.Items[4].Visible = true;
					break;
				case "Changed":
					grdEdit.ContextMenuStrip.Items[5].Visible = true;
					break;
				default:
					grdEdit.ContextMenuStrip.Items[2].Visible = true;
					break;
			}

			// Item 6 appears only in edit mode with two or more selected rows.
			if (editNode && grdEdit.Selected.Rows.Count >= 2)
				grdEdit.ContextMenuStrip.Items[6].Visible = true;
		}

		/// <summary>
		/// Keys other than Delete are passed on unhandled.
		/// </summary>
		private void OndataSeriesTreeKeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode != Keys.Delete)
			{
				e.Handled = false;
				return;
			}

			// Edit structure
			if (dataSeriesTree.ActiveNode != null && dataSeriesTree.ActiveNode.Level >= 1 && dataSeriesTree.ActiveNode.Key.Split('|')[1] == "Edit")
			{
				// A node at level 1 or deeper whose second key segment is "Edit" has its changes
				// removed instead of being deleted.
				OnRemoveTreeNodeChanges(this, new EventArgs());
				return;
			}

			OnDeleteNode(this, new EventArgs());
		}	
    }
}
