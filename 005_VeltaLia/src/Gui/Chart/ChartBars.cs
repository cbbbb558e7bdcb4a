using System;
using System.Collections;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using VeltaLia.Cbi;
using VeltaLia.Data;

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// The data series dialog: the bars series of a new chart, or of an open one, each with its
	/// instrument, period, range and display settings in a property grid. OK opens the new chart
	/// (ChartForm) or applies the changes to the open one.
	/// </summary>
	public class ChartBars : Form
	{
		/// <summary>The dialog that is open, which the series' property converters ask.</summary>
		internal static ChartBars		chartBars;
		/// <summary>The chart the open dialog edits; null for a new chart.</summary>
		internal static ChartControl	currentChartControl;

		private ArrayList				barsDatas		= new ArrayList();
		private Bars					bars;
		private ChartControl			chartControl;
		private ChartForm				chartForm;
		private Hashtable				barsData2Bars	= new Hashtable();

		private Button					btnAdd;
		private Button					btnCancel;
		private Button					btnOk;
		private Button					btnRemove;
		private Label					lblInstrument;
		private ListBox					lstSeries;
		private PropertyGrid			grdProperties;
		private TextBox					txtInstrument;

		/// <summary>
		/// chartControl null opens the dialog for a new chart; bars, when given, is the series of
		/// chartControl that is selected first.
		/// </summary>
		public ChartBars(ChartControl chartControl, Bars bars)
		{
			this.chartControl	= chartControl;
			this.bars			= bars;
			InitializeComponent();

			if (chartControl != null)
			{
				foreach (Bars series in chartControl.BarsArray)
				{
					BarsData barsData = (BarsData) series.BarsData.Clone();
					barsDatas.Add(barsData);
					barsData2Bars[barsData] = series;
				}
				chartControl.chartBarsDlg = this;
			}
			InitBarSeriesListBox();

			int selected = 0;
			if (bars != null)
				for (int i = 0; i < barsDatas.Count; i++)
					if (barsData2Bars[barsDatas[i]] == bars)
						selected = i;
			if (lstSeries.Items.Count > 0)
				lstSeries.SelectedIndex = selected;
		}

		private void InitializeComponent()
		{
			lblInstrument	= new Label();
			txtInstrument	= new TextBox();
			btnAdd			= new Button();
			btnRemove		= new Button();
			lstSeries		= new ListBox();
			grdProperties	= new PropertyGrid();
			btnOk			= new Button();
			btnCancel		= new Button();
			SuspendLayout();

			lblInstrument.Text			= "Instrument";
			lblInstrument.Location		= new Point(8, 11);
			lblInstrument.Size			= new Size(64, 20);
			txtInstrument.Location		= new Point(76, 8);
			txtInstrument.Size			= new Size(140, 20);
			txtInstrument.CharacterCasing = CharacterCasing.Upper;
			btnAdd.Text					= "Add";
			btnAdd.Location				= new Point(222, 7);
			btnAdd.Size					= new Size(60, 23);
			btnAdd.Click				+= new EventHandler(OnAdd);
			btnRemove.Text				= "Remove";
			btnRemove.Location			= new Point(222, 36);
			btnRemove.Size				= new Size(60, 23);
			btnRemove.Click				+= new EventHandler(OnRemove);
			lstSeries.Location			= new Point(8, 36);
			lstSeries.Size				= new Size(208, 330);
			lstSeries.SelectedIndexChanged += new EventHandler(OnSeriesSelected);
			grdProperties.Location		= new Point(290, 8);
			grdProperties.Size			= new Size(330, 358);
			grdProperties.ToolbarVisible = false;
			btnOk.Text					= "OK";
			btnOk.Location				= new Point(464, 376);
			btnOk.Size					= new Size(75, 23);
			btnOk.Click					+= new EventHandler(OnOk);
			btnCancel.Text				= "Cancel";
			btnCancel.DialogResult		= DialogResult.Cancel;
			btnCancel.Location			= new Point(545, 376);
			btnCancel.Size				= new Size(75, 23);

			AcceptButton				= btnOk;
			CancelButton				= btnCancel;
			ClientSize					= new Size(628, 408);
			Controls.AddRange(new Control[] { lblInstrument, txtInstrument, btnAdd, btnRemove, lstSeries, grdProperties, btnOk, btnCancel });
			FormBorderStyle				= FormBorderStyle.FixedDialog;
			MaximizeBox					= false;
			MinimizeBox					= false;
			ShowInTaskbar				= false;
			StartPosition				= FormStartPosition.CenterParent;
			Text						= "Data Series";
			ResumeLayout(false);
		}

		protected override void OnLoad(EventArgs e)
		{
			chartBars			= this;
			currentChartControl	= chartControl;
			base.OnLoad(e);
		}

		protected override void OnClosed(EventArgs e)
		{
			chartBars			= null;
			currentChartControl	= null;
			if (chartControl != null && chartControl.chartBarsDlg == this)
				chartControl.chartBarsDlg = null;
			base.OnClosed(e);
		}

		/// <summary>The series shown, first the primary one.</summary>
		internal BarsData[] BarsDatas
		{
			get { return (BarsData[]) barsDatas.ToArray(typeof(BarsData)); }
		}

		/// <summary>The chart window OK opened for a new chart; null otherwise.</summary>
		public ChartForm ChartForm
		{
			get { return chartForm; }
		}

		internal void InitBarSeriesListBox()
		{
			object selected = lstSeries.SelectedItem;
			lstSeries.Items.Clear();
			foreach (BarsData barsData in barsDatas)
				lstSeries.Items.Add(barsData);
			if (selected != null && lstSeries.Items.Contains(selected))
				lstSeries.SelectedItem = selected;
			btnRemove.Enabled = lstSeries.Items.Count > 0;
		}

		/// <summary>
		/// Whether the series is the last one on its panel and scale that scales automatically,
		/// so that its auto scale can't be turned off.
		/// </summary>
		internal bool IsLastAutoScaleSeries(BarsData barsData, int panel, ScaleJustification scaleJustification)
		{
			foreach (BarsData other in barsDatas)
				if (other != barsData && other.Panel == panel && other.ScaleJustification == scaleJustification && other.AutoScale)
					return false;
			return true;
		}

		private void OnAdd(object sender, EventArgs e)
		{
			string name = txtInstrument.Text.Trim();
			Instrument instrument = null;
			// a malformed name (e.g. a bad expiry) throws: it is no valid instrument either
			try { instrument = Instrument.GetObject(name); }
			catch (ArgumentException) {}
			if (name.Length == 0 || instrument == null)
			{
				MessageBox.Show("'" + name + "' is not a valid instrument.", "Data Series", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			DateTime lastTradingDay = DateTime.Now.Date;
			if (Cbi.Globals.ReplayConnection != null)
				lastTradingDay = ((ReplayOptions) Cbi.Globals.ReplayConnection.Options).From.AddDays(-1);

			BarsData barsData		= new BarsData();
			barsData.Period			= new Period(PeriodType.Minute, 1, MarketDataType.Last);
			BarsData.ApplyDefaultSettings(barsData, true);
			barsData.Instrument		= instrument.FullName;
			barsData.RangeType		= RangeType.Days;
			barsData.To				= lastTradingDay;
			barsData.From			= lastTradingDay.AddDays(-barsData.DaysBack);
			barsData.IsPrimarySeries = barsDatas.Count == 0;
			barsData.Panel			= barsDatas.Count == 0 ? 0 : 1;
			barsDatas.Add(barsData);
			InitBarSeriesListBox();
			lstSeries.SelectedItem	= barsData;
		}

		private void OnRemove(object sender, EventArgs e)
		{
			if (lstSeries.SelectedItem == null)
				return;
			barsDatas.Remove(lstSeries.SelectedItem);
			if (barsDatas.Count > 0 && !((BarsData) barsDatas[0]).IsPrimarySeries)
				((BarsData) barsDatas[0]).IsPrimarySeries = true;
			InitBarSeriesListBox();
			grdProperties.SelectedObject = lstSeries.Items.Count > 0 ? lstSeries.Items[0] : null;
		}

		private void OnSeriesSelected(object sender, EventArgs e)
		{
			grdProperties.SelectedObject = lstSeries.SelectedItem;
		}

		/// <summary>
		/// A new chart opens in its window with the series loading; on an open chart, removed
		/// series go, changed ones are reloaded for their instrument and period and take their
		/// display settings, and added ones load.
		/// </summary>
		private void OnOk(object sender, EventArgs e)
		{
			if (chartControl == null)
			{
				if (barsDatas.Count == 0)
				{
					MessageBox.Show("Add at least one instrument.", "Data Series", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}
				chartForm = new ChartForm();
				chartForm.ChartControl.ApplyChartTemplate("Default", false);
				foreach (BarsData barsData in barsDatas)
					LoadSeries(chartForm.ChartControl, null, barsData);
			}
			else
			{
				foreach (Bars series in chartControl.BarsArray)
				{
					BarsData key = KeyOf(series);
					if (key == null || !barsDatas.Contains(key))
						chartControl.Remove(series, true);
				}

				foreach (BarsData barsData in barsDatas)
				{
					Bars series = (Bars) barsData2Bars[barsData];
					if (series == null)
						LoadSeries(chartControl, null, barsData);
					else
					{
						BarsData.CopyTemplate(barsData, series.BarsData, barsData.Period);
						series.BarsData.Label = barsData.Label;
						if (!series.Period.Equals(barsData.Period) || series.Instrument.ToString() != barsData.Instrument)
							LoadSeries(chartControl, series, barsData);
					}
				}
				chartControl.Arrange();
			}
			DialogResult = DialogResult.OK;
			Close();
		}

		private BarsData KeyOf(Bars series)
		{
			foreach (DictionaryEntry entry in barsData2Bars)
				if (entry.Value == series)
					return (BarsData) entry.Key;
			return null;
		}

		private static void LoadSeries(ChartControl target, Bars series, BarsData barsData)
		{
			target.pendingBarsToLoad += 1;
			ThreadPool.QueueUserWorkItem(new WaitCallback(target.AddBarsInWorkerThreadBarsData), new object[] { series, barsData });
		}
	}
}
