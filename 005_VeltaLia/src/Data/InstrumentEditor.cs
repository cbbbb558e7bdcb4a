#region Using declarations
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using VeltaLia.Cbi;
using Wilson.ORMapper;
#endregion

namespace VeltaLia.Data
{
	/// <summary>
	/// Creates a master instrument, or edits one (EditMode), and stores it with its instruments.
	/// The edits are made on a copy, which is taken over only on OK. Name and type are the
	/// master's key, so they are fixed in edit mode.
	/// </summary>
	public class InstrumentEditor : Form
	{
		#region Variables
		private bool				editMode;
		private MasterInstrument	edited				= new MasterInstrument();
		private MasterInstrument	masterInstrument;

		private TextBox				txtName				= new TextBox();
		private ComboBox			cboType				= new ComboBox();
		private TextBox				txtDescription		= new TextBox();
		private ComboBox			cboCurrency			= new ComboBox();
		private TextBox				txtTickSize			= new TextBox();
		private TextBox				txtPointValue		= new TextBox();
		private ComboBox			cboSession			= new ComboBox();
		private TextBox				txtExchanges		= new TextBox();
		private TextBox				txtUrl				= new TextBox();
		private PropertyGrid		grdProperties		= new PropertyGrid();
		private Button				btnOK				= new Button();
		private Button				btnCancel			= new Button();
		#endregion

		public InstrumentEditor()
		{
			Text			= "Instrument Editor";
			ClientSize		= new Size(440, 560);
			StartPosition	= FormStartPosition.CenterScreen;
			MinimizeBox		= false;

			cboType.DropDownStyle		= ComboBoxStyle.DropDownList;
			cboType.DataSource			= Enum.GetValues(typeof(InstrumentType));
			cboCurrency.DropDownStyle	= ComboBoxStyle.DropDownList;
			cboCurrency.DataSource		= Enum.GetValues(typeof(Currency));
			cboSession.DropDownStyle	= ComboBoxStyle.DropDownList;
			lock (Db.Globals.Engine)
				foreach (Session session in Db.Globals.Engine.GetObjectSet(new SelectProcedure(typeof(Session), "select * from nt_sessiontemplate")))
					cboSession.Items.Add(session.TemplateName);

			int y = 12;
			foreach (object[] row in new object[][] {
				new object[] { "Name", txtName }, new object[] { "Type", cboType }, new object[] { "Description", txtDescription },
				new object[] { "Currency", cboCurrency }, new object[] { "Tick size", txtTickSize }, new object[] { "Point value", txtPointValue },
				new object[] { "Session template", cboSession }, new object[] { "Exchanges (comma separated)", txtExchanges }, new object[] { "URL", txtUrl } })
			{
				Label label		= new Label();
				label.Text		= (string) row[0];
				label.Location	= new Point(12, y + 3);
				label.AutoSize	= true;
				Control control	= (Control) row[1];
				control.Location= new Point(190, y);
				control.Width	= 238;
				Controls.Add(label);
				Controls.Add(control);
				y += 28;
			}

			// Provider names, commissions, contract months, splits and dividends.
			grdProperties.Location	= new Point(12, y + 4);
			grdProperties.Size		= new Size(416, ClientSize.Height - y - 50);
			grdProperties.Anchor	= AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			grdProperties.ToolbarVisible = false;
			Controls.Add(grdProperties);

			btnOK.Text			= "OK";
			btnOK.Location		= new Point(272, ClientSize.Height - 35);
			btnOK.Anchor		= AnchorStyles.Bottom | AnchorStyles.Right;
			btnOK.Click			+= new EventHandler(OnOK);
			btnCancel.Text		= "Cancel";
			btnCancel.Location	= new Point(353, ClientSize.Height - 35);
			btnCancel.Anchor	= AnchorStyles.Bottom | AnchorStyles.Right;
			btnCancel.DialogResult = DialogResult.Cancel;
			Controls.Add(btnOK);
			Controls.Add(btnCancel);
			AcceptButton		= btnOK;
			CancelButton		= btnCancel;

			MasterInstrument	= null;
		}

		#region Properties
		/// <summary>
		/// True when an existing master instrument is edited, false for a new one.
		/// </summary>
		public bool EditMode
		{
			get { return editMode; }
			set
			{
				editMode			= value;
				txtName.ReadOnly	= value;
				cboType.Enabled		= !value;
			}
		}

		/// <summary>
		/// The master instrument edited; null starts a new one.
		/// </summary>
		public MasterInstrument MasterInstrument
		{
			get { return masterInstrument; }
			set
			{
				masterInstrument	= value;
				edited				= value == null ? new MasterInstrument(string.Empty, InstrumentType.Stock) : (MasterInstrument) value.Clone();
				if (value == null)
				{
					edited.Exchanges		= new Exchange[] { Exchange.Default };
					edited.SessionTemplate	= Session.SystemDefault;
				}
				else
					edited.SessionTemplate	= value.SessionTemplate;

				txtName.Text				= edited.Name;
				cboType.SelectedItem		= edited.InstrumentType;
				txtDescription.Text			= edited.Description;
				cboCurrency.SelectedItem	= edited.Currency;
				txtTickSize.Text			= edited.TickSize.ToString(Cbi.Globals.CurrentCulture);
				txtPointValue.Text			= edited.PointValue.ToString(Cbi.Globals.CurrentCulture);
				cboSession.SelectedItem		= edited.SessionTemplate;
				txtUrl.Text					= edited.Url;
				string exchanges			= string.Empty;
				foreach (Exchange exchange in edited.Exchanges)
					exchanges += (exchanges.Length > 0 ? "," : string.Empty) + exchange;
				txtExchanges.Text			= exchanges;
				grdProperties.SelectedObject= edited;
			}
		}
		#endregion

		#region Methods
		private void OnOK(object sender, EventArgs e)
		{
			string			name			= txtName.Text.Trim().ToUpper();
			InstrumentType	instrumentType	= (InstrumentType) cboType.SelectedItem;
			double			tickSize;
			double			pointValue;
			ArrayList		exchanges		= new ArrayList();

			if (!MasterInstrument.IsValidName(name))
			{
				MessageBox.Show("The name must have 1 to 49 letters, digits, '_' or '.'.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			if (!editMode && MasterInstrument.GetObject(name, instrumentType) != null)
			{
				MessageBox.Show("Instrument '" + name + "' of type " + instrumentType + " already exists.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			if (!double.TryParse(txtTickSize.Text, System.Globalization.NumberStyles.Float, Cbi.Globals.CurrentCulture, out tickSize) || tickSize <= 0
				|| !double.TryParse(txtPointValue.Text, System.Globalization.NumberStyles.Float, Cbi.Globals.CurrentCulture, out pointValue) || pointValue <= 0)
			{
				MessageBox.Show("Tick size and point value must be numbers above zero.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			try
			{
				foreach (string exchange in txtExchanges.Text.Split(','))
					if (exchange.Trim().Length > 0)
						exchanges.Add(Enum.Parse(typeof(Exchange), exchange.Trim(), true));
			}
			catch (ArgumentException)
			{
				MessageBox.Show("Unknown exchange in '" + txtExchanges.Text + "'.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			if (exchanges.Count == 0)
				exchanges.Add(Exchange.Default);

			MasterInstrument target = editMode ? masterInstrument : new MasterInstrument(name, instrumentType);
			target.Description			= txtDescription.Text;
			target.Currency				= (Currency) cboCurrency.SelectedItem;
			target.PointValue			= pointValue;
			target.SessionTemplate		= cboSession.SelectedItem == null ? Session.SystemDefault : (string) cboSession.SelectedItem;
			target.Url					= txtUrl.Text;
			target.Exchanges			= (Exchange[]) exchanges.ToArray(typeof(Exchange));
			target.Commission			= edited.Commission;
			target.Dividends			= edited.Dividends;
			target.RollOverCollection	= edited.RollOverCollection;
			target.Splits				= edited.Splits;
			foreach (Cbi.Provider provider in Enum.GetValues(typeof(Cbi.Provider)))
				if (provider != Cbi.Provider.Unknown && edited.GetProviderName(provider) != edited.Name)
					target.SetProviderName(provider, edited.GetProviderName(provider));
			target.TickSize				= tickSize;

			try
			{
				lock (Db.Globals.Engine)
				{
					if (!editMode)
						Db.Globals.Engine.StartTracking(target, InitialState.Inserted);
					Transaction transaction = Db.Globals.Engine.BeginTransaction();
					transaction.PersistChanges(target);
					Db.Globals.CreateInstruments(transaction, target);
					transaction.Commit();
				}
			}
			catch (Exception exp)
			{
				MessageBox.Show("Unable to save instrument '" + name + "': " + exp.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			masterInstrument	= target;
			DialogResult		= DialogResult.OK;
			Close();
		}
		#endregion
	}
}
