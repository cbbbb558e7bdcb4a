using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui.Design;

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// The chart window: a ChartControl filling the form, a link button that shares the chart's
	/// instrument with the windows of its link colour, and the chart saved with the workspace.
	/// </summary>
	public class ChartForm : Form, IWorkspacePersistance, IInstrumentProvider
	{
		private ChartControl		chartControl;
		private LinkButton			linkButton;
		private WorkspaceOptions	workspaceOptions;

		public ChartForm()
		{
			SuspendLayout();
			chartControl			= new ChartControl();
			chartControl.Dock		= DockStyle.Fill;
			chartControl.Name		= "chartControl";
			Controls.Add(chartControl);

			AutoScaleMode			= AutoScaleMode.None;
			ClientSize				= new Size(800, 500);
			Name					= "ChartForm";
			ShowInTaskbar			= true;
			StartPosition			= FormStartPosition.WindowsDefaultLocation;
			Text					= "Chart";
			ResumeLayout(false);

			linkButton				= new LinkButton(this);
			chartControl.InstrumentSelected += new InstrumentNotifyEventHandler(OnChartInstrumentSelected);
			Load					+= new EventHandler(OnLoad);
		}

		public ChartControl ChartControl
		{
			get { return chartControl; }
		}

		/// <summary>
		/// The chart's hot keys, handed to its ChartControl; true when the key is one of them.
		/// </summary>
		public bool HotKey(Keys keys)
		{
			return chartControl.HotKey(keys);
		}

		/// <summary>
		/// The instrument of the chart's primary series; setting it (a linked window's instrument)
		/// changes the chart to the instrument, keeping its period, as the instrument typed on it.
		/// </summary>
		[Browsable(false)]
		public Instrument Instrument
		{
			get
			{
				Bars bars = chartControl.GetPrimarySeries();
				return bars == null ? null : bars.Instrument;
			}
			set
			{
				Bars bars = chartControl.GetPrimarySeries();
				if (bars != null && value != null && !bars.Instrument.IsEqual(value))
					using (TextBox text = new TextBox())
					{
						text.Text = value.FullName;
						chartControl.OnInstrumentSelect(text, EventArgs.Empty);
					}
			}
		}

		internal LinkButton LinkButton
		{
			get { return linkButton; }
		}

		public WorkspaceOptions WorkspaceOptions
		{
			get { return workspaceOptions; }
			set { workspaceOptions = value; }
		}

		private void OnChartInstrumentSelected(object sender, InstrumentNotifyEventArgs e)
		{
			Text = "Chart - " + e.Instrument.FullName;
			linkButton.OnInstrumentSelected(e);
		}

		private void OnLoad(object sender, EventArgs e)
		{
			// A window that was not restored from a workspace gets its own id.
			if (workspaceOptions == null)
				workspaceOptions = new WorkspaceOptions("ChartForm-" + Guid.NewGuid().ToString("N"), this);

			Bars bars = chartControl.GetPrimarySeries();
			if (bars != null)
				Text = "Chart - " + bars.Instrument.FullName;
		}

		public void Restore(XmlDocument document, XmlElement element)
		{
			if (element["LinkColor"] != null)
				linkButton.Color = SerializableColor.FromString(element["LinkColor"].InnerText);
			if (element["AlwaysOnTop"] != null)
				TopMost = Convert.ToBoolean(element["AlwaysOnTop"].InnerText);
			// the saved series load as a new chart's, pending while the rest is restored; a To of
			// MaxDate is a range that runs up to the present
			if (element["Bars"] != null)
				foreach (XmlElement bars in element["Bars"])
				{
					BarsData barsData = (BarsData) new Deserializer(document, new string[0], typeof(BarsData)) { Root = bars["Bars"] }.Deserialize();
					if (barsData.To == Cbi.Globals.MaxDate)
						barsData.To = DateTime.Now.Date;
					chartControl.pendingBarsToLoad++;
					ThreadPool.QueueUserWorkItem(new WaitCallback(chartControl.AddBarsInWorkerThreadBarsData), new object[] { null, barsData });
				}
			chartControl.RestoreFromXml(document, element, false);
		}

		public void Save(XmlDocument document, XmlElement element)
		{
			if (element["LinkColor"] == null)
				element.AppendChild(document.CreateElement("LinkColor"));
			element["LinkColor"].InnerText = SerializableColor.ToString(linkButton.Color);
			if (element["AlwaysOnTop"] == null)
				element.AppendChild(document.CreateElement("AlwaysOnTop"));
			element["AlwaysOnTop"].InnerText = TopMost.ToString();

			// a chart without bars has nothing to save
			if (chartControl.BarsArray.Length > 0)
			{
				chartControl.SaveToXml(document, element, new string[0], false);
				chartControl.SaveBarsDataToXml(document, element, false);
			}
		}
	}
}
