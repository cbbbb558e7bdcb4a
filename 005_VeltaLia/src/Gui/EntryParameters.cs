using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using VeltaLia.Cbi;
using VeltaLia.Gui.SuperDom;
using VeltaLia.Strategy;

namespace VeltaLia.Gui
{
	/// <summary>
	/// The order entry settings that the SuperDOM, FX Pro and the chart trader share: account
	/// (or account group), quantity, time in force, ATM strategy ("&lt;None&gt;", "&lt;Custom&gt;", a
	/// stored template or a running strategy "* A..."), OCO and simulated stop orders. The owner calls Init once,
	/// then follows AccountsChanged, QuantityChanged and StrategiesChanged to mirror the lists in
	/// its own controls.
	/// </summary>
	public class EntryParameters : UserControl
	{
		private System.ComponentModel.Container		components				= null;
		internal bool								accountsLoading;
		private AtmStrategySelectionMode			atmStrategySelectionMode;
		private CaptionDisplay						captionDisplay;
		internal ComboBox							cboAccount;
		internal ComboBox							cboExitStrategy;
		internal ComboBox							cboTif;
		private CheckBox							cbxOco;
		private CheckBox							cbxSimulatedOrder;
		internal Chart.ChartTraderControl			chartTraderControl;
		internal FXPro.FXPro						fxPro;
		private Instrument							instrument;
		private Label								lblAccount;
		private Label								lblExitStrategy;
		private Label								lblQuantity;
		private Label								lblTif;
		internal QuantityUpDown						nudOrderQuantity;
		private string								ocoId					= string.Empty;
		private CalculationMode						parameterType;

		public event EventHandler AccountsChanged;
		public event EventHandler QuantityChanged;
		public event EventHandler StrategiesChanged;

		public EntryParameters()
		{
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			Close();
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.lblAccount			= new Label();
			this.cboAccount			= new ComboBox();
			this.lblQuantity		= new Label();
			this.nudOrderQuantity	= new QuantityUpDown();
			this.lblTif				= new Label();
			this.cboTif				= new ComboBox();
			this.lblExitStrategy	= new Label();
			this.cboExitStrategy	= new ComboBox();
			this.cbxOco				= new CheckBox();
			this.cbxSimulatedOrder	= new CheckBox();
			((System.ComponentModel.ISupportInitialize)(this.nudOrderQuantity)).BeginInit();
			this.SuspendLayout();

			this.lblAccount.Location			= new Point(4, 7);
			this.lblAccount.Size				= new Size(72, 20);
			this.lblAccount.Text				= "Account:";
			this.cboAccount.DisplayMember		= "Name";
			this.cboAccount.DropDownStyle		= ComboBoxStyle.DropDownList;
			this.cboAccount.Location			= new Point(80, 4);
			this.cboAccount.Size				= new Size(120, 22);
			this.cboAccount.TabIndex			= 0;
			this.cboAccount.SelectedIndexChanged += new EventHandler(OnAccountSelectedIndexChanged);

			this.lblQuantity.Location			= new Point(4, 35);
			this.lblQuantity.Size				= new Size(72, 20);
			this.lblQuantity.Text				= "Quantity:";
			this.nudOrderQuantity.Location		= new Point(80, 32);
			this.nudOrderQuantity.Maximum		= 100000000;
			this.nudOrderQuantity.Minimum		= 1;
			this.nudOrderQuantity.Size			= new Size(120, 22);
			this.nudOrderQuantity.TabIndex		= 1;
			this.nudOrderQuantity.Value			= 1;
			this.nudOrderQuantity.ValueChanged	+= new EventHandler(OnQuantityValueChanged);

			this.lblTif.Location				= new Point(4, 63);
			this.lblTif.Size					= new Size(72, 20);
			this.lblTif.Text					= "TIF:";
			this.cboTif.DropDownStyle			= ComboBoxStyle.DropDownList;
			this.cboTif.Location				= new Point(80, 60);
			this.cboTif.Size					= new Size(120, 22);
			this.cboTif.TabIndex				= 2;

			this.lblExitStrategy.Location		= new Point(4, 91);
			this.lblExitStrategy.Size			= new Size(72, 20);
			this.lblExitStrategy.Text			= "Strategy:";
			this.cboExitStrategy.DropDownStyle	= ComboBoxStyle.DropDownList;
			this.cboExitStrategy.Location		= new Point(80, 88);
			this.cboExitStrategy.Size			= new Size(120, 22);
			this.cboExitStrategy.TabIndex		= 3;
			this.cboExitStrategy.SelectedIndexChanged += new EventHandler(OnExitStrategySelectedIndexChanged);

			this.cbxOco.Location				= new Point(4, 116);
			this.cbxOco.Size					= new Size(96, 20);
			this.cbxOco.TabIndex				= 4;
			this.cbxOco.Text					= "OCO";
			this.cbxOco.Visible					= false;
			this.cbxOco.CheckedChanged			+= new EventHandler(OnOcoCheckedChanged);
			this.cbxSimulatedOrder.Location		= new Point(104, 116);
			this.cbxSimulatedOrder.Size			= new Size(96, 20);
			this.cbxSimulatedOrder.TabIndex		= 5;
			this.cbxSimulatedOrder.Text			= "Simulated stop";
			this.cbxSimulatedOrder.Visible		= false;

			this.Controls.AddRange(new Control[] { lblAccount, cboAccount, lblQuantity, nudOrderQuantity, lblTif, cboTif, lblExitStrategy, cboExitStrategy, cbxOco, cbxSimulatedOrder });
			this.Name	= "EntryParameters";
			this.Size	= new Size(204, 140);
			((System.ComponentModel.ISupportInitialize)(this.nudOrderQuantity)).EndInit();
			this.ResumeLayout(false);
		}

		#region Properties
		/// <summary>
		/// The account selected; null when an account group is selected. Setting it selects the
		/// account when the list holds it.
		/// </summary>
		public Account Account
		{
			get { return cboAccount.SelectedItem as Account; }
			set
			{
				if (value != null && cboAccount.Items.Contains(value))
					cboAccount.SelectedItem = value;
			}
		}

		/// <summary>
		/// The account group selected, or null when a single account is selected.
		/// </summary>
		public AccountGroup AccountGroup
		{
			get { return cboAccount.SelectedItem as AccountGroup; }
		}

		/// <summary>
		/// Shows the advanced settings: OCO and simulated stop orders.
		/// </summary>
		public bool Advanced
		{
			get { return cbxOco.Visible; }
			set { cbxOco.Visible = cbxSimulatedOrder.Visible = value; }
		}

		public AtmStrategySelectionMode AtmStrategySelectionMode
		{
			get { return atmStrategySelectionMode; }
			set { atmStrategySelectionMode = value; }
		}

		public CaptionDisplay CaptionDisplay
		{
			get { return captionDisplay; }
			set { captionDisplay = value; }
		}

		public Instrument Instrument
		{
			get { return instrument; }
			set { instrument = value; }
		}

		public bool Oco
		{
			get { return cbxOco.Checked; }
			set { cbxOco.Checked = value; }
		}

		/// <summary>
		/// The OCO id the orders entered share while OCO is on, else empty.
		/// </summary>
		public string OcoId
		{
			get { return Oco ? ocoId : string.Empty; }
		}

		public int OrderQuantity
		{
			get { return (int) nudOrderQuantity.Value; }
		}

		/// <summary>
		/// Whether ATM strategy stop and target values are ticks, percent, price or currency.
		/// </summary>
		public CalculationMode ParameterType
		{
			get { return parameterType; }
			set { parameterType = value; }
		}

		/// <summary>
		/// Whether stop orders are held and simulated on this PC instead of sent to the broker.
		/// </summary>
		public bool SimulatedOrder
		{
			get { return cbxSimulatedOrder.Checked; }
			set { cbxSimulatedOrder.Checked = value; }
		}

		/// <summary>
		/// A copy of the stored ATM strategy template selected, or null when none is (for
		/// "&lt;None&gt;" and for a running strategy).
		/// </summary>
		public AtmStrategy Strategy
		{
			get
			{
				string name = cboExitStrategy.Text;
				if (name.Length == 0 || name == "<None>" || name[0] == '*')
					return null;

				AtmStrategy ret = null;
				Wilson.ORMapper.SelectProcedure selectProcedure = new Wilson.ORMapper.SelectProcedure(typeof(StrategyData), "select * from nt_strategy where name = @name and category in (1, 2) and account is null");
				selectProcedure.AddParameter("@name", name);
				lock (Db.Globals.Engine)
					foreach (StrategyData strategyData in (CollectionBase) Db.Globals.Engine.GetObjectSet(selectProcedure))
						if (strategyData.Strategy is AtmStrategy)
							ret = (AtmStrategy) ((AtmStrategy) strategyData.Strategy).Clone();
				// a strategy started from the template is a regular one, recovered at a connect
				if (ret != null)
					ret.Category = Category.Regular;
				return ret;
			}
		}

		public TimeInForce TimeInForce
		{
			get { return cboTif.SelectedItem == null ? TimeInForce.Day : (TimeInForce) cboTif.SelectedItem; }
		}

		/// <summary>
		/// True when an ATM strategy is selected.
		/// </summary>
		public bool UseExitStrategy
		{
			get { return cboExitStrategy.Text.Length > 0 && cboExitStrategy.Text != "<None>"; }
		}
		#endregion

		#region Methods
		/// <summary>
		/// The account of a connected connection that goes by the name of an account group's
		/// account, or null when none is connected.
		/// </summary>
		public static Account GetLiveAccountByAccountGroupAccount(Account accountGroupAccount)
		{
			lock (Cbi.Globals.Connections)
				foreach (Connection connection in Cbi.Globals.Connections)
					if (connection.Status == ConnectionStatus.Connected)
						foreach (Account account in connection.Accounts)
							if (account.Name == accountGroupAccount.Name)
								return account;
			return null;
		}

		/// <summary>
		/// Fills the lists from the connected connections and the stored templates, and follows
		/// connections and strategies from now on.
		/// </summary>
		public void Init()
		{
			lock (Cbi.Globals.Connections)
				foreach (Connection connection in Cbi.Globals.Connections)
					if (connection.Status == ConnectionStatus.Connected)
					{
						connection.Accounts.Account += new AccountEventHandler(OnAccount);
						foreach (Account account in connection.Accounts)
							AddAccount(account);
					}
			AddAccountGroups();
			if (cboAccount.SelectedItem == null && cboAccount.Items.Count > 0)
				cboAccount.SelectedIndex = 0;

			FillStrategies();

			Cbi.Globals.Connections.ConnectionStatus	+= new ConnectionStatusEventHandler(OnConnectionStatus);
			StrategyBase.StatusChanged					+= new StatusChangedEventHandler(OnStrategyStatus);
		}

		/// <summary>
		/// Stops following connections and strategies, when the owner window closes.
		/// </summary>
		public void Close()
		{
			Cbi.Globals.Connections.ConnectionStatus	-= new ConnectionStatusEventHandler(OnConnectionStatus);
			StrategyBase.StatusChanged					-= new StatusChangedEventHandler(OnStrategyStatus);
			lock (Cbi.Globals.Connections)
				foreach (Connection connection in Cbi.Globals.Connections)
					connection.Accounts.Account -= new AccountEventHandler(OnAccount);
		}

		/// <summary>
		/// Takes a new instrument: the quantity steps as the account's connection trades it.
		/// </summary>
		public void cboInstrument_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (instrument != null && Account != null && Account.Connection != null)
				nudOrderQuantity.SetInstrumentProvider(instrument, Account.Connection.Options);
		}

		private void AddAccount(Account account)
		{
			if (cboAccount.Items.Contains(account))
				return;
			accountsLoading = true;
			cboAccount.Items.Add(account);
			accountsLoading = false;
		}

		private void AddAccountGroups()
		{
			accountsLoading = true;
			lock (Db.Globals.Engine)
				foreach (AccountGroup accountGroup in Db.Globals.Engine.GetObjectSet(typeof(AccountGroup), string.Empty))
					if (!cboAccount.Items.Contains(accountGroup) && accountGroup.Name.Length > 2 && accountGroup.Name.Substring(0, 2).ToUpper() != "C2")
						cboAccount.Items.Add(accountGroup);
			accountsLoading = false;
		}

		/// <summary>
		/// "&lt;None&gt;", "&lt;Custom&gt;", the stored ATM templates (those saved from the stop strategy
		/// form too), and the running ATM strategies of the account under their display names; the
		/// selection is kept when it is still listed ("&lt;Custom&gt;" goes back to "&lt;None&gt;").
		/// </summary>
		private void FillStrategies()
		{
			object selected = cboExitStrategy.SelectedItem;
			cboExitStrategy.Items.Clear();
			cboExitStrategy.Items.Add("<None>");
			cboExitStrategy.Items.Add("<Custom>");

			Wilson.ORMapper.SelectProcedure selectProcedure = new Wilson.ORMapper.SelectProcedure(typeof(StrategyData), "select * from nt_strategy where category in (1, 2)");
			lock (Db.Globals.Engine)
				foreach (StrategyData strategyData in (CollectionBase) Db.Globals.Engine.GetObjectSet(selectProcedure))
					if (strategyData.Strategy is AtmStrategy && !cboExitStrategy.Items.Contains(strategyData.Strategy.Name))
						cboExitStrategy.Items.Add(strategyData.Strategy.Name);

			if (Account != null)
				lock (Account.Strategies)
					foreach (StrategyBase strategy in Account.Strategies)
						if (strategy is AtmStrategy && strategy.Running && strategy.UserData[Cbi.Globals.ProductName] != null
								&& strategy.UserData[Cbi.Globals.ProductName]["StrategyDisplayName"] != null)
							cboExitStrategy.Items.Add(strategy.UserData[Cbi.Globals.ProductName]["StrategyDisplayName"].InnerText);

			cboExitStrategy.SelectedItem = selected != null && cboExitStrategy.Items.Contains(selected) && !"<Custom>".Equals(selected) ? selected : "<None>";
			if (StrategiesChanged != null)
				StrategiesChanged(this, EventArgs.Empty);
		}

		private void OnAccount(object sender, AccountEventArgs e)
		{
			AddAccount(e.Account);
			if (cboAccount.SelectedItem == null)
				cboAccount.SelectedItem = e.Account;
			if (AccountsChanged != null)
				AccountsChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// The time in force offered follows the account: a simulation account offers Day, Gtc
		/// and Gtd, another account what its connection supports. The choice is kept when offered.
		/// </summary>
		private void OnAccountSelectedIndexChanged(object sender, EventArgs e)
		{
			if (accountsLoading)
				return;

			object tif = cboTif.SelectedItem;
			cboTif.Items.Clear();
			Account account = Account;
			if (account == null && AccountGroup != null)
				foreach (Account groupAccount in AccountGroup.Accounts)
					if ((account = GetLiveAccountByAccountGroupAccount(groupAccount)) != null)
						break;

			if (account != null)
			{
				if (account.Mode == Mode.Simulation)
				{
					cboTif.Items.Add(TimeInForce.Day);
					cboTif.Items.Add(TimeInForce.Gtc);
					cboTif.Items.Add(TimeInForce.Gtd);
				}
				else
					foreach (TimeInForce timeInForce in account.Connection.TimeInForces)
						cboTif.Items.Add(timeInForce);
			}
			if (cboTif.Items.Count > 0)
				cboTif.SelectedItem = tif != null && cboTif.Items.Contains(tif) ? tif : cboTif.Items[0];

			cboInstrument_SelectedIndexChanged(this, EventArgs.Empty);
			FillStrategies();
			if (AccountsChanged != null)
				AccountsChanged(this, EventArgs.Empty);
		}

		private void OnConnectionStatus(object sender, ConnectionStatusEventArgs e)
		{
			if (e.Status == ConnectionStatus.Connected && e.OldStatus != ConnectionStatus.Connected)
			{
				e.Connection.Accounts.Account += new AccountEventHandler(OnAccount);
				foreach (Account account in e.Connection.Accounts)
					AddAccount(account);
				AddAccountGroups();
			}
			else if (e.Status == ConnectionStatus.Disconnected)
			{
				e.Connection.Accounts.Account -= new AccountEventHandler(OnAccount);
				ArrayList remove = new ArrayList();
				foreach (object item in cboAccount.Items)
					if (item is Account && ((Account) item).Connection == e.Connection)
						remove.Add(item);
				accountsLoading = true;
				foreach (object item in remove)
					cboAccount.Items.Remove(item);
				accountsLoading = false;
				if (cboAccount.SelectedItem == null && cboAccount.Items.Count > 0)
					cboAccount.SelectedIndex = 0;
			}
			else
				return;

			if (AccountsChanged != null)
				AccountsChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Each time OCO is switched on, the orders that follow share a new OCO id.
		/// </summary>
		private void OnOcoCheckedChanged(object sender, EventArgs e)
		{
			ocoId = cbxOco.Checked ? Guid.NewGuid().ToString("N") : string.Empty;
		}

		/// <summary>
		/// "&lt;Custom&gt;" opens the stop strategy form on a bracket of the order quantity; the
		/// template saved there (its Save as Template) is listed and selected.
		/// </summary>
		private void OnExitStrategySelectedIndexChanged(object sender, EventArgs e)
		{
			if (cboExitStrategy.Text != "<Custom>")
				return;
			using (StopStrategyForm stopStrategyForm = new StopStrategyForm())
			{
				stopStrategyForm.Bracket = new Bracket(OrderQuantity, 0, 0);
				stopStrategyForm.ShowDialog(this);
				string name = stopStrategyForm.Cancelled ? string.Empty : stopStrategyForm.Bracket.StopStrategyName;
				cboExitStrategy.SelectedItem = cboExitStrategy.Items.Contains(name) ? name : "<None>";
			}
		}

		private void OnQuantityValueChanged(object sender, EventArgs e)
		{
			if (QuantityChanged != null)
				QuantityChanged(this, EventArgs.Empty);
		}

		private void OnStrategyStatus(object sender, StatusChangedEventArgs e)
		{
			if (e.Strategy is AtmStrategy)
			{
				if (InvokeRequired)
					BeginInvoke(new MethodInvoker(FillStrategies));
				else
					FillStrategies();
			}
		}
		#endregion
	}
}
