/*
 * Implements a Windows Forms control where the user picks a trading instrument, either from a
 * named instrument list or by typing a symbol and setting type, exchange, expiry month, strike and
 * put/call. Every edit handler, unless the shared updating flag is set, calls InstrumentChanged.
 * That method compares the cached currentInstrument with the fields, rebuilds it through the
 * Instrument getter when they differ, and raises InstrumentSelected when the result changes. The
 * constructor fills the combo boxes and subscribes to static list and connection events, which
 * Dispose removes again. ShowDialog hosts the same control in a temporary OK/Cancel form.
 */
#region Using declarations
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.Xml.Serialization;
using VeltaLia.Cbi;
#endregion

namespace VeltaLia.Gui
{
	/// <summary>
	/// A user control used to create instruments.
	/// </summary>
	public class InstrumentSelector : UserControl
	{
		/// <summary>
		/// Number of past months offered in the expiry list; it is also the index selected by
		/// default after the list is reversed.
		/// </summary>
		const int								monthsBack = 14;
		private System.Windows.Forms.Button		btnQueryInstrument;
		internal System.Windows.Forms.ComboBox	cbxInstrumentType;
		private System.Windows.Forms.ComboBox	cbxExchange;
		private System.Windows.Forms.ComboBox	cbxExpiry;
		private System.Windows.Forms.CheckBox	cbxRight;
		private System.Windows.Forms.Label		label2;
		private VeltaLia.Gui.PriceUpDown		pudStrikePrice;
		internal System.Windows.Forms.TextBox	txtInstrumentName;
		private System.Windows.Forms.ComboBox	cbxInstrumentList;
		private System.Windows.Forms.Label		lblinstrumentName;
		private System.Windows.Forms.Label		lblExchange;
		private System.Windows.Forms.Label		lblStrikePrice;
		private System.Windows.Forms.Label		lblRight;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Cached result of the Instrument getter; null means the next read resolves it again from
		/// the fields.
		/// </summary>
		private Instrument						currentInstrument;
		private InstrumentNotifyEventHandler	instrumentNotifyEventHandler;
		/// <summary>
		/// Set while code fills the fields itself, so the change handlers skip InstrumentChanged
		/// and no InstrumentSelected event fires halfway through.
		/// </summary>
		private bool							updating;
		private bool							instantInstrumentValidation	= true;
		private bool							selectInstrumentByList		= true;
		private bool							triggerOnLeave				= true;
		private bool							topMost;
	
	
		public InstrumentSelector()
		{
			InitializeComponent();

			foreach (Exchange exchange in Enum.GetValues(typeof(Exchange)))
				cbxExchange.Items.Add(exchange);
			cbxExchange.SelectedIndex = 0;

			// When the host executable is devenv.exe (the Visual Studio designer), the control
			// stops here so the designer never touches the instrument lists or connections.
			if (Application.ExecutablePath.ToLower().IndexOf("devenv.exe") > -1) return;
		
			updating = true;

			// make month items

			DateTime today = DateTime.Today;
			// First day of the current month; AddDays(1 - Day) moves back Day-1 days, so the 17th
			// becomes the 1st.
			DateTime beginningOfMonth = today.AddDays(1 - today.Day);
			
			ArrayList monthsList = new ArrayList();
			// The continuous-contract entry goes in first, so after the reverse below it is the
			// last item.
			monthsList.Add(new Months("##-##", Globals.ContinousContractExpiry));
			
			// Offsets run from -14 to +15 months. After reversing the 31 items, item j is the
			// month 15 - j ahead, so item 14 (monthsBack) is next month.
			for (int i = 0; i < 30; i++)
			{
				DateTime dt = beginningOfMonth.AddMonths(i - monthsBack);
				monthsList.Add(new Months(dt.ToString("MM'-'yy"), dt));
			}
			monthsList.Reverse();
			
			// Items are bound through the Months property names below; renaming ItemDisplay or
			// ItemValue breaks this binding.
			cbxExpiry.DataSource = monthsList;

			cbxExpiry.DisplayMember = "ItemDisplay";
			cbxExpiry.ValueMember = "ItemValue";
			cbxExpiry.SelectedIndex = monthsBack;

			cbxInstrumentList.DisplayMember = "FullName";
			
			AddInstrumentTypes(null);
			
			// These are static events; Dispose must unsubscribe them, or the lists keep this
			// control alive.
			InstrumentList.Inserted += new EventHandler(OnInstrumentListInserted);
			InstrumentList.Removed += new EventHandler(OnInstrumentListRemoved);
			if (InstrumentList.GetObjects().Count > 0) InstrumentList.Updated += new EventHandler(OnInstrumentListUpdated);

			updating = false;

			// automaticlly select default user list
			cbxInstrumentType.SelectedItem = "<Default>";
			// Selecting "<Default>" already runs the type handler; this then refills the list
			// combo from the Default list directly, if it exists.
			InstrumentList il = InstrumentList.GetObject("Default");
			if (il != null) OnInstrumentListUpdated(il, new EventArgs());
			
			if(cbxInstrumentType.Text.StartsWith("<"))
				cbxInstrumentList.Select();
			else
				txtInstrumentName.Select();
			
			// Handlers stay attached until Dispose removes them. Removing a new delegate works
			// because delegates with the same target and method are equal.
			Globals.Connections.ConnectionStatus += new ConnectionStatusEventHandler(OnConnectionStatus);
		}

		protected override void Dispose(bool disposing)
		{
			Globals.Connections.ConnectionStatus -= new ConnectionStatusEventHandler(OnConnectionStatus);

			InstrumentList.Inserted -= new EventHandler(OnInstrumentListInserted);
			InstrumentList.Removed -= new EventHandler(OnInstrumentListRemoved);
			InstrumentList.Updated -= new EventHandler(OnInstrumentListUpdated);

			if (disposing)
			{
				if (components != null)
					components.Dispose();
			}
			base.Dispose(disposing);
		}
	
		/// <summary>
		/// Adds entries to the type combo and never removes any; Contains checks keep repeated
		/// calls from adding duplicates. List names are wrapped in angle brackets, which is how
		/// other methods tell list entries from InstrumentType names. A null connection offers
		/// every InstrumentType except Unknown; otherwise only the types that connection reports.
		/// </summary>
		internal void AddInstrumentTypes(Connection connection)
		{
			ArrayList instrumentLists = new ArrayList();
			foreach (InstrumentList il in InstrumentList.GetObjects())
				instrumentLists.Add("<" + il.Name + ">");
			instrumentLists.Sort();
			foreach (string ilName in instrumentLists)
				if (!cbxInstrumentType.Items.Contains(ilName))
					cbxInstrumentType.Items.Add(ilName);
			
			if (connection == null)
			{
				foreach (InstrumentType it in Enum.GetValues(typeof(InstrumentType)))
					if (it != InstrumentType.Unknown && !cbxInstrumentType.Items.Contains(it.ToString()))
						cbxInstrumentType.Items.Add(it.ToString());
			}
			else
			{
				foreach (InstrumentType it in connection.InstrumentTypes)
					if (it != InstrumentType.Unknown && !cbxInstrumentType.Items.Contains(it.ToString()))
						cbxInstrumentType.Items.Add(it.ToString());
			}
		}

		public bool InstantInstrumentValidation
		{
			get { return instantInstrumentValidation; }
			set
			{
				instantInstrumentValidation = value;
				// With validation off the cache is dropped, so each read of Instrument resolves
				// again from the fields.
				if (!instantInstrumentValidation) currentInstrument = null;
			}
		}
	
		/// <summary>
		/// The getter returns the cache if set; otherwise it resolves from the fields and caches
		/// the result, which may be null. In list mode it returns the selected list item. An Option
		/// is first looked up by the typed text as a full name. If no master instrument exists, it
		/// tries an existing instrument, then the first connected connection. For a known Future or
		/// Index, the exchange becomes the last non-Default exchange of the master.
		/// </summary>
		public Instrument Instrument
		{
			get
			{
				if (currentInstrument != null) return currentInstrument;
				if (Application.ExecutablePath.ToLower().IndexOf("devenv.exe") > -1) { currentInstrument = null; return null; }
				if (cbxInstrumentType.Text.Length == 0) { currentInstrument = null; return null; }
				if (cbxInstrumentType.Text.StartsWith("<"))
				{
					return currentInstrument = ((Instrument)(cbxInstrumentList.SelectedItem));
				}
				if (txtInstrumentName.Text.Length == 0) { currentInstrument = null; return null; }
				
				InstrumentType instrumentType = (InstrumentType)Enum.Parse(typeof(InstrumentType), cbxInstrumentType.Text);
				if (instrumentType == VeltaLia.Cbi.InstrumentType.Option)
				{
					currentInstrument =  Instrument.GetObject(txtInstrumentName.Text);
					if (currentInstrument != null) return currentInstrument;
				}
				
				// Only futures and options use the expiry combo; other types get Globals.MaxDate.
				DateTime		expiry		= (instrumentType == InstrumentType.Future || instrumentType == InstrumentType.Option) && cbxExpiry.SelectedValue != null ? (DateTime)cbxExpiry.SelectedValue : Globals.MaxDate;
				Exchange		exchange	= (Exchange)cbxExchange.SelectedItem;
				MasterInstrument	mi		= MasterInstrument.GetObject(txtInstrumentName.Text, instrumentType);
				// A checked box means Put, unchecked means Call; types other than Option use
				// Right.Unknown and strike 0.
				VeltaLia.Cbi.Right	right		= instrumentType == InstrumentType.Option ? (cbxRight.Checked ? VeltaLia.Cbi.Right.Put : VeltaLia.Cbi.Right.Call) : VeltaLia.Cbi.Right.Unknown;
				double			strikePrice	= instrumentType == InstrumentType.Option ? (double)pudStrikePrice.Value : 0;
				if (mi == null)
				{
					currentInstrument = Instrument.GetObject(txtInstrumentName.Text, instrumentType, exchange, expiry, strikePrice, right);
					if (currentInstrument != null) return currentInstrument;
					if (txtInstrumentName.Text.IndexOf(' ') >= 0) { currentInstrument = null; return null; }// force master number resolution if atleast one space is included in instrument name
					
					foreach (Connection connection in Globals.Connections)
					{
						if (connection.Status == ConnectionStatus.Connected)
						{
							// Only the first connected connection is asked, and its result is
							// returned even when null. Any exception gives null instead of trying
							// another connection.
							try { return currentInstrument = connection.GetInstrument(txtInstrumentName.Text, instrumentType, exchange, expiry, strikePrice, right); }
							catch { currentInstrument = null; return null; }
						}
					}
				}
				
				if (mi != null)
					if (mi.InstrumentType == InstrumentType.Future || mi.InstrumentType == InstrumentType.Index)
						foreach (Exchange ex in mi.Exchanges)
							if (ex != Exchange.Default)
								exchange = ex;
				
				return currentInstrument = Instrument.GetObject(txtInstrumentName.Text, instrumentType, exchange, expiry, strikePrice, right);
			}
			// Null is ignored. In list mode the value is selected by FullName when the list holds
			// it; otherwise the type switches to the value's own type and the fields are filled
			// under the updating flag. Options show the full name in the name box; other types
			// fill name, exchange and, where relevant, expiry, strike and right.
			set
			{
				if (value == null) return;
			
				bool instrumentListed = false;
				if (cbxInstrumentType.Text.StartsWith("<"))
				{
					foreach (Instrument ins in cbxInstrumentList.Items)
						if (ins.FullName == value.FullName)
							instrumentListed = true;
					if (instrumentListed)
						cbxInstrumentList.Text = value.FullName;
					else
						cbxInstrumentType.Text = value.MasterInstrument.InstrumentType.ToString();
					
				}
	
				updating = true;
		
				if (!instrumentListed)
				{
					cbxInstrumentType.SelectedItem = value.MasterInstrument.InstrumentType.ToString();
				
					if (value.MasterInstrument.InstrumentType == InstrumentType.Option)
						txtInstrumentName.Text = value.FullName;
					else
					{
						txtInstrumentName.Text = value.MasterInstrument.Name;
			
						cbxExchange.SelectedItem = value.Exchange;
				
						if (value.MasterInstrument.InstrumentType == InstrumentType.Future || value.MasterInstrument.InstrumentType == InstrumentType.Option)
							cbxExpiry.SelectedValue = value.Expiry;
			
						if (value.MasterInstrument.InstrumentType == InstrumentType.Option)
						{
							pudStrikePrice.Value = (decimal)value.StrikePrice;
							cbxRight.Checked = value.Right == VeltaLia.Cbi.Right.Put;
						}
					}
				}
				
				// The value is cached only with instant validation; otherwise the next read
				// resolves from the fields.
				if (instantInstrumentValidation) currentInstrument = value;		
				updating = false;
			}
		}
		
		/// <summary>
		/// Without instant validation it only drops the cache. Otherwise it compares the cache with
		/// each visible field. On a mismatch it rebuilds the instrument and, when trigger is set
		/// and the result went from null to non-null, from non-null to null, or to a different
		/// object by !=, it raises InstrumentSelected.
		/// </summary>
		private void InstrumentChanged(bool trigger)
		{
			if (!InstantInstrumentValidation)
				currentInstrument = null;
			else if (currentInstrument == null || 
				currentInstrument.MasterInstrument.Name != txtInstrumentName.Text ||
				currentInstrument.Exchange != (Exchange)cbxExchange.SelectedItem ||
				currentInstrument.MasterInstrument.InstrumentType.ToString() != cbxInstrumentType.Text ||
				((currentInstrument.MasterInstrument.InstrumentType == InstrumentType.Future || 
					currentInstrument.MasterInstrument.InstrumentType == InstrumentType.Option) && 
					(cbxExpiry.SelectedValue == null || 
					currentInstrument.Expiry != (DateTime)cbxExpiry.SelectedValue) ||
					((currentInstrument.StrikePrice != (double)pudStrikePrice.Value && currentInstrument.MasterInstrument.InstrumentType == InstrumentType.Option) || 
					((currentInstrument.Right != (cbxRight.Checked ? VeltaLia.Cbi.Right.Put : VeltaLia.Cbi.Right.Call)) && currentInstrument.MasterInstrument.InstrumentType == InstrumentType.Option))))
			{
				Instrument prevInstrument = currentInstrument;
				// Cleared first, because the getter returns the cache whenever it is set and would
				// otherwise hand back the stale instrument.
				currentInstrument = null;
				Instrument newInstrument = currentInstrument = Instrument;

				if (trigger && ((prevInstrument == null && newInstrument != null) || (prevInstrument != null && newInstrument == null) || (prevInstrument != null && newInstrument != null && prevInstrument != newInstrument)))
					if (instrumentNotifyEventHandler != null)
						instrumentNotifyEventHandler(this, new InstrumentNotifyEventArgs(currentInstrument, Cbi.Globals.linkGenerationGlobal));
			}
		}
	
		/// <summary>
		/// Designer layout: the list combo sits where the name and expiry fields are, and the
		/// strike field sits over the exchange combo. The type handler shows only the set that fits
		/// the selected type, so both sets share one area.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblinstrumentName = new System.Windows.Forms.Label();
			this.txtInstrumentName = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.cbxInstrumentType = new System.Windows.Forms.ComboBox();
			this.lblExchange = new System.Windows.Forms.Label();
			this.cbxExchange = new System.Windows.Forms.ComboBox();
			this.cbxExpiry = new System.Windows.Forms.ComboBox();
			this.btnQueryInstrument = new System.Windows.Forms.Button();
			this.cbxRight = new System.Windows.Forms.CheckBox();
			this.lblStrikePrice = new System.Windows.Forms.Label();
			this.lblRight = new System.Windows.Forms.Label();
			this.cbxInstrumentList = new System.Windows.Forms.ComboBox();
			this.pudStrikePrice = new VeltaLia.Gui.PriceUpDown();
			((System.ComponentModel.ISupportInitialize)(this.pudStrikePrice)).BeginInit();
			this.SuspendLayout();
			// 
			// lblinstrumentName
			// 
			this.lblinstrumentName.Location = new System.Drawing.Point(0, 48);
			this.lblinstrumentName.Name = "lblinstrumentName";
			this.lblinstrumentName.Size = new System.Drawing.Size(55, 23);
			this.lblinstrumentName.TabIndex = 0;
			this.lblinstrumentName.Text = "&Name:";
			this.lblinstrumentName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtInstrumentName
			// 
			this.txtInstrumentName.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
			this.txtInstrumentName.Location = new System.Drawing.Point(68, 47);
			this.txtInstrumentName.Name = "txtInstrumentName";
			this.txtInstrumentName.Size = new System.Drawing.Size(78, 22);
			this.txtInstrumentName.TabIndex = 1;
			this.txtInstrumentName.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnInstrumentNameKeyDown);
			this.txtInstrumentName.Leave += new System.EventHandler(this.OnInstrumentNameLeave);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(0, 24);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(55, 23);
			this.label2.TabIndex = 2;
			this.label2.Text = "&Type:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cbxInstrumentType
			// 
			this.cbxInstrumentType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbxInstrumentType.DropDownWidth = 80;
			this.cbxInstrumentType.Location = new System.Drawing.Point(68, 22);
			this.cbxInstrumentType.MaxDropDownItems = 16;
			this.cbxInstrumentType.Name = "cbxInstrumentType";
			this.cbxInstrumentType.Size = new System.Drawing.Size(148, 24);
			this.cbxInstrumentType.Sorted = true;
			this.cbxInstrumentType.TabIndex = 0;
			this.cbxInstrumentType.SelectedIndexChanged += new System.EventHandler(this.OnInstrumentTypeSelectedIndexChanged);
			this.cbxInstrumentType.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnInstrumentTypeKeyDown);
			// 
			// lblExchange
			// 
			this.lblExchange.Location = new System.Drawing.Point(0, 72);
			this.lblExchange.Name = "lblExchange";
			this.lblExchange.Size = new System.Drawing.Size(77, 23);
			this.lblExchange.TabIndex = 4;
			this.lblExchange.Text = "&Exchange:";
			this.lblExchange.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cbxExchange
			// 
			this.cbxExchange.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbxExchange.DropDownWidth = 96;
			this.cbxExchange.Location = new System.Drawing.Point(68, 70);
			this.cbxExchange.MaxDropDownItems = 16;
			this.cbxExchange.Name = "cbxExchange";
			this.cbxExchange.Size = new System.Drawing.Size(84, 24);
			this.cbxExchange.Sorted = true;
			this.cbxExchange.TabIndex = 3;
			this.cbxExchange.SelectedIndexChanged += new System.EventHandler(this.OnExchangeSelectedIndexChanged);
			// 
			// cbxExpiry
			// 
			this.cbxExpiry.CausesValidation = false;
			this.cbxExpiry.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbxExpiry.Location = new System.Drawing.Point(146, 46);
			this.cbxExpiry.Name = "cbxExpiry";
			this.cbxExpiry.Size = new System.Drawing.Size(70, 24);
			this.cbxExpiry.TabIndex = 2;
			this.cbxExpiry.SelectedIndexChanged += new System.EventHandler(this.OnExpirySelectedIndexChanged);
			this.cbxExpiry.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnExpiryKeyDown);
			// 
			// btnQueryInstrument
			// 
			this.btnQueryInstrument.Location = new System.Drawing.Point(184, 69);
			this.btnQueryInstrument.Name = "btnQueryInstrument";
			this.btnQueryInstrument.Size = new System.Drawing.Size(32, 24);
			this.btnQueryInstrument.TabIndex = 6;
			this.btnQueryInstrument.Text = "...";
			this.btnQueryInstrument.Click += new System.EventHandler(this.OnQueryInstrumentButtonClick);
			// 
			// cbxRight
			// 
			this.cbxRight.Location = new System.Drawing.Point(193, 78);
			this.cbxRight.Name = "cbxRight";
			this.cbxRight.Size = new System.Drawing.Size(16, 16);
			this.cbxRight.TabIndex = 5;
			this.cbxRight.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.cbxRight.Visible = false;
			this.cbxRight.CheckedChanged += new System.EventHandler(this.OnRightCheckedChanged);
			// 
			// lblStrikePrice
			// 
			this.lblStrikePrice.Location = new System.Drawing.Point(0, 76);
			this.lblStrikePrice.Name = "lblStrikePrice";
			this.lblStrikePrice.Size = new System.Drawing.Size(55, 23);
			this.lblStrikePrice.TabIndex = 9;
			this.lblStrikePrice.Text = "Stri&ke:";
			this.lblStrikePrice.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.lblStrikePrice.Visible = false;
			// 
			// lblRight
			// 
			this.lblRight.Location = new System.Drawing.Point(155, 76);
			this.lblRight.Name = "lblRight";
			this.lblRight.Size = new System.Drawing.Size(37, 23);
			this.lblRight.TabIndex = 10;
			this.lblRight.Text = "&Put:";
			this.lblRight.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.lblRight.Visible = false;
			// 
			// cbxInstrumentList
			// 
			this.cbxInstrumentList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbxInstrumentList.Location = new System.Drawing.Point(68, 46);
			this.cbxInstrumentList.MaxDropDownItems = 16;
			this.cbxInstrumentList.Name = "cbxInstrumentList";
			this.cbxInstrumentList.Size = new System.Drawing.Size(148, 24);
			this.cbxInstrumentList.Sorted = true;
			this.cbxInstrumentList.TabIndex = 1;
			this.cbxInstrumentList.Visible = false;
			this.cbxInstrumentList.SelectedIndexChanged += new System.EventHandler(this.OnInstrumentListSelectedIndexChanged);
			// 
			// pudStrikePrice
			// 
			this.pudStrikePrice.DecimalPlaces = 1;
			this.pudStrikePrice.Instrument = null;
			this.pudStrikePrice.Location = new System.Drawing.Point(68, 74);
			this.pudStrikePrice.Maximum = new System.Decimal(new int[] {
																		   999999,
																		   0,
																		   0,
																		   0});
			this.pudStrikePrice.Name = "pudStrikePrice";
			this.pudStrikePrice.Size = new System.Drawing.Size(84, 22);
			this.pudStrikePrice.TabIndex = 4;
			this.pudStrikePrice.Visible = false;
			this.pudStrikePrice.ValueChanged += new System.EventHandler(this.OnStrikePriceValueChanged);
			this.pudStrikePrice.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnStrikePriceKeyDown);
			// 
			// InstrumentSelector
			// 
			this.Controls.Add(this.cbxInstrumentList);
			this.Controls.Add(this.pudStrikePrice);
			this.Controls.Add(this.cbxRight);
			this.Controls.Add(this.btnQueryInstrument);
			this.Controls.Add(this.cbxExpiry);
			this.Controls.Add(this.cbxExchange);
			this.Controls.Add(this.cbxInstrumentType);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.txtInstrumentName);
			this.Controls.Add(this.lblinstrumentName);
			this.Controls.Add(this.lblRight);
			this.Controls.Add(this.lblStrikePrice);
			this.Controls.Add(this.lblExchange);
			this.Name = "InstrumentSelector";
			this.Size = new System.Drawing.Size(216, 96);
			this.Load += new System.EventHandler(this.OnLoad);
			this.Leave += new System.EventHandler(this.OnLeave);
			((System.ComponentModel.ISupportInitialize)(this.pudStrikePrice)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		
		/// <summary>
		///  Occures when an instrument was selected.
		/// </summary>
		public event InstrumentNotifyEventHandler InstrumentSelected
		{
			add { instrumentNotifyEventHandler += value; }
			remove { instrumentNotifyEventHandler -= value; }
		}
		
		/// <summary>
		/// Item for the expiry combo: a display string such as "MM-yy" and the first-of-month date
		/// the getter reads as the expiry.
		/// </summary>
		internal class Months
		{
			private string itemDisplay;
			private DateTime itemValue;

			public Months(string ItemDisplay, DateTime ItemValue)
			{
				itemDisplay = ItemDisplay;
				itemValue = ItemValue;
			}
			public string ItemDisplay
			{
				get { return itemDisplay; }
			}
			public DateTime ItemValue
			{
				get { return itemValue; }
			}
		}
		
		private void OnConnectionStatus(object sender, ConnectionStatusEventArgs e)
		{
		}
		
		private void OnExchangeSelectedIndexChanged(object sender, EventArgs e)
		{
			if (!updating) InstrumentChanged(true);
		}

		private void OnExpiryKeyDown(object sender, KeyEventArgs e)
		{
			// KeyValue 13 is Enter, which confirms the field without waiting for focus to leave.
			if (e.KeyValue == 13 && !updating) InstrumentChanged(true);
		}

		private void OnExpirySelectedIndexChanged(object sender, EventArgs e)
		{
			if (!updating) InstrumentChanged(true);
		}	
		
		private void OnInstrumentListInserted(object sender, EventArgs e)
		{
			// Contains compares this list object with the string entries. Entries are added
			// bracketed, as AddInstrumentTypes adds them.
			if (!(sender is InstrumentList)) return;
			
			InstrumentList instrumentList = sender as InstrumentList;
			if (!cbxInstrumentType.Items.Contains(instrumentList))
				cbxInstrumentType.Items.Add("<" + instrumentList.Name + ">");
		}	
		
		private void OnInstrumentListRemoved(object sender, EventArgs e)
		{
			if (!(sender is InstrumentList)) return;
			
			string selectedItem = "<" + (sender as InstrumentList).Name + ">";
			if (cbxInstrumentType.Items.Contains(selectedItem))
			{
				cbxInstrumentType.Items.Remove(selectedItem);
				// After the selected list is removed, the first entry of the sorted type combo is
				// selected instead.
				cbxInstrumentType.SelectedIndex = 0;
			}			
		}	
		
		private void OnInstrumentListSelectedIndexChanged(object sender, EventArgs e)
		{
			if (!updating)
			{
				InstrumentChanged(true);
				
				if (cbxInstrumentList.SelectedItem != null)
					txtInstrumentName.Text = ((Instrument)cbxInstrumentList.SelectedItem).MasterInstrument.Name;
			}
		}
		
		private void OnInstrumentListUpdated(object sender, EventArgs e)
		{
			if (!(sender is InstrumentList)) return;
			
			// Only the list shown in the type combo matters; the brackets are stripped before
			// comparing names.
			if (cbxInstrumentType.Text.Replace("<", "").Replace(">", "") != (sender as InstrumentList).Name) return;
			
			InstrumentList instrumentList = sender as InstrumentList;
			
			cbxInstrumentList.Items.Clear();
			
			foreach (Instrument instrument in instrumentList.Instruments)
				cbxInstrumentList.Items.Add(instrument);
			
			// With SelectInstrumentByList off, the refill leaves the list combo without a
			// selection.
			if (instrumentList.Instruments.Count > 0 && SelectInstrumentByList)
			{
				cbxInstrumentList.SelectedIndex = 0;
				txtInstrumentName.Text = ((Instrument)instrumentList.Instruments[0]).MasterInstrument.Name;
			}							
		}

		private void OnInstrumentNameKeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyValue == 13 && !updating) InstrumentChanged(true);
		}

		private void OnInstrumentNameLeave(object sender, EventArgs e)
		{
			// Leaving the name box always re-checks the instrument, but only raises the event when
			// TriggerOnLeave is set.
			if (!updating) InstrumentChanged(TriggerOnLeave);
		}

		private void OnInstrumentTypeKeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyValue == 13 && !updating) InstrumentChanged(true);
		}

		/// <summary>
		/// List entries show only the list combo and reload its items. Otherwise every field is
		/// shown, the exchange is reset, and the blocks below hide what the type does not use.
		/// Currency and Index keep only the name; Future adds expiry; Stock adds exchange; Option
		/// keeps only the name, because its full name is looked up directly. Other types keep all
		/// fields.
		/// </summary>
		private void OnInstrumentTypeSelectedIndexChanged(object sender, EventArgs e)
		{
			if (cbxInstrumentType.SelectedIndex >= 0 && !updating)
			{
				if (cbxInstrumentType.SelectedItem.ToString().StartsWith("<"))
				{
					cbxInstrumentList.Visible = true;
					txtInstrumentName.Visible = false;
					lblExchange.Visible = false;
					cbxExchange.Visible = false;
					cbxExpiry.Visible = false;
					lblStrikePrice.Visible = false;
					pudStrikePrice.Visible = false;
					lblRight.Visible = false;
					cbxRight.Visible = false;
					btnQueryInstrument.Visible = false;
					cbxInstrumentList.Focus();
					
					InstrumentList instrumentList = InstrumentList.GetObject(cbxInstrumentType.SelectedItem.ToString().Replace("<", "").Replace(">", ""));
					if (instrumentList != null)
						OnInstrumentListUpdated(instrumentList, new EventArgs());
					
					// With selection by list on, the first item is already selected and announced;
					// otherwise the drop-down opens so the user picks one.
					if (SelectInstrumentByList)
						InstrumentChanged(true);
					else
						cbxInstrumentList.DroppedDown = true;
					
					return;
				}
				
				cbxInstrumentList.Visible = false;
				
				txtInstrumentName.Visible = true;
				lblExchange.Visible = true;
				cbxExchange.Visible = true;
				// The items are Exchange values (a string matched none, and Mono's combo box then
				// clears its selection, which the exchange's cast can't take).
				cbxExchange.SelectedItem = Exchange.Default;
				cbxExpiry.Visible = true;
				lblStrikePrice.Visible = true;
				pudStrikePrice.Visible = true;
				lblRight.Visible = true;
				cbxRight.Visible = true;
				btnQueryInstrument.Visible = true;
				txtInstrumentName.Focus();
				txtInstrumentName.SelectAll();
				
				if (cbxInstrumentType.SelectedItem.ToString() == VeltaLia.Cbi.InstrumentType.Currency.ToString())
				{
					cbxExchange.SelectedItem = VeltaLia.Cbi.Exchange.Default;
					lblExchange.Visible = false;
					cbxExchange.Visible = false;
					cbxExpiry.Visible = false;
					cbxRight.Visible = false;
					lblRight.Visible = false;
					pudStrikePrice.Visible = false;
					lblStrikePrice.Visible = false;
				}
				else if (cbxInstrumentType.SelectedItem.ToString() == VeltaLia.Cbi.InstrumentType.Future.ToString())
				{
					cbxExchange.Visible = false;
					lblExchange.Visible = false;
					cbxRight.Visible = false;
					lblRight.Visible = false;
					pudStrikePrice.Visible = false;
					lblStrikePrice.Visible = false;
				}
				else if (cbxInstrumentType.SelectedItem.ToString() == VeltaLia.Cbi.InstrumentType.Index.ToString())
				{
					cbxExpiry.Visible = false;
					cbxExchange.Visible = false;
					lblExchange.Visible = false;
					cbxRight.Visible = false;
					lblRight.Visible = false;
					pudStrikePrice.Visible = false;
					lblStrikePrice.Visible = false;
				}
				
				if (cbxInstrumentType.SelectedItem.ToString() == VeltaLia.Cbi.InstrumentType.Option.ToString())
				{
					cbxExchange.SelectedItem = VeltaLia.Cbi.Exchange.Default;
					lblExchange.Visible = false;
					cbxExchange.Visible = false;
					cbxExpiry.Visible = false;
					cbxRight.Visible = false;
					lblRight.Visible = false;
					pudStrikePrice.Visible = false;
					lblStrikePrice.Visible = false;
					btnQueryInstrument.Visible = false;
				}
				else if (cbxInstrumentType.SelectedItem.ToString() == VeltaLia.Cbi.InstrumentType.Stock.ToString())
				{
					cbxExchange.SelectedItem = VeltaLia.Cbi.Exchange.Default;
					cbxExpiry.Visible = false;
					cbxRight.Visible = false;
					lblRight.Visible = false;
					pudStrikePrice.Visible = false;
					lblStrikePrice.Visible = false;
				}
			}
		}

		private void OnLeave(object sender, EventArgs e)
		{
			if (!updating) InstrumentChanged(TriggerOnLeave);
		}

		private void OnLoad(object sender, EventArgs e)
		{
			if (cbxInstrumentList.Visible)
				cbxInstrumentList.Focus();
			else if (ParentForm != null) ParentForm.ActiveControl = txtInstrumentName;
		}

		/// <summary>
		/// Opens the lookup dialog, filtered to the current type unless a list is selected. If a
		/// master instrument was picked, the fields are filled under the updating flag. The type is
		/// then set with the flag cleared, so the type handler can rearrange the visible fields.
		/// The event is raised directly, even if the instrument did not change.
		/// </summary>
		private void OnQueryInstrumentButtonClick(object sender, EventArgs e)
		{
			InstrumentLookupForm instrumentLookupForm = new InstrumentLookupForm();
			instrumentLookupForm.RemoveOptionInstrumentType();
			instrumentLookupForm.TopMost = true;
			instrumentLookupForm.WindowState = FormWindowState.Normal;
			if (!cbxInstrumentType.Text.StartsWith("<")) instrumentLookupForm.InstrumentLookup.Filter((InstrumentType)Enum.Parse(typeof(InstrumentType), cbxInstrumentType.Text), string.Empty, string.Empty);
			instrumentLookupForm.ShowDialog();
			
			MasterInstrument mi = instrumentLookupForm.InstrumentLookup.MasterInstrument;
			if (mi == null) return;
			
			updating = true;
			
			// A future takes its last non-Default exchange; other types take the first exchange,
			// so an empty Exchanges list throws here.
			if (mi.InstrumentType == InstrumentType.Future)
			{
				foreach (Exchange exchange in mi.Exchanges)
					if (exchange != Exchange.Default)
						cbxExchange.SelectedItem = exchange;
			}
			else
				cbxExchange.SelectedItem = mi.Exchanges[0];
				
			cbxExpiry.SelectedValue = mi.NextExpiry(DateTime.Now);
			// Checked means Put with strike 0, matching the Put and 0 used to build the instrument
			// below.
			cbxRight.Checked = true;
			pudStrikePrice.Value = 0;
			txtInstrumentName.Text = mi.Name;

			updating = false;
			
			cbxInstrumentType.SelectedItem = mi.InstrumentType.ToString();
			// Expiry comes from the combo, set from NextExpiry above; the cast fails if that date
			// matched no month item and SelectedValue stayed null.
			currentInstrument = Instrument.GetObject(mi.Name, mi.InstrumentType, (Exchange)cbxExchange.SelectedItem, (DateTime)cbxExpiry.SelectedValue, 0, VeltaLia.Cbi.Right.Put);
			if (instrumentNotifyEventHandler != null)
				instrumentNotifyEventHandler(this, new InstrumentNotifyEventArgs(currentInstrument, Cbi.Globals.linkGenerationGlobal));
		}

		private void OnRightCheckedChanged(object sender, EventArgs e)
		{
			if (!updating) InstrumentChanged(true);
		}
		private void OnStrikePriceValueChanged(object sender, EventArgs e)
		{
			if (!updating) InstrumentChanged(true);
		}

		private void OnStrikePriceKeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyValue == 13 && !updating) InstrumentChanged(true);
		}

		/// <summary>
		///  Enables/disables the InstrumentSelected event when selecting items within lists.
		/// </summary>
		public bool SelectInstrumentByList
		{
			get { return selectInstrumentByList; }
			set { selectInstrumentByList = value; }
		}
		
		/// <summary>
		///  Enables/disables the InstrumentSelected event on leave of the control.
		/// </summary>
		public bool TriggerOnLeave
		{
			get { return triggerOnLeave; }
			set { triggerOnLeave = value; }
		}

		#region Dialog
		/// <summary>
		/// The selector itself, for the screens that open it as a dialog and preset its fields.
		/// </summary>
		internal InstrumentSelector instrumentSelector
		{
			get { return this; }
		}

		/// <summary>
		/// Whether the dialog ShowDialog opens stays on top.
		/// </summary>
		public bool TopMost
		{
			get { return topMost; }
			set { topMost = value; }
		}

		public DialogResult ShowDialog()
		{
			return ShowDialog(null);
		}

		/// <summary>
		/// Shows the selector in a dialog with OK and Cancel. After Cancel, Instrument is null.
		/// </summary>
		public DialogResult ShowDialog(IWin32Window owner)
		{
			// The control is moved into a temporary form, with the two buttons placed 12 pixels
			// below it and the client area grown by 48 pixels to hold them. AcceptButton and
			// CancelButton let Enter and Escape close the form.
			using (Form form = new Form())
			{
				Button btnOk		= new Button();
				Button btnCancel	= new Button();
				btnOk.DialogResult		= DialogResult.OK;
				btnOk.Location			= new System.Drawing.Point(Width - 160, Height + 12);
				btnOk.Size				= new System.Drawing.Size(75, 24);
				btnOk.Text				= "OK";
				btnCancel.DialogResult	= DialogResult.Cancel;
				btnCancel.Location		= new System.Drawing.Point(Width - 80, Height + 12);
				btnCancel.Size			= new System.Drawing.Size(75, 24);
				btnCancel.Text			= "Cancel";

				Location				= new System.Drawing.Point(0, 4);
				form.AcceptButton		= btnOk;
				form.CancelButton		= btnCancel;
				form.ClientSize			= new System.Drawing.Size(Width + 4, Height + 48);
				form.Controls.Add(this);
				form.Controls.Add(btnOk);
				form.Controls.Add(btnCancel);
				form.FormBorderStyle	= FormBorderStyle.FixedDialog;
				form.MaximizeBox		= false;
				form.MinimizeBox		= false;
				form.ShowInTaskbar		= false;
				form.StartPosition		= owner == null ? FormStartPosition.CenterScreen : FormStartPosition.CenterParent;
				form.Text				= "Select Instrument";
				form.TopMost			= topMost;

				DialogResult result = form.ShowDialog(owner);
				// The selector outlives the dialog, so its caller can still read Instrument.
				form.Controls.Remove(this);
				// On Cancel or any other result, the name, list selection and cache are cleared
				// under the updating flag, so no InstrumentSelected event fires and Instrument
				// reads null unless the type combo still selects a list.
				if (result != DialogResult.OK)
				{
					updating					= true;
					txtInstrumentName.Text		= string.Empty;
					cbxInstrumentList.SelectedItem	= null;
					currentInstrument			= null;
					updating					= false;
				}
				return result;
			}
		}
		#endregion
	}
}
