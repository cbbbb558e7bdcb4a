/*
 * A search panel over every master instrument that GetObjects returns. The type combo is filled
 * from the InstrumentType enum. Search, or a call to Filter, rebuilds the list from instruments
 * matching the type, name and description text. Each list item carries its instrument in Tag,
 * which the MasterInstrument getter reads back. Activating an item raises
 * MasterInstrumentActivated for the host.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using VeltaLia.Cbi;

namespace VeltaLia.Gui
{
	/// <summary>
	/// Searches the master instruments the program knows by type and by text in the name or
	/// description; MasterInstrument is the one selected in the list.
	/// </summary>
	public class InstrumentLookup : UserControl
	{
		private System.ComponentModel.Container	components	= null;
		private Button							btnSearch;
		private ComboBox						cboType;
		private ListView						lvwInstruments;
		private TextBox							txtName;

		public event EventHandler MasterInstrumentActivated;

		public InstrumentLookup()
		{
			InitializeComponent();
			// Every enum value is offered until RemoveOptionInstrumentType takes Option out. The
			// first value is preselected, so Search always has a type.
			foreach (InstrumentType instrumentType in Enum.GetValues(typeof(InstrumentType)))
				cboType.Items.Add(instrumentType);
			if (cboType.Items.Count > 0)
				cboType.SelectedIndex = 0;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.cboType		= new ComboBox();
			this.txtName		= new TextBox();
			this.btnSearch		= new Button();
			this.lvwInstruments	= new ListView();
			this.SuspendLayout();

			this.cboType.DropDownStyle		= ComboBoxStyle.DropDownList;
			this.cboType.Location			= new Point(0, 0);
			this.cboType.Size				= new Size(100, 22);
			this.cboType.TabIndex			= 0;
			this.txtName.Location			= new Point(104, 0);
			this.txtName.Size				= new Size(160, 22);
			this.txtName.TabIndex			= 1;
			this.btnSearch.Location			= new Point(268, 0);
			this.btnSearch.Size				= new Size(72, 23);
			this.btnSearch.TabIndex			= 2;
			this.btnSearch.Text				= "&Search";
			this.btnSearch.Click			+= new EventHandler(OnSearchClick);
			this.lvwInstruments.Anchor		= AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.lvwInstruments.Columns.Add("Name", 100);
			this.lvwInstruments.Columns.Add("Type", 70);
			this.lvwInstruments.Columns.Add("Description", 166);
			this.lvwInstruments.FullRowSelect	= true;
			this.lvwInstruments.HideSelection	= false;
			this.lvwInstruments.Location		= new Point(0, 28);
			this.lvwInstruments.MultiSelect		= false;
			this.lvwInstruments.Size			= new Size(340, 200);
			this.lvwInstruments.TabIndex		= 3;
			this.lvwInstruments.View			= View.Details;
			this.lvwInstruments.ItemActivate	+= new EventHandler(OnItemActivate);

			this.Controls.AddRange(new Control[] { cboType, txtName, btnSearch, lvwInstruments });
			this.Name	= "InstrumentLookup";
			this.Size	= new Size(340, 228);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// The master instrument selected, or null.
		/// </summary>
		public MasterInstrument MasterInstrument
		{
			get { return lvwInstruments.SelectedItems.Count == 0 ? null : (MasterInstrument) lvwInstruments.SelectedItems[0].Tag; }
		}

		/// <summary>
		/// Lists the master instruments of a type whose name holds name and whose description
		/// holds description (an empty text matches all), by name.
		/// </summary>
		public void Filter(InstrumentType instrumentType, string name, string description)
		{
			// Syncing the combo and name box makes the controls show the filter that a caller ran.
			if (cboType.Items.Contains(instrumentType))
				cboType.SelectedItem = instrumentType;
			txtName.Text = name;

			ArrayList found = new ArrayList();
			// IndexOf with an empty string returns 0, so an empty name or description matches
			// every instrument. A null description is treated as empty, so it passes only an empty
			// filter.
			foreach (MasterInstrument masterInstrument in MasterInstrument.GetObjects())
				if (masterInstrument.InstrumentType == instrumentType
						&& masterInstrument.Name.IndexOf(name, StringComparison.CurrentCultureIgnoreCase) >= 0
						&& (masterInstrument.Description ?? string.Empty).IndexOf(description, StringComparison.CurrentCultureIgnoreCase) >= 0)
					found.Add(masterInstrument);
			// Sorting before filling the list gives name order in the current culture, whatever
			// order GetObjects used.
			found.Sort(new NameComparer());

			// BeginUpdate and EndUpdate hold redrawing until all items are in, so the list is not
			// repainted once per item.
			lvwInstruments.BeginUpdate();
			lvwInstruments.Items.Clear();
			foreach (MasterInstrument masterInstrument in found)
			{
				ListViewItem item = new ListViewItem(new string[] { masterInstrument.Name, masterInstrument.InstrumentType.ToString(), masterInstrument.Description ?? string.Empty });
				item.Tag = masterInstrument;
				lvwInstruments.Items.Add(item);
			}
			lvwInstruments.EndUpdate();
		}

		internal void ClearSelection()
		{
			lvwInstruments.SelectedItems.Clear();
		}

		/// <summary>
		/// Takes options out of the types offered.
		/// </summary>
		public void RemoveOptionInstrumentType()
		{
			cboType.Items.Remove(InstrumentType.Option);
			// If Option was the selected type, removing it leaves no selection. The first
			// remaining type is selected so Search still works.
			if (cboType.SelectedItem == null && cboType.Items.Count > 0)
				cboType.SelectedIndex = 0;
		}

		private void OnItemActivate(object sender, EventArgs e)
		{
			if (MasterInstrumentActivated != null)
				MasterInstrumentActivated(this, EventArgs.Empty);
		}

		private void OnSearchClick(object sender, EventArgs e)
		{
			if (cboType.SelectedItem != null)
				Filter((InstrumentType) cboType.SelectedItem, txtName.Text.Trim(), string.Empty);
		}

		private class NameComparer : IComparer
		{
			public int Compare(object x, object y)
			{
				return string.Compare(((MasterInstrument) x).Name, ((MasterInstrument) y).Name, StringComparison.CurrentCulture);
			}
		}
	}
}
