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
	/// Lists the master instruments (new, edit and remove them through the InstrumentEditor) and
	/// the instrument lists (new, remove, and add or remove their instruments).
	/// </summary>
	public class InstrumentManager : Form
	{
		#region Variables
		private TextBox		txtSearch			= new TextBox();
		private ListBox		lstMasters			= new ListBox();
		private Button		btnNew				= new Button();
		private Button		btnEdit				= new Button();
		private Button		btnRemove			= new Button();
		private ComboBox	cboLists			= new ComboBox();
		private TextBox		txtListName			= new TextBox();
		private Button		btnNewList			= new Button();
		private Button		btnRemoveList		= new Button();
		private ListBox		lstListInstruments	= new ListBox();
		private TextBox		txtInstrument		= new TextBox();
		private Button		btnAdd				= new Button();
		private Button		btnRemoveInstrument	= new Button();
		#endregion

		public InstrumentManager()
		{
			Text			= "Instrument Manager";
			ClientSize		= new Size(600, 420);
			StartPosition	= FormStartPosition.CenterScreen;

			GroupBox grpMasters		= new GroupBox();
			grpMasters.Text			= "Instruments";
			grpMasters.SetBounds(8, 8, 286, 404);
			txtSearch.SetBounds(10, 20, 266, 20);
			txtSearch.TextChanged	+= delegate { FillMasters(); };
			lstMasters.SetBounds(10, 46, 266, 316);
			lstMasters.DoubleClick	+= new EventHandler(OnEdit);
			AddButton(grpMasters, btnNew, "New...", 10, new EventHandler(OnNew));
			AddButton(grpMasters, btnEdit, "Edit...", 96, new EventHandler(OnEdit));
			AddButton(grpMasters, btnRemove, "Remove", 182, new EventHandler(OnRemove));
			grpMasters.Controls.AddRange(new Control[] { txtSearch, lstMasters });

			GroupBox grpLists		= new GroupBox();
			grpLists.Text			= "Instrument lists";
			grpLists.SetBounds(302, 8, 290, 404);
			cboLists.DropDownStyle	= ComboBoxStyle.DropDownList;
			cboLists.SetBounds(10, 20, 270, 21);
			cboLists.SelectedIndexChanged += delegate { FillListInstruments(); };
			txtListName.SetBounds(10, 47, 100, 20);
			btnNewList.Text			= "New list";
			btnNewList.SetBounds(116, 46, 80, 23);
			btnNewList.Click		+= new EventHandler(OnNewList);
			btnRemoveList.Text		= "Remove list";
			btnRemoveList.SetBounds(200, 46, 80, 23);
			btnRemoveList.Click		+= new EventHandler(OnRemoveList);
			lstListInstruments.SetBounds(10, 74, 270, 288);
			txtInstrument.SetBounds(10, 371, 108, 20);
			AddButton(grpLists, btnAdd, "Add", 124, new EventHandler(OnAddInstrument));
			AddButton(grpLists, btnRemoveInstrument, "Remove", 204, new EventHandler(OnRemoveInstrument));
			grpLists.Controls.AddRange(new Control[] { cboLists, txtListName, btnNewList, btnRemoveList, lstListInstruments, txtInstrument });

			Controls.AddRange(new Control[] { grpMasters, grpLists });

			FillMasters();
			FillLists(null);
		}

		#region Properties
		/// <summary>
		/// The instrument list shown.
		/// </summary>
		public InstrumentList SelectedInstrumentList
		{
			get { return cboLists.SelectedItem as InstrumentListItem == null ? null : ((InstrumentListItem) cboLists.SelectedItem).List; }
			set { FillLists(value); }
		}
		#endregion

		#region Methods
		private static void AddButton(GroupBox group, Button button, string text, int x, EventHandler handler)
		{
			button.Text		= text;
			button.SetBounds(x, 368, 76, 23);
			button.Click	+= handler;
			group.Controls.Add(button);
		}

		private void FillMasters()
		{
			ArrayList	masters	= new ArrayList();
			string		search	= txtSearch.Text.Trim().ToUpper();
			foreach (MasterInstrument masterInstrument in new ArrayList(MasterInstrument.GetObjects()))
				if (masterInstrument.Name.StartsWith(search))
					masters.Add(new MasterInstrumentItem(masterInstrument));
			masters.Sort();
			lstMasters.BeginUpdate();
			lstMasters.Items.Clear();
			lstMasters.Items.AddRange(masters.ToArray());
			lstMasters.EndUpdate();
		}

		private void FillLists(InstrumentList selected)
		{
			ArrayList lists = new ArrayList();
			foreach (InstrumentList list in new ArrayList(InstrumentList.GetObjects()))
				lists.Add(new InstrumentListItem(list));
			lists.Sort();
			cboLists.Items.Clear();
			cboLists.Items.AddRange(lists.ToArray());
			foreach (InstrumentListItem item in cboLists.Items)
				if (selected != null && item.List.Name == selected.Name)
					cboLists.SelectedItem = item;
			if (cboLists.SelectedItem == null && cboLists.Items.Count > 0)
				cboLists.SelectedIndex = 0;
			FillListInstruments();
		}

		private void FillListInstruments()
		{
			lstListInstruments.Items.Clear();
			if (SelectedInstrumentList != null)
				foreach (Instrument instrument in SelectedInstrumentList.Instruments)
					lstListInstruments.Items.Add(instrument.FullName);
		}

		private void OnNew(object sender, EventArgs e)
		{
			InstrumentEditor editor = new InstrumentEditor();
			if (editor.ShowDialog(this) == DialogResult.OK)
				FillMasters();
		}

		private void OnEdit(object sender, EventArgs e)
		{
			if (lstMasters.SelectedItem == null)
				return;
			InstrumentEditor editor		= new InstrumentEditor();
			editor.EditMode				= true;
			editor.MasterInstrument		= ((MasterInstrumentItem) lstMasters.SelectedItem).Master;
			if (editor.ShowDialog(this) == DialogResult.OK)
				FillMasters();
		}

		/// <summary>
		/// Removes the master instrument with its instruments.
		/// </summary>
		private void OnRemove(object sender, EventArgs e)
		{
			if (lstMasters.SelectedItem == null)
				return;
			MasterInstrument masterInstrument = ((MasterInstrumentItem) lstMasters.SelectedItem).Master;
			if (MessageBox.Show("Remove instrument '" + masterInstrument.Name + "' and its contracts?", "Instrument Manager", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
				return;
			try
			{
				lock (Db.Globals.Engine)
				{
					Transaction transaction = Db.Globals.Engine.BeginTransaction();
					foreach (Instrument instrument in new ArrayList(Instrument.GetObjects()))
						if (instrument.MasterInstrument == masterInstrument)
						{
							Db.Globals.Engine.MarkForDeletion(instrument);
							transaction.PersistChanges(instrument);
						}
					Db.Globals.Engine.MarkForDeletion(masterInstrument);
					transaction.PersistChanges(masterInstrument);
					transaction.Commit();
				}
			}
			catch (Exception exp)
			{
				MessageBox.Show("Unable to remove instrument '" + masterInstrument.Name + "': " + exp.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			FillMasters();
			FillLists(SelectedInstrumentList);
		}

		private void OnNewList(object sender, EventArgs e)
		{
			string name = txtListName.Text.Trim();
			if (name.Length == 0)
				return;
			if (InstrumentList.GetObject(name) != null)
			{
				MessageBox.Show("Instrument list '" + name + "' already exists.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			InstrumentList list = new InstrumentList(name);
			lock (Db.Globals.Engine)
			{
				Db.Globals.Engine.StartTracking(list, InitialState.Inserted);
				Db.Globals.Engine.PersistChanges(list);
			}
			txtListName.Text = string.Empty;
			FillLists(list);
		}

		private void OnRemoveList(object sender, EventArgs e)
		{
			InstrumentList list = SelectedInstrumentList;
			if (list == null || MessageBox.Show("Remove instrument list '" + list.Name + "'?", "Instrument Manager", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
				return;
			lock (Db.Globals.Engine)
			{
				Db.Globals.Engine.MarkForDeletion(list);
				Db.Globals.Engine.PersistChanges(list);
			}
			FillLists(null);
		}

		private void OnAddInstrument(object sender, EventArgs e)
		{
			InstrumentList list = SelectedInstrumentList;
			if (list == null)
				return;
			Instrument instrument = Instrument.GetObject(txtInstrument.Text.Trim().ToUpper());
			if (instrument == null)
			{
				MessageBox.Show("Instrument '" + txtInstrument.Text + "' does not exist.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			if (list.Instruments.Contains(instrument))
				return;
			list.Instruments.Add(instrument);
			SaveList(list);
			txtInstrument.Text = string.Empty;
		}

		private void OnRemoveInstrument(object sender, EventArgs e)
		{
			InstrumentList list = SelectedInstrumentList;
			if (list == null || lstListInstruments.SelectedIndex < 0)
				return;
			list.Instruments.RemoveAt(lstListInstruments.SelectedIndex);
			SaveList(list);
		}

		private void SaveList(InstrumentList list)
		{
			lock (Db.Globals.Engine)
				Db.Globals.Engine.PersistChanges(list, PersistDepth.ObjectGraph);
			FillListInstruments();
		}
		#endregion

		#region Items
		/// <summary>
		/// A master instrument in the list, shown as "NAME (Type)".
		/// </summary>
		private class MasterInstrumentItem : IComparable
		{
			internal MasterInstrument Master;

			internal MasterInstrumentItem(MasterInstrument master)
			{
				Master = master;
			}

			public int CompareTo(object obj)
			{
				return string.Compare(ToString(), obj.ToString(), StringComparison.Ordinal);
			}

			public override string ToString()
			{
				return Master.Name + " (" + Master.InstrumentType + ")";
			}
		}

		private class InstrumentListItem : IComparable
		{
			internal InstrumentList List;

			internal InstrumentListItem(InstrumentList list)
			{
				List = list;
			}

			public int CompareTo(object obj)
			{
				return string.Compare(ToString(), obj.ToString(), StringComparison.Ordinal);
			}

			public override string ToString()
			{
				return List.Name;
			}
		}
		#endregion
	}
}
