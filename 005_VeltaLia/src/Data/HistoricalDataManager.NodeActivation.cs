/*
 * Loads a historical data series into the edit grid when a tree node is activated, and finishes an
 * export once the requested bars arrive. Node keys are '|'-separated: the second field is the
 * market data type or "Edit", the third is the period type, and the fourth, fifth or sixth is the
 * file stamp for day, minute or tick data. Activating a data node reads the matching .ntd file
 * under a shared lock and fills grdEdit. It then overlays the series' logged edits from
 * barsEditDictionary as Added, Changed or Excluded rows. OnBar is a one-shot handler that trims
 * the exported bars to the requested range, dumps them to exportSaveFileName and re-enables the
 * export controls.
 */
namespace VeltaLia.Data
{
    public partial class HistoricalDataManager : System.Windows.Forms.Form, VeltaLia.Gui.IWorkspacePersistance
    {
        /// <summary>
        /// Handles two kinds of node. Edit nodes at level 2 or deeper, whose key's second field is
        /// "Edit", hand off to LoadEditGrid. Data nodes at level 3 or deeper with no children are
        /// read from disk and shown. Other nodes do nothing. Before either load, pending changes
        /// are offered for save, and Cancel leaves the grid as it was.
        /// </summary>
        private void OnAfterTreeNodeActivate(object sender, Infragistics.Win.UltraWinTree.NodeEventArgs e)
		{
			if (dataSeriesTree.ActiveNode == null)
				return;

			// if selected node is an edit node
			if (dataSeriesTree.ActiveNode.Level >= 2 && dataSeriesTree.ActiveNode.Key.Split('|')[1] == "Edit")
			{
				// currentNodeKey and editNode are set before the save prompt, so they change even
				// if the user then cancels.
				currentNodeKey = dataSeriesTree.ActiveNode.Key.Split('|');
                editNode = true;

				// prompt to save of there are unsaved changes
				if (grdEdit.Rows.Count > 0 && btnSaveEdits.Enabled)
				{
					// No discards through UndoRecentChanges and Yes commits through SaveEdits;
					// either one runs before the edit grid is reloaded, so the old series' changes
					// are settled first.
					System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show("Data changes have not been saved. Do you want to Save?", "Save Data Changes", System.Windows.Forms.MessageBoxButtons.YesNoCancel, System.Windows.Forms.MessageBoxIcon.Question);
				
					if (result == System.Windows.Forms.DialogResult.Cancel)
						return;
					else if (result == System.Windows.Forms.DialogResult.No)
						UndoRecentChanges();
					else if (result == System.Windows.Forms.DialogResult.Yes)
						SaveEdits();
				}

                LoadEditGrid();
				return;
			}

			// has node already been populated
			if (dataSeriesTree.ActiveNode.Nodes.Count <= 0 && dataSeriesTree.ActiveNode.Level >= 3)
			{
				// The key's third field names the PeriodType, and Enum.Parse throws if it matches
				// no member.
				currentNodeKey		= dataSeriesTree.ActiveNode.Key.Split('|');
				PeriodType type	= (PeriodType) System.Enum.Parse(typeof(PeriodType), currentNodeKey[2]);
				
				if (type == PeriodType.Day && dataSeriesTree.ActiveNode.Level < 3
					|| type == PeriodType.Minute && dataSeriesTree.ActiveNode.Level < 4
					|| type == PeriodType.Tick && dataSeriesTree.ActiveNode.Level < 5)
					return;
				
				// prompt to save if there are unsaved changes
				if (btnSaveEdits.Enabled)
				{
					// This prompt depends only on btnSaveEdits.Enabled, while the edit-node branch
					// also requires rows in the grid.
					System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show("Data changes have not been saved. Do you want to Save?", "Save Data Changes", System.Windows.Forms.MessageBoxButtons.YesNoCancel, System.Windows.Forms.MessageBoxIcon.Question);
				
					if (result == System.Windows.Forms.DialogResult.Cancel)
						return;
					else if (result == System.Windows.Forms.DialogResult.No)
						UndoRecentChanges();
					else if (result == System.Windows.Forms.DialogResult.Yes)
						SaveEdits();
				}						

				
				// The previous cursor is kept so that the read-failure path and the normal end can
				// restore it.
				System.Windows.Forms.Cursor oldCursor = System.Windows.Forms.Cursor.Current;
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
				
				// Cleared before the grid is refilled, so entries from the previous series do not
				// carry over.
				listindex2BarsEditCreate.Clear();
				// The instrument is looked up by the root node's text, and a null result ends the
				// handler without loading.
				Cbi.Instrument  instrument		= ExternalAdapter.GetInstrument(dataSeriesTree.ActiveNode.RootNode.Text);
				MarketDataType  marketDataType	= (MarketDataType) System.Enum.Parse(typeof(MarketDataType), currentNodeKey[1]);

				if (instrument == null)
					return;
				
				// editNode is cleared only after a valid instrument has been found.
				editNode = false;
				// The Bars object spans MinDate to MaxDate with period value 1, so no bar read
				// from the file is cut off by range. It is disposed at the end of the using block,
				// after the grid has copied its values.
				using (Bars bars = new Bars(instrument, new Period(type, 1, marketDataType), Cbi.Globals.MinDate, Cbi.Globals.MaxDate, false, false))
				{	
					// stamp comes from key field 3 for Day, 4 for Minute and 5 for Tick, and the
					// path becomes "<data dir>\<stamp>.<market data type>.ntd".
					string stamp	= type == PeriodType.Day ? currentNodeKey[3] : type == PeriodType.Minute ? currentNodeKey[4] : currentNodeKey[5];
					string fileName	= string.Format("{0}\\{1}.{2}.ntd", BarsBytes.GetDataDir(type, instrument), stamp, currentNodeKey[1]);
					
					// try to read historical data file
					try
					{
                        // The lock on DataServer.syncBarsBytesFiles keeps this read from
                        // interleaving with other code that takes the same lock around these
                        // files. A missing file is not an error: the bars stay empty and an empty
                        // grid is shown.
                        lock (VeltaLia.Server.DataServer.syncBarsBytesFiles)
                        {
                            if (System.IO.File.Exists(fileName))
                            {
                                Bytes bytes = new Bytes(Cbi.Globals.ReadAllBytes(fileName));
                                new BarsBytes(new Period(type, 1, marketDataType), instrument, true).
                                    FromBytes(bytes, false, bars, Cbi.Globals.MinDate, false);
                            }
                        }
					}
					catch (System.Exception exception)
					{
						// Any read or parse failure is traced and logged as an Alert naming the
						// file. The handler then ends with the cursor restored and the grid
						// untouched.
						System.Diagnostics.Trace.WriteLine("ERROR: Data.HistoricalDataManager.OnAfterTreeNodeActivate: " + exception);
						
						Cbi.LogEventArgs log = new Cbi.LogEventArgs("Unable to read data file '" + fileName + "'", Cbi.LogLevel.Alert);
						Cbi.LogEventArgs.ProcessEventArgs(log);
						System.Windows.Forms.Cursor.Current = oldCursor;
						return;
					}

					// The current* fields switch to the new series only after a successful read.
					currentInstrument			= instrument;
					currentMarketDataType		= marketDataType;
					currentPeriodType			= type;
					
					// Parsed with the invariant culture from the same key field as stamp, using
					// "yyyy", "yyyyMMdd" or "yyyyMMddHH00". It later bounds which removed bars are
					// shown.
					currentDataFileStamp		= type == PeriodType.Day ? System.DateTime.ParseExact(currentNodeKey[3], "yyyy", System.Globalization.CultureInfo.InvariantCulture)
										: type == PeriodType.Minute ? System.DateTime.ParseExact(currentNodeKey[4], "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture)
										: System.DateTime.ParseExact(currentNodeKey[5], "yyyyMMddHH00", System.Globalization.CultureInfo.InvariantCulture);
					
					// Freshly read data has no unsaved changes, so the modified flag and the save
					// button are cleared.
					btnSaveEdits.Enabled	= isModified = false;
					grdEdit.DataTable.Rows.Clear();
					GridResetColumns();
					
					// The cell-update handlers are detached while rows are filled and the edit log
					// is overlaid, so those programmatic writes do not reach them. They are
					// reattached after the overlay.
					grdEdit.BeforeCellUpdate	-= new Infragistics.Win.UltraWinGrid.BeforeCellUpdateEventHandler(OnBeforeCellUpdate);
					grdEdit.AfterCellUpdate		-= new Infragistics.Win.UltraWinGrid.CellEventHandler(OnAfterCellUpdate);

					grdEdit.DisplayLayout.Bands[0].Columns["Date"].Hidden					= false;
						grdEdit.DisplayLayout.Bands[0].Columns["Date"].ExcludeFromColumnChooser = Infragistics.Win.UltraWinGrid.ExcludeFromColumnChooser.False;

					// Minute and tick data also show a Time column. Minute uses the short time
					// format "t"; tick uses the long format "T" with a matching input mask so that
					// seconds show and can be typed.
					if (currentPeriodType == PeriodType.Minute || currentPeriodType == PeriodType.Tick)
					{
						if (currentPeriodType == PeriodType.Minute)
							grdEdit.DisplayLayout.Bands[0].Columns["Time"].Format = "t";
						else
						{
							grdEdit.DisplayLayout.Bands[0].Columns["Time"].Format		= "T";
							grdEdit.DisplayLayout.Bands[0].Columns["Time"].MaskInput	= "{longtime}";
						}
						
						grdEdit.DisplayLayout.Bands[0].Columns["Time"].Hidden						= false;
						grdEdit.DisplayLayout.Bands[0].Columns["Time"].ExcludeFromColumnChooser		= Infragistics.Win.UltraWinGrid.ExcludeFromColumnChooser.False;
					}

					// format edit grid based upon tickSize 
					if (instrument.MasterInstrument.TickSize.ToString().Length > 4)
					{
						string displayFormat	= "0.";
						double tickSize			= instrument.MasterInstrument.TickSize;
						string tickSizeString	= tickSize.ToString();
						// Very small tick sizes may print in exponent form. For "1E-05" (length 5,
						// below 0.0001) the last two characters give 5, and tickSizeString becomes
						// "0.00000".
						if (instrument.MasterInstrument.TickSize < 0.0001 && tickSizeString.Length == 5)
						{
							// check for sci notation and adjust
							int count	= int.Parse(tickSizeString.Substring(tickSizeString.Length - 2, 2));
							tickSizeString = displayFormat;
							for(int i = 0; i < count; i++)
								tickSizeString += "0";
						}
						// One "0" is added per digit after "0.": "0.0025" gives "0.0000" and the
						// mask "{double:12.4}", and the "1E-05" case gives "0.00000" and
						// "{double:12.5}".
						for (int i = 2; i < tickSizeString.Length; i++)
							displayFormat += "0";
			
						// string out mask
						string gridMask	= string.Format("{{double:12.{0}}}", tickSizeString.Length - 2);

						// set display format by PeriodType
						if (currentPeriodType == PeriodType.Tick)
						{
							// single row price grid settings
							grdEdit.DisplayLayout.Bands[0].Columns["Price"].Format		= displayFormat;
							grdEdit.DisplayLayout.Bands[0].Columns["Price"].MaskInput	= gridMask;
						}
						else
						{
							grdEdit.DisplayLayout.Bands[0].Columns["Open"].Format		= displayFormat;
							grdEdit.DisplayLayout.Bands[0].Columns["High"].Format		= displayFormat;
							grdEdit.DisplayLayout.Bands[0].Columns["Low"].Format		= displayFormat;
							grdEdit.DisplayLayout.Bands[0].Columns["Close"].Format		= displayFormat;

							grdEdit.DisplayLayout.Bands[0].Columns["Open"].MaskInput	= gridMask;
							grdEdit.DisplayLayout.Bands[0].Columns["High"].MaskInput	= gridMask;
							grdEdit.DisplayLayout.Bands[0].Columns["Low"].MaskInput		= gridMask;
							grdEdit.DisplayLayout.Bands[0].Columns["Close"].MaskInput	= gridMask;
						}
					}
					else if (currentPeriodType == PeriodType.Tick)
					{
						// single row price grid settings
						grdEdit.DisplayLayout.Bands[0].Columns["Price"].ResetFormat();
						grdEdit.DisplayLayout.Bands[0].Columns["Price"].ResetMaskInput();
					}
					else
					{
						grdEdit.DisplayLayout.Bands[0].Columns["Open"].ResetFormat();
						grdEdit.DisplayLayout.Bands[0].Columns["High"].ResetFormat();
						grdEdit.DisplayLayout.Bands[0].Columns["Low"].ResetFormat();
						grdEdit.DisplayLayout.Bands[0].Columns["Close"].ResetFormat();

						grdEdit.DisplayLayout.Bands[0].Columns["Open"].ResetMaskInput();
						grdEdit.DisplayLayout.Bands[0].Columns["High"].ResetMaskInput();
						grdEdit.DisplayLayout.Bands[0].Columns["Low"].ResetMaskInput();
						grdEdit.DisplayLayout.Bands[0].Columns["Close"].ResetMaskInput();
					}

					// Tick data shows a single Price column, while bar data shows Open, High, Low
					// and Close.
					if (currentPeriodType == PeriodType.Tick)
					{
						grdEdit.DisplayLayout.Bands[0].Columns["Price"].Hidden					= false;
							grdEdit.DisplayLayout.Bands[0].Columns["Price"].ExcludeFromColumnChooser = Infragistics.Win.UltraWinGrid.ExcludeFromColumnChooser.False;
					}
					else
					{
						grdEdit.DisplayLayout.Bands[0].Columns["Open"].Hidden					= false;
						grdEdit.DisplayLayout.Bands[0].Columns["High"].Hidden					= false;
						grdEdit.DisplayLayout.Bands[0].Columns["Low"].Hidden					= false;
						grdEdit.DisplayLayout.Bands[0].Columns["Close"].Hidden					= false;

						grdEdit.DisplayLayout.Bands[0].Columns["Open"].ExcludeFromColumnChooser	= Infragistics.Win.UltraWinGrid.ExcludeFromColumnChooser.False;
						grdEdit.DisplayLayout.Bands[0].Columns["High"].ExcludeFromColumnChooser	= Infragistics.Win.UltraWinGrid.ExcludeFromColumnChooser.False;
						grdEdit.DisplayLayout.Bands[0].Columns["Low"].ExcludeFromColumnChooser	= Infragistics.Win.UltraWinGrid.ExcludeFromColumnChooser.False;
						grdEdit.DisplayLayout.Bands[0].Columns["Close"].ExcludeFromColumnChooser	= Infragistics.Win.UltraWinGrid.ExcludeFromColumnChooser.False;
					}
					
					grdEdit.DisplayLayout.Bands[0].Columns["Volume"].Hidden					= false;
					grdEdit.DisplayLayout.Bands[0].Columns["Status"].Hidden					= false;
					
					grdEdit.DisplayLayout.Bands[0].Columns["Volume"].ExcludeFromColumnChooser	= Infragistics.Win.UltraWinGrid.ExcludeFromColumnChooser.False;
					grdEdit.DisplayLayout.Bands[0].Columns["Status"].ExcludeFromColumnChooser	= Infragistics.Win.UltraWinGrid.ExcludeFromColumnChooser.False;
					
					// The node text is rewritten with the number of items read: 1234 bars give
					// "(1,234 items)" and one bar gives "(1 item)". Tick nodes show the hour
					// before the stamp, matching the range (stamp - 1 h, stamp] used for removed
					// ticks below.
					switch (dataSeriesTree.ActiveNode.Key.Split('|')[2])
					{
						case "Day":
							dataSeriesTree.ActiveNode.Text = dataSeriesTree.ActiveNode.Key.Split('|')[3] + " (" + bars.Count.ToString("#,##0", Cbi.Globals.CurrentCulture) + (bars.Count == 1 ? " item)" : " items)");
							break;
						case "Minute":
							System.DateTime date = System.DateTime.ParseExact(dataSeriesTree.ActiveNode.Key.Split('|')[4], "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
							dataSeriesTree.ActiveNode.Text = date.ToString(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern) + " (" + bars.Count.ToString("#,##0", Cbi.Globals.CurrentCulture) + (bars.Count == 1 ? " item)" : " items)");
							break;
						case "Tick":
							date = System.DateTime.ParseExact(dataSeriesTree.ActiveNode.Key.Split('|')[5], "yyyyMMddHH00", System.Globalization.CultureInfo.InvariantCulture);
							dataSeriesTree.ActiveNode.Text = date.AddHours(-1).ToString(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern) + " (" + bars.Count.ToString("#,##0", Cbi.Globals.CurrentCulture) + (bars.Count == 1 ? " item)" : " items)");
							break;
					}

					grdEdit.BeginUpdate();
					// load data into grid
					for (int i = 0; i < bars.Count; i++)
					{
						// Each row is inserted at index 0, so the grid holds the bars in reverse
						// order until the sort below.
						Infragistics.Win.UltraWinDataSource.UltraDataRow row = grdEdit.DataTable.Rows.Insert(0, true);
							// Date and Time both receive the full bar timestamp, and the column
							// formats decide what each one shows.
							row.SetCellValue("Date", bars.GetTime(i));
						if (currentPeriodType == PeriodType.Minute || currentPeriodType == PeriodType.Tick)
							row.SetCellValue("Time", bars.GetTime(i));

						if (currentPeriodType == PeriodType.Tick)
							row.SetCellValue("Price", bars.GetClose(i));
						else
						{
							row.SetCellValue("Open",  bars.GetOpen(i));
							row.SetCellValue("High",  bars.GetHigh(i));
							row.SetCellValue("Low",	  bars.GetLow(i));
							row.SetCellValue("Close", bars.GetClose(i));
						}
						row.SetCellValue("Volume",	  bars.GetVolume(i));
					}
					grdEdit.EndUpdate();
					
					grdEdit.ForceResize();
				}
				
				// The edit log is kept per instrument, market data type and period, not per file.
				// Insert and Update can only mark rows already in the grid, while Remove filters
				// by time so that only removals inside the loaded file are shown.
				barsEditCollection = barsEditDictionary[currentInstrument, currentMarketDataType, currentPeriodType];
				if (barsEditCollection == null)		// no edit log yet: the edits of this series start afresh
					barsEditDictionary.Add(currentInstrument, currentMarketDataType, currentPeriodType, barsEditCollection = new BarsEditCollection());
				foreach (BarsEdit barsEdit in barsEditCollection)
				{
					// Every case compares the Date cell's DateTime with barsEdit.Time exactly, so
					// an edit applies only to rows with that same timestamp.
					switch (barsEdit.Operation)
					{
						case (Cbi.Operation.Insert):
						{
							// For ticks, a match also needs Price to equal barsEdit.Open and the
							// row not to be marked Added yet. Bar data stops at the first match,
							// but tick data keeps scanning, so every matching unmarked row is
							// marked.
							foreach (Infragistics.Win.UltraWinGrid.UltraGridRow row in grdEdit.Rows)
							{
								if ((System.DateTime)(row.Cells["Date"].Value) == barsEdit.Time && (currentPeriodType != PeriodType.Tick || (double)(row.Cells["Price"].Value) == barsEdit.Open && (row.Cells["Status"].Value is System.DBNull || (string) (row.Cells["Status"].Value) != "Added")))
								{
									row.Appearance.BackColor	= System.Drawing.Color.LightGreen;
									row.Cells["Status"].Value	= "Added";
									if (currentPeriodType != PeriodType.Tick)
										break;
								}
							}
							break;
						}
						case (Cbi.Operation.Update):
						{
							foreach (Infragistics.Win.UltraWinGrid.UltraGridRow row in grdEdit.Rows)
							{
								// For ticks, the Price must equal the edited value unless the edit
								// kept the original price. The first matching row not yet Changed
								// is marked, and the search stops.
								if ((System.DateTime)(row.Cells["Date"].Value) == barsEdit.Time && (currentPeriodType != PeriodType.Tick || (double)(row.Cells["Price"].Value) == barsEdit.Open || barsEdit.Open == barsEdit.OriginalOpen) && (row.Cells["Status"].Value is System.DBNull || (string) (row.Cells["Status"].Value) != "Changed"))
								{
									// A field whose new value is double.MinValue (long.MinValue
									// for Volume) was not edited and keeps its normal look. Each
									// edited cell turns yellow and gets its original value as a
									// tooltip.
									if (currentPeriodType == PeriodType.Tick && barsEdit.Open != double.MinValue)
									{
										row.Cells["Price"].ToolTipText			= "Original Value: " + barsEdit.OriginalOpen;
										row.Cells["Price"].Appearance.BackColor	= System.Drawing.Color.Yellow;
									}
									else
									{
										if (barsEdit.Open != double.MinValue)
										{
											row.Cells["Open"].ToolTipText			= "Original Value: " + barsEdit.OriginalOpen;
											row.Cells["Open"].Appearance.BackColor	= System.Drawing.Color.Yellow;
										}
										if (barsEdit.High != double.MinValue)
										{
											row.Cells["High"].ToolTipText			= "Original Value: " + barsEdit.OriginalHigh;
											row.Cells["High"].Appearance.BackColor	= System.Drawing.Color.Yellow;
										}
										if (barsEdit.Low != double.MinValue)
										{
											row.Cells["Low"].ToolTipText			= "Original Value: " + barsEdit.OriginalLow;
											row.Cells["Low"].Appearance.BackColor	= System.Drawing.Color.Yellow;
										}
										if (barsEdit.Close != double.MinValue)
										{
											row.Cells["Close"].ToolTipText			= "Original Value: " + barsEdit.OriginalClose;
											row.Cells["Close"].Appearance.BackColor	= System.Drawing.Color.Yellow;
										}
									}
									if (barsEdit.Volume != long.MinValue)
									{
										row.Cells["Volume"].ToolTipText			= "Original Value: " + barsEdit.OriginalVolume;
										row.Cells["Volume"].Appearance.BackColor= System.Drawing.Color.Yellow;
									}
				
									row.Cells["Status"].Value					= "Changed";
									row.Cells["Status"].Appearance.BackColor	= System.Drawing.Color.Yellow;
									break;
								}
							}
							break;
						}
						case (Cbi.Operation.Remove):
							// don't display excluded node from days not loaded
							if (currentPeriodType == PeriodType.Tick && (barsEdit.Time <= currentDataFileStamp.AddHours(-1) || barsEdit.Time > currentDataFileStamp))
								break;
							
							// The three tests keep removed bars to the loaded file's span: (stamp
							// - 1 h, stamp] for Tick, (stamp, stamp + 1 day] for Minute and
							// (stamp, stamp + 1 year] for Day.
							if (currentPeriodType == PeriodType.Minute && (barsEdit.Time <= currentDataFileStamp || barsEdit.Time > currentDataFileStamp.AddDays(1)))
								break;

							if (currentPeriodType == PeriodType.Day && (barsEdit.Time <= currentDataFileStamp || barsEdit.Time > currentDataFileStamp.AddYears(1)))
								break;

							// A removed bar has no row in the file, so it is appended with its
							// original values and marked Excluded.
							Infragistics.Win.UltraWinDataSource.UltraDataRow excludedRow = grdEdit.DataTable.Rows.Add(true);
							excludedRow.SetCellValue("Date", barsEdit.Time);
								if (currentPeriodType == PeriodType.Minute || currentPeriodType == PeriodType.Tick)
									excludedRow.SetCellValue("Time", barsEdit.Time);
							
							if (currentPeriodType == PeriodType.Tick)
								excludedRow.SetCellValue("Price", barsEdit.OriginalOpen);
							else
							{
								excludedRow.SetCellValue("Open",  barsEdit.OriginalOpen);
								excludedRow.SetCellValue("High",  barsEdit.OriginalHigh);
								excludedRow.SetCellValue("Low",   barsEdit.OriginalLow);
								excludedRow.SetCellValue("Close", barsEdit.OriginalClose);
							}
							excludedRow.SetCellValue("Volume",	  barsEdit.OriginalVolume);
							excludedRow.SetCellValue("Status", "Excluded");
							// GetRowWithListIndex maps the data row's source index to its grid
							// row, so the red colour lands on the appended row whatever the
							// display order.
							grdEdit.Rows.GetRowWithListIndex(excludedRow.Index).Appearance.BackColor = System.Drawing.Color.Red;
							break;
					}
				}

				grdEdit.BeforeCellUpdate	+= new Infragistics.Win.UltraWinGrid.BeforeCellUpdateEventHandler(OnBeforeCellUpdate);
				grdEdit.AfterCellUpdate		+= new Infragistics.Win.UltraWinGrid.CellEventHandler(OnAfterCellUpdate);
				
				#region Sorting on last column first
				
				// Day grids sort by Date, and intraday grids by Time, which holds the full
				// timestamp. An ascending sort is applied, refreshed and painted, and then the
				// indicator is switched to descending.
				if (currentPeriodType != PeriodType.Minute && currentPeriodType != PeriodType.Tick)
					grdEdit.DisplayLayout.Bands[0].Columns["Date"].SortIndicator	= Infragistics.Win.UltraWinGrid.SortIndicator.Ascending;
				else
					grdEdit.DisplayLayout.Bands[0].Columns["Time"].SortIndicator	= Infragistics.Win.UltraWinGrid.SortIndicator.Ascending;

				grdEdit.DisplayLayout.Bands[0].SortedColumns.RefreshSort(false);
				
				grdEdit.Update();
				
				if (currentPeriodType != PeriodType.Minute && currentPeriodType != PeriodType.Tick)
					grdEdit.DisplayLayout.Bands[0].Columns["Date"].SortIndicator	= Infragistics.Win.UltraWinGrid.SortIndicator.Descending;
				else
					grdEdit.DisplayLayout.Bands[0].Columns["Time"].SortIndicator	= Infragistics.Win.UltraWinGrid.SortIndicator.Descending;
				#endregion

				// With rows present, the scroll region starts at the first row in display order.
				if (grdEdit.Rows.Count > 0)
					grdEdit.ActiveRowScrollRegion.FirstRow = grdEdit.Rows[0];

				System.Windows.Forms.Cursor.Current = oldCursor;
			}
		}

		/// <summary>
		/// Export callback for bars requested elsewhere. It detaches itself first so that it runs
		/// once per request. Every exit ends the progress display and re-enables either the export
		/// controls or the form.
		/// </summary>
		private void OnBar(object sender, Data.BarUpdateEventArgs e)
        {
			e.Bars.Bar -= new Data.BarUpdateEventHandler(OnBar);
			
			// InvalidInstrument gets its own message, while any other error shows the native error
			// text with its code.
			if (e.Error == VeltaLia.Cbi.ErrorCode.InvalidInstrument)
			{
				System.Windows.Forms.MessageBox.Show("No historical data found for this instrument", Cbi.Globals.ProductName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
				exportTree.Enabled = btnExport.Enabled = panel8.Enabled = true;
				Gui.Globals.Progress.Terminate();
				return;
			}
			else if (e.Error != VeltaLia.Cbi.ErrorCode.NoError)
			{
				System.Windows.Forms.MessageBox.Show(e.NativeError + " (" + e.Error + ")", Cbi.Globals.ProductName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
				exportTree.Enabled = btnExport.Enabled = panel8.Enabled = true;
				Gui.Globals.Progress.Terminate();
				return;
			}
			
			// Only an Insert update carries data to export, so other operations just end the
			// export.
			if (e.Operation != Cbi.Operation.Insert)
			{
				exportTree.Enabled = btnExport.Enabled = panel8.Enabled = true;
				Gui.Globals.Progress.Terminate();
				return;
			}
			
			if (e.Bars.Count == 0)
			{
				System.Windows.Forms.MessageBox.Show("No historical data found", Cbi.Globals.ProductName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
				exportTree.Enabled = btnExport.Enabled = panel8.Enabled = true;
				Gui.Globals.Progress.Terminate();
				return;
			}
			
			// this logic prevents duplicates at the From date boundary
			if (e.Bars.GetTime(0).Equals(e.Bars.From.Date))
			{
    				// The start is trimmed through memBars or through the Bars object, depending
    				// on UseMemBars.
    				if (e.Bars.UseMemBars)
	    				e.Bars.memBars.RemoveFromBegin(e.Bars.Count - 1);
    				else
	    				e.Bars.TrimStart(e.Bars.Count - 1);
			}
				
			// The end is trimmed at one second past midnight of the To date, again through memBars
			// or Bars, depending on UseMemBars.
			if (e.Bars.UseMemBars)
				e.Bars.memBars.RemoveFromEnd(e.Bars.To.Date.AddSeconds(1));
			else
				e.Bars.TrimEndIntraday(e.Bars.To.Date.AddSeconds(1));
				
			// Progress ends before the file is written. Dump then writes the bars to
			// exportSaveFileName with ';' separators, and its result chooses the message. The bars
			// are disposed on both paths.
			Gui.Globals.Progress.Terminate();

			// Historical data successfully exported			
			if (e.Bars.Dump(exportSaveFileName, ';', true))
			{
				e.Bars.Dispose();
				exportTree.Enabled = btnExport.Enabled = panel8.Enabled = true;

				System.Windows.Forms.MessageBox.Show("Historical data successfully exported", Cbi.Globals.ProductName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
			}
			else
			{
				e.Bars.Dispose();
				this.Enabled = true;
				System.Windows.Forms.MessageBox.Show("There has been an error on exporting historical data. Please check the log.", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
			}
        }
    }
}
