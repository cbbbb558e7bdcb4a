/*
 * Handles the chart's instrument and period switching, keyboard navigation and deletion, and
 * load-time setup. OnInstrumentSelect turns text-box or menu input into a target instrument and/or
 * period, picks the series to change, and queues each load on the thread pool through
 * AddBarsInWorkerThreadBarsData. While pendingBarsToLoad is above zero, a new selection and the
 * deletion of a series are refused with a loading message. OnKeyPreview moves the visible window
 * either by bar index when EquidistantBars is set, or by session time through commonSession. It
 * then re-arranges the chart and refreshes the data boxes. OnLoad hooks form activation events,
 * sets toolbar states, starts the data box timer and subscribes to hot key changes.
 */
#region Using declarations
using System;
using System.Collections;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using VeltaLia.Cbi;
using VeltaLia.Data;
#endregion
namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// A chart control used to graphically plot full or partial stock price histories and display any user input or indicator information.
	/// </summary>
	public partial class ChartControl
	{
		#region Event handlers

		/// <summary>
		/// The sender's type picks the input: a text box is parsed as free text, while a tool strip
		/// or menu item looks up instrumentList by the item's text. A leading "+" in typed text
		/// adds a new series instead of replacing existing ones.
		/// </summary>
		internal void OnInstrumentSelect(object sender, EventArgs e)
		{
			if (BarsArray.Length == 0)
				return;

			if (pendingBarsToLoad > 0)
			{
				ShowLoadingDataMessage();
				return;
			}

			chartTrader.ResetCursor();
			chartTrader.ResetSelected();

			// A periodValue of 0 means each series keeps its own period; instrument null means
			// each series keeps its own instrument.
			bool		addSeries		= false;
			Instrument	instrument		= null;
			PeriodType	periodType		= PeriodType.Minute;
			int			periodValue		= 0;
			bool		periodOnly		= false;
			bool		isOnChart		= false;
			bool		fromTextInput	= false;

			if (sender is TextBoxBase)
			{
				string text = (sender as TextBoxBase).Text;
				if (text == "")
				{
					MessageBox.Show("You must enter a valid instrument name.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
					return;
				}

				if (text.StartsWith("+"))
				{
					addSeries	= true;
					// For example, "+  XYZ " becomes "XYZ" and sets addSeries.
					text		= text.Substring(1, text.Length - 1).TrimStart(' ').TrimEnd(' ');
				}

				Instrument	parsedInstrument	= null;
				int			parsedValue			= 0;
				PeriodType	parsedType			= PeriodType.Minute;
				// Any exception from Instrument.GetObject is swallowed, leaving parsedInstrument
				// null so the text is tried by the later rules.
				try
				{
					parsedInstrument = Instrument.GetObject(text);
				}
				catch
				{
				}

				// Checks run in order: text that parses as a period alone wins, then an exact
				// match on the parsed instrument's full name or ToString, then a split at the last
				// space.
				if (ParsePeriod(text, out parsedType, out parsedValue))
				{
					periodOnly	= true;
					periodValue	= parsedValue;
					periodType	= parsedType;
				}
				else if (parsedInstrument != null && (parsedInstrument.FullName == text.Trim() || parsedInstrument.ToString() == text.Trim()))
				{
					instrument = parsedInstrument;
				}
				else
				{
					int lastSpace = text.LastIndexOf(' ');
					// At least two characters must follow the last space: "ABC 5" (lastSpace 3,
					// length 5) is not split, while "ABC 15" splits into head "ABC" and tail "15".
					if (lastSpace > -1 && lastSpace < text.Length - 2)
					{
						string tail = text.Substring(lastSpace + 1, text.Length - lastSpace - 1).TrimStart(' ').TrimEnd(' ');
						string head = text.Substring(0, lastSpace).TrimStart(' ').TrimEnd(' ');

						// A period after the instrument name is tried before a period in front of
						// it; a period is only taken if the other part resolves to an instrument.
						if (ParsePeriod(tail, out parsedType, out parsedValue))
						{
							instrument = ExternalAdapter.GetInstrument(head);
							if (instrument != null)
							{
								periodValue	= parsedValue;
								periodType	= parsedType;
							}
						}
						else if (ParsePeriod(head, out parsedType, out parsedValue))
						{
							instrument = ExternalAdapter.GetInstrument(tail);
							if (instrument != null)
							{
								periodValue	= parsedValue;
								periodType	= parsedType;
							}
						}
					}

					// If no split worked, the whole text is tried as an instrument name with no
					// period change.
					if (instrument == null)
						instrument = ExternalAdapter.GetInstrument(text);

					if (instrument == null)
					{
						MessageBox.Show("Invalid instrument name.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
						return;
					}
					Focus();
				}
				fromTextInput = true;
			}
			else if (sender is ToolStripItem)
				instrument = (Instrument) instrumentList[(sender as ToolStripItem).Text];
			else if (sender is MenuItem)
				instrument = (Instrument) instrumentList[(sender as MenuItem).Text];

			ResetAllPanelsYBuffer();
			Bars		primarySeries	= GetPrimarySeries();
			ArrayList	seriesToChange	= new ArrayList();

			// A selected series takes precedence. Otherwise a period-only change picks series
			// whose Period.Value equals the primary's (the period type is not compared), and an
			// instrument change picks series sharing the primary's full instrument name.
			ChartSeriesContainer selectedContainer = selectedObject as ChartSeriesContainer;
			if (selectedContainer != null && selectedContainer.barsArray != null)
				seriesToChange.Add(selectedContainer.barsArray);
			else
			{
				foreach (Bars bars in BarsArray)
				{
					if (periodOnly)
					{
						if (bars.Period.Value == primarySeries.Period.Value)
							seriesToChange.Add(bars);
					}
					else if (bars.Instrument.FullName == primarySeries.Instrument.FullName)
						seriesToChange.Add(bars);
				}
			}

			if (seriesToChange.Count == 0)
				return;

			foreach (Bars bars in seriesToChange)
			{
				// When the primary series gets a new instrument, a clone is kept in
				// instrumentUISwitchedTo and the link button takes a fresh global generation
				// number; this happens at most once per call.
				if (bars == primarySeries && Parent is ChartForm && instrument != null)
				{
					instrumentUISwitchedTo = (Instrument) instrument.Clone();
					(Parent as ChartForm).LinkButton.Generation = ++Globals.linkGenerationGlobal;
					break;
				}
			}

			// Enabled is restored in finally, so the early return on a duplicate series also
			// re-enables the control; that return skips InitDataBox and Arrange.
			Enabled = false;
			try
			{
				// An added series is rejected before any load is queued if the resulting
				// instrument and period already exist on the chart.
				if (addSeries && fromTextInput)
				{
					foreach (Bars bars in seriesToChange)
					{
						Instrument	checkInstrument	= instrument == null ? bars.Instrument : instrument;
						Period		checkPeriod		= (Period) bars.Period.Clone();
						if (periodValue != 0)
						{
							checkPeriod.Value	= periodValue;
							checkPeriod.Id		= periodType;
						}

						if (GetBarSeriesOnChart(checkInstrument, checkPeriod, out isOnChart) != null)
						{
							string seriesName = checkInstrument.FullName + " (" + checkPeriod.ToString() + ")";
							MessageBox.Show(string.Format("{0} Data Series already exists on your chart. You cannot add another one.", seriesName), "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
							return;
						}
					}
				}

				// An add queues exactly one load (the loop breaks after it), so it increments the
				// count; a replace sets it to the number of series chosen.
				pendingBarsToLoad = addSeries ? pendingBarsToLoad + 1 : seriesToChange.Count;
				if (addSeries)
					barSeriesOnChartBeforeLoad = BarsArray.Length;

				ArrayList queuedSeries = new ArrayList();
				if (!addSeries)
					allowPanelHeighRecalculate = false;

				foreach (Bars bars in seriesToChange)
				{
					Period newPeriod;
					// When the period type changes, the period comes from BarsType.GetInstance
					// with the series' MarketDataType kept; value and type are then overwritten
					// below whenever a period was given.
					if (periodValue != 0 && periodType != bars.Period.Id)
						newPeriod = BarsType.GetInstance(new Period(periodType, periodValue, bars.Period.MarketDataType)).Period;
					else
						newPeriod = (Period) bars.Period.Clone();

					Instrument newInstrument = instrument == null ? bars.Instrument : instrument;
					if (periodValue != 0)
					{
						newPeriod.Value	= periodValue;
						newPeriod.Id	= periodType;
					}

					// queuedSeries stops two series in this same call from being turned into the
					// same instrument and period.
					bool alreadyQueued = false;
					foreach (object[] queued in queuedSeries)
					{
						if (newInstrument.FullName == (string) queued[0] && newPeriod.Equals(queued[1]))
						{
							alreadyQueued = true;
							break;
						}
					}

					// On a replace, a target already queued here, or found by GetBarSeriesOnChart
					// with isOnChart false, is skipped. The pending count drops by one because no
					// load is queued, and a message shows unless the found series is this same
					// one. A target not found, or found with isOnChart true, goes on to load.
					if (!addSeries && (alreadyQueued || GetBarSeriesOnChart(newInstrument, newPeriod, out isOnChart) == null || !isOnChart))
					{
						if (alreadyQueued || GetBarSeriesOnChart(newInstrument, newPeriod, out isOnChart) != null)
						{
							if (pendingBarsToLoad > 0)
								pendingBarsToLoad--;

							if (bars == GetBarSeriesOnChart(newInstrument, newPeriod, out isOnChart))
								continue;

							string seriesName = newInstrument.FullName + " (" + newPeriod.ToString() + ")";
							MessageBox.Show(string.Format("{0} Data Series already exists on your chart. You cannot add another one.", seriesName), "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
							continue;
						}
					}

					BarsData barsData = null;
					if (addSeries)
					{
						barsData = new BarsData();
						// The primary's chart style is copied only if the style type is supported
						// by the bars type of the new BarsData's own period and both colors are
						// set.
						if (primarySeries != null
								&& Array.IndexOf<ChartStyleType>(BarsType.GetInstance(barsData.Period).ChartStyleTypesSupported, primarySeries.BarsData.ChartStyleType) >= 0
								&& primarySeries.BarsData.ChartStyle.UpColor != Color.Empty
								&& primarySeries.BarsData.ChartStyle.DownColor != Color.Empty)
						{
							barsData.ChartStyleType	= primarySeries.BarsData.ChartStyleType;
							barsData.ChartStyle		= (ChartStyle) primarySeries.BarsData.ChartStyle.Clone();
						}

						barsData.Instrument	= newInstrument.ToString();
						barsData.Period		= (Period) newPeriod.Clone();
						BarsData.ApplyDefaultSettings(barsData, true);
						// ApplyDefaultSettings may change the period value, so the requested value
						// is put back.
						if (barsData.Period.Value != newPeriod.Value)
							barsData.Period.Value = newPeriod.Value;

						// Panels.Length is one past the last panel index, and BarsArray.Length is
						// one past the last series position.
						barsData.Panel				= Panels.Length;
						barsData.barSeriesPosition	= BarsArray.Length;
						if (primarySeries != null)
							barsData.ChartStyle.BarWidth = primarySeries.BarsData.ChartStyle.BarWidth;
					}
					else
					{
						// The existing settings are cloned while holding inOnPaintLock, and only
						// the clone is edited.
						lock (inOnPaintLock)
						{
							barsData = (BarsData) bars.barsData.Clone();
						}

						bool periodTypeChanged = newPeriod.Id != barsData.Period.Id;
						barsData.Instrument	= newInstrument.ToString();
						barsData.Period		= newPeriod;

						// A period type change reapplies defaults. If the style's display name
						// survives, the old style is kept when its type is supported; otherwise
						// CandleStick is used if supported, or else the first supported type with
						// the bar width kept. The period value is then restored because the
						// defaults may replace it.
						if (periodTypeChanged)
						{
							int			value		= barsData.Period.Value;
							ChartStyle	oldStyle	= (ChartStyle) barsData.ChartStyle.Clone();
							BarsData.ApplyDefaultSettings(barsData, true);

							if (barsData.ChartStyle.DisplayName == oldStyle.DisplayName)
							{
								if (Array.IndexOf<ChartStyleType>(BarsType.GetInstance(barsData.Period).ChartStyleTypesSupported, barsData.ChartStyleType) >= 0)
									barsData.ChartStyle = oldStyle;
								else if (Array.IndexOf<ChartStyleType>(BarsType.GetInstance(barsData.Period).ChartStyleTypesSupported, ChartStyleType.CandleStick) >= 0)
									barsData.ChartStyleType = ChartStyleType.CandleStick;
								else
								{
									double barWidth = barsData.ChartStyle.BarWidth;
									barsData.ChartStyleType			= BarsType.GetInstance(barsData.Period).ChartStyleTypesSupported[0];
									barsData.ChartStyle.BarWidth	= barWidth;
								}
							}

							barsData.Period.Value = value;
							if (barsData.ChartStyleType == bars.BarsData.ChartStyleType)
								barsData.ChartStyle.BarWidth = bars.BarsData.ChartStyle.BarWidth;
						}

						// In replay, data ends the day before the replay start and spans DaysBack
						// days: a start on day D gives To = D-1 and From = D-1-DaysBack.
						if (Globals.ReplayConnection != null)
						{
							barsData.To		= (Globals.ReplayConnection.Options as ReplayOptions).From.AddDays(-1d);
							barsData.From	= barsData.To.AddDays(-barsData.DaysBack);
						}

						// The label follows the new instrument only when it still equals the old
						// full instrument name.
						if (bars.barsData.Label == bars.barsData.InstrumentFullName)
							barsData.Label = newInstrument.FullName;

						ChangeBarsPeriodInstrument(bars, barsData.Period, newInstrument);
						// The series' panel is held in barsPanelsToKeep for the rest of the loop;
						// the list is cleared after it.
						barsPanelsToKeep.Add(Panels[bars.Panel]);
						UpdateChartObjectsLastSeen(bars);
					}

					queuedSeries.Add(new object[] { barsData.InstrumentFullName, barsData.Period });
					// The worker gets null for an added series, or the existing Bars to be
					// reloaded with the new settings.
					ThreadPool.QueueUserWorkItem(new WaitCallback(AddBarsInWorkerThreadBarsData), new object[] { addSeries ? null : bars, barsData });

					if (addSeries)
						break;
				}

				barsPanelsToKeep.Clear();
				NetTimePainted = TimeSpan.Zero;
			}
			finally
			{
				Enabled = true;
			}

			InitDataBox();
			Arrange();
		}

		/// <summary>
		/// Every key resets the chart trader cursor and selection. Escape is handled even on an
		/// empty chart; all other keys need at least one series.
		/// </summary>
		private void OnKeyPreview(object sender, PreviewKeyDownEventArgs e)
		{
			chartTrader.ResetCursor();
			chartTrader.ResetSelected();

			if (e.KeyCode == Keys.Escape)
				DeselectAndEscapeDrawingMode();

			if (BarsArray.Length == 0)
				return;

			if (e.KeyCode == Keys.Delete)
			{
				// Delete removes a selected indicator with its dependents. A selected series is
				// removed only if it is not primary and no loads are pending. Any other selected
				// object is removed only if it is still in ChartObjects.
				ChartSeriesContainer container = selectedObject as ChartSeriesContainer;
				if (container != null && container.indicator != null)
					RemoveAndHandleDependendObjects(container.indicator);
				else if (container != null && container.barsArray != null)
				{
					if (!container.barsArray.barsData.IsPrimarySeries)
					{
						if (pendingBarsToLoad > 0)
							ShowLoadingDataMessage();
						else
							RemoveBarsAndDependendObjects(container.barsArray, true);
					}
					else
						MessageBox.Show("The primary series on a chart cannot be deleted.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
				else if (selectedObject != null && container == null)
				{
					bool isOnChart = false;
					lock (ChartObjects)
					{
						isOnChart = ChartObjects.Contains(selectedObject);
					}

					if (isOnChart)
						RemoveIndicatorStrategyOrObject();
				}

				ResetEditModeSwitchable();
				DeselectAndEscapeDrawingMode();
			}
			else if (e.KeyCode == Keys.Home && BarsArray.Length > 0)
			{
				// Home shows the oldest bars: with 1000 bars and 100 painted, LastBarPainted
				// becomes 99, or 0 for an empty series. In time mode the end is the earliest bar
				// time plus the gross session span of NetTimePainted.
				if (EquidistantBars)
					LastBarPainted = Math.Max(0, Math.Min(BarsArray[0].Count - 1, BarsPainted - 1));
				else
				{
					DateTime minTime = commonSession.BarsMinTime;
					LastBarTimePainted = minTime.Add(commonSession.GetGrossTimeDiff(minTime, NetTimePainted));
				}
				doRefreshDrawingOrder = true;
			}
			else if (e.KeyCode == Keys.End && BarsArray.Length > 0)
			{
				if (EquidistantBars)
					LastBarPainted = BarsArray[0].Count - 1;
				else
					LastBarTimePainted = commonSession.BarsMaxTime;
				doRefreshDrawingOrder = true;
			}
			else if (e.KeyCode == Keys.Left && BarsArray.Length > 0)
			{
				// Ctrl+Left finds the latest ChartExecution before the first visible bar and
				// scrolls so it sits fifth from the left: StartBar 200 with 50 bars painted gives
				// LastBarPainted 245, so the first visible bar is 196. Time mode backs off five
				// bar durations instead.
				if ((Control.ModifierKeys & Keys.Control) == Keys.Control)
				{
					lock (ChartObjects)
					{
						int previous = int.MinValue;
						for (int i = 0; i < ChartObjects.Count; i++)
						{
							if (!(ChartObjects[i] is ChartExecution))
								continue;

							if ((EquidistantBars && ChartObjects[i].StartBar < FirstBarPainted) || (!EquidistantBars && ChartObjects[i].Time < FirstBarTimePainted))
							{
								if (previous == int.MinValue
										|| (EquidistantBars && ChartObjects[i].StartBar > ChartObjects[previous].StartBar)
										|| (!EquidistantBars && ChartObjects[i].Time > ChartObjects[previous].Time))
									previous = i;
							}
						}

						if (previous != int.MinValue)
						{
							if (EquidistantBars)
								LastBarPainted = Math.Min(BarsArray[0].Count - 1, (ChartObjects[previous] as ChartExecution).StartBar - 5 + BarsPainted);
							else
							{
								DateTime maxTime	= commonSession.BarsMaxTime;
								DateTime target		= commonSession.GetValidTime((ChartObjects[previous] as ChartExecution).Time.Subtract(new TimeSpan(0, 0, (int) (5d * BarTimePainted.TotalSeconds))).Add(TimePainted), false);
								LastBarTimePainted	= new DateTime(Math.Min(target.Ticks, maxTime.Ticks));
							}
							doRefreshDrawingOrder = true;
						}
					}
				}
				else
				{
					// Moves one bar back but never before the first full screen: with 1000 bars,
					// 100 painted and LastBarPainted 99, it stays 99.
					if (EquidistantBars)
						LastBarPainted = Math.Max(0, Math.Max(LastBarPainted - 1, Math.Min(BarsArray[0].Count, BarsPainted) - 1));
					else
					{
						DateTime minTime		= commonSession.BarsMinTime;
						DateTime minLastTime	= minTime.Add(commonSession.GetGrossTimeDiff(minTime, NetTimePainted));
						DateTime newLastTime	= LastBarTimePainted.Add(commonSession.GetGrossTimeDiff(LastBarTimePainted, -BarTimePainted));
						LastBarTimePainted		= new DateTime(Math.Max(newLastTime.Ticks, minLastTime.Ticks));
					}
					doRefreshDrawingOrder = true;
				}
			}
			else if (e.KeyCode == Keys.Next && BarsArray.Length > 0)
			{
				// Keys.Next is Page Down. It advances by one screen less one bar, capped at Count
				// + BarsPainted - 2, where only the last bar remains at the left edge: 1000 bars
				// and 100 painted cap it at 1098.
				if (EquidistantBars)
					LastBarPainted = Math.Min(LastBarPainted + (BarsPainted - 1), BarsArray[0].Count + BarsPainted - 2);
				else
				{
					DateTime maxTime		= commonSession.BarsMaxTime;
					DateTime maxLastTime	= maxTime.Add(commonSession.GetGrossTimeDiff(maxTime, NetTimePainted));
					DateTime newLastTime	= LastBarTimePainted.Add(commonSession.GetGrossTimeDiff(LastBarTimePainted, NetTimePainted));
					LastBarTimePainted		= new DateTime(Math.Min(newLastTime.Ticks, maxLastTime.Ticks));
				}
				doRefreshDrawingOrder = true;
			}
			else if (e.KeyCode == Keys.Right && BarsArray.Length > 0)
			{
				// Ctrl+Right first finds the earliest execution at or past the fifth visible
				// position, which is where a previous jump leaves one. It then scrolls to the next
				// execution after it and places that one fifth from the left.
				if ((Control.ModifierKeys & Keys.Control) == Keys.Control)
				{
					lock (ChartObjects)
					{
						int first = int.MaxValue;
						for (int i = 0; i < ChartObjects.Count; i++)
						{
							if (!(ChartObjects[i] is ChartExecution))
								continue;

							if ((EquidistantBars && ChartObjects[i].StartBar >= FirstBarPainted + 5 - 1)
									|| (!EquidistantBars && ChartObjects[i].Time >= FirstBarTimePainted.Add(new TimeSpan(0, 0, (int) (5d * BarTimePainted.TotalSeconds)))))
							{
								if (first == int.MaxValue
										|| (EquidistantBars && ChartObjects[i].StartBar < ChartObjects[first].StartBar)
										|| (!EquidistantBars && ChartObjects[i].Time < ChartObjects[first].Time))
									first = i;
							}
						}

						if (first < int.MaxValue)
						{
							int next = int.MaxValue;
							for (int i = 0; i < ChartObjects.Count; i++)
							{
								if (!(ChartObjects[i] is ChartExecution))
									continue;

								if ((EquidistantBars && ChartObjects[i].StartBar > ChartObjects[first].StartBar) || (!EquidistantBars && ChartObjects[i].Time > ChartObjects[first].Time))
								{
									if (next == int.MaxValue
											|| (EquidistantBars && ChartObjects[i].StartBar < ChartObjects[next].StartBar)
											|| (!EquidistantBars && ChartObjects[i].Time < ChartObjects[next].Time))
										next = i;
								}
							}

							if (next != int.MaxValue)
							{
								if (EquidistantBars)
									LastBarPainted = Math.Min(BarsArray[0].Count - 1, (ChartObjects[next] as ChartExecution).StartBar - 5 + BarsPainted);
								else
								{
									DateTime maxTime	= commonSession.BarsMaxTime;
									DateTime target		= commonSession.GetValidTime((ChartObjects[next] as ChartExecution).Time.Subtract(new TimeSpan(0, 0, (int) (5d * BarTimePainted.TotalSeconds))).Add(TimePainted), false);
									LastBarTimePainted	= new DateTime(Math.Min(target.Ticks, maxTime.Ticks));
								}
								doRefreshDrawingOrder = true;
							}
						}
					}
				}
				else if (EquidistantBars && LastBarPainted < BarsArray[0].Count + BarsPainted - 2)
				{
					LastBarPainted += 1;
					doRefreshDrawingOrder = true;
				}
				else if (!EquidistantBars)
				{
					DateTime maxTime		= commonSession.BarsMaxTime;
					DateTime maxLastTime	= maxTime.Add(commonSession.GetGrossTimeDiff(maxTime, NetTimePainted));
					DateTime newLastTime	= LastBarTimePainted.Add(commonSession.GetGrossTimeDiff(LastBarTimePainted, BarTimePainted));
					DateTime oldLastTime	= LastBarTimePainted;
					LastBarTimePainted		= new DateTime(Math.Min(newLastTime.Ticks, maxLastTime.Ticks));
					// The drawing order is refreshed only if the clamp let the time actually move.
					if (LastBarTimePainted != oldLastTime)
						doRefreshDrawingOrder = true;
				}
			}
			else if (e.KeyCode == Keys.Prior && BarsArray.Length > 0)
			{
				// Keys.Prior is Page Up, moving back one screen less one bar but not before the
				// first full screen.
				if (EquidistantBars)
					LastBarPainted = Math.Max(LastBarPainted - BarsPainted + 1, Math.Min(BarsArray[0].Count, BarsPainted) - 1);
				else
				{
					DateTime minTime		= commonSession.BarsMinTime;
					DateTime minLastTime	= minTime.Add(commonSession.GetGrossTimeDiff(minTime, NetTimePainted));
					DateTime newLastTime	= LastBarTimePainted.Add(commonSession.GetGrossTimeDiff(LastBarTimePainted, -NetTimePainted));
					LastBarTimePainted		= new DateTime(Math.Max(newLastTime.Ticks, minLastTime.Ticks));
				}
				doRefreshDrawingOrder = true;
			}
			else
			{
				// Shift with a special key or a letter (an upper-case one typed), or a plain letter
				// or digit, opens the symbol picker seeded with that character; number pad keys are
				// mapped to their digit characters.
				string specialKey = e.Shift ? GetSpecialKeyPressed(e.KeyCode) : null;
				if (!RestrictedMenu)
				{
					bool isLetterOrDigit = (e.KeyCode >= Keys.A && e.KeyCode <= Keys.Z)
											|| (e.KeyCode >= Keys.D0 && e.KeyCode <= Keys.D9)
											|| (e.KeyCode >= Keys.NumPad0 && e.KeyCode <= Keys.NumPad9);

					if (specialKey != null || (!e.Control && !e.Alt && (!e.Shift || e.KeyCode >= Keys.A && e.KeyCode <= Keys.Z) && isLetterOrDigit))
					{
						string initialText = specialKey;
						if (initialText == null)
						{
							bool isNumPad = e.KeyCode >= Keys.NumPad0 && e.KeyCode <= Keys.NumPad9;
							// For example, NumPad3 gives '0' + 3, which is '3'; other keys use
							// their KeyValue as the character.
							initialText = Convert.ToChar(isNumPad ? '0' + ((int) e.KeyCode - (int) Keys.NumPad0) : e.KeyValue).ToString();
						}

						// The selector is modal, and returning here skips the re-arrange and data
						// box updates below.
						new MiniInstrumentSelector(this, initialText) { TopMost = AlwaysOnTop }.ShowDialog();
						return;
					}
				}
			}

			// After scrolling, the bar or time under the stored mouse position is recomputed so
			// the data boxes show what is now beneath the cursor.
			Arrange();

			if (EquidistantBars)
				CurrentBar = GetBar(actualMouseX);
			else
				CurrentTime = GetTimeByX(actualMouseX);

			UpdateDataBox();

			// The mini data box is not updated while panning, nor while the chart trader is on
			// with direct chart entry checked.
			if (miniDataBox != null && !canvasPanning)
			{
				if (!ChartTraderEnabled || !ctrChartTraderControl.chkDirectChartEntry.Checked)
					miniDataBox.UpdateMiniDataBox(this, GetPanel(actualMouseY), actualMouseX);
			}
		}

		private void OnKeyUp(object sender, KeyEventArgs e)
		{
		}

		private void OnLoad(object sender, EventArgs e)
		{
			// Nothing is set up when hosted inside the Visual Studio designer process.
			if (Application.ExecutablePath.ToLower().IndexOf("devenv.exe") > -1)
				return;

			if (TopLevelControl is Form)
			{
				((Form) TopLevelControl).Activated	+= new EventHandler(OnActivated);
				((Form) TopLevelControl).Deactivate	+= new EventHandler(OnDeactivate);
			}

			btnChartTrader.Checked	= ChartTraderEnabled;
			btnChartTrader.Enabled	= ChartTraderSupported;

			// Strategies are enabled only with the chart trader off, at least one account, and a
			// license that is not Direct.
			strategiesMenuItem.Enabled			= btnStrategies.Enabled = !ChartTraderEnabled && Globals.Accounts.Count > 0 && !License.IsDirect;
			strategyPerformanceMenuItem.Enabled	= strategiesMenuItem.Enabled && Strategies.Length > 0;
			btnStrategies.ToolTipText			= License.IsDirect ? strategyDisabledTextDirect : (strategiesMenuItem.Enabled ? "Strategies" : strategyDisabledText);

			if (RestrictedMenu)
			{
				// Setting the property false and then true makes its setter run again for the true
				// value now that the control is loaded.
				RestrictedMenu = false;
				RestrictedMenu = true;
			}

			chartTrader.OnLoad();
			DoSizeChanged();

			// A Windows Forms timer ticks on the UI thread, so the data box is refreshed there
			// every 100 ms.
			updateDataBoxTimer			= new System.Windows.Forms.Timer();
			updateDataBoxTimer.Interval	= 100;
			updateDataBoxTimer.Tick		+= new EventHandler(OnUpdateDataBoxTimer);
			updateDataBoxTimer.Start();

			HotKeyManager.Updated += new EventHandler(OnHotKeysUpdated);
			// The handler is called once now so the current hot keys apply without waiting for the
			// first Updated event.
			OnHotKeysUpdated(this, new EventArgs());
		}

		#endregion
	}
}
