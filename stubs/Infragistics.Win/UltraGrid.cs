// Stand-in for Infragistics.Win.UltraWinGrid.UltraGrid, which no registry serves: a grid over a WinForms
// DataGridView in virtual mode that shows the rows and columns of its UltraDataSource, sorts on header clicks,
// filters by column conditions, edits cells and raises the grid's events. Only the members VeltaLia.Core calls.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Infragistics.Win.UltraWinDataSource;

namespace Infragistics.Win.UltraWinGrid
{
	public class RowScrollRegion
	{
		private readonly UltraGrid grid;
		internal RowScrollRegion(UltraGrid grid) { this.grid = grid; }

		public UltraGridRow FirstRow
		{
			get { int i = grid.FirstDisplayedScrollingRowIndex; return i >= 0 && i < grid.DisplayRowCount ? grid.DisplayRowAt(i) : null; }
			set { int i = grid.DisplayIndexOf(value); if (i >= 0) grid.FirstDisplayedScrollingRowIndex = i; }
		}

		public int ScrollPosition
		{
			get { return Math.Max(0, grid.FirstDisplayedScrollingRowIndex); }
			set { if (grid.DisplayRowCount > 0) grid.FirstDisplayedScrollingRowIndex = Math.Max(0, Math.Min(value, grid.DisplayRowCount - 1)); }
		}

		public void ScrollRowIntoView(UltraGridRow row)
		{
			int i = grid.DisplayIndexOf(row);
			if (i < 0) return;
			int first = grid.FirstDisplayedScrollingRowIndex, shown = Math.Max(1, grid.DisplayedRowCount(false));
			if (i < first || i >= first + shown) grid.FirstDisplayedScrollingRowIndex = Math.Max(0, i < first ? i : i - shown + 1);
		}

		public void Scroll(RowScrollAction action)
		{
			int shown = Math.Max(1, grid.DisplayedRowCount(false));
			switch (action)
			{
				case RowScrollAction.LineUp:	ScrollPosition = ScrollPosition - 1; break;
				case RowScrollAction.LineDown:	ScrollPosition = ScrollPosition + 1; break;
				case RowScrollAction.PageUp:	ScrollPosition = ScrollPosition - shown; break;
				case RowScrollAction.PageDown:	ScrollPosition = ScrollPosition + shown; break;
				case RowScrollAction.Top:		ScrollPosition = 0; break;
				default:						ScrollPosition = grid.DisplayRowCount - 1; break;
			}
		}
	}

	[ToolboxItem(true)]
	public class UltraGrid : DataGridView, ISupportInitialize
	{
		private readonly UltraGridLayout layout;
		private readonly Selected selected = new Selected();
		private readonly GridKeyActionMappings keyActionMappings = new GridKeyActionMappings();
		private object dataSource;
		private UltraDataSource ultraDataSource;
		private bool autoActivation;
		private RowsCollection rows;
		private ArrayList displayRows = new ArrayList();
		private ArrayList shownColumns = new ArrayList();
		private UltraGridRow activeRow;
		private UltraGridCell activeCell;
		private UltraGridColumn activeColumn;
		private int updating;
		private bool dirty;
		private bool syncing;
		private bool exiting;
		private bool userSizing;
		private bool dragChecked;
		private Point mouseDownAt;
		private RowScrollRegion rowScrollRegion;

		public UltraGrid()
		{
			layout = new UltraGridLayout(this);
			rowScrollRegion = new RowScrollRegion(this);
			VirtualMode = true;
			AllowUserToAddRows = false;
			AllowUserToDeleteRows = false;
			AllowUserToResizeRows = false;
			AllowUserToOrderColumns = true;
			RowHeadersVisible = false;
			SelectionMode = DataGridViewSelectionMode.CellSelect;
			ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
			EditMode = DataGridViewEditMode.EditOnKeystrokeOrF2;
			BackgroundColor = SystemColors.Window;
			selected.Rows.Changed += delegate { if (!syncing) ShowSelection(); };
		}

		// ------------------------------------------------ properties

		public UltraGridLayout DisplayLayout { get { return layout; } }
		public new RowsCollection Rows { get { return rows ?? (rows = new RowsCollection(this, Band0(), null)); } }
		public Selected Selected { get { return selected; } }
		public GridKeyActionMappings KeyActionMappings { get { return keyActionMappings; } }
		public IUIElementDrawFilter DrawFilter { get; set; }
		public IUIElementCreationFilter CreationFilter { get; set; }
		public RowScrollRegion ActiveRowScrollRegion { get { return rowScrollRegion; } }
		public bool IsUpdating { get { return updating > 0; } }
		/// <summary>Kept for the designer: the grid binds UltraDataSource rows, not a currency manager's position.</summary>
		public bool SyncWithCurrencyManager { get; set; }
		internal UltraGridColumn ActiveColumn { get { return activeColumn; } }
		internal int DisplayRowCount { get { return displayRows.Count; } }
		internal UltraGridRow DisplayRowAt(int index) { return (UltraGridRow) displayRows[index]; }
		internal int DisplayIndexOf(UltraGridRow row) { return displayRows.IndexOf(row); }

		public new object DataSource
		{
			get { return dataSource; }
			set
			{
				if (ultraDataSource != null) ultraDataSource.Changed -= OnDataChanged;
				dataSource = value;
				// Only an UltraDataSource is bound here. Any other value is stored and returned by
				// the getter but shows no rows or columns, whereas the real grid also binds lists,
				// tables and data sets.
				ultraDataSource = value as UltraDataSource;
				if (ultraDataSource != null) ultraDataSource.Changed += OnDataChanged;
				rows = null;
				layout.Bands.Clear();
				SyncSchema();
			}
		}

		/// <summary>
		/// The data member is ignored in this stub, so a source is always bound at its root. The
		/// real grid binds to the named member.
		/// </summary>
		public void SetDataBinding(object source, string dataMember) { DataSource = source; }

		public UltraGridRow ActiveRow
		{
			get { return activeRow; }
			set
			{
				if (value != null) AutoActivate();
				if (activeRow == value) return;
				activeRow = value;
				if (activeCell != null && activeCell.Row != value) activeCell = null;
				if (!syncing && value != null)
				{
					int i = DisplayIndexOf(value);
					if (i >= 0 && base.ColumnCount > 0)
					{
						syncing = true;
						try { CurrentCell = base.Rows[i].Cells[Math.Max(0, CurrentCell != null ? CurrentCell.ColumnIndex : FirstVisibleColumn())]; }
						catch (InvalidOperationException) { }
						finally { syncing = false; }
					}
				}
				Invalidate();
				if (value != null && AfterRowActivate != null) AfterRowActivate(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Rows that arrive in a grid with no active row get their first row activated by the grid itself
		/// (AfterRowActivate, which a handler may undo). It is held back until the first activation that
		/// follows, from code or a click, and runs just before it, so no row is activated by itself.
		/// </summary>
		private void AutoActivate()
		{
			if (!autoActivation) return;
			autoActivation = false;
			if (activeRow == null && displayRows.Count > 0) ActiveRow = (UltraGridRow) displayRows[0];
		}

		public UltraGridCell ActiveCell
		{
			get { return activeCell; }
			set
			{
				if (value == activeCell) return;
				activeCell = value;
				if (value != null)
				{
					ActiveRow = value.Row;
					activeCell = value;
					int r = DisplayIndexOf(value.Row), c = shownColumns.IndexOf(value.Column);
					if (!syncing && r >= 0 && c >= 0)
					{
						syncing = true;
						try { CurrentCell = base.Rows[r].Cells[c]; }
						catch (InvalidOperationException) { }
						finally { syncing = false; }
					}
				}
				Invalidate();
			}
		}

		// ------------------------------------------------ events

		public event InitializeLayoutEventHandler InitializeLayout;
		public event InitializeRowEventHandler InitializeRow;
		public event EventHandler AfterRowActivate;
		public event EventHandler AfterCellActivate;
		public event CellEventHandler AfterCellUpdate;
		public event BeforeCellUpdateEventHandler BeforeCellUpdate;
		public event CellEventHandler CellChange;
		public event CellEventHandler ClickCellButton;
		public event DoubleClickCellEventHandler DoubleClickCell;
		public event AfterColPosChangedEventHandler AfterColPosChanged;
		public event BeforeColPosChangedEventHandler BeforeColPosChanged;
		public event CancelEventHandler BeforeCellDeactivate;
		public event CancelEventHandler BeforeEnterEditMode;
		public event BeforeExitEditModeEventHandler BeforeExitEditMode;
		public event EventHandler AfterExitEditMode;
		public event CancelEventHandler SelectionDrag;
		public event EventHandler AfterSelectChange;

		// ------------------------------------------------ updates

		public void BeginUpdate() { updating++; }

		public void EndUpdate() { EndUpdate(true); }

		public void EndUpdate(bool invalidate)
		{
			if (updating > 0) updating--;
			if (updating == 0 && dirty) RefreshDisplay();
			else if (updating == 0 && invalidate) Invalidate();
		}

		/// <summary>Commits the cell being edited to the data source.</summary>
		public void UpdateData()
		{
			if (IsCurrentCellInEditMode) EndEdit();
		}

		public UltraGridRow GetRow(ChildRow child)
		{
			if (Rows.Count == 0) return null;
			return child == ChildRow.Last ? Rows[Rows.Count - 1] : Rows[0];
		}

		/// <summary>Does what a key or a command would do; returns whether it was done.</summary>
		public bool PerformAction(UltraGridAction action)
		{
			DataGridViewCell current = CurrentCell;
			switch (action)
			{
				case UltraGridAction.EnterEditMode:
				case UltraGridAction.EnterEditModeAndDropdown:
					return current != null && BeginEdit(true);
				case UltraGridAction.ExitEditMode:
				case UltraGridAction.CommitRow:
					// asked again while BeforeExitEditMode runs, the exit under way goes on: nothing is done
					return !IsCurrentCellInEditMode || (!exiting && EndEdit());
				case UltraGridAction.CancelCellEditMode:
				case UltraGridAction.UndoCell:
					if (!IsCurrentCellInEditMode) return false;
					CancelEdit();
					return EndEdit(DataGridViewDataErrorContexts.Commit);
				case UltraGridAction.ToggleEditMode:
					return IsCurrentCellInEditMode ? EndEdit() : BeginEdit(true);
				case UltraGridAction.NextCell:
				case UltraGridAction.NextCellByTab:
					return MoveTo(current, 0, 1, true);
				case UltraGridAction.PrevCell:
				case UltraGridAction.PrevCellByTab:
					return MoveTo(current, 0, -1, true);
				case UltraGridAction.AboveCell:
				case UltraGridAction.AboveRow:
				case UltraGridAction.PrevRow:
					return MoveTo(current, -1, 0, false);
				case UltraGridAction.BelowCell:
				case UltraGridAction.BelowRow:
				case UltraGridAction.NextRow:
					return MoveTo(current, 1, 0, false);
				case UltraGridAction.FirstRowInBand:
					return displayRows.Count > 0 && MoveTo(current, -displayRows.Count, 0, false);
				case UltraGridAction.LastRowInBand:
					return displayRows.Count > 0 && MoveTo(current, displayRows.Count, 0, false);
				case UltraGridAction.FirstCellInRow:
					return MoveTo(current, 0, -shownColumns.Count, false);
				case UltraGridAction.LastCellInRow:
					return MoveTo(current, 0, shownColumns.Count, false);
				case UltraGridAction.DeleteRows:
					if (selected.Rows.Count == 0) return false;
					foreach (UltraGridRow row in selected.Rows) row.Delete(false);
					return true;
				// This only reports whether a current cell exists and activates nothing, unlike
				// the real grid, which activates the cell.
				case UltraGridAction.ActivateCell:
					return current != null;
			}
			// Any action not handled above does nothing and returns false in this stub, while the
			// real grid carries out its whole set of actions.
			return false;
		}

		private bool MoveTo(DataGridViewCell current, int rowStep, int columnStep, bool wrap)
		{
			if (displayRows.Count == 0 || shownColumns.Count == 0) return false;
			int r = current == null ? 0 : current.RowIndex, c = current == null ? 0 : current.ColumnIndex;
			if (current != null)
			{
				if (IsCurrentCellInEditMode && !EndEdit()) return false;
				c += columnStep;
				if (wrap && c >= shownColumns.Count) { c = 0; r++; }
				if (wrap && c < 0) { c = shownColumns.Count - 1; r--; }
				r += rowStep;
			}
			r = Math.Max(0, Math.Min(r, displayRows.Count - 1));
			c = Math.Max(0, Math.Min(c, shownColumns.Count - 1));
			if (current != null && r == current.RowIndex && c == current.ColumnIndex) return false;
			CurrentCell = base.Rows[r].Cells[c];
			return true;
		}

		/// <summary>
		/// Both do nothing in this stub, so settings made by the designer take effect one by one as
		/// they are made. The real control defers its layout work until EndInit.
		/// </summary>
		void ISupportInitialize.BeginInit() { }
		void ISupportInitialize.EndInit() { }

		// ------------------------------------------------ data source and layout

		private UltraGridBand Band0()
		{
			if (layout.Bands.Count == 0 && ultraDataSource != null) SyncSchema();
			return layout.Bands.Count > 0 ? layout.Bands[0] : null;
		}

		/// <summary>Makes bands and columns follow the data source's, keeping the settings of columns that stay,
		/// then lets the owner initialize the layout.</summary>
		private void SyncSchema()
		{
			if (ultraDataSource == null) { RefreshDisplay(); return; }
			ArrayList bands = new ArrayList();
			CollectBands(ultraDataSource.Band, null, bands);
			layout.Bands.Clear();
			foreach (UltraGridBand band in bands) layout.Bands.Add(band);
			if (rows == null || rows.Band != layout.Bands[0]) rows = new RowsCollection(this, layout.Bands[0], null);
			// As the grid binds its data once created, the owner initializes the layout then, with all its columns.
			if (InitializeLayout != null && IsHandleCreated) InitializeLayout(this, new InitializeLayoutEventArgs(layout));
			RefreshDisplay();
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			SyncSchema();
		}

		private readonly Hashtable bandByData = new Hashtable();
		private readonly Hashtable chapterByData = new Hashtable();

		private void CollectBands(UltraDataBand dataBand, UltraGridBand parent, ArrayList list)
		{
			UltraGridBand band = (UltraGridBand) bandByData[dataBand];
			if (band == null) bandByData[dataBand] = band = new UltraGridBand(layout, dataBand, parent);
			ArrayList keep = new ArrayList();
			foreach (UltraGridColumn c in band.Columns) keep.Add(c);
			ColumnsCollection columns = band.Columns;
			Hashtable byKey = new Hashtable();
			foreach (UltraGridColumn c in keep) byKey[c.DataColumn] = c;
			ResetColumns(columns);
			int position = 0;
			foreach (UltraDataColumn dc in dataBand.Columns)
			{
				UltraGridColumn column = (UltraGridColumn) byKey[dc] ?? new UltraGridColumn(band, dc, position);
				columns.Add(column);
				position++;
			}
			// as in the grid it stands in for, each child band has its chaptered column (never shown as cells) in its parent band
			foreach (UltraDataBand child in dataBand.ChildBands)
			{
				UltraGridColumn chapter = (UltraGridColumn) chapterByData[child];
				if (chapter == null) chapterByData[child] = chapter = new UltraGridColumn(band, new UltraDataColumn(child, child.Key, typeof(object)), position);
				columns.Add(chapter);
				position++;
			}
			list.Add(band);
			foreach (UltraDataBand child in dataBand.ChildBands) CollectBands(child, band, list);
		}

		private static void ResetColumns(ColumnsCollection columns)
		{
			typeof(ColumnsCollection).GetField("list", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(columns, new ArrayList());
		}

		private void OnDataChanged(DataSourceChange change, UltraDataRow row, int column)
		{
			if (InvokeRequired) { BeginInvoke(new Action<DataSourceChange, UltraDataRow, int>(OnDataChanged), change, row, column); return; }
			switch (change)
			{
				case DataSourceChange.Schema:
					SyncSchema();
					break;
				case DataSourceChange.CellChanged:
					UltraGridRow gridRow = FindRow(row);
					if (gridRow != null) InvalidateRow(gridRow);
					break;
				default:
					RefreshDisplay();
					if (change == DataSourceChange.RowAdded && activeRow == null) autoActivation = true;
					// InitializeRow is raised here only for rows added to the data source. The
					// real grid also raises it for each row when data is first bound and again
					// when a row's values change.
					if (change == DataSourceChange.RowAdded && InitializeRow != null)
					{
						UltraGridRow added = FindRow(row);
						if (added != null) InitializeRow(this, new InitializeRowEventArgs(added));
					}
					break;
			}
		}

		private UltraGridRow FindRow(UltraDataRow dataRow)
		{
			if (dataRow.ParentRow == null) return Rows.Find(dataRow);
			UltraGridRow parent = FindRow(dataRow.ParentRow);
			if (parent == null) return null;
			foreach (UltraGridBand band in layout.Bands)
				if (band.DataBand == dataRow.Band) return parent.GetChildRows(band).Find(dataRow);
			return null;
		}

		internal bool PassesFilters(UltraGridRow row) { return row.Band.ColumnFilters.Passes(row); }

		internal void Resort(UltraGridBand band)
		{
			if (band == null || rows == null) return;
			if (band.ParentBand == null) rows.Sort();
			else
				foreach (UltraGridRow parent in AllRows(rows))
					if (parent.Band == band.ParentBand) parent.GetChildRows(band).Sort();
			RefreshDisplay();
		}

		private IEnumerable AllRows(RowsCollection collection)
		{
			ArrayList all = new ArrayList();
			foreach (UltraGridRow r in collection)
			{
				all.Add(r);
				foreach (UltraGridBand band in layout.Bands)
					if (band.ParentBand == r.Band) foreach (UltraGridRow child in AllRows(r.GetChildRows(band))) all.Add(child);
			}
			return all;
		}

		internal void ColumnsChanged()
		{
			if (!syncing) RefreshDisplay();
		}

		/// <summary>Between BeginUpdate and EndUpdate the rows still follow the data rows (only the display waits).</summary>
		internal void SyncRows()
		{
			if (!dirty || syncing || ultraDataSource == null || layout.Bands.Count == 0) return;
			syncing = true;
			try { Rows.Sync(ultraDataSource.Rows); }
			finally { syncing = false; }
		}

		/// <summary>Rebuilds the rows shown (filters, hidden rows, child rows) and the columns shown.</summary>
		internal void RefreshDisplay()
		{
			if (updating > 0 || syncing) { dirty = true; return; }
			dirty = false;
			syncing = true;
			try
			{
				UltraGridBand band = layout.Bands.Count > 0 ? layout.Bands[0] : null;
				if (band != null && ultraDataSource != null) Rows.Sync(ultraDataSource.Rows);
				ArrayList shown = new ArrayList();
				if (band != null)
					foreach (UltraGridRow row in Rows) AddShown(row, shown);
				displayRows = shown;
				SyncColumns(band);
				if (base.RowCount != displayRows.Count)
				{
					if (displayRows.Count == 0) base.Rows.Clear();
					// the view holds rows only once it has columns (a grid whose columns come later)
					else if (base.ColumnCount > 0) base.RowCount = displayRows.Count;
				}
				if (activeRow != null && (activeRow.Owner == null || !displayRows.Contains(activeRow))) { activeRow = null; activeCell = null; }
				ArrayList gone = new ArrayList();
				foreach (UltraGridRow r in selected.Rows) if (!displayRows.Contains(r)) gone.Add(r);
				foreach (UltraGridRow r in gone) selected.Rows.Remove(r);
				ShowSelection();
				int active = activeRow == null ? -1 : displayRows.IndexOf(activeRow);
				if (active >= 0 && base.ColumnCount > 0)
				{
					int c = activeCell != null ? Math.Max(0, shownColumns.IndexOf(activeCell.Column)) : (CurrentCell != null ? Math.Min(CurrentCell.ColumnIndex, base.ColumnCount - 1) : 0);
					try { if (CurrentCell == null || CurrentCell.RowIndex != active) CurrentCell = base.Rows[active].Cells[c]; }
					catch (InvalidOperationException) { }
				}
				else if (activeRow == null && CurrentCell != null && !Focused && !exiting)
				{
					try { CurrentCell = null; } catch (InvalidOperationException) { }
				}
			}
			finally { syncing = false; }
			Invalidate();
		}

		private void AddShown(UltraGridRow row, ArrayList shown)
		{
			if (row.Hidden || !PassesFilters(row)) return;
			shown.Add(row);
			if (layout.ViewStyle != ViewStyle.MultiBand || !row.Expanded) return;
			foreach (UltraGridBand child in layout.Bands)
				if (child.ParentBand == row.Band && !child.Hidden)
					foreach (UltraGridRow c in row.GetChildRows(child)) AddShown(c, shown);
		}

		private void SyncColumns(UltraGridBand band)
		{
			ArrayList visible = band == null ? new ArrayList() : band.VisibleColumns();
			bool same = visible.Count == shownColumns.Count && base.ColumnCount == visible.Count;
			for (int i = 0; same && i < visible.Count; i++) same = visible[i] == shownColumns[i];
			if (!same)
			{
				int rowCount = displayRows.Count;
				base.Rows.Clear();
				base.Columns.Clear();
				shownColumns = visible;
				foreach (UltraGridColumn column in visible)
				{
					DataGridViewTextBoxColumn dc = new DataGridViewTextBoxColumn();
					dc.Name = column.Key;
					dc.SortMode = DataGridViewColumnSortMode.Programmatic;
					base.Columns.Add(dc);
				}
				if (rowCount > 0 && base.ColumnCount > 0) base.RowCount = rowCount;
			}
			for (int i = 0; i < shownColumns.Count; i++)
			{
				UltraGridColumn column = (UltraGridColumn) shownColumns[i];
				DataGridViewColumn dc = base.Columns[i];
				dc.HeaderText = column.Header.Caption;
				// the view shows a width below its minimum at the minimum; the column keeps the width it was given
				int width = Math.Max(column.Width, dc.MinimumWidth);
				if (dc.Width != width && column.Width > 0) dc.Width = width;
				dc.HeaderCell.SortGlyphDirection = column.SortIndicator == SortIndicator.Ascending ? SortOrder.Ascending : column.SortIndicator == SortIndicator.Descending ? SortOrder.Descending : SortOrder.None;
				dc.ReadOnly = !CanEdit(column, null);
				dc.ToolTipText = column.Header.ToolTipText ?? string.Empty;
			}
			ApplyAutoFit();
			ApplyScrollbars();
			ColumnHeadersVisible = band == null || band.ColHeadersVisible;
			RowHeadersVisible = layout.Override.RowSelectors == DefaultableBoolean.True;
			DataGridViewSelectionMode mode = layout.Override.CellClickAction == CellClickAction.RowSelect ? DataGridViewSelectionMode.FullRowSelect : DataGridViewSelectionMode.CellSelect;
			if (SelectionMode != mode) SelectionMode = mode;
			MultiSelect = layout.Override.SelectTypeRow == SelectType.Extended || layout.Override.SelectTypeRow == SelectType.ExtendedAutoDrag || layout.Override.SelectTypeCell == SelectType.Extended;
			AllowUserToOrderColumns = layout.Override.AllowColMoving != AllowColMoving.NotAllowed;
			AllowUserToResizeColumns = layout.Override.AllowColSizing != AllowColSizing.None;
			if (!layout.Appearance.BackColor.IsEmpty) BackgroundColor = layout.Appearance.BackColor;
		}

		internal void ApplyAutoFit()
		{
			AutoSizeColumnsMode = layout.AutoFitStyle == AutoFitStyle.ResizeAllColumns ? DataGridViewAutoSizeColumnsMode.Fill : DataGridViewAutoSizeColumnsMode.None;
			if (layout.AutoFitStyle == AutoFitStyle.ExtendLastColumn && base.ColumnCount > 0)
				base.Columns[base.ColumnCount - 1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
		}

		internal void ApplyScrollbars()
		{
			switch (layout.Scrollbars)
			{
				case Scrollbars.None:		ScrollBars = System.Windows.Forms.ScrollBars.None; break;
				case Scrollbars.Horizontal:	ScrollBars = System.Windows.Forms.ScrollBars.Horizontal; break;
				case Scrollbars.Vertical:	ScrollBars = System.Windows.Forms.ScrollBars.Vertical; break;
				default:					ScrollBars = System.Windows.Forms.ScrollBars.Both; break;
			}
		}

		private bool CanEdit(UltraGridColumn column, UltraGridCell cell)
		{
			DefaultableBoolean allow = column.Band.Override.AllowUpdate != DefaultableBoolean.Default ? column.Band.Override.AllowUpdate : layout.Override.AllowUpdate;
			if (allow == DefaultableBoolean.False) return false;
			Activation activation = cell != null && cell.Activation != Activation.AllowEdit ? cell.Activation : column.CellActivation;
			return activation == Activation.AllowEdit;
		}

		internal void InvalidateRow(UltraGridRow row)
		{
			int i = displayRows.IndexOf(row);
			if (i >= 0 && i < base.RowCount) base.InvalidateRow(i);
		}

		private UltraGridCell CellAt(int rowIndex, int columnIndex)
		{
			if (rowIndex < 0 || rowIndex >= displayRows.Count || columnIndex < 0 || columnIndex >= shownColumns.Count) return null;
			UltraGridRow row = (UltraGridRow) displayRows[rowIndex];
			UltraGridColumn column = (UltraGridColumn) shownColumns[columnIndex];
			if (row.Band != column.Band)
			{
				ArrayList own = row.Band.VisibleColumns();
				return columnIndex < own.Count ? row.Cells[(UltraGridColumn) own[columnIndex]] : null;
			}
			return row.Cells[column];
		}

		/// <summary>The text a cell shows: its editor's data filter first, then the column's format.</summary>
		internal string FormatCell(UltraGridCell cell)
		{
			object value = cell.Value;
			EmbeddableEditorBase editor = cell.Column.HasEditor ? cell.Column.ActiveEditor : null;
			if (editor != null && editor.Convert(cell, ConversionDirection.EditorToDisplay, ref value))
				return value == null ? string.Empty : Convert.ToString(value);
			if (value == null || value is DBNull) return cell.Column.NullText ?? string.Empty;
			if (cell.Column.Format != null && value is IFormattable)
				return ((IFormattable) value).ToString(cell.Column.Format, cell.Column.FormatInfo);
			return Convert.ToString(value);
		}

		private int FirstVisibleColumn() { return 0; }

		// ------------------------------------------------ DataGridView hooks

		protected override void OnCellValueNeeded(DataGridViewCellValueEventArgs e)
		{
			UltraGridCell cell = CellAt(e.RowIndex, e.ColumnIndex);
			// the value as shown, not the text typed (Text in edit mode): the editor opens with it
			e.Value = cell == null ? string.Empty : FormatCell(cell);
			base.OnCellValueNeeded(e);
		}

		protected override void OnCellValuePushed(DataGridViewCellValueEventArgs e)
		{
			base.OnCellValuePushed(e);
			UltraGridCell cell = CellAt(e.RowIndex, e.ColumnIndex);
			if (cell == null) return;
			object value = e.Value;
			EmbeddableEditorBase editor = cell.Column.HasEditor ? cell.Column.ActiveEditor : null;
			if (editor != null && editor.Convert(cell, ConversionDirection.DisplayToEditor, ref value)) { }
			try
			{
				if (value is string)
					value = editor != null ? editor.Parse((string) value, cell.Column.DataType) : new EditorWithText().Parse((string) value, cell.Column.DataType);
			}
			catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException || ex is ArgumentException)
			{
				return;
			}
			if (Equals(value, cell.Value)) return;
			BeforeCellUpdateEventArgs before = new BeforeCellUpdateEventArgs(cell, value);
			if (BeforeCellUpdate != null) BeforeCellUpdate(this, before);
			if (before.Cancel) return;
			cell.Value = value;
			if (AfterCellUpdate != null) AfterCellUpdate(this, new CellEventArgs(cell));
		}

		protected override void OnCellBeginEdit(DataGridViewCellCancelEventArgs e)
		{
			UltraGridCell cell = CellAt(e.RowIndex, e.ColumnIndex);
			if (cell == null || !CanEdit(cell.Column, cell)) { e.Cancel = true; return; }
			CancelEventArgs args = new CancelEventArgs();
			if (BeforeEnterEditMode != null) BeforeEnterEditMode(this, args);
			if (args.Cancel || (cell.Column.HasEditor && !cell.Column.ActiveEditor.RaiseBeforeEnterEditMode())) { e.Cancel = true; return; }
			base.OnCellBeginEdit(e);
			if (cell.Column.HasEditor) cell.Column.ActiveEditor.RaiseEnterEditMode();
		}

		protected override void OnCellEndEdit(DataGridViewCellEventArgs e)
		{
			base.OnCellEndEdit(e);
			UltraGridCell cell = CellAt(e.RowIndex, e.ColumnIndex);
			if (AfterExitEditMode != null) AfterExitEditMode(this, EventArgs.Empty);
			if (cell != null && cell.Column.HasEditor) cell.Column.ActiveEditor.RaiseExitEditMode();
		}

		protected override void OnCellValidating(DataGridViewCellValidatingEventArgs e)
		{
			base.OnCellValidating(e);
			if (syncing) return;
			if (IsCurrentCellInEditMode && BeforeExitEditMode != null)
			{
				BeforeExitEditModeEventArgs args = new BeforeExitEditModeEventArgs(false);
				exiting = true;
				try { BeforeExitEditMode(this, args); }
				finally { exiting = false; }
				if (args.Cancel) { e.Cancel = true; return; }
			}
			if (BeforeCellDeactivate != null && CellAt(e.RowIndex, e.ColumnIndex) != null)
			{
				CancelEventArgs args = new CancelEventArgs();
				BeforeCellDeactivate(this, args);
				if (args.Cancel) e.Cancel = true;
			}
		}

		protected override void OnEditingControlShowing(DataGridViewEditingControlShowingEventArgs e)
		{
			base.OnEditingControlShowing(e);
			e.Control.TextChanged -= OnEditingTextChanged;
			e.Control.TextChanged += OnEditingTextChanged;
		}

		private void OnEditingTextChanged(object sender, EventArgs e)
		{
			UltraGridCell cell = CurrentCell == null ? null : CellAt(CurrentCell.RowIndex, CurrentCell.ColumnIndex);
			if (cell != null && CellChange != null && IsCurrentCellInEditMode) CellChange(this, new CellEventArgs(cell));
		}

		protected override void OnCurrentCellChanged(EventArgs e)
		{
			base.OnCurrentCellChanged(e);
			if (syncing) return;
			UltraGridCell cell = CurrentCell == null ? null : CellAt(CurrentCell.RowIndex, CurrentCell.ColumnIndex);
			syncing = true;
			try
			{
				activeColumn = CurrentCell == null || CurrentCell.ColumnIndex >= shownColumns.Count ? null : (UltraGridColumn) shownColumns[CurrentCell.ColumnIndex];
				UltraGridRow row = cell == null ? null : cell.Row;
				if (row != null) AutoActivate();
				bool rowChanged = row != activeRow;
				activeRow = row;
				activeCell = cell;
				if (rowChanged && row != null && AfterRowActivate != null) AfterRowActivate(this, EventArgs.Empty);
				if (cell != null && AfterCellActivate != null) AfterCellActivate(this, EventArgs.Empty);
			}
			finally { syncing = false; }
			Invalidate();
		}

		protected override void OnSelectionChanged(EventArgs e)
		{
			base.OnSelectionChanged(e);
			if (syncing) return;
			syncing = true;
			try
			{
				selected.Rows.Clear();
				selected.Cells.Clear();
				if (layout.Override.SelectTypeRow != SelectType.None)
					foreach (DataGridViewRow r in SelectedRows)
						if (r.Index < displayRows.Count) selected.Rows.Add((UltraGridRow) displayRows[r.Index]);
				foreach (DataGridViewCell c in SelectedCells)
				{
					UltraGridCell cell = CellAt(c.RowIndex, c.ColumnIndex);
					if (cell == null) continue;
					if (layout.Override.SelectTypeCell != SelectType.None) selected.Cells.Add(cell);
					if (SelectionMode == DataGridViewSelectionMode.CellSelect && layout.Override.SelectTypeRow != SelectType.None && !selected.Rows.Contains(cell.Row))
						selected.Rows.Add(cell.Row);
				}
			}
			finally { syncing = false; }
			if (AfterSelectChange != null) AfterSelectChange(this, EventArgs.Empty);
		}

		private void ShowSelection()
		{
			bool was = syncing;
			syncing = true;
			try
			{
				if (SelectionMode == DataGridViewSelectionMode.FullRowSelect)
				{
					foreach (DataGridViewRow r in SelectedRows) if (r.Index < displayRows.Count && !selected.Rows.Contains((UltraGridRow) displayRows[r.Index])) r.Selected = false;
					foreach (UltraGridRow row in selected.Rows) { int i = displayRows.IndexOf(row); if (i >= 0 && i < base.RowCount) base.Rows[i].Selected = true; }
				}
				else if (selected.Rows.Count == 0 && selected.Cells.Count == 0 && !Focused) ClearSelection();
			}
			finally { syncing = was; }
		}

		protected override void OnColumnHeaderMouseClick(DataGridViewCellMouseEventArgs e)
		{
			base.OnColumnHeaderMouseClick(e);
			if (e.Button != MouseButtons.Left || e.ColumnIndex >= shownColumns.Count) return;
			HeaderClickAction action = layout.Override.HeaderClickAction;
			UltraGridColumn column = (UltraGridColumn) shownColumns[e.ColumnIndex];
			if (action == HeaderClickAction.Select || column.SortIndicator == SortIndicator.Disabled) return;
			SortedColumnsCollection sorted = column.Band.SortedColumns;
			bool descending = column.SortIndicator == SortIndicator.Ascending;
			if (action != HeaderClickAction.SortMulti || (ModifierKeys & Keys.Control) == 0)
				foreach (UltraGridColumn other in column.Band.Columns)
					if (other != column && other.SortIndicator != SortIndicator.Disabled) { other.SortIndicator = SortIndicator.None; }
			if (action != HeaderClickAction.SortMulti || (ModifierKeys & Keys.Control) == 0)
			{
				ArrayList keep = new ArrayList();
				foreach (UltraGridColumn c in sorted) if (c == column) keep.Add(c);
				typeof(SortedColumnsCollection).GetField("list", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(sorted, keep);
			}
			sorted.Add(column, descending);
		}

		protected override void OnColumnWidthChanged(DataGridViewColumnEventArgs e)
		{
			base.OnColumnWidthChanged(e);
			if (syncing || e.Column.Index >= shownColumns.Count) return;
			UltraGridColumn column = (UltraGridColumn) shownColumns[e.Column.Index];
			syncing = true;
			try { column.Width = e.Column.Width; }
			finally { syncing = false; }
			// raised only when the user has sized a column, not for the view's own fill
			if (userSizing && AfterColPosChanged != null) AfterColPosChanged(this, new AfterColPosChangedEventArgs(PosChanged.Sized, new ColumnHeader[] { column.Header }));
		}

		protected override void OnColumnDisplayIndexChanged(DataGridViewColumnEventArgs e)
		{
			base.OnColumnDisplayIndexChanged(e);
			if (syncing || e.Column.Index >= shownColumns.Count) return;
			UltraGridColumn column = (UltraGridColumn) shownColumns[e.Column.Index];
			ColumnHeader[] headers = new ColumnHeader[] { column.Header };
			if (BeforeColPosChanged != null)
			{
				BeforeColPosChangedEventArgs args = new BeforeColPosChangedEventArgs(PosChanged.Moved, headers);
				BeforeColPosChanged(this, args);
				if (args.Cancel)
				{
					syncing = true;
					try { e.Column.DisplayIndex = e.Column.Index; }
					finally { syncing = false; }
					return;
				}
			}
			syncing = true;
			try
			{
				for (int i = 0; i < shownColumns.Count; i++)
					((UltraGridColumn) shownColumns[i]).Header.VisiblePosition = base.Columns[i].DisplayIndex;
			}
			finally { syncing = false; }
			if (AfterColPosChanged != null) AfterColPosChanged(this, new AfterColPosChangedEventArgs(PosChanged.Moved, headers));
		}

		protected override void OnCellDoubleClick(DataGridViewCellEventArgs e)
		{
			base.OnCellDoubleClick(e);
			UltraGridCell cell = CellAt(e.RowIndex, e.ColumnIndex);
			if (cell != null && DoubleClickCell != null) DoubleClickCell(this, new DoubleClickCellEventArgs(cell));
		}

		protected override void OnCellClick(DataGridViewCellEventArgs e)
		{
			base.OnCellClick(e);
			UltraGridCell cell = CellAt(e.RowIndex, e.ColumnIndex);
			if (cell == null) return;
			if (IsButton(cell) && ClickCellButton != null) ClickCellButton(this, new CellEventArgs(cell));
			CellClickAction action = cell.Column.CellClickAction != CellClickAction.Default ? cell.Column.CellClickAction : layout.Override.CellClickAction;
			if ((action == CellClickAction.Edit || action == CellClickAction.EditAndSelectText) && CanEdit(cell.Column, cell)) BeginEdit(action == CellClickAction.EditAndSelectText);
		}

		/// <summary>The view begins the edit of a cell pressed again, with any button; here the cell click action alone
		/// (OnCellClick) does, as in the grid it stands in for.</summary>
		protected override bool SetCurrentCellAddressCore(int columnIndex, int rowIndex, bool setAnchorCellAddress, bool validateCurrentCell, bool throughMouseClick)
		{
			return base.SetCurrentCellAddressCore(columnIndex, rowIndex, setAnchorCellAddress, validateCurrentCell, false);
		}

		protected override void OnRowHeaderMouseClick(DataGridViewCellMouseEventArgs e)
		{
			base.OnRowHeaderMouseClick(e);
			if (e.RowIndex >= 0 && e.RowIndex < displayRows.Count)
			{
				UltraGridRow row = (UltraGridRow) displayRows[e.RowIndex];
				if (row.HasChild()) row.Expanded = !row.Expanded;
			}
		}

		private static bool IsButton(UltraGridCell cell)
		{
			return cell.Style == ColumnStyle.Button || (cell.Style == ColumnStyle.Default && cell.Column.Style == ColumnStyle.Button);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			mouseDownAt = e.Location;
			dragChecked = false;
			base.OnMouseDown(e);
		}

		/// <summary>The view sets the width of a column the user drags when the button is let go.</summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			userSizing = true;
			try { base.OnMouseUp(e); }
			finally { userSizing = false; }
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (e.Button != MouseButtons.Left || dragChecked || selected.Rows.Count == 0 || SelectionDrag == null) return;
			Size drag = SystemInformation.DragSize;
			if (Math.Abs(e.X - mouseDownAt.X) > drag.Width || Math.Abs(e.Y - mouseDownAt.Y) > drag.Height)
			{
				dragChecked = true;
				SelectionDrag(this, new CancelEventArgs());
			}
		}

		/// <summary>Runs the key action mappings whose key and state match.</summary>
		protected override bool ProcessDialogKey(Keys keyData)
		{
			if (RunKeyMappings(keyData)) return true;
			return base.ProcessDialogKey(keyData);
		}

		protected override bool ProcessDataGridViewKey(KeyEventArgs e)
		{
			if (RunKeyMappings(e.KeyData)) return true;
			return base.ProcessDataGridViewKey(e);
		}

		private bool RunKeyMappings(Keys keyData)
		{
			Keys key = keyData & Keys.KeyCode;
			SpecialKeys special = ((keyData & Keys.Shift) != 0 ? SpecialKeys.Shift : 0) | ((keyData & Keys.Control) != 0 ? SpecialKeys.Ctrl : 0) | ((keyData & Keys.Alt) != 0 ? SpecialKeys.Alt : 0);
			UltraGridState state = CurrentState();
			foreach (GridKeyActionMapping m in keyActionMappings)
			{
				if (m.KeyCode != key) continue;
				if ((state & m.StateRequired) != m.StateRequired || (state & m.StateDisallowed) != 0) continue;
				if ((special & m.SpecialKeysRequired) != m.SpecialKeysRequired || (special & m.SpecialKeysDisallowed) != 0) continue;
				if (PerformAction(m.ActionCode)) return true;
			}
			return false;
		}

		private UltraGridState CurrentState()
		{
			UltraGridState state = UltraGridState.None;
			if (IsCurrentCellInEditMode) state |= UltraGridState.InEdit;
			if (activeRow != null) state |= UltraGridState.Row;
			if (activeCell != null) state |= UltraGridState.Cell;
			return state;
		}

		// ------------------------------------------------ painting

		/// <summary>The cells paint their own background (OnCellPainting): the view's white fill before each cell would wipe
		/// a cell that a creation filter widens over the cells after it.</summary>
		protected override void OnRowPrePaint(DataGridViewRowPrePaintEventArgs e)
		{
			base.OnRowPrePaint(e);
			e.PaintParts &= ~DataGridViewPaintParts.Background;
		}

		protected override void OnCellPainting(DataGridViewCellPaintingEventArgs e)
		{
			base.OnCellPainting(e);
			if (e.Handled) return;
			if (e.RowIndex < 0)
			{
				if (e.ColumnIndex >= 0 && layout.Override.HasHeaderAppearance)
				{
					Appearance h = layout.Override.HeaderAppearance;
					if (!h.BackColor.IsEmpty) e.CellStyle.BackColor = h.BackColor;
					if (!h.ForeColor.IsEmpty) e.CellStyle.ForeColor = h.ForeColor;
					e.CellStyle.Alignment = Align(h.TextHAlign, h.TextVAlign, e.CellStyle.Alignment);
				}
				return;
			}
			UltraGridCell cell = CellAt(e.RowIndex, e.ColumnIndex);
			if (cell == null) { e.PaintBackground(e.CellBounds, false); e.Handled = true; return; }

			AppearanceData data = ResolveAppearance(cell);
			Font font = cell.HasAppearance && cell.Appearance.HasFont ? cell.Appearance.FontData.Apply(e.CellStyle.Font) : e.CellStyle.Font;

			// a cell's elements nest as in the grid it stands in for: grid, data area, region, row, cell area, cell
			UltraGridUIElement root = new UltraGridUIElement(this);
			RowUIElement rowElement = new RowUIElement(new RowColRegionIntersectionUIElement(new DataAreaUIElement(root, DisplayRectangle), DisplayRectangle), cell.Row, GetRowDisplayRectangle(e.RowIndex, false));
			CellUIElement cellElement = new CellUIElement(new RowCellAreaUIElement(rowElement, rowElement.Rect), cell, e.CellBounds);
			if (CreationFilter != null && CreationFilter.BeforeCreateChildElements(cellElement)) { e.Handled = true; return; }
			Rectangle rect = cellElement.Rect;
			if (rect.Width <= 0 || rect.Height <= 0) { e.Handled = true; return; }
			EmbeddableUIElementBase editorElement = new CellEditorUIElement(cellElement, cell, rect);
			CellTextUIElement textElement = new CellTextUIElement(editorElement, cell, Rectangle.Inflate(rect, -2, 0), Convert.ToString(e.FormattedValue));
			if (CreationFilter != null) CreationFilter.AfterCreateChildElements(cellElement);

			Graphics g = e.Graphics;
			// Background
			UIElementDrawParams back = new UIElementDrawParams(editorElement, g, data, font);
			if (!Filter(DrawPhase.BeforeDrawBackColor, ref back))
				using (Brush brush = new SolidBrush(Opaque(back.AppearanceData.BackColor, SystemColors.Window)))
					g.FillRectangle(brush, rect);
			Filter(DrawPhase.AfterDrawBackColor, ref back);
			if (IsButton(cell))
				ControlPaint.DrawButton(g, Rectangle.Inflate(rect, -1, -1), ButtonState.Normal);
			// Grid lines
			using (Pen pen = new Pen(GridColor))
			{
				g.DrawLine(pen, rect.Left, rect.Bottom - 1, rect.Right - 1, rect.Bottom - 1);
				g.DrawLine(pen, rect.Right - 1, rect.Top, rect.Right - 1, rect.Bottom - 1);
			}
			// Image and text
			UIElementDrawParams fore = new UIElementDrawParams(textElement, g, back.AppearanceData, font);
			if (!Filter(DrawPhase.BeforeDrawForegroundAlpha, ref fore) && !Filter(DrawPhase.BeforeDrawForeground, ref fore))
			{
				Rectangle textRect = textElement.Rect;
				if (fore.AppearanceData.Image != null)
				{
					g.DrawImage(fore.AppearanceData.Image, textRect.X, textRect.Y + (textRect.Height - fore.AppearanceData.Image.Height) / 2, fore.AppearanceData.Image.Width, fore.AppearanceData.Image.Height);
					textRect = new Rectangle(textRect.X + fore.AppearanceData.Image.Width + 2, textRect.Y, Math.Max(0, textRect.Width - fore.AppearanceData.Image.Width - 2), textRect.Height);
				}
				TextFormatFlags flags = TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix;
				HAlign h = fore.AppearanceData.TextHAlign;
				if (h == HAlign.Default) h = cell.Value is string || cell.Value is DBNull ? HAlign.Left : HAlign.Right;
				flags |= h == HAlign.Center ? TextFormatFlags.HorizontalCenter : h == HAlign.Right ? TextFormatFlags.Right : TextFormatFlags.Left;
				VAlign v = fore.AppearanceData.TextVAlign;
				flags |= v == VAlign.Top ? TextFormatFlags.Top : v == VAlign.Bottom ? TextFormatFlags.Bottom : TextFormatFlags.VerticalCenter;
				TextRenderer.DrawText(g, textElement.Text, font, textRect, Opaque(fore.AppearanceData.ForeColor, SystemColors.ControlText), flags);
			}
			Filter(DrawPhase.AfterDrawForeground, ref fore);
			if (activeCell == cell && Focused)
				ControlPaint.DrawFocusRectangle(g, Rectangle.Inflate(rect, -1, -1));
			e.Handled = true;
		}

		private static Color Opaque(Color color, Color fallback)
		{
			return color.IsEmpty ? fallback : color;
		}

		private bool Filter(DrawPhase phase, ref UIElementDrawParams drawParams)
		{
			if (DrawFilter == null) return false;
			DrawPhase phases = DrawFilter.GetPhasesToFilter(ref drawParams);
			if ((phases & phase) == 0) return false;
			drawParams.DrawPhase = phase;
			return DrawFilter.DrawElement(phase, ref drawParams);
		}

		/// <summary>Layers the appearances from the most specific down: the cell, the value-based appearance, the row,
		/// the active row or cell, the column, the override.</summary>
		private AppearanceData ResolveAppearance(UltraGridCell cell)
		{
			AppearanceData data = new AppearanceData();
			AppearancePropFlags flags = AppearancePropFlags.AllRender;
			bool selectedRow = selected.Rows.Contains(cell.Row) && layout.Override.SelectTypeRow != SelectType.None;
			if (cell.HasAppearance) cell.Appearance.ResolveAppearance(ref data, flags);
			if (cell.IsInEditMode && layout.Override.EditCellAppearance != null) layout.Override.EditCellAppearance.ResolveAppearance(ref data, flags);
			if (activeCell == cell && layout.Override.HasActiveCellAppearance) layout.Override.ActiveCellAppearance.ResolveAppearance(ref data, flags);
			if (cell.Row == activeRow && layout.Override.HasActiveRowAppearance) layout.Override.ActiveRowAppearance.ResolveAppearance(ref data, flags);
			if (selectedRow)
			{
				if (data.BackColor.IsEmpty) data.BackColor = SystemColors.Highlight;
				if (data.ForeColor.IsEmpty) data.ForeColor = SystemColors.HighlightText;
			}
			if (cell.Column.ValueBasedAppearance != null) cell.Column.ValueBasedAppearance.ResolveAppearance(ref data, ref flags, cell.Value, cell);
			if (cell.Row.HasCellAppearance) cell.Row.CellAppearance.ResolveAppearance(ref data, flags);
			if (cell.Row.HasAppearance) cell.Row.Appearance.ResolveAppearance(ref data, flags);
			if (cell.Column.HasCellAppearance) cell.Column.CellAppearance.ResolveAppearance(ref data, flags);
			if (cell.Band.Override.HasCellAppearance) cell.Band.Override.CellAppearance.ResolveAppearance(ref data, flags);
			if (layout.Override.HasCellAppearance) layout.Override.CellAppearance.ResolveAppearance(ref data, flags);
			return data;
		}

		private static DataGridViewContentAlignment Align(HAlign h, VAlign v, DataGridViewContentAlignment current)
		{
			if (h == HAlign.Default && v == VAlign.Default) return current;
			int col = h == HAlign.Center ? 1 : h == HAlign.Right ? 2 : 0;
			int row = v == VAlign.Top ? 0 : v == VAlign.Bottom ? 2 : 1;
			DataGridViewContentAlignment[,] map = {
				{ DataGridViewContentAlignment.TopLeft, DataGridViewContentAlignment.TopCenter, DataGridViewContentAlignment.TopRight },
				{ DataGridViewContentAlignment.MiddleLeft, DataGridViewContentAlignment.MiddleCenter, DataGridViewContentAlignment.MiddleRight },
				{ DataGridViewContentAlignment.BottomLeft, DataGridViewContentAlignment.BottomCenter, DataGridViewContentAlignment.BottomRight } };
			return map[row, col];
		}

		/// <summary>The elements of the grid as shown now: a row scroll bar when one shows, rows and their cells.</summary>
		internal UIElement BuildUIElement()
		{
			UltraGridUIElement root = new UltraGridUIElement(this);
			RowColRegionIntersectionUIElement region = new RowColRegionIntersectionUIElement(new DataAreaUIElement(root, DisplayRectangle), DisplayRectangle);
			if (VerticalScrollBar.Visible)
				new RowScrollbarUIElement(root, new Rectangle(ClientSize.Width - VerticalScrollBar.Width, 0, VerticalScrollBar.Width, ClientSize.Height));
			for (int c = 0; c < shownColumns.Count && ColumnHeadersVisible; c++)
				new HeaderUIElement(region, ((UltraGridColumn) shownColumns[c]).Header, GetCellDisplayRectangle(c, -1, false));
			int first = Math.Max(0, FirstDisplayedScrollingRowIndex), count = DisplayedRowCount(true);
			for (int r = first; r < first + count && r < displayRows.Count; r++)
			{
				RowUIElement rowElement = new RowUIElement(region, (UltraGridRow) displayRows[r], GetRowDisplayRectangle(r, false));
				RowCellAreaUIElement cellArea = new RowCellAreaUIElement(rowElement, rowElement.Rect);
				for (int c = 0; c < shownColumns.Count; c++)
				{
					UltraGridCell cell = CellAt(r, c);
					if (cell != null) new CellUIElement(cellArea, cell, GetCellDisplayRectangle(c, r, false));
				}
			}
			return root;
		}
	}
}
