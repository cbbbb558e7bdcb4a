/*
 * Edits the stored instrument lists. The combo box picks a list, and the list box shows that
 * list's instruments. One text box serves both as the instrument name for Add and as the list name
 * for New list. Every change to a list goes through Save, which persists the list and then reloads
 * the list box. Creating or deleting a list also updates InstrumentList.cache and refills the
 * combo box through FillLists.
 */
#region Using declarations
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Wilson.ORMapper;
using VeltaLia.Cbi;
#endregion

namespace VeltaLia.Gui
{
	/// <summary>
	/// The instrument lists: choose a list, add instruments to it by name, remove them, create
	/// and delete lists, and edit an instrument's master instrument. Changes are saved at once.
	/// </summary>
	public class InstrumentManager : Form
	{
		private Button		btnAdd;
		private Button		btnDeleteList;
		private Button		btnEdit;
		private Button		btnNewList;
		private Button		btnRemove;
		private ComboBox	cboLists;
		private ListBox		lstInstruments;
		private TextBox		txtInstrument;

		public InstrumentManager()
		{
			cboLists		= new ComboBox();
			lstInstruments	= new ListBox();
			txtInstrument	= new TextBox();
			btnAdd			= NewButton("Add", 214, 300, new EventHandler(OnAdd));
			btnRemove		= NewButton("Remove", 8, 330, new EventHandler(OnRemove));
			btnEdit			= NewButton("Edit...", 98, 330, new EventHandler(OnEdit));
			btnNewList		= NewButton("New list...", 214, 6, new EventHandler(OnNewList));
			btnDeleteList	= NewButton("Delete list", 214, 34, new EventHandler(OnDeleteList));

			cboLists.DropDownStyle	= ComboBoxStyle.DropDownList;
			cboLists.Location		= new Point(8, 8);
			cboLists.Width			= 200;
			cboLists.SelectedIndexChanged += new EventHandler(OnListSelected);
			lstInstruments.Location	= new Point(8, 64);
			lstInstruments.Size		= new Size(296, 230);
			txtInstrument.Location	= new Point(8, 302);
			txtInstrument.Width		= 200;

			Controls.AddRange(new Control[] { cboLists, btnNewList, btnDeleteList, lstInstruments, txtInstrument, btnAdd, btnRemove, btnEdit });
			ClientSize		= new Size(312, 362);
			FormBorderStyle	= FormBorderStyle.FixedToolWindow;
			StartPosition	= FormStartPosition.CenterScreen;
			Text			= "Instrument Manager";
			AcceptButton	= btnAdd;
			// Runs after the SelectedIndexChanged handler is attached, so selecting the first list
			// here also fills the instrument list box.
			FillLists(null);
		}

		private static Button NewButton(string text, int x, int y, EventHandler click)
		{
			Button button = new Button();
			button.Text		= text;
			button.Location	= new Point(x, y);
			button.Width	= 88;
			button.Click	+= click;
			return button;
		}

		/// <summary>
		/// Rebuilds the combo box from InstrumentList.GetObjects, sorted with
		/// InstrumentList.Comparer. It selects select if that list is among the items, otherwise
		/// the first list. With no lists, nothing is selected and the list box stays empty.
		/// </summary>
		private void FillLists(InstrumentList select)
		{
			ArrayList lists = new ArrayList(InstrumentList.GetObjects());
			lists.Sort(new InstrumentList.Comparer());
			cboLists.Items.Clear();
			foreach (InstrumentList list in lists)
				cboLists.Items.Add(list);
			cboLists.DisplayMember = "Name";
			if (select != null && cboLists.Items.Contains(select))
				cboLists.SelectedItem = select;
			else if (cboLists.Items.Count > 0)
				cboLists.SelectedIndex = 0;
		}

		private void OnAdd(object sender, EventArgs e)
		{
			InstrumentList list = SelectedInstrumentList;
			if (list == null)
				return;
			Instrument instrument = null;
			// A null result and a name that GetObject refuses both end in the "not supported"
			// message below.
			try { instrument = Instrument.GetObject(txtInstrument.Text.Trim()); }
			catch (ArgumentException) {}	// a name GetObject refuses is no instrument either
			if (instrument == null)
			{
				MessageBox.Show("Instrument '" + txtInstrument.Text.Trim() + "' is not supported.", "Instrument Manager", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			// An instrument already in the list is ignored without a message, so no duplicate is
			// saved.
			if (list.Instruments.Contains(instrument))
				return;
			list.Instruments.Add(instrument);
			Save(list);
			txtInstrument.Clear();
		}

		private void OnDeleteList(object sender, EventArgs e)
		{
			InstrumentList list = SelectedInstrumentList;
			if (list == null || MessageBox.Show("Delete the instrument list '" + list.Name + "'?", "Instrument Manager", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
				return;
			// The deletion is persisted first, and only then is the list dropped from
			// InstrumentList.cache under its lock.
			Db.Globals.Engine.MarkForDeletion(list);
			Db.Globals.Engine.PersistChanges(list);
			lock (InstrumentList.cache)
				InstrumentList.cache.Remove(list.Name);
			FillLists(null);
		}

		private void OnEdit(object sender, EventArgs e)
		{
			Instrument instrument = lstInstruments.SelectedItem as Instrument;
			if (instrument == null)
				return;
			InstrumentEditor editor = new InstrumentEditor();
			// The editor works on the instrument's master instrument, not on the list. Nothing is
			// saved and the list box is not refreshed here.
			editor.EditMode			= true;
			editor.MasterInstrument	= instrument.MasterInstrument;
			editor.ShowDialog(this);
		}

		private void OnListSelected(object sender, EventArgs e)
		{
			lstInstruments.Items.Clear();
			InstrumentList list = SelectedInstrumentList;
			if (list == null)
				return;
			foreach (Instrument instrument in list.Instruments)
				lstInstruments.Items.Add(instrument);
			lstInstruments.DisplayMember = "FullName";
		}

		private void OnNewList(object sender, EventArgs e)
		{
			string name = txtInstrument.Text.Trim();
			if (name.Length == 0)
			{
				MessageBox.Show("Enter the name of the new list in the text box first.", "Instrument Manager", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
			// The name must be new: an existing list of that name is never replaced.
			if (InstrumentList.GetObject(name) != null)
			{
				MessageBox.Show("The instrument list '" + name + "' already exists.", "Instrument Manager", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			InstrumentList list = new InstrumentList(name);
			// The list is tracked as inserted before Save persists it. The cache entry is added
			// only after Save returns, so an exception during the save leaves the cache untouched.
			Db.Globals.Engine.StartTracking(list, InitialState.Inserted);
			Save(list);
			lock (InstrumentList.cache)
				InstrumentList.cache[list.Name] = list;
			txtInstrument.Clear();
			FillLists(list);
		}

		private void OnRemove(object sender, EventArgs e)
		{
			InstrumentList list = SelectedInstrumentList;
			Instrument instrument = lstInstruments.SelectedItem as Instrument;
			if (list == null || instrument == null)
				return;
			list.Instruments.Remove(instrument);
			Save(list);
		}

		private void Save(InstrumentList list)
		{
			// The list is persisted at ObjectGraph depth. OnListSelected then reloads the list box
			// from the list in memory.
			Db.Globals.Engine.PersistChanges(list, PersistDepth.ObjectGraph);
			OnListSelected(this, EventArgs.Empty);
		}

		/// <summary>
		/// The list shown.
		/// </summary>
		public InstrumentList SelectedInstrumentList
		{
			get { return cboLists.SelectedItem as InstrumentList; }
			// Setting this refills the combo box and selects the given list if it is present,
			// otherwise the first list.
			set { FillLists(value); }
		}
	}
}
