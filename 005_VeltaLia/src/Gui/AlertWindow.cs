using System;
using System.Drawing;
using System.Windows.Forms;
using VeltaLia.Cbi;
using VeltaLia.Gui.Chart;

namespace VeltaLia.Gui
{
	/// <summary>
	/// The Alerts window (one for the program, Globals.AlertWindow): lists the alerts raised
	/// through Cbi.Globals.Alerts, newest first, in their colors. Selecting an alert sends its
	/// instrument to the windows linked by the link button.
	/// </summary>
	public class AlertWindow : Form, IInstrumentProvider
	{
		private System.ComponentModel.Container	components	= null;
		private ContextMenuStrip				contextMenu;
		private Instrument						instrument;
		internal LinkButton						linkButton;
		private ListView						lvwAlerts;

		public AlertWindow()
		{
			InitializeComponent();
			linkButton = new LinkButton(this);
			Cbi.Globals.Alerts.Alert += new AlertEventHandler(OnAlert);
			// It lives as long as the program and is disposed at its end: left to the finalizer,
			// undoing the link button's ownership would lay the list out after GDI+ is gone.
			Application.ApplicationExit += delegate { Dispose(); };
		}

		protected override void Dispose(bool disposing)
		{
			Cbi.Globals.Alerts.Alert -= new AlertEventHandler(OnAlert);
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.lvwAlerts		= new ListView();
			this.contextMenu	= new ContextMenuStrip();
			this.SuspendLayout();

			this.contextMenu.Items.Add(new ToolStripMenuItem("Clear", null, new EventHandler(OnClearClick)));
			this.lvwAlerts.Columns.Add("Time", 120);
			this.lvwAlerts.Columns.Add("Instrument", 100);
			this.lvwAlerts.Columns.Add("Priority", 60);
			this.lvwAlerts.Columns.Add("Message", 300);
			this.lvwAlerts.ContextMenuStrip		= this.contextMenu;
			this.lvwAlerts.Dock					= DockStyle.Fill;
			this.lvwAlerts.FullRowSelect		= true;
			this.lvwAlerts.MultiSelect			= false;
			this.lvwAlerts.View					= View.Details;
			this.lvwAlerts.SelectedIndexChanged	+= new EventHandler(OnAlertSelected);

			this.ClientSize		= new Size(600, 200);
			this.Controls.Add(this.lvwAlerts);
			this.Name			= "AlertWindow";
			this.ShowInTaskbar	= true;
			this.Text			= "Alerts";
			this.ResumeLayout(false);
		}

		public Instrument Instrument
		{
			get { return instrument; }
			set { instrument = value; }
		}

		private void OnAlert(object sender, AlertEventArgs e)
		{
			ListViewItem item = new ListViewItem(new string[] {
				e.Time.ToString(Cbi.Globals.CurrentCulture), e.Instrument == null ? string.Empty : e.Instrument.FullName, e.Priority.ToString(), e.Message });
			item.BackColor	= e.BackColor;
			item.ForeColor	= e.ForeColor;
			item.Tag		= e;
			lvwAlerts.Items.Insert(0, item);
		}

		private void OnAlertSelected(object sender, EventArgs e)
		{
			if (lvwAlerts.SelectedItems.Count == 0)
				return;
			AlertEventArgs alert = (AlertEventArgs) lvwAlerts.SelectedItems[0].Tag;
			if (alert.Instrument == null)
				return;

			Instrument = alert.Instrument;
			linkButton.Generation = ++Cbi.Globals.linkGenerationGlobal;
			linkButton.OnInstrumentSelected(new InstrumentNotifyEventArgs(Instrument, Cbi.Globals.linkGenerationGlobal));
		}

		private void OnClearClick(object sender, EventArgs e)
		{
			lvwAlerts.Items.Clear();
		}

		/// <summary>
		/// Closing only hides the window; it keeps collecting alerts.
		/// </summary>
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			if (e.CloseReason == CloseReason.UserClosing)
			{
				e.Cancel = true;
				Hide();
			}
			base.OnFormClosing(e);
		}
	}
}
