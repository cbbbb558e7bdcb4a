/*
 * Edits the analyzer's column set in a dialog. The constructor finds every concrete column and
 * indicator type and lists it under its display name. BoardControl fills the right-hand list from
 * a clone of the analyzer's collection, so adding, removing, moving and editing only touch the
 * dialog's own objects. OnApply, run by both OK and Apply, checks that labels are unique, then
 * replaces the analyzer's collection with fresh clones of the listed columns and calls Apply.
 * Later edits in the dialog therefore reach the analyzer only on the next OK or Apply.
 */
#region Using declarations
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using VeltaLia.Cbi;
using VeltaLia.Indicator;
using DisplayNameAttribute = VeltaLia.Gui.Design.DisplayNameAttribute;
#endregion

namespace VeltaLia.MarketAnalyzer.UI
{
	/// <summary>
	/// The Market Analyzer's columns dialog: the available column types and indicators, the
	/// columns of the analyzer (added, removed, reordered and edited in the property grid). OK
	/// or Apply put the columns into the analyzer, which rebuilds its rows.
	/// </summary>
	internal class Columns : Form
	{
		private MarketAnalyzerControl	boardControl;
		private Button					btnAdd;
		private Button					btnApply;
		private Button					btnCancel;
		private Button					btnDown;
		private Button					btnOk;
		private Button					btnRemove;
		private Button					btnUp;
		private ListBox					lstAvailable;
		private ListBox					lstColumns;
		private PropertyGrid			propertyGrid;
		/// <summary>
		/// Maps display name to Type and is shared by AddType and OnAdd. The first type found for a
		/// name keeps it.
		/// </summary>
		private SortedList				types				= new SortedList();

		public Columns()
		{
			btnAdd			= new Button();
			btnApply		= new Button();
			btnCancel		= new Button();
			btnDown			= new Button();
			btnOk			= new Button();
			btnRemove		= new Button();
			btnUp			= new Button();
			lstAvailable	= new ListBox();
			lstColumns		= new ListBox();
			propertyGrid	= new PropertyGrid();
			SuspendLayout();
			lstAvailable.Location		= new Point(8, 8);
			lstAvailable.Name			= "lstAvailable";
			lstAvailable.Size			= new Size(180, 200);
			lstAvailable.Sorted			= true;
			lstAvailable.DoubleClick	+= new EventHandler(OnAdd);
			btnAdd.Location				= new Point(8, 212);
			btnAdd.Text					= "New";
			btnAdd.Click				+= new EventHandler(OnAdd);
			lstColumns.Location			= new Point(8, 244);
			lstColumns.Name				= "lstColumns";
			lstColumns.Size				= new Size(180, 176);
			lstColumns.SelectedIndexChanged	+= new EventHandler(OnColumnSelected);
			btnRemove.Location			= new Point(8, 424);
			btnRemove.Size				= new Size(60, 23);
			btnRemove.Text				= "Remove";
			btnRemove.Click				+= new EventHandler(OnRemove);
			btnUp.Location				= new Point(72, 424);
			btnUp.Size					= new Size(56, 23);
			btnUp.Text					= "Up";
			btnUp.Click					+= new EventHandler(OnMove);
			btnDown.Location			= new Point(132, 424);
			btnDown.Size				= new Size(56, 23);
			btnDown.Text				= "Down";
			btnDown.Click				+= new EventHandler(OnMove);
			propertyGrid.Location		= new Point(196, 8);
			propertyGrid.Name			= "propertyGrid";
			propertyGrid.Size			= new Size(340, 412);
			propertyGrid.ToolbarVisible	= false;
			propertyGrid.PropertyValueChanged	+= new PropertyValueChangedEventHandler(OnPropertyValueChanged);
			btnOk.DialogResult			= DialogResult.OK;
			btnOk.Location				= new Point(300, 424);
			btnOk.Text					= "OK";
			btnOk.Click					+= new EventHandler(OnApply);
			btnCancel.DialogResult		= DialogResult.Cancel;
			btnCancel.Location			= new Point(380, 424);
			btnCancel.Text				= "Cancel";
			btnApply.Location			= new Point(460, 424);
			btnApply.Text				= "Apply";
			btnApply.Click				+= new EventHandler(OnApply);
			AcceptButton				= btnOk;
			CancelButton				= btnCancel;
			ClientSize					= new Size(544, 456);
			Controls.AddRange(new Control[] { lstAvailable, btnAdd, lstColumns, btnRemove, btnUp, btnDown, propertyGrid, btnOk, btnCancel, btnApply });
			FormBorderStyle				= FormBorderStyle.FixedDialog;
			MaximizeBox					= false;
			MinimizeBox					= false;
			Name						= "Columns";
			ShowInTaskbar				= false;
			StartPosition				= FormStartPosition.CenterParent;
			Text						= "Columns";
			ResumeLayout(false);

			// IndicatorColumn is left out because OnAdd creates it itself to wrap whichever
			// indicator is chosen.
			foreach (Type type in Globals.Assemblies.GetTypes(typeof(ColumnBase)))
				if (type != typeof(ColumnBase) && type != typeof(IndicatorColumn) && !type.IsAbstract)
					AddType(type);
			// the base classes of indicators are no columns
			foreach (Type type in Globals.Assemblies.GetTypes(typeof(IndicatorBase)))
				if (type != typeof(IndicatorBase) && type.Name != "Indicator" && !type.IsAbstract)
					AddType(type);
		}

		private void AddType(Type type)
		{
			object[] attributes	= type.GetCustomAttributes(typeof(DisplayNameAttribute), false);
			// Uses the first DisplayNameAttribute declared on the type itself (inherited ones are
			// not searched), otherwise the bare type name. A later type with the same name is
			// dropped, so lstAvailable and types stay in step.
			string name			= attributes.Length > 0 ? ((DisplayNameAttribute) attributes[0]).Name : type.Name;
			if (types.Contains(name))
				return;
			types.Add(name, type);
			lstAvailable.Items.Add(name);
		}

		/// <summary>
		/// The analyzer whose columns are edited; the dialog edits copies of them.
		/// </summary>
		internal MarketAnalyzerControl BoardControl
		{
			get { return boardControl; }
			set
			{
				boardControl = value;
				lstColumns.Items.Clear();
				// The ListBox shows each column's ToString text. Selecting the first item fills
				// the property grid through OnColumnSelected.
				foreach (ColumnBase column in (ColumnBaseCollection) value.ColumnBaseCollection.Clone())
					lstColumns.Items.Add(column);
				if (lstColumns.Items.Count > 0)
					lstColumns.SelectedIndex = 0;
			}
		}

		private void OnAdd(object sender, EventArgs e)
		{
			if (lstAvailable.SelectedItem == null)
				return;

			Type type			= (Type) types[lstAvailable.SelectedItem];
			ColumnBase column	= null;
			try
			{
				// Indicator types are wrapped in a new IndicatorColumn. Any other type must itself
				// be a ColumnBase.
				if (typeof(IndicatorBase).IsAssignableFrom(type))
				{
					IndicatorColumn indicatorColumn	= new IndicatorColumn();
					indicatorColumn.Indicator		= (IndicatorBase) type.Assembly.CreateInstance(type.FullName);
					column							= indicatorColumn;
				}
				else
					column = (ColumnBase) type.Assembly.CreateInstance(type.FullName);
			}
			catch (Exception exp)
			{
				// CreateInstance wraps an exception thrown by the type's constructor in a
				// TargetInvocationException, so the inner message is preferred when there is one.
				MessageBox.Show(this, "Unable to create column '" + lstAvailable.SelectedItem + "': " + (exp.InnerException != null ? exp.InnerException.Message : exp.Message), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			column.BoardControl			= boardControl;
			// Adding and selecting in one step shows the new column in the property grid through
			// OnColumnSelected.
			lstColumns.SelectedIndex	= lstColumns.Items.Add(column);
		}

		private void OnApply(object sender, EventArgs e)
		{
			// Column names label the grid's columns, so each must be unique.
			Hashtable names = new Hashtable();
			foreach (ColumnBase column in lstColumns.Items)
			{
				if (names.Contains(column.Name))
				{
					MessageBox.Show(this, "Column label '" + column.Name + "' is used twice.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
					// OK carries DialogResult.OK and would close the dialog. Resetting it to None
					// keeps the dialog open so the label can be changed. Example: two columns both
					// labelled Last stop the check at the second one, and nothing is applied.
					DialogResult = DialogResult.None;
					return;
				}
				names.Add(column.Name, column);
			}

			// The collection is cleared only after every label has passed, so a rejected Apply
			// leaves the analyzer untouched.
			boardControl.ColumnBaseCollection.Clear();
			foreach (ColumnBase column in lstColumns.Items)
			{
				column.BoardControl = boardControl;
				// The clone is added, not the list item, so further edits in the dialog stay
				// separate from the analyzer's columns.
				boardControl.ColumnBaseCollection.Add((ColumnBase) column.Clone());
			}
			boardControl.Apply();
		}

		private void OnColumnSelected(object sender, EventArgs e)
		{
			propertyGrid.SelectedObject = lstColumns.SelectedItem;
		}

		private void OnMove(object sender, EventArgs e)
		{
			int index		= lstColumns.SelectedIndex;
			// Example: with three columns and index 2 selected, Down gives 3, which is out of
			// range, so nothing moves. Up at index 0 gives -1 and is refused the same way.
			int newIndex	= sender == btnUp ? index - 1 : index + 1;
			if (index < 0 || newIndex < 0 || newIndex >= lstColumns.Items.Count)
				return;

			object column = lstColumns.Items[index];
			lstColumns.Items.RemoveAt(index);
			lstColumns.Items.Insert(newIndex, column);
			lstColumns.SelectedIndex = newIndex;
		}

		private void OnPropertyValueChanged(object sender, PropertyValueChangedEventArgs e)
		{
			// The list shows the column's label, which may have changed.
			int index = lstColumns.SelectedIndex;
			if (index >= 0)
				lstColumns.Items[index] = lstColumns.Items[index];
		}

		private void OnRemove(object sender, EventArgs e)
		{
			int index = lstColumns.SelectedIndex;
			if (index < 0)
				return;

			lstColumns.Items.RemoveAt(index);
			propertyGrid.SelectedObject = null;
			if (lstColumns.Items.Count > 0)
				lstColumns.SelectedIndex = Math.Min(index, lstColumns.Items.Count - 1);
		}
	}
}
