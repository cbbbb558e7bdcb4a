/*
 * Builds the main window in code, publishes itself, its menu and its progress controls through
 * Globals, and follows two global events: connection status changes go to the status bar and log
 * entries go to the Log tab. The File and Tools drop-downs are rebuilt each time they open, from
 * the current connect options and connections. Every change to the options is written back at
 * once. Closing runs the shutdown in a fixed order, and the selected tab is kept in workspaces
 * through IWorkspacePersistance.
 */
#region Using declarations
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using VeltaLia.Cbi;
#endregion

namespace VeltaLia.Gui
{
	/// <summary>
	/// The main window: the tabs of orders (with the order entry), executions, strategies,
	/// positions, accounts and the log; menus that connect the configured connections and open
	/// the program's screens; the status bar that the global progress and the connection status
	/// use. Closing it saves the workspaces, disconnects and ends the program.
	/// </summary>
	public class ControlCenterForm : Form, IWorkspacePersistance
	{
		#region Variables
		private AccountGridDisplay				accountGridDisplay;
		private ExecutionGridDisplay			executionGridDisplay;
		private ToolStripStatusLabel			lblAbort;
		private ToolStripStatusLabel			lblConnection;
		private ToolStripStatusLabel			lblMessage;
		private ListView						lvwLog;
		private MenuStrip						menuStrip;
		private ToolStripMenuItem				mnuConnect;
		private ToolStripMenuItem				mnuConnections;
		private ToolStripMenuItem				mnuDisconnect;
		private ToolStripMenuItem				mnuFile;
		private ToolStripMenuItem				mnuReplayControlCenter;
		private ToolStripMenuItem				mnuSimulationControlCenter;
		private ToolStripMenuItem				mnuTools;
		private ToolStripMenuItem				mnuWorkspaces;
		private OrderEntryPanel					orderEntryPanel;
		private OrderGridDisplay				orderGridDisplay;
		private PositionGridDisplay				positionGridDisplay;
		private ToolStripProgressBar			progressBar;
		private StatusStrip						statusStrip;
		private Strategy.StrategyGridDisplay	strategyGridDisplay;
		private TabControl						tabControl;
		private WorkspaceOptions				workspaceOptions;
		#endregion

		/// <summary>
		/// The global references are set once the controls exist; the two event subscriptions made
		/// here are undone in Dispose.
		/// </summary>
		public ControlCenterForm()
		{
			InitializeComponent();

			Globals.MainForm		= this;
			Globals.MainMenu		= menuStrip;
			Globals.ProgressAbort	= lblAbort;
			Globals.ProgressBar		= progressBar;
			Globals.ProgressMessage	= lblMessage;

			Cbi.Globals.Connections.ConnectionStatus += new ConnectionStatusEventHandler(OnConnectionStatus);
			LogEventArgs.Log += new LogEventHandler(OnLog);

			workspaceOptions = new WorkspaceOptions("ControlCenterForm-3F1C9B0A62D74E8B9E5A7C4D2B1F0E63", this);
		}

		/// <summary>
		/// A new delegate for the same method and target equals the subscribed one, so -= removes
		/// it; left subscribed, the global events would keep the disposed form reachable and keep
		/// calling it.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			Cbi.Globals.Connections.ConnectionStatus -= new ConnectionStatusEventHandler(OnConnectionStatus);
			LogEventArgs.Log -= new LogEventHandler(OnLog);
			base.Dispose(disposing);
		}

		/// <summary>
		/// Docking is applied from the last-added control back, so each Fill control is added
		/// before the controls docked against an edge: the Orders page adds its grid before the
		/// top-docked entry panel, and the form adds the tab control before the status and menu
		/// strips. Connect, Disconnect and Account Connections start empty here; the drop-down
		/// opening handlers fill them.
		/// </summary>
		private void InitializeComponent()
		{
			accountGridDisplay		= new AccountGridDisplay();
			executionGridDisplay	= new ExecutionGridDisplay();
			orderEntryPanel			= new OrderEntryPanel();
			orderGridDisplay		= new OrderGridDisplay();
			positionGridDisplay		= new PositionGridDisplay();
			strategyGridDisplay		= new Strategy.StrategyGridDisplay();
			lvwLog					= new ListView();
			tabControl				= new TabControl();
			menuStrip				= new MenuStrip();
			statusStrip				= new StatusStrip();
			lblMessage				= new ToolStripStatusLabel();
			progressBar				= new ToolStripProgressBar();
			lblAbort				= new ToolStripStatusLabel();
			lblConnection			= new ToolStripStatusLabel();
			SuspendLayout();

			// menus; WorkspaceOptions finds the workspace list as item 1 of the first menu, after
			// its last separator
			mnuWorkspaces = new ToolStripMenuItem("Workspaces", null,
				new ToolStripMenuItem("New", null, delegate { WorkspaceOptions.NewWorkspace(); }),
				new ToolStripMenuItem("Open...", null, new EventHandler(OnWorkspaceOpen)),
				new ToolStripMenuItem("Save", null, delegate { WorkspaceOptions.SaveWorkspaceAs(WorkspaceOptions.GetCurrentFilename(), WorkspaceOptions.GetCurrentFilename()); }),
				new ToolStripMenuItem("Save As...", null, new EventHandler(OnWorkspaceSaveAs)),
				new ToolStripMenuItem("Close", null, delegate { WorkspaceOptions.CloseCurrentWorkspace(); }),
				new ToolStripSeparator());
			mnuConnect		= new ToolStripMenuItem("Connect");
			mnuDisconnect	= new ToolStripMenuItem("Disconnect");
			mnuFile = new ToolStripMenuItem("File", null,
				new ToolStripMenuItem("New", null,
					new ToolStripMenuItem("Chart...", null, new EventHandler(OnNewChart)),
					new ToolStripMenuItem("SuperDOM", null, delegate { new SuperDom.SuperDom().Show(); }),
					new ToolStripMenuItem("SuperDOM (dynamic)", null, delegate { new SuperDom.SuperDom() { Dynamic = true }.Show(); }),
					new ToolStripMenuItem("Level II", null, delegate { new Level2.Level2().Show(); }),
					new ToolStripMenuItem("Time && Sales", null, delegate { new TimeAndSales.TimeAndSales().Show(); }),
					new ToolStripMenuItem("News", null, delegate { new News.News().Show(); }),
					new ToolStripMenuItem("Basic Entry", null, delegate { new BasicEntry.BasicEntry().Show(); }),
					new ToolStripMenuItem("FX Entry", null, delegate { new FXEntry.FXEntry().Show(); }),
					new ToolStripMenuItem("FX Pro", null, delegate { new FXPro.FXPro().Show(); }),
					new ToolStripMenuItem("Market Analyzer", null, delegate { new VeltaLia.MarketAnalyzer.MarketAnalyzer().Show(); }),
					new ToolStripMenuItem("Strategy Analyzer", null, delegate { new Strategy.StrategyAnalyzer().Show(); }),
					new ToolStripMenuItem("Alerts", null, delegate { ShowForm(Globals.AlertWindow); })),
				mnuWorkspaces,
				mnuConnect,
				mnuDisconnect,
				new ToolStripSeparator(),
				new ToolStripMenuItem("Exit", null, delegate { Close(); }));
			mnuFile.DropDownOpening += new EventHandler(OnFileMenuOpening);

			mnuReplayControlCenter		= new ToolStripMenuItem("Replay Control Center", null, delegate { ShowForm(Globals.ReplayControlCenter); });
			mnuSimulationControlCenter	= new ToolStripMenuItem("Simulation Control Center", null, delegate { ShowForm(Globals.SimulationControlCenter); });
			mnuConnections				= new ToolStripMenuItem("Account Connections");
			mnuTools = new ToolStripMenuItem("Tools", null,
				mnuConnections,
				new ToolStripMenuItem("Instrument Manager", null, delegate { new InstrumentManager().ShowDialog(this); }),
				new ToolStripMenuItem("Historical Data Manager", null, delegate { ShowForm(Globals.HistoricalDataManager != null ? Globals.HistoricalDataManager : new Data.HistoricalDataManager()); }),
				new ToolStripMenuItem("Recorder", null, delegate { ShowForm(Globals.Recorder != null ? Globals.Recorder : new Server.Recorder()); }),
				mnuReplayControlCenter,
				mnuSimulationControlCenter,
				new ToolStripMenuItem("Hot Keys", null, delegate { new Data.HotKeyManager().ShowDialog(this); }),
				new ToolStripMenuItem("Session Manager", null, delegate { new Data.SessionManager().ShowDialog(this); }),
				new ToolStripSeparator(),
				new ToolStripMenuItem("Edit Indicator...", null, delegate { Code.OpenFileForm.EditIndicator(); }),
				new ToolStripMenuItem("Edit Strategy...", null, delegate { Code.OpenFileForm.EditStrategy(); }),
				new ToolStripMenuItem("Output Window", null, delegate { ShowForm(Globals.OutputWindow); }));
			mnuTools.DropDownOpening += delegate
			{
				// New..., then each configured connection with Edit... and Remove
				mnuConnections.DropDownItems.Clear();
				mnuConnections.DropDownItems.Add("New...", null, new EventHandler(OnConnectionWizard));
				foreach (ConnectOptions options in Cbi.Globals.ConnectOptions)
				{
					ToolStripMenuItem item = new ToolStripMenuItem(options.Name, null,
						new ToolStripMenuItem("Edit...", null, new EventHandler(OnConnectionEdit)),
						new ToolStripMenuItem("Remove", null, new EventHandler(OnConnectionRemove)));
					item.DropDownItems[0].Tag = item.DropDownItems[1].Tag = options;
					// the simulated feed, which a fresh Config.xml holds, has no page in the wizard, nor can it be added back
					item.Enabled = options.Provider != Provider.Simulator;
					// nor have the others the wizard doesn't make (the external feed, replay)
					item.DropDownItems[0].Enabled = ConnectionOptionWizard.Makes(options.Provider);
					mnuConnections.DropDownItems.Add(item);
				}
				mnuReplayControlCenter.Enabled		= Globals.ReplayControlCenter != null;
				mnuSimulationControlCenter.Enabled	= Globals.SimulationControlCenter != null;
			};

			menuStrip.Items.AddRange(new ToolStripItem[] {
				mnuFile,
				mnuTools,
				new ToolStripMenuItem("Help", null, new ToolStripMenuItem("Getting Started", null, delegate { new GettingStarted().Show(); })) });

			// tabs
			orderEntryPanel.Dock		= DockStyle.Top;
			orderGridDisplay.Dock		= DockStyle.Fill;
			executionGridDisplay.Dock	= DockStyle.Fill;
			strategyGridDisplay.Dock	= DockStyle.Fill;
			positionGridDisplay.Dock	= DockStyle.Fill;
			accountGridDisplay.Dock		= DockStyle.Fill;
			lvwLog.Dock					= DockStyle.Fill;
			lvwLog.View					= View.Details;
			lvwLog.FullRowSelect		= true;
			lvwLog.Columns.Add("Time", 140);
			lvwLog.Columns.Add("Category", 90);
			lvwLog.Columns.Add("Message", 600);

			tabControl.Dock = DockStyle.Fill;
			tabControl.TabPages.Add(NewTabPage("Orders", orderGridDisplay, orderEntryPanel));
			tabControl.TabPages.Add(NewTabPage("Executions", executionGridDisplay));
			tabControl.TabPages.Add(NewTabPage("Strategies", strategyGridDisplay));
			tabControl.TabPages.Add(NewTabPage("Positions", positionGridDisplay));
			tabControl.TabPages.Add(NewTabPage("Accounts", accountGridDisplay));
			tabControl.TabPages.Add(NewTabPage("Log", lvwLog));

			// status bar: the global progress (Gui.Progress) and the connection status
			lblMessage.Spring		= true;
			lblMessage.TextAlign	= ContentAlignment.MiddleLeft;
			progressBar.Visible		= false;
			lblAbort.IsLink			= true;
			lblAbort.Visible		= false;
			statusStrip.Items.AddRange(new ToolStripItem[] { lblMessage, progressBar, lblAbort, lblConnection });

			Controls.Add(tabControl);
			Controls.Add(statusStrip);
			Controls.Add(menuStrip);
			MainMenuStrip	= menuStrip;
			ClientSize		= new Size(900, 400);
			Icon			= Globals.Icon;
			Name			= "ControlCenterForm";
			Text			= "Control Center";
			FormClosing		+= new FormClosingEventHandler(OnFormClosing);
			ResumeLayout(false);
			PerformLayout();
		}

		/// <summary>
		/// The controls are added in the order given, which decides their docking order as
		/// described above.
		/// </summary>
		private static TabPage NewTabPage(string text, params Control[] controls)
		{
			TabPage page = new TabPage(text);
			page.Controls.AddRange(controls);
			return page;
		}

		/// <summary>
		/// Does nothing for null, which is what the menu items pass while the global window they
		/// name does not exist; a minimized window is restored as well as raised.
		/// </summary>
		private static void ShowForm(Form form)
		{
			if (form == null)
				return;
			form.Show();
			form.BringToFront();
			if (form.WindowState == FormWindowState.Minimized)
				form.WindowState = FormWindowState.Normal;
		}

		#region Event handlers
		/// <summary>
		/// The item's Tag is the ConnectOptions set by OnFileMenuOpening; a failing connect is
		/// reported in a message box instead of escaping the click handler.
		/// </summary>
		private void OnConnect(object sender, EventArgs e)
		{
			try
			{
				Connection.Connect((ConnectOptions) ((ToolStripMenuItem) sender).Tag);
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message, "Connect", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Shows only the latest status from any connection as "name: status", so an event from a
		/// second connection replaces the first one's text.
		/// </summary>
		private void OnConnectionStatus(object sender, ConnectionStatusEventArgs e)
		{
			lblConnection.Text = e.Connection.Name + ": " + e.Status;
		}

		/// <summary>
		/// The wizard starts from blank options, replaced by the chosen provider's, and hands back
		/// the options of the new connection, which are added to Config.xml.
		/// </summary>
		private void OnConnectionWizard(object sender, EventArgs e)
		{
			ConnectionOptionWizard wizard = new ConnectionOptionWizard();
			wizard.ConnectOptions = new ConnectOptions();
			// Nothing is added when the wizard is cancelled, hands back no options, or hands back
			// a name already configured, since this form finds connections by name.
			if (wizard.ShowDialog(this) != DialogResult.OK || wizard.ConnectOptions == null || Cbi.Globals.ConnectOptions.FindByName(wizard.ConnectOptions.Name) != null)
				return;
			Cbi.Globals.ConnectOptions.Add(wizard.ConnectOptions);
			// The whole option list is written, not just the new entry.
			new ConfigSerializer(new string[] { "Options", "ConnectOptions" }, Cbi.Globals.ConnectOptions).Serialize();
		}

		/// <summary>
		/// The wizard in its modify mode changes the connection's options themselves; OK saves
		/// them to Config.xml.
		/// </summary>
		private void OnConnectionEdit(object sender, EventArgs e)
		{
			ConnectionOptionWizard wizard = new ConnectionOptionWizard();
			wizard.Change			= true;
			// The Tag holds the entry of Cbi.Globals.ConnectOptions itself, set when the Tools
			// menu opened.
			wizard.ConnectOptions	= (ConnectOptions) ((ToolStripItem) sender).Tag;
			if (wizard.ShowDialog(this) == DialogResult.OK)
				new ConfigSerializer(new string[] { "Options", "ConnectOptions" }, Cbi.Globals.ConnectOptions).Serialize();
		}

		private void OnConnectionRemove(object sender, EventArgs e)
		{
			// Removed by name and saved right after; a connection already open under that name is
			// not disconnected here.
			Cbi.Globals.ConnectOptions.Remove(((ConnectOptions) ((ToolStripItem) sender).Tag).Name);
			new ConfigSerializer(new string[] { "Options", "ConnectOptions" }, Cbi.Globals.ConnectOptions).Serialize();
		}

		private void OnDisconnect(object sender, EventArgs e)
		{
			((Connection) ((ToolStripMenuItem) sender).Tag).Disconnect();
		}

		/// <summary>
		/// Connect lists the configured connections that are not connected; Disconnect the
		/// connections there are.
		/// </summary>
		private void OnFileMenuOpening(object sender, EventArgs e)
		{
			// Both submenus are rebuilt on every opening so they match the current options and
			// connections; an options entry counts as connected when a connection of the same name
			// exists.
			mnuConnect.DropDownItems.Clear();
			foreach (ConnectOptions options in Cbi.Globals.ConnectOptions)
				if (Cbi.Globals.Connections.GetConnectionByName(options.Name) == null)
					mnuConnect.DropDownItems.Add(options.Name, null, new EventHandler(OnConnect)).Tag = options;

			mnuDisconnect.DropDownItems.Clear();
			// The connections collection is locked while it is enumerated, as OnFormClosing also
			// does.
			lock (Cbi.Globals.Connections)
				foreach (Connection connection in Cbi.Globals.Connections)
					mnuDisconnect.DropDownItems.Add(connection.Name, null, new EventHandler(OnDisconnect)).Tag = connection;

			// An empty submenu is disabled, e.g. Disconnect while nothing is connected.
			mnuConnect.Enabled		= mnuConnect.DropDownItems.Count > 0;
			mnuDisconnect.Enabled	= mnuDisconnect.DropDownItems.Count > 0;
		}

		/// <summary>
		/// The program's shutdown: the workspaces are saved (the user may cancel), the other windows
		/// are disposed, then every connection is disconnected and the hot keys, Collective2 and
		/// database threads stop.
		/// </summary>
		private void OnFormClosing(object sender, FormClosingEventArgs e)
		{
			// A second close during the shutdown, with ApplicationExiting already set, passes
			// straight through without saving again.
			if (Globals.ApplicationExiting)
				return;
			// When the workspace save returns false, for example because the user cancelled, the
			// window stays open. The flag is left unset, so a later close runs the whole sequence
			// again.
			if (!WorkspaceOptions.ApplicationExit(true))
			{
				e.Cancel = true;
				return;
			}
			Globals.ApplicationExiting = true;

			// the other windows, saved above, are disposed here on the UI thread before the message
			// loop ends (left to the finalizer thread, their Dispose waits on the ended loop)
			foreach (Form form in new System.Collections.ArrayList(Application.OpenForms))
				if (form != this)
					form.Dispose();

			// Application.OpenForms was copied above because disposing a form removes it from that
			// collection. The connections are likewise copied under the lock and disconnected
			// outside it, so Disconnect runs without the lock held and the loop never walks the
			// live collection.
			System.Collections.ArrayList connections;
			lock (Cbi.Globals.Connections)
				connections = new System.Collections.ArrayList(Cbi.Globals.Connections);
			foreach (Connection connection in connections)
				connection.Disconnect();

			// These program-wide services stop last, after every connection has been told to
			// disconnect.
			Data.HotKeyMessageFilter.ApplicationExit();
			Data.Collective2Adapter.ApplicationExit();
			Db.Globals.ApplicationExit();
		}

		private void OnLog(object sender, LogEventArgs e)
		{
			// The time is formatted with the program's current culture; inserting at index 0 keeps
			// the newest entry at the top.
			ListViewItem item = new ListViewItem(new string[] { e.Time.ToString(Cbi.Globals.CurrentCulture), e.Category.ToString(), e.Message });
			lvwLog.Items.Insert(0, item);
		}

		private void OnNewChart(object sender, EventArgs e)
		{
			// disposed here, the dialog lets go of the message boxes it showed (Mono makes it their owner);
			// left undisposed, it and they were finalized at shutdown, where letting go laid the dialog out
			// again with its fonts freed (a fatal GDI+ ArgumentException)
			using (Chart.ChartBars chartBars = new Chart.ChartBars(null, null))
				if (chartBars.ShowDialog() == DialogResult.OK && chartBars.ChartForm != null)
					chartBars.ChartForm.Show();
		}

		private void OnWorkspaceOpen(object sender, EventArgs e)
		{
			OpenFileDialog dialog = new OpenFileDialog();
			dialog.Filter				= "Workspaces (*.xml)|*.xml";
			dialog.InitialDirectory		= Core.UserDataDir + "workspaces";
			if (dialog.ShowDialog(this) != DialogResult.OK)
				return;

			// Workspaces are known by their path as the workspace folder spells it.
			string filename = Core.UserDataDir + "workspaces\\" + Path.GetFileName(dialog.FileName);
			// The workspace becomes current only when it opened.
			if (WorkspaceOptions.OpenWorkspace(filename, false))
				WorkspaceOptions.SwitchWorkspace(filename, false);
		}

		private void OnWorkspaceSaveAs(object sender, EventArgs e)
		{
			SaveFileDialog dialog = new SaveFileDialog();
			dialog.Filter				= "Workspaces (*.xml)|*.xml";
			dialog.InitialDirectory		= Core.UserDataDir + "workspaces";
			if (dialog.ShowDialog(this) == DialogResult.OK)
				WorkspaceOptions.SaveWorkspaceAs(WorkspaceOptions.GetCurrentFilename(), Core.UserDataDir + "workspaces\\" + Path.GetFileName(dialog.FileName));
		}
		#endregion

		#region IWorkspacePersistance
		public void Restore(XmlDocument document, XmlElement element)
		{
			// A missing element leaves the tab unchanged; a larger saved index is clamped to the
			// last tab, e.g. 9 becomes 5 with the six tabs.
			if (element["SelectedTab"] != null)
				tabControl.SelectedIndex = Math.Min(tabControl.TabCount - 1, Convert.ToInt32(element["SelectedTab"].InnerText, CultureInfo.InvariantCulture));
		}

		public void Save(XmlDocument document, XmlElement element)
		{
			// The element is created on the first save and overwritten after that, in the
			// invariant culture that Restore parses with.
			if (element["SelectedTab"] == null)
				element.AppendChild(document.CreateElement("SelectedTab"));
			element["SelectedTab"].InnerText = tabControl.SelectedIndex.ToString(CultureInfo.InvariantCulture);
		}

		public WorkspaceOptions WorkspaceOptions
		{
			get { return workspaceOptions; }
			set { workspaceOptions = value; }
		}
		#endregion
	}
}
