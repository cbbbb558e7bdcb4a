/*
 * Provides a trade entry form. The constructor checks the license, builds the controls and wires
 * the account, order-type and menu events. Buy and Sell go through OnBuySell into SubmitOrder,
 * which validates the input, may ask for confirmation, then sends a plain order, one order per
 * live account of a group, or an ATM strategy entry. Setting Instrument keeps the entry
 * parameters, grid, title and price steppers in step, and Save and Restore carry the instrument,
 * always-on-top and link color through the workspace.
 */
#region Using declarations
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using VeltaLia.Cbi;
using VeltaLia.Gui.Chart;
using VeltaLia.Gui.Design;
using VeltaLia.Gui.SuperDom;
using VeltaLia.Strategy;
#endregion

namespace VeltaLia.Gui.BasicEntry
{
	/// <summary>
	/// The Basic Entry window: entry parameters (instrument, account, quantity, time in force,
	/// ATM strategy), order type and prices, Buy and Sell, and the working orders of the
	/// instrument below.
	/// </summary>
	public class BasicEntry : Form, IWorkspacePersistance, IInstrumentProvider
	{
		/// <summary>
		/// Shared by every window in the process, so OnLoad writes the license log only once; it is
		/// guarded by a lock on the type.
		/// </summary>
		private static bool					logged;
		private AtmStrategySelectionMode	atmStrategySelectionMode	= AtmStrategySelectionMode.DisplaySelectedAtmStrategyOnly;
		private Button						btnBuy;
		private Button						btnSell;
		private ComboBox					cboOrderType;
		private EntryParameters				entryParameters;
		private BasicEntryWindowOrderGrid	grdOrders;
		private Label						lblLimitPrice;
		private Label						lblOrderType;
		private Label						lblStopPrice;
		internal LinkButton					linkButton;
		private NumericUpDown				nudLimitPrice;
		private NumericUpDown				nudStopPrice;
		private Panel						pnlOrder;
		private Panel						pnlOrders;
		/// <summary>
		/// Holds the ATM strategy of the most recent strategy submission and is replaced on each
		/// one.
		/// </summary>
		internal AtmStrategy				strategy;
		private WorkspaceOptions			workspaceOptions;

		public BasicEntry()
		{
			// Runs before any control exists, so an unlicensed feature fails construction
			// outright.
			if (Array.IndexOf(Cbi.License.LicensedFeatures, LicensedFeature.BasicEntry) < 0)
				throw new Exception("Basic Entry window is not licensed");

			InitializeComponent();

			// When hosted by the Visual Studio designer, the layout is built but no trading
			// objects are touched.
			if (Application.ExecutablePath.ToLower().IndexOf("devenv.exe") > -1)
				return;

			entryParameters.Init();
			entryParameters.cboAccount.SelectedIndexChanged += new EventHandler(OnAccountSelected);
			// Called once by hand so the grid shows the initially selected account before any
			// change event fires.
			OnAccountSelected(this, EventArgs.Empty);

			cboOrderType.Items.AddRange(new object[] { OrderType.Market, OrderType.Limit, OrderType.Stop, OrderType.StopLimit });
			// The handler is attached before the initial selection, so OnOrderTypeChanged runs and
			// disables both price boxes for Market.
			cboOrderType.SelectedIndexChanged += new EventHandler(OnOrderTypeChanged);
			cboOrderType.SelectedItem = OrderType.Market;

			linkButton	= new LinkButton(this);
			ContextMenuStrip = new ContextMenuStrip();
			ContextMenuStrip.Items.Add("Instruments...", null, new EventHandler(OnInstruments));
			Load		+= new EventHandler(OnLoad);
			Closing		+= new System.ComponentModel.CancelEventHandler(OnClosing);
		}

		private void InitializeComponent()
		{
			btnBuy						= new Button();
			btnSell						= new Button();
			cboOrderType				= new ComboBox();
			entryParameters				= new EntryParameters();
			grdOrders					= new BasicEntryWindowOrderGrid();
			lblLimitPrice				= new Label();
			lblOrderType				= new Label();
			lblStopPrice				= new Label();
			nudLimitPrice				= new NumericUpDown();
			nudStopPrice				= new NumericUpDown();
			pnlOrder					= new Panel();
			pnlOrders					= new Panel();
			SuspendLayout();
			entryParameters.Dock		= DockStyle.Top;
			entryParameters.Name		= "entryParameters";
			lblOrderType.Location		= new Point(4, 8);
			lblOrderType.Size			= new Size(70, 20);
			lblOrderType.Text			= "Order type";
			cboOrderType.DropDownStyle	= ComboBoxStyle.DropDownList;
			cboOrderType.Location		= new Point(78, 4);
			cboOrderType.Name			= "cboOrderType";
			cboOrderType.Size			= new Size(96, 21);
			lblLimitPrice.Location		= new Point(4, 36);
			lblLimitPrice.Size			= new Size(70, 20);
			lblLimitPrice.Text			= "Limit price";
			nudLimitPrice.Location		= new Point(78, 32);
			nudLimitPrice.Maximum		= 100000000;
			nudLimitPrice.Name			= "nudLimitPrice";
			nudLimitPrice.Size			= new Size(96, 20);
			lblStopPrice.Location		= new Point(4, 62);
			lblStopPrice.Size			= new Size(70, 20);
			lblStopPrice.Text			= "Stop price";
			nudStopPrice.Location		= new Point(78, 58);
			nudStopPrice.Maximum		= 100000000;
			nudStopPrice.Name			= "nudStopPrice";
			nudStopPrice.Size			= new Size(96, 20);
			btnBuy.BackColor			= Color.Lime;
			btnBuy.Location				= new Point(190, 4);
			btnBuy.Name					= "btnBuy";
			btnBuy.Size					= new Size(90, 74);
			btnBuy.Text					= "Buy";
			btnBuy.Click				+= new EventHandler(OnBuySell);
			btnSell.BackColor			= Color.Red;
			btnSell.ForeColor			= Color.White;
			btnSell.Location			= new Point(286, 4);
			btnSell.Name				= "btnSell";
			btnSell.Size				= new Size(90, 74);
			btnSell.Text				= "Sell";
			btnSell.Click				+= new EventHandler(OnBuySell);
			pnlOrder.Controls.AddRange(new Control[] { lblOrderType, cboOrderType, lblLimitPrice, nudLimitPrice, lblStopPrice, nudStopPrice, btnBuy, btnSell });
			pnlOrder.Dock				= DockStyle.Top;
			pnlOrder.Height				= 84;
			pnlOrder.Name				= "pnlOrder";
			grdOrders.Dock				= DockStyle.Fill;
			grdOrders.Name				= "grdOrders";
			pnlOrders.Controls.Add(grdOrders);
			pnlOrders.Dock				= DockStyle.Fill;
			pnlOrders.Name				= "pnlOrders";
			ClientSize					= new Size(420, 420);
			Controls.Add(pnlOrders);
			Controls.Add(pnlOrder);
			Controls.Add(entryParameters);
			Name						= "BasicEntry";
			Text						= "Basic Entry";
			ResumeLayout(false);
		}

		/// <summary>
		/// How the ATM strategy selection acts on order submission.
		/// </summary>
		public AtmStrategySelectionMode AtmStrategySelectionMode
		{
			get { return atmStrategySelectionMode; }
			set
			{
				atmStrategySelectionMode = value;
				entryParameters.AtmStrategySelectionMode = value;
			}
		}

		public EntryParameters EntryParameters
		{
			get { return entryParameters; }
		}

		public Instrument Instrument
		{
			get { return entryParameters.Instrument; }
			set
			{
				entryParameters.Instrument	= value;
				entryParameters.cboInstrument_SelectedIndexChanged(this, EventArgs.Empty);
				grdOrders.Instrument		= value;
				Text						= (value == null ? "Basic Entry" : value.FullName);
				// A null instrument only resets the title; the price steppers keep the previous
				// instrument's decimals and step.
				if (value == null)
					return;

				double tickSize				= value.MasterInstrument.TickSize;
				// Derives the decimals from the tick size: 0.01 gives -log10 = 2, minus 1e-9 gives
				// 1.999999999, which rounds up to 2. The epsilon stops an exact power of ten whose
				// log comes out slightly high from gaining a place. Tick sizes of 1 or more give
				// 0.
				int decimals				= Math.Max(0, (int) Math.Ceiling(-Math.Log10(tickSize) - 1e-9));
				nudLimitPrice.DecimalPlaces	= nudStopPrice.DecimalPlaces	= decimals;
				nudLimitPrice.Increment		= nudStopPrice.Increment		= (decimal) tickSize;
			}
		}

		private void OnAccountSelected(object sender, EventArgs e)
		{
			grdOrders.Account = entryParameters.Account;
		}

		private void OnBuySell(object sender, EventArgs e)
		{
			OrderType orderType = (OrderType) cboOrderType.SelectedItem;
			// Prices the order type doesn't use are sent as 0, whatever the disabled boxes hold,
			// so a Market order always carries 0 and 0.
			SubmitOrder(sender == btnBuy ? OrderAction.Buy : OrderAction.Sell, orderType,
				orderType == OrderType.Limit || orderType == OrderType.StopLimit ? (double) nudLimitPrice.Value : 0,
				orderType == OrderType.Stop || orderType == OrderType.StopLimit ? (double) nudStopPrice.Value : 0);
		}

		private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			grdOrders.Account		= null;
			grdOrders.Instrument	= null;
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
			// Bumps the shared link counter and gives the same number to this window's link button
			// and to the notification, so this pick carries a generation newer than any issued
			// before.
			linkButton.Generation = ++Cbi.Globals.linkGenerationGlobal;
			linkButton.OnInstrumentSelected(new InstrumentNotifyEventArgs(Instrument, Cbi.Globals.linkGenerationGlobal));
		}

		private void OnLoad(object sender, EventArgs e)
		{
			lock (typeof(BasicEntry))
				if (!logged)
				{
					Cbi.License.Log(GetType().Name);
					logged = true;
				}

			// A workspace restore may already have set WorkspaceOptions. Otherwise a new id is
			// made from the type name and the 32-hex-digit form of a new Guid.
			if (workspaceOptions == null)
				workspaceOptions = new WorkspaceOptions(GetType().Name + "-" + Guid.NewGuid().ToString("N"), this);
		}

		private void OnOrderTypeChanged(object sender, EventArgs e)
		{
			OrderType orderType		= (OrderType) cboOrderType.SelectedItem;
			nudLimitPrice.Enabled	= orderType == OrderType.Limit || orderType == OrderType.StopLimit;
			nudStopPrice.Enabled	= orderType == OrderType.Stop || orderType == OrderType.StopLimit;
		}

		public void Restore(XmlDocument document, XmlElement element)
		{
			try
			{
				// Any missing element or bad value throws into the empty catch and skips the rest,
				// so the order matters: a bad instrument leaves TopMost and the link color as they
				// are. Empty instrument text leaves the instrument unchanged.
				if (element["Instrument"].InnerText.Length > 0)
					Instrument = Instrument.GetObject(element["Instrument"].InnerText);
				TopMost = Convert.ToBoolean(element["AlwaysOnTop"].InnerText);
				linkButton.Color = SerializableColor.FromString(element["LinkColor"].InnerText);
			}
			catch {}
		}

		public void Save(XmlDocument document, XmlElement element)
		{
			// Missing children are created first so the indexers below never return null.
			foreach (string name in new string[] { "AlwaysOnTop", "Instrument", "LinkColor" })
				if (element[name] == null)
					element.AppendChild(document.CreateElement(name));
			element["AlwaysOnTop"].InnerText	= TopMost.ToString();
			// Written as an empty string when there is no instrument, which Restore's length test
			// skips.
			element["Instrument"].InnerText		= Instrument == null ? string.Empty : Instrument.ToString();
			element["LinkColor"].InnerText		= SerializableColor.ToString(linkButton.Color);
		}

		/// <summary>
		/// Submits the order with the entry parameters: a plain order (to the account, or to each
		/// connected account of the account group), or the entry of the selected ATM strategy.
		/// </summary>
		private void SubmitOrder(OrderAction action, OrderType orderType, double limitPrice, double stopPrice)
		{
			// The checks run in order, and each failure shows an error and stops: instrument, then
			// a connected account, then a nonzero limit price for Limit and StopLimit. The account
			// check applies even when an account group is chosen.
			if (Instrument == null)
			{
				MessageBox.Show(this, "Please select an instrument.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			Account account = entryParameters.Account;
			if (account == null || account.Connection.Status == ConnectionStatus.Disconnected)
			{
				MessageBox.Show(this, "Please select a connected account.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			if (limitPrice == 0 && (orderType == OrderType.Limit || orderType == OrderType.StopLimit))
			{
				MessageBox.Show(this, "You can't have a zero limit price", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			// When confirmation is on, any dialog result other than Yes cancels without sending.
			if (Order.ConfirmOrderPlacement)
			{
				ConfirmOrderSubmission confirmOrderSubmission = new ConfirmOrderSubmission();
				confirmOrderSubmission.SetOrderInfo(Instrument, entryParameters.OrderQuantity, action, orderType, limitPrice, stopPrice);
				if (confirmOrderSubmission.ShowDialog() != DialogResult.Yes)
					return;
			}

			// The text "<None>" picks the plain-order path; any other text goes on to the ATM
			// strategy path below.
			if (entryParameters.cboExitStrategy.Text == "<None>")
			{
				if (entryParameters.AccountGroup == null)
				{
					LogEventArgs.ProcessEventArgs(new LogEventArgs("Submitting order without strategy", LogLevel.Information, LogCategory.Order));
					account.CreateOrder(Instrument, action, orderType, entryParameters.TimeInForce, entryParameters.OrderQuantity, limitPrice, stopPrice, entryParameters.OcoId, string.Empty, OrderEntry.Manual).Submit();
					return;
				}

				LogEventArgs.ProcessEventArgs(new LogEventArgs("Submitting orders without strategies to '" + entryParameters.AccountGroup.Name + "' account group", LogLevel.Information, LogCategory.Order));
				foreach (Account accountGroupAccount in entryParameters.AccountGroup.Accounts)
				{
					// Each group account is looked up as a live account. Accounts that aren't
					// connected are logged as warnings and skipped, and the rest still get their
					// order.
					Account liveAccount = EntryParameters.GetLiveAccountByAccountGroupAccount(accountGroupAccount);
					if (liveAccount == null)
					{
						LogEventArgs.ProcessEventArgs(new LogEventArgs("Account " + accountGroupAccount.Name + " of account group " + entryParameters.AccountGroup.Name + " is not connected, can't place order.", LogLevel.Warning, LogCategory.Order));
						continue;
					}
					liveAccount.CreateOrder(Instrument, action, orderType, entryParameters.TimeInForce, entryParameters.OrderQuantity, limitPrice, stopPrice, entryParameters.OcoId, string.Empty, OrderEntry.Manual).Submit();
				}
				return;
			}

			strategy = entryParameters.Strategy;
			// With no strategy the method ends silently, even after a confirmation was given.
			if (strategy == null)
				return;

			LogEventArgs.ProcessEventArgs(new LogEventArgs("Submitting order with strategy id-'" + strategy.Id + "'", LogLevel.Information, LogCategory.Order));
			// On this path the order is named "Entry" and is not submitted here. Instead it is
			// added to the strategy's orders, and then the strategy is set running.
			Order order			= account.CreateOrder(Instrument, action, orderType, entryParameters.TimeInForce, entryParameters.OrderQuantity, limitPrice, stopPrice, entryParameters.OcoId, "Entry", OrderEntry.Manual);
			order.LegacyName	= order.Name;
			strategy.Orders.Add(order);
			strategy.Running	= true;
		}

		public WorkspaceOptions WorkspaceOptions
		{
			get { return workspaceOptions; }
			set { workspaceOptions = value; }
		}
	}
}
