#region Using declarations
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using VeltaLia.Cbi;
using VeltaLia.Gui.Chart;
using VeltaLia.Gui.Design;
#endregion

namespace VeltaLia.Gui.SuperDom
{
	/// <summary>
	/// The SuperDOM window: the price ladder with the entry parameters (account, quantity, time
	/// in force, ATM strategy) beside it. A dynamic SuperDOM scrolls the ladder with the market.
	/// </summary>
	public class SuperDom : Form, IWorkspacePersistance, IInstrumentProvider
	{
		private static bool				logged;
		private bool					collapsed;
		private ContextMenuStrip		contextMenuStrip;
		private EntryParameters			entryParameters;
		internal LinkButton				linkButton;
		private Panel					pnlEntryParameters;
		internal PriceLadder			priceLadder1;
		private bool					priceLadderHasFocus;
		private Color					simulationBackColor		= Color.SlateGray;
		private WorkspaceOptions		workspaceOptions;

		public SuperDom()
		{
			InitializeComponent();

			if (Application.ExecutablePath.ToLower().IndexOf("devenv.exe") > -1)
				return;

			// Without the SuperDom licence only the dynamic SuperDOM is available (as PriceLadder.Restore keeps it).
			if (Array.IndexOf(Cbi.License.LicensedFeatures, LicensedFeature.SuperDom) < 0)
				Dynamic = true;

			priceLadder1.EntryParameters	= entryParameters;
			entryParameters.Init();
			entryParameters.cboAccount.SelectedIndexChanged += new EventHandler(OnAccountSelected);
			OnAccountSelected(this, EventArgs.Empty);

			linkButton		= new LinkButton(this);
			contextMenuStrip.Items.Add("Instruments...", null, new EventHandler(OnInstruments));
			contextMenuStrip.Items.Add("Properties...", null, new EventHandler(OnProperties));
			ContextMenuStrip	= contextMenuStrip;

			priceLadder1.Leave	+= new EventHandler(OnPriceLadderLeave);
			priceLadder1.MouseWheel	+= new MouseEventHandler(OnPriceLadderMouseWheel);
			Load				+= new EventHandler(OnLoad);
			Closing				+= new System.ComponentModel.CancelEventHandler(OnClosing);
		}

		private void InitializeComponent()
		{
			contextMenuStrip			= new ContextMenuStrip();
			entryParameters				= new EntryParameters();
			pnlEntryParameters			= new Panel();
			priceLadder1				= new PriceLadder();
			pnlEntryParameters.SuspendLayout();
			SuspendLayout();
			priceLadder1.Location		= new Point(0, 0);
			priceLadder1.Name			= "priceLadder1";
			priceLadder1.TabIndex		= 0;
			entryParameters.Dock		= DockStyle.Fill;
			entryParameters.Name		= "entryParameters";
			pnlEntryParameters.Controls.Add(entryParameters);
			pnlEntryParameters.Location	= new Point(priceLadder1.Width, 0);
			pnlEntryParameters.Name		= "pnlEntryParameters";
			pnlEntryParameters.Size		= new Size(184, priceLadder1.Height);
			pnlEntryParameters.TabIndex	= 1;
			AutoScaleMode				= AutoScaleMode.None;
			ClientSize					= new Size(priceLadder1.Width + pnlEntryParameters.Width, priceLadder1.Height);
			Controls.Add(pnlEntryParameters);
			Controls.Add(priceLadder1);
			FormBorderStyle				= FormBorderStyle.FixedSingle;
			MaximizeBox					= false;
			Name						= "SuperDom";
			Text						= "SuperDOM";
			priceLadder1.SizeChanged	+= new EventHandler(OnPriceLadderSizeChanged);
			pnlEntryParameters.ResumeLayout(false);
			ResumeLayout(false);
		}

		/// <summary>
		/// True when the entry parameters beside the ladder are hidden.
		/// </summary>
		public bool Collapsed
		{
			get { return collapsed; }
			set
			{
				collapsed					= value;
				pnlEntryParameters.Visible	= !value;
				OnPriceLadderSizeChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// A dynamic SuperDOM keeps the market in the middle of the ladder.
		/// </summary>
		public bool Dynamic
		{
			get { return priceLadder1.Dynamic; }
			set
			{
				priceLadder1.Dynamic	= value || Array.IndexOf(Cbi.License.LicensedFeatures, LicensedFeature.SuperDom) < 0;
				Text					= priceLadder1.Dynamic ? "Dynamic SuperDOM" : "SuperDOM";
			}
		}

		/// <summary>
		/// Flattens every account of every connected connection: strategies stop, orders are
		/// cancelled and positions closed.
		/// </summary>
		public static void FlattenEverything()
		{
			LogEventArgs.ProcessEventArgs(new LogEventArgs("Flatten everything", LogLevel.Information, LogCategory.Position));
			lock (Cbi.Globals.Connections)
				foreach (Connection connection in Cbi.Globals.Connections)
					if (connection.Status == ConnectionStatus.Connected)
						lock (connection.Accounts)
							foreach (Account account in connection.Accounts)
								account.Flatten();
		}

		public Instrument Instrument
		{
			get { return priceLadder1.Instrument; }
			set
			{
				entryParameters.Instrument	= value;
				entryParameters.cboInstrument_SelectedIndexChanged(this, EventArgs.Empty);
				priceLadder1.Instrument		= value;
			}
		}

		private void OnAccountSelected(object sender, EventArgs e)
		{
			priceLadder1.Account = entryParameters.Account;
			// The ladder subscribes to prices when it is given its instrument with an account: one
			// restored from a workspace before any connection does so once Connect brings the account.
			if (priceLadder1.Account != null && Instrument != null)
				Instrument = Instrument;
			BackColor = priceLadder1.Account != null && priceLadder1.Account.Mode == Mode.Simulation ? simulationBackColor : SystemColors.Control;
		}

		private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			priceLadder1.Instrument = null;
		}

		/// <summary>
		/// Instruments...: the instrument picked in the instrument selector, which the linked
		/// windows follow.
		/// </summary>
		private void OnInstruments(object sender, EventArgs e)
		{
			InstrumentSelector instrumentSelector = new InstrumentSelector();
			instrumentSelector.InstantInstrumentValidation = false;
			instrumentSelector.ShowDialog(this);
			if (instrumentSelector.Instrument == null)
				return;
			Instrument = instrumentSelector.Instrument;
			linkButton.Generation = ++Cbi.Globals.linkGenerationGlobal;
			linkButton.OnInstrumentSelected(new InstrumentNotifyEventArgs(Instrument, Cbi.Globals.linkGenerationGlobal));
		}

		private void OnLoad(object sender, EventArgs e)
		{
			lock (typeof(SuperDom))
				if (!logged)
				{
					Cbi.License.Log(Dynamic ? "DynamicSuperDom" : "SuperDom");
					logged = true;
				}

			if (workspaceOptions == null)
				workspaceOptions = new WorkspaceOptions("SuperDom-" + Guid.NewGuid().ToString("N"), this);
		}

		private void OnPriceLadderMouseWheel(object sender, MouseEventArgs e)
		{
			priceLadder1.DoScroll(e.Delta > 0);
		}

		private void OnPriceLadderLeave(object sender, EventArgs e)
		{
			priceLadderHasFocus = false;
		}

		private void OnPriceLadderSizeChanged(object sender, EventArgs e)
		{
			pnlEntryParameters.Location	= new Point(priceLadder1.Width, 0);
			pnlEntryParameters.Height	= priceLadder1.Height;
			ClientSize					= new Size(priceLadder1.Width + (collapsed ? 0 : pnlEntryParameters.Width), priceLadder1.Height);
		}

		private void OnProperties(object sender, EventArgs e)
		{
			bool topMost	= TopMost;
			TopMost			= false;
			Properties properties = new Properties();
			properties.PriceLadder = priceLadder1;
			properties.ShowDialog(this);
			TopMost			= topMost;
		}

		/// <summary>
		/// Set when the mouse enters the ladder, which takes the focus; cleared when it loses it.
		/// </summary>
		public bool PriceLadderHasFocus
		{
			get { return priceLadderHasFocus; }
			set { priceLadderHasFocus = value; }
		}

		/// <summary>
		/// An order qualifies as the last submitted one (which the cancel and modify hot keys act
		/// on) when it was entered by hand rather than generated by a strategy.
		/// </summary>
		public static bool QualifiesAsLastSubmitted(Order order)
		{
			return order.OrderEntry == OrderEntry.Manual;
		}

		public void Restore(XmlDocument document, XmlElement element)
		{
			priceLadder1.Restore(element);
			if (entryParameters.Instrument != null)
				Instrument = entryParameters.Instrument;
			if (element["Collapsed"] != null)
				Collapsed = Convert.ToBoolean(element["Collapsed"].InnerText);
			if (element["AlwaysOnTop"] != null)
				TopMost = Convert.ToBoolean(element["AlwaysOnTop"].InnerText);
			if (element["LinkColor"] != null)
				linkButton.Color = SerializableColor.FromString(element["LinkColor"].InnerText);
		}

		public void Save(XmlDocument document, XmlElement element)
		{
			priceLadder1.Save(document, element);
			foreach (string name in new string[] { "AlwaysOnTop", "Collapsed", "LinkColor" })
				if (element[name] == null)
					element.AppendChild(document.CreateElement(name));
			element["AlwaysOnTop"].InnerText	= TopMost.ToString();
			element["Collapsed"].InnerText		= Collapsed.ToString();
			element["LinkColor"].InnerText		= SerializableColor.ToString(linkButton.Color);
		}

		/// <summary>
		/// Back color of the window while a simulation account is selected.
		/// </summary>
		public Color SimulationBackColor
		{
			get { return simulationBackColor; }
			set
			{
				simulationBackColor = value;
				if (priceLadder1.Account != null && priceLadder1.Account.Mode == Mode.Simulation)
					BackColor = value;
			}
		}

		public WorkspaceOptions WorkspaceOptions
		{
			get { return workspaceOptions; }
			set { workspaceOptions = value; }
		}
	}
}
