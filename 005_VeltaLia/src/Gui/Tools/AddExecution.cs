/*
 * Builds an execution from the chosen account, instrument, action, quantity, price and time. It
 * prices the commission through the account and inserts the execution in the database before
 * closing with OK. The account list is filled once, in the constructor, from the accounts of
 * connections that are connected at that moment, so an account that connects later is not offered.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using VeltaLia.Cbi;

namespace VeltaLia.Gui.Tools
{
	/// <summary>
	/// Enters an execution by hand (one that happened outside the program): account, instrument,
	/// buy or sell, quantity, price and time. OK stores it in the database and keeps it in
	/// Execution; the execution grid then recalculates the positions from that time on.
	/// </summary>
	public class AddExecution : Form
	{
		private System.ComponentModel.Container	components	= null;
		private Button							btnCancel;
		private Button							btnOk;
		internal ComboBox						cboAccount;
		private ComboBox						cboAction;
		internal DateTimePicker					dtpTime;
		private Execution						execution;
		internal InstrumentSelector				instrumentSelector;
		private Label							lblAccount;
		private Label							lblAction;
		private Label							lblPrice;
		private Label							lblQuantity;
		private Label							lblTime;
		private PriceUpDown						nudPrice;
		private QuantityUpDown					nudQuantity;

		public AddExecution()
		{
			InitializeComponent();

			// Connections is locked while it is walked; an account reached through more than one
			// connection is listed only once.
			lock (Cbi.Globals.Connections)
				foreach (Connection connection in Cbi.Globals.Connections)
					if (connection.Status == ConnectionStatus.Connected)
						foreach (Account account in connection.Accounts)
							if (!cboAccount.Items.Contains(account))
								cboAccount.Items.Add(account);
			if (cboAccount.Items.Count > 0)
				cboAccount.SelectedIndex = 0;

			cboAction.Items.Add(OrderAction.Buy);
			cboAction.Items.Add(OrderAction.Sell);
			cboAction.SelectedIndex	= 0;
			// Buy, the first action, and the current time are the defaults.
			dtpTime.Value			= DateTime.Now;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.lblAccount			= new Label();
			this.cboAccount			= new ComboBox();
			this.instrumentSelector	= new InstrumentSelector();
			this.lblAction			= new Label();
			this.cboAction			= new ComboBox();
			this.lblQuantity		= new Label();
			this.nudQuantity		= new QuantityUpDown();
			this.lblPrice			= new Label();
			this.nudPrice			= new PriceUpDown();
			this.lblTime			= new Label();
			this.dtpTime			= new DateTimePicker();
			this.btnOk				= new Button();
			this.btnCancel			= new Button();
			((System.ComponentModel.ISupportInitialize)(this.nudQuantity)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudPrice)).BeginInit();
			this.SuspendLayout();

			this.lblAccount.Location			= new Point(8, 11);
			this.lblAccount.Size				= new Size(68, 20);
			this.lblAccount.Text				= "Account:";
			this.cboAccount.DisplayMember		= "Name";
			this.cboAccount.DropDownStyle		= ComboBoxStyle.DropDownList;
			this.cboAccount.Location			= new Point(80, 8);
			this.cboAccount.Size				= new Size(144, 22);
			this.cboAccount.TabIndex			= 0;
			this.instrumentSelector.Location	= new Point(8, 36);
			this.instrumentSelector.TabIndex	= 1;
			this.instrumentSelector.InstrumentSelected += new InstrumentNotifyEventHandler(OnInstrumentSelected);
			this.lblAction.Location				= new Point(8, 143);
			this.lblAction.Size					= new Size(68, 20);
			this.lblAction.Text					= "Action:";
			this.cboAction.DropDownStyle		= ComboBoxStyle.DropDownList;
			this.cboAction.Location				= new Point(80, 140);
			this.cboAction.Size					= new Size(144, 22);
			this.cboAction.TabIndex				= 2;
			this.lblQuantity.Location			= new Point(8, 171);
			this.lblQuantity.Size				= new Size(68, 20);
			this.lblQuantity.Text				= "Quantity:";
			this.nudQuantity.Location			= new Point(80, 168);
			this.nudQuantity.Maximum			= 100000000;
			this.nudQuantity.Minimum			= 1;
			this.nudQuantity.Size				= new Size(144, 22);
			this.nudQuantity.TabIndex			= 3;
			this.nudQuantity.Value				= 1;
			this.lblPrice.Location				= new Point(8, 199);
			this.lblPrice.Size					= new Size(68, 20);
			this.lblPrice.Text					= "Price:";
			this.nudPrice.DecimalPlaces			= 2;
			this.nudPrice.Location				= new Point(80, 196);
			this.nudPrice.Maximum				= 100000000;
			this.nudPrice.Size					= new Size(144, 22);
			this.nudPrice.TabIndex				= 4;
			this.lblTime.Location				= new Point(8, 227);
			this.lblTime.Size					= new Size(68, 20);
			this.lblTime.Text					= "Time:";
			this.dtpTime.CustomFormat			= "yyyy-MM-dd HH:mm:ss";
			this.dtpTime.Format					= DateTimePickerFormat.Custom;
			this.dtpTime.Location				= new Point(80, 224);
			this.dtpTime.Size					= new Size(144, 22);
			this.dtpTime.TabIndex				= 5;
			this.btnOk.Location					= new Point(68, 256);
			this.btnOk.Size						= new Size(75, 24);
			this.btnOk.TabIndex					= 6;
			this.btnOk.Text						= "OK";
			this.btnOk.Click					+= new EventHandler(OnOkClick);
			this.btnCancel.DialogResult			= DialogResult.Cancel;
			this.btnCancel.Location				= new Point(149, 256);
			this.btnCancel.Size					= new Size(75, 24);
			this.btnCancel.TabIndex				= 7;
			this.btnCancel.Text					= "Cancel";

			this.AcceptButton		= this.btnOk;
			this.CancelButton		= this.btnCancel;
			this.ClientSize			= new Size(232, 288);
			this.Controls.AddRange(new Control[] { lblAccount, cboAccount, instrumentSelector, lblAction, cboAction, lblQuantity, nudQuantity, lblPrice, nudPrice, lblTime, dtpTime, btnOk, btnCancel });
			this.FormBorderStyle	= FormBorderStyle.FixedDialog;
			this.MaximizeBox		= false;
			this.MinimizeBox		= false;
			this.Name				= "AddExecution";
			this.ShowInTaskbar		= false;
			this.StartPosition		= FormStartPosition.CenterParent;
			this.Text				= "Add Execution";
			((System.ComponentModel.ISupportInitialize)(this.nudQuantity)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudPrice)).EndInit();
			this.ResumeLayout(false);
		}

		/// <summary>
		/// The execution entered, once OK stored it; else null.
		/// </summary>
		public Execution Execution
		{
			get { return execution; }
		}

		private void OnInstrumentSelected(object sender, InstrumentNotifyEventArgs e)
		{
			// The price box is given the chosen instrument whenever the selection changes.
			nudPrice.Instrument = e.Instrument;
		}

		private void OnOkClick(object sender, EventArgs e)
		{
			Account		account		= cboAccount.SelectedItem as Account;
			Instrument	instrument	= instrumentSelector.Instrument;
			if (account == null || instrument == null)
			{
				MessageBox.Show(this, "You must select an account and an instrument.", "Missing Data", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			// A fresh GUID in N format (32 hex digits, no hyphens) identifies the execution; Buy
			// becomes MarketPosition.Long, Sell becomes Short, and the quantity is converted to
			// int.
			execution = new Execution(Guid.NewGuid().ToString("N"), account, instrument, instrument.Exchange, dtpTime.Value,
				(OrderAction) cboAction.SelectedItem == OrderAction.Buy ? MarketPosition.Long : MarketPosition.Short,
				string.Empty, (int) nudQuantity.Value, (double) nudPrice.Value);
			execution.Multiplier = Execution.CurrencyMultiplier(instrument);	// a currency's tenth pip
			// Commission is set before the insert so the stored row carries it.
			account.Executions.CalculateCommission(execution);

			// Stored right away: the caller recalculates the positions from the database next.
			lock (Db.Globals.Engine)
			{
				// Tracked as new so that PersistChanges inserts it; both calls hold the engine
				// lock.
				Db.Globals.Engine.StartTracking(execution, Wilson.ORMapper.InitialState.New);
				Db.Globals.Engine.PersistChanges(execution);
			}
			// Set only after the insert, so Execution is non-null whenever the dialog returns OK.
			DialogResult = DialogResult.OK;
		}
	}
}
