// Stand-in for Infragistics.Win.UltraWinGrid's layout model (layout, override, bands, columns, rows, cells,
// filters, sorting, event args), which no registry serves. Only the members VeltaLia.Core calls.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Infragistics.Win.UltraWinDataSource;

namespace Infragistics.Win.UltraWinGrid
{
	public enum ViewStyle { SingleBand, MultiBand }
	public enum ViewStyleBand { Vertical, Horizontal, OutlookGroupBy }
	public enum AutoFitStyle { None, ResizeAllColumns, ExtendLastColumn }
	public enum ScrollStyle { Deferred, Immediate }
	public enum ScrollBounds { ScrollToLastItem, ScrollToFill }
	public enum RowScrollAction { LineUp, LineDown, PageUp, PageDown, Top, Bottom }
	public enum Scrollbars { Automatic, None, Horizontal, Vertical, Both }
	public enum RowConnectorStyle { Default, None, Dotted, Dashed, Solid, Inset, Raised }
	public enum AllowColMoving { Default, NotAllowed, WithinBand, WithinGroup }
	public enum AllowColSizing { Default, None, Free, Synchronized }
	public enum AllowAddNew { Default, No, Yes, FixedAddRowOnTop, FixedAddRowOnBottom, TemplateOnTop, TemplateOnBottom }
	public enum AllowRowSummaries { Default, False, True, SingleSummary, BasedOnDataType }
	public enum CellClickAction { Default, Edit, RowSelect, CellSelect, EditAndSelectText }
	public enum ColumnAutoSizeMode { Default, None, VisibleRows, SiblingRowsOnly, AllRowsInBand, WhenItemsChange }
	public enum HeaderClickAction { Default, Select, SortSingle, SortMulti, ExternalSortSingle, ExternalSortMulti, CycleExpansion }
	public enum SelectType { Default, None, Single, Extended, SingleAutoDrag, ExtendedAutoDrag }
	public enum ShowExpansionIndicator { Default, Always, Never, CheckOnExpand, CheckOnDisplay }
	public enum ColumnSizingArea { Default, HeadersOnly, CellsOnly, EntireColumn }
	public enum CellDisplayStyle { Default, FormattedText, PlainText, FullEditorDisplay }
	public enum SortIndicator { None, Ascending, Descending, Disabled }
	public enum Activation { AllowEdit, ActivateOnly, NoEdit, Disabled }
	public enum ButtonDisplayStyle { Default, Always, OnMouseEnter, OnCellActivate, OnRowActivate }
	public enum ColumnStyle { Default, Edit, EditButton, CheckBox, TriStateCheckBox, DropDown, DropDownList, DropDownValidate, Button, DropDownCalendar, Date, DateTime, DateTimeWithoutDropDown, Time, TimeWithSpin, TimeWithSeconds, Integer, IntegerNonNegative, Double, DoubleNonNegative, Currency, URL, Color, Font, Image }
	public enum ChildRow { First, Last, Next, Previous }
	public enum ExcludeFromColumnChooser { Default, True, False }
	public enum FilterComparisionOperator { Equals, NotEquals, LessThan, LessThanOrEqualTo, GreaterThan, GreaterThanOrEqualTo, Like, NotLike, Match, DoesNotMatch, StartsWith, DoesNotStartWith, EndsWith, DoesNotEndWith, Contains, DoesNotContain, Custom }
	public enum FileLimitBehaviour { ThrowException, TruncateData }
	[Flags] public enum PropertyCategories { None = 0, Bands = 1, Groups = 2, General = 4, AppearanceCollection = 8, ColumnFilters = 16, SortedColumns = 32, All = 63 }
	[Flags] public enum UltraGridState { None = 0, InEdit = 1, AddNewRow = 2, Row = 4, Cell = 8, RowFirst = 16, RowLast = 32, CellFirst = 64, CellLast = 128 }
	public enum UltraGridAction
	{
		FirstRowInBand, LastRowInBand, NextRow, PrevRow, AboveRow, BelowRow, NextCell, PrevCell, NextCellByTab, PrevCellByTab,
		AboveCell, BelowCell, EnterEditMode, ExitEditMode, EnterEditModeAndDropdown, CancelCellEditMode, ToggleEditMode,
		DeleteRows, ActivateCell, FirstCellInRow, LastCellInRow, UndoCell, UndoRow, CommitRow, PageDownRow, PageUpRow
	}

	// ------------------------------------------------------------ layout

	public class UltraGridLayout
	{
		private readonly UltraGrid grid;

		public UltraGridLayout() : this(null) { }

		internal UltraGridLayout(UltraGrid grid)
		{
			this.grid = grid;
			Bands = new BandsCollection();
			Override = new UltraGridOverride();
			Appearance = new Appearance();
		}

		public BandsCollection Bands { get; private set; }
		public UltraGridOverride Override { get; private set; }
		public Appearance Appearance { get; set; }
		public UltraGrid Grid { get { return grid; } }
		public ViewStyle ViewStyle { get; set; }
		public ViewStyleBand ViewStyleBand { get; set; }
		public AutoFitStyle AutoFitStyle { get { return autoFit; } set { autoFit = value; if (grid != null) grid.ApplyAutoFit(); } }
		private AutoFitStyle autoFit;
		public DefaultableBoolean CaptionVisible { get; set; }
		public DefaultableBoolean ColumnChooserEnabled { get; set; }
		public ScrollBounds ScrollBounds { get; set; }
		public ScrollStyle ScrollStyle { get; set; }
		public Scrollbars Scrollbars { get { return scrollbars; } set { scrollbars = value; if (grid != null) grid.ApplyScrollbars(); } }
		private Scrollbars scrollbars;
		public int MaxColScrollRegions { get; set; }
		public int MaxRowScrollRegions { get; set; }
		public int MaxBandDepth { get; set; }
		internal EmbeddableEditorBase DefaultEditor { get { return defaultEditor ?? (defaultEditor = new EditorWithText()); } }
		internal bool HasDefaultEditor { get { return defaultEditor != null; } }
		private EmbeddableEditorBase defaultEditor;
		public int InterBandSpacing { get; set; }
		public RowConnectorStyle RowConnectorStyle { get; set; }
		public Color RowConnectorColor { get; set; }
		public UIElementBorderStyle BorderStyle { get; set; }

		/// <summary>The grid's surface and its parts (scroll bar, rows, cells) as they are shown now.</summary>
		public UIElement UIElement { get { return grid.BuildUIElement(); } }

		public void RefreshFilters() { grid.RefreshDisplay(); }

		public void Save(System.IO.Stream stream) { Save(stream, PropertyCategories.All); }

		/// <summary>Writes each band's column keys, widths, positions, hidden flags and sort order.</summary>
		public void Save(System.IO.Stream stream, PropertyCategories categories)
		{
			System.IO.BinaryWriter writer = new System.IO.BinaryWriter(stream);
			writer.Write(Bands.Count);
			foreach (UltraGridBand band in Bands)
			{
				writer.Write(band.Columns.Count);
				foreach (UltraGridColumn column in band.Columns)
				{
					writer.Write(column.Key);
					writer.Write(column.Width);
					writer.Write(column.Header.VisiblePosition);
					writer.Write(column.Hidden);
					writer.Write((int) column.SortIndicator);
				}
			}
			writer.Flush();
		}

		/// <summary>Takes over the general settings, appearance and override of another layout.</summary>
		public void Load(UltraGridLayout layout, PropertyCategories categories)
		{
			Appearance = layout.Appearance;
			AutoFitStyle = layout.AutoFitStyle;
			CaptionVisible = layout.CaptionVisible;
			ColumnChooserEnabled = layout.ColumnChooserEnabled;
			ScrollBounds = layout.ScrollBounds;
			ScrollStyle = layout.ScrollStyle;
			ViewStyle = layout.ViewStyle;
			MaxColScrollRegions = layout.MaxColScrollRegions;
			MaxRowScrollRegions = layout.MaxRowScrollRegions;
			Override = layout.Override;
			if (grid != null) grid.RefreshDisplay();
		}

		public void Load(System.IO.Stream stream) { Load(stream, PropertyCategories.All); }

		/// <summary>
		/// The categories are ignored here, so every saved column setting is applied. The library
		/// restores only the chosen categories.
		/// </summary>
		public void Load(System.IO.Stream stream, PropertyCategories categories)
		{
			System.IO.BinaryReader reader = new System.IO.BinaryReader(stream);
			int bands = reader.ReadInt32();
			for (int b = 0; b < bands; b++)
			{
				int columns = reader.ReadInt32();
				for (int c = 0; c < columns; c++)
				{
					string key = reader.ReadString();
					int width = reader.ReadInt32(), position = reader.ReadInt32();
					bool hidden = reader.ReadBoolean();
					SortIndicator sort = (SortIndicator) reader.ReadInt32();
					if (b >= Bands.Count || !Bands[b].Columns.Exists(key)) continue;
					UltraGridColumn column = Bands[b].Columns[key];
					column.Width = width;
					column.Header.VisiblePosition = position;
					column.Hidden = hidden;
					if (sort == SortIndicator.Ascending || sort == SortIndicator.Descending)
						Bands[b].SortedColumns.Add(column, sort == SortIndicator.Descending);
				}
			}
			grid.RefreshDisplay();
		}
	}

	public class UltraGridOverride
	{
		private Appearance cell, editCell, activeRow, activeCell, header, row, selectedRow;

		public DefaultableBoolean AllowUpdate { get; set; }
		public DefaultableBoolean AllowDelete { get; set; }
		public AllowAddNew AllowAddNew { get; set; }
		public AllowColMoving AllowColMoving { get; set; }
		public AllowColSizing AllowColSizing { get; set; }
		public AllowRowSummaries AllowRowSummaries { get; set; }
		public CellClickAction CellClickAction { get; set; }
		public ColumnAutoSizeMode ColumnAutoSizeMode { get; set; }
		public HeaderClickAction HeaderClickAction { get; set; }
		public DefaultableBoolean RowSelectors { get; set; }
		public SelectType SelectTypeCell { get; set; }
		public SelectType SelectTypeCol { get; set; }
		public SelectType SelectTypeRow { get; set; }
		public ShowExpansionIndicator ExpansionIndicator { get; set; }
		public ColumnSizingArea ColumnSizingArea { get; set; }
		public CellDisplayStyle CellDisplayStyle { get; set; }
		public UIElementBorderStyle BorderStyleRow { get; set; }
		public UIElementBorderStyle BorderStyleCell { get; set; }
		public UIElementBorderStyle BorderStyleHeader { get; set; }
		public int DefaultRowHeight { get; set; }

		public Appearance CellAppearance { get { return cell ?? (cell = new Appearance()); } set { cell = value; } }
		public Appearance EditCellAppearance { get { return editCell ?? (editCell = new Appearance()); } set { editCell = value; } }
		public Appearance ActiveRowAppearance { get { return activeRow ?? (activeRow = new Appearance()); } set { activeRow = value; } }
		public Appearance ActiveCellAppearance { get { return activeCell ?? (activeCell = new Appearance()); } set { activeCell = value; } }
		public Appearance HeaderAppearance { get { return header ?? (header = new Appearance()); } set { header = value; } }
		public Appearance RowAppearance { get { return row ?? (row = new Appearance()); } set { row = value; } }
		public Appearance SelectedRowAppearance { get { return selectedRow ?? (selectedRow = new Appearance()); } set { selectedRow = value; } }
		internal bool HasActiveRowAppearance { get { return activeRow != null; } }
		internal bool HasActiveCellAppearance { get { return activeCell != null; } }
		internal bool HasCellAppearance { get { return cell != null; } }
		internal bool HasHeaderAppearance { get { return header != null; } }

		public void ResetActiveRowAppearance() { activeRow = null; }
		public void ResetActiveCellAppearance() { activeCell = null; }
	}

	// ------------------------------------------------------------ bands and columns

	public class BandsCollection : IEnumerable
	{
		private readonly ArrayList list = new ArrayList();
		public int Count { get { return list.Count; } }
		public UltraGridBand this[int index] { get { return (UltraGridBand) list[index]; } }
		public UltraGridBand this[string key] { get { foreach (UltraGridBand b in list) if (b.Key == key) return b; return null; } }
		internal void Add(UltraGridBand band) { list.Add(band); }
		internal void Clear() { list.Clear(); }
		public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
	}

	public class UltraGridBand
	{
		internal UltraGridBand(UltraGridLayout layout, UltraDataBand dataBand, UltraGridBand parentBand)
		{
			Layout = layout;
			DataBand = dataBand;
			ParentBand = parentBand;
			Columns = new ColumnsCollection(this);
			Override = new UltraGridOverride();
			ColumnFilters = new ColumnFiltersCollection(this);
			SortedColumns = new SortedColumnsCollection(this);
		}

		internal UltraDataBand DataBand { get; private set; }
		public UltraGridLayout Layout { get; private set; }
		public UltraGridBand ParentBand { get; private set; }
		public string Key { get { return DataBand.Key; } }
		public int Index { get { for (int i = 0; i < Layout.Bands.Count; i++) if (Layout.Bands[i] == this) return i; return -1; } }
		public ColumnsCollection Columns { get; private set; }
		public UltraGridOverride Override { get; private set; }
		public ColumnFiltersCollection ColumnFilters { get; private set; }
		public SortedColumnsCollection SortedColumns { get; private set; }
		public bool Hidden { get; set; }
		public bool ColHeadersVisible { get; set; } = true;
		public BandHeader Header { get { return header ?? (header = new BandHeader(this)); } }
		private BandHeader header;

		/// <summary>Columns that are shown, in their visible order.</summary>
		internal ArrayList VisibleColumns()
		{
			ArrayList list = new ArrayList();
			foreach (UltraGridColumn c in Columns) if (!c.Hidden) list.Add(c);
			list.Sort(new VisiblePositionComparer());
			return list;
		}

		private class VisiblePositionComparer : IComparer
		{
			public int Compare(object x, object y)
			{
				UltraGridColumn a = (UltraGridColumn) x, b = (UltraGridColumn) y;
				int c = a.Header.VisiblePosition.CompareTo(b.Header.VisiblePosition);
				return c != 0 ? c : a.Index.CompareTo(b.Index);
			}
		}
	}

	public class BandHeader
	{
		private readonly UltraGridBand band;
		internal BandHeader(UltraGridBand band) { this.band = band; }
		public string Caption { get { return band.Key; } }
		public Appearance Appearance { get; set; } = new Appearance();

		/// <summary>The height of the band's column headers as shown (0 when hidden).</summary>
		public int Height
		{
			get
			{
				UltraGrid grid = band.Layout.Grid;
				return grid == null || !band.ColHeadersVisible ? 0 : grid.ColumnHeadersHeight;
			}
		}
	}

	public class ColumnsCollection : IEnumerable
	{
		private readonly ArrayList list = new ArrayList();
		private readonly UltraGridBand band;

		internal ColumnsCollection(UltraGridBand band) { this.band = band; }

		public UltraGridBand Band { get { return band; } }
		public int Count { get { return list.Count; } }
		public UltraGridColumn this[int index] { get { return (UltraGridColumn) list[index]; } }
		public UltraGridColumn this[string key]
		{
			get
			{
				foreach (UltraGridColumn c in list) if (string.Equals(c.Key, key, StringComparison.OrdinalIgnoreCase)) return c;
				throw new ArgumentException("Key not found: " + key);
			}
		}

		public bool Exists(string key)
		{
			foreach (UltraGridColumn c in list) if (string.Equals(c.Key, key, StringComparison.OrdinalIgnoreCase)) return true;
			return false;
		}

		internal void Add(UltraGridColumn column) { list.Add(column); }
		public int IndexOf(UltraGridColumn column) { return list.IndexOf(column); }
		public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
	}

	public class ColumnHeader
	{
		private Appearance appearance;
		internal ColumnHeader(UltraGridColumn column) { Column = column; }

		public UltraGridColumn Column { get; private set; }
		public string Caption { get { return caption ?? Column.Key; } set { caption = value; Column.Changed(); } }
		private string caption;
		public int VisiblePosition { get { return position; } set { position = value; Column.Changed(); } }
		private int position;
		public bool Activated { get { return Column.Band.Layout.Grid.ActiveColumn == Column; } }
		public Appearance Appearance { get { return appearance ?? (appearance = new Appearance()); } set { appearance = value; } }
		public string ToolTipText { get; set; }
		public bool Fixed { get; set; }
	}

	public class UltraGridColumn : Infragistics.Shared.KeyedSubObjectBase
	{
		private Appearance cellAppearance;
		private int width = 100;
		private bool hidden;

		internal UltraGridColumn(UltraGridBand band, UltraDataColumn dataColumn, int position)
		{
			Band = band;
			DataColumn = dataColumn;
			Header = new ColumnHeader(this);
			Header.VisiblePosition = position;
		}

		internal UltraDataColumn DataColumn { get; private set; }
		public UltraGridBand Band { get; private set; }
		public override string Key { get { return DataColumn.Key; } }
		public int Index { get { return Band.Columns.IndexOf(this); } }
		public Type DataType { get { return DataColumn.DataType; } }
		public ColumnHeader Header { get; private set; }
		/// <summary>A chaptered column (a child band's, see UltraGrid.CollectBands) is never shown.</summary>
		public bool Hidden { get { return hidden || DataColumn.Band != Band.DataBand; } set { hidden = value; Changed(); } }
		public int Width { get { return width; } set { width = value; Changed(); } }
		public int MinWidth { get; set; }
		public string Format { get; set; }
		public IFormatProvider FormatInfo { get; set; }
		public string MaskInput { get; set; }
		public char PromptChar { get; set; } = '_';
		public string NullText { get; set; }
		public ColumnStyle Style { get; set; }
		public ButtonDisplayStyle ButtonDisplayStyle { get; set; }
		public Activation CellActivation { get; set; }
		public CellClickAction CellClickAction { get; set; }
		public SortIndicator SortIndicator { get; set; }
		public IComparer SortComparer { get; set; }
		public ExcludeFromColumnChooser ExcludeFromColumnChooser { get; set; }
		public int ColSpan { get; set; } = 1;
		public bool AutoSizeEdit { get; set; }
		public IValueAppearance ValueBasedAppearance { get; set; }
		/// <summary>A column given no editor of its own shows its values through the layout's default editor, which all such columns share.</summary>
		public EmbeddableEditorBase Editor { get { return editor ?? Band.Layout.DefaultEditor; } set { editor = value; } }
		private EmbeddableEditorBase editor;
		internal bool HasEditor { get { return editor != null || EditorControl != null || Band.Layout.HasDefaultEditor; } }
		internal EmbeddableEditorBase ActiveEditor { get { return EditorControl is IProvidesEmbeddableEditor ? ((IProvidesEmbeddableEditor) EditorControl).Editor : Editor; } }

		/// <summary>A control (editor) whose editor the column's cells use.</summary>
		public Control EditorControl { get; set; }
		public Appearance CellAppearance { get { return cellAppearance ?? (cellAppearance = new Appearance()); } set { cellAppearance = value; } }
		public bool HasCellAppearance { get { return cellAppearance != null; } }

		public void ResetMaskInput() { MaskInput = null; }
		public void ResetFormat() { Format = null; }
		/// <summary>
		/// In this stub the body is empty, so the column keeps its width. The library resizes the
		/// column to fit its contents.
		/// </summary>
		public void PerformAutoResize() { }

		internal void Changed()
		{
			UltraGrid grid = Band != null && Band.Layout != null ? Band.Layout.Grid : null;
			if (grid != null) grid.ColumnsChanged();
		}
	}

	// ------------------------------------------------------------ rows and cells

	public class UltraGridRow
	{
		private Appearance appearance, cellAppearance;
		private CellsCollection cells;
		private Hashtable childRows;

		internal UltraGridRow(UltraGridBand band, UltraDataRow dataRow, UltraGridRow parentRow, UltraGrid grid)
		{
			Band = band;
			DataRow = dataRow;
			ParentRow = parentRow;
			Grid = grid;
		}

		internal UltraGrid Grid { get; private set; }
		internal UltraDataRow DataRow { get; private set; }
		internal RowsCollection Owner { get; set; }
		public UltraGridBand Band { get; private set; }
		public UltraGridRow ParentRow { get; private set; }
		public object ListObject { get { return DataRow; } }
		public int ListIndex { get { return DataRow.Index; } }
		public int Index { get { return Owner == null ? -1 : Owner.IndexOf(this); } }
		/// <summary>
		/// Both values are fixed here, because this stub makes no add-row or group-by rows. The
		/// library reports false for IsDataRow on group-by rows and true for IsAddRow on add-rows.
		/// </summary>
		public bool IsDataRow { get { return true; } }
		public bool IsAddRow { get { return false; } }
		public bool IsActiveRow { get { return Grid.ActiveRow == this; } }
		public bool IsFilteredOut { get { return !Grid.PassesFilters(this); } }
		public bool Hidden { get { return hidden; } set { hidden = value; Grid.RefreshDisplay(); } }
		private bool hidden;
		public bool Expanded { get { return expanded; } set { expanded = value; Grid.RefreshDisplay(); } }
		private bool expanded = true;
		public int Height { get { return height > 0 ? height : Grid.RowTemplate.Height; } set { height = value; Grid.RefreshDisplay(); } }
		private int height;
		public bool Fixed { get; set; }
		public object Tag { get; set; }
		public string Description { get; set; }

		public bool Activated
		{
			get { return Grid.ActiveRow == this; }
			set { if (value) Grid.ActiveRow = this; else if (Grid.ActiveRow == this) Grid.ActiveRow = null; }
		}

		public bool Selected
		{
			get { return Grid.Selected.Rows.Contains(this); }
			set
			{
				if (value && !Grid.Selected.Rows.Contains(this)) Grid.Selected.Rows.Add(this);
				else if (!value) Grid.Selected.Rows.Remove(this);
			}
		}

		public CellsCollection Cells { get { return cells ?? (cells = new CellsCollection(this)); } }

		public Appearance Appearance { get { return appearance ?? (appearance = NewAppearance()); } set { appearance = value; Grid.InvalidateRow(this); } }
		public Appearance CellAppearance { get { return cellAppearance ?? (cellAppearance = NewAppearance()); } set { cellAppearance = value; Grid.InvalidateRow(this); } }
		public bool HasAppearance { get { return appearance != null; } }
		public bool HasCellAppearance { get { return cellAppearance != null; } }

		private Appearance NewAppearance()
		{
			Appearance a = new Appearance();
			a.Changed += delegate { Grid.InvalidateRow(this); };
			return a;
		}

		public ChildBandsCollection ChildBands { get { return new ChildBandsCollection(this); } }

		/// <summary>
		/// Only the first child band is checked here. The library reports true when any child band
		/// of the row has rows.
		/// </summary>
		public bool HasChild() { return Band.DataBand.ChildBands.Count > 0 && DataRow.GetChildRows(0).Count > 0; }

		/// <summary>The grid rows of a child band under this row.</summary>
		public RowsCollection GetChildRows(UltraGridBand band)
		{
			if (childRows == null) childRows = new Hashtable();
			RowsCollection rows = (RowsCollection) childRows[band];
			if (rows == null)
			{
				rows = new RowsCollection(Grid, band, this);
				childRows[band] = rows;
				rows.Sync(DataRow.GetChildRows(band.DataBand));
			}
			return rows;
		}

		internal void SyncChildren()
		{
			if (childRows == null) return;
			foreach (DictionaryEntry e in childRows)
				((RowsCollection) e.Value).Sync(DataRow.GetChildRows(((UltraGridBand) e.Key).DataBand));
		}

		public UltraGridRow GetChild(ChildRow child)
		{
			foreach (UltraGridBand band in Grid.DisplayLayout.Bands)
				if (band.ParentBand == Band)
				{
					RowsCollection rows = GetChildRows(band);
					if (rows.Count > 0) return child == ChildRow.Last ? rows[rows.Count - 1] : rows[0];
				}
			return null;
		}

		public UltraGridRow GetSibling(SiblingRow sibling)
		{
			int i = Index;
			switch (sibling)
			{
				case SiblingRow.First:		return Owner.Count > 0 ? Owner[0] : null;
				case SiblingRow.Last:		return Owner.Count > 0 ? Owner[Owner.Count - 1] : null;
				case SiblingRow.Next:		return i + 1 < Owner.Count ? Owner[i + 1] : null;
				default:					return i > 0 ? Owner[i - 1] : null;
			}
		}

		public bool Delete() { return Delete(true); }

		/// <summary>
		/// The displayPrompt flag is ignored: no prompt is shown and no delete events are raised.
		/// The data row is simply removed from its collection. The library asks the user first when
		/// the flag is true.
		/// </summary>
		public bool Delete(bool displayPrompt)
		{
			if (DataRow.Owner == null) return false;
			DataRow.Owner.Remove(DataRow);
			return true;
		}

		public void RefreshSortPosition() { Grid.Resort(Band); }
		public void Refresh() { Grid.InvalidateRow(this); }
		/// <summary>
		/// The RefreshRow value is ignored here, so FireInitializeRow and ReloadData only repaint
		/// the row. The library raises InitializeRow or reloads the data when asked to.
		/// </summary>
		public void Refresh(RefreshRow refresh) { Grid.InvalidateRow(this); }
		/// <summary>
		/// Nothing is committed here and the result is always true, because cell values already go
		/// straight to the data row. The library writes the row's pending changes to its data
		/// source and reports whether that worked.
		/// </summary>
		public bool Update() { return true; }
	}

	public class UltraGridChildBand
	{
		internal UltraGridChildBand(UltraGridRow parent, UltraGridBand band) { ParentRow = parent; Band = band; }
		public UltraGridRow ParentRow { get; private set; }
		public UltraGridBand Band { get; private set; }
		public RowsCollection Rows { get { return ParentRow.GetChildRows(Band); } }
		public string Key { get { return Band.Key; } }
	}

	public class ChildBandsCollection : IEnumerable
	{
		private readonly UltraGridRow row;
		internal ChildBandsCollection(UltraGridRow row) { this.row = row; }

		private ArrayList Bands()
		{
			ArrayList list = new ArrayList();
			foreach (UltraGridBand b in row.Band.Layout.Bands) if (b.ParentBand == row.Band) list.Add(new UltraGridChildBand(row, b));
			return list;
		}

		public int Count { get { return Bands().Count; } }
		public UltraGridChildBand this[int index] { get { return (UltraGridChildBand) Bands()[index]; } }
		public UltraGridChildBand this[string key] { get { foreach (UltraGridChildBand b in Bands()) if (b.Key == key) return b; return null; } }
		public IEnumerator GetEnumerator() { return Bands().GetEnumerator(); }
	}

	public enum SiblingRow { First, Last, Next, Previous }
	public enum RefreshRow { RefreshDisplay, FireInitializeRow, ReloadData }

	public class CellsCollection : IEnumerable
	{
		private readonly UltraGridRow row;
		private readonly Hashtable cells = new Hashtable();

		internal CellsCollection(UltraGridRow row) { this.row = row; }

		public int Count { get { return row.Band.Columns.Count; } }
		public UltraGridCell this[int index] { get { return this[row.Band.Columns[index]]; } }
		public UltraGridCell this[string key] { get { return this[row.Band.Columns[key]]; } }
		public bool Exists(string key) { return row.Band.Columns.Exists(key); }

		public UltraGridCell this[UltraGridColumn column]
		{
			get
			{
				UltraGridCell cell = (UltraGridCell) cells[column];
				if (cell == null) cells[column] = cell = new UltraGridCell(row, column);
				return cell;
			}
		}

		public IEnumerator GetEnumerator()
		{
			ArrayList list = new ArrayList();
			foreach (UltraGridColumn c in row.Band.Columns) list.Add(this[c]);
			return list.GetEnumerator();
		}
	}

	public class UltraGridCell
	{
		private Appearance appearance, selectedAppearance;

		internal UltraGridCell(UltraGridRow row, UltraGridColumn column)
		{
			Row = row;
			Column = column;
		}

		public UltraGridRow Row { get; private set; }
		public UltraGridColumn Column { get; private set; }
		public UltraGridBand Band { get { return Row.Band; } }

		public object Value
		{
			get { return Row.DataRow.GetCellValue(Column.DataColumn); }
			set { Row.DataRow.SetCellValue(Column.DataColumn, value); }
		}

		/// <summary>
		/// This stub keeps no value from before an edit, so this always equals Value. In the
		/// library it is the value the cell held before the pending change.
		/// </summary>
		public object OriginalValue { get { return Value; } }

		/// <summary>The value as shown: through the column's editor data filter, else its format; in edit mode the text typed.</summary>
		public string Text { get { return IsInEditMode && Row.Grid.EditingControl != null ? Row.Grid.EditingControl.Text : Row.Grid.FormatCell(this); } }

		public string ToolTipText { get; set; }
		public ColumnStyle Style { get; set; }
		public Activation Activation { get; set; }
		public int Width { get { return Column.Width; } }
		public int Height { get { return Row.Height; } }
		public bool IsInEditMode { get { return Row.Grid.ActiveCell == this && Row.Grid.IsCurrentCellInEditMode; } }
		public bool Selected { get { return Row.Grid.Selected.Cells.Contains(this); } set { if (value && !Selected) Row.Grid.Selected.Cells.Add(this); else if (!value) Row.Grid.Selected.Cells.Remove(this); } }
		public object Tag { get; set; }
		public bool Disposed { get { return Row.Owner == null; } }

		public bool Activated
		{
			get { return Row.Grid.ActiveCell == this; }
			set { if (value) Row.Grid.ActiveCell = this; else if (Activated) Row.Grid.ActiveCell = null; }
		}

		public void Activate() { Row.Grid.ActiveCell = this; }

		public Appearance Appearance { get { return appearance ?? (appearance = NewAppearance()); } set { appearance = value; Row.Grid.InvalidateRow(Row); } }
		public Appearance SelectedAppearance { get { return selectedAppearance ?? (selectedAppearance = NewAppearance()); } set { selectedAppearance = value; } }
		public bool HasAppearance { get { return appearance != null; } }

		private Appearance NewAppearance()
		{
			Appearance a = new Appearance();
			a.Changed += delegate { Row.Grid.InvalidateRow(Row); };
			return a;
		}

		public void Refresh() { Row.Grid.InvalidateRow(Row); }
	}

	public class RowsCollection : IEnumerable
	{
		private ArrayList list = new ArrayList();
		private readonly Hashtable byData = new Hashtable();
		private readonly UltraGrid grid;

		internal RowsCollection(UltraGrid grid, UltraGridBand band, UltraGridRow parentRow)
		{
			this.grid = grid;
			Band = band;
			ParentRow = parentRow;
		}

		public UltraGridBand Band { get; private set; }
		public UltraGridRow ParentRow { get; private set; }
		public int Count { get { return list.Count; } }
		public UltraGridRow this[int index] { get { return (UltraGridRow) list[index]; } }
		public ColumnFiltersCollection ColumnFilters { get { return Band.ColumnFilters; } }
		public int IndexOf(UltraGridRow row) { return list.IndexOf(row); }
		public IEnumerator GetEnumerator() { return ((ArrayList) list.Clone()).GetEnumerator(); }

		public UltraGridRow GetRowWithListIndex(int listIndex)
		{
			if (ParentRow == null) grid.SyncRows();
			foreach (UltraGridRow row in list) if (row.ListIndex == listIndex) return row;
			return null;
		}

		public object[] All { get { return (UltraGridRow[]) list.ToArray(typeof(UltraGridRow)); } }

		public int VisibleRowCount { get { int n = 0; foreach (UltraGridRow r in list) if (!r.Hidden && !r.IsFilteredOut) n++; return n; } }

		/// <summary>
		/// The RefreshRow value is ignored here; every choice only redraws the grid.
		/// </summary>
		public void Refresh(RefreshRow refresh) { grid.RefreshDisplay(); }

		/// <summary>Makes the rows follow the data rows: rows whose data is gone leave, new ones come in at their
		/// data position, the others keep their place (sorting and Move change it).</summary>
		internal void Sync(UltraDataRowsCollection dataRows)
		{
			Hashtable current = new Hashtable();
			foreach (UltraDataRow dataRow in dataRows) current[dataRow] = dataRow;
			for (int i = list.Count - 1; i >= 0; i--)
			{
				UltraGridRow row = (UltraGridRow) list[i];
				if (!current.ContainsKey(row.DataRow))
				{
					list.RemoveAt(i);
					byData.Remove(row.DataRow);
					row.Owner = null;
				}
			}
			int index = 0;
			foreach (UltraDataRow dataRow in dataRows)
			{
				UltraGridRow row = (UltraGridRow) byData[dataRow];
				if (row == null)
				{
					row = new UltraGridRow(Band, dataRow, ParentRow, grid);
					row.Owner = this;
					byData[dataRow] = row;
					list.Insert(Math.Min(index, list.Count), row);
				}
				row.SyncChildren();
				index++;
			}
		}

		public void Move(UltraGridRow row, int index)
		{
			if (!list.Contains(row)) return;
			list.Remove(row);
			list.Insert(Math.Max(0, Math.Min(index, list.Count)), row);
			grid.RefreshDisplay();
		}

		public bool Contains(UltraGridRow row) { return list.Contains(row); }

		internal UltraGridRow Find(UltraDataRow dataRow) { return (UltraGridRow) byData[dataRow]; }

		/// <summary>Orders the rows by the band's sorted columns (stable, so equal rows keep data order).</summary>
		internal void Sort()
		{
			if (Band.SortedColumns.Count == 0) return;
			UltraGridRow[] rows = (UltraGridRow[]) list.ToArray(typeof(UltraGridRow));
			int[] order = new int[rows.Length];
			for (int i = 0; i < order.Length; i++) order[i] = i;
			Array.Sort(order, delegate (int a, int b)
			{
				foreach (UltraGridColumn column in Band.SortedColumns)
				{
					int c = CompareCells(rows[a].Cells[column], rows[b].Cells[column]);
					if (column.SortIndicator == SortIndicator.Descending) c = -c;
					if (c != 0) return c;
				}
				return a.CompareTo(b);
			});
			ArrayList sorted = new ArrayList();
			foreach (int i in order) sorted.Add(rows[i]);
			list = sorted;
		}

		private static int CompareCells(UltraGridCell x, UltraGridCell y)
		{
			if (x.Column.SortComparer != null) return x.Column.SortComparer.Compare(x, y);
			object a = x.Value, b = y.Value;
			if (a is DBNull) a = null;
			if (b is DBNull) b = null;
			if (a == null || b == null) return a == null ? (b == null ? 0 : -1) : 1;
			if (a is IComparable && a.GetType() == b.GetType()) return ((IComparable) a).CompareTo(b);
			return string.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCulture);
		}
	}

	public class SortedColumnsCollection : IEnumerable
	{
		private readonly ArrayList list = new ArrayList();
		private readonly UltraGridBand band;

		internal SortedColumnsCollection(UltraGridBand band) { this.band = band; }

		public int Count { get { return list.Count; } }
		public UltraGridColumn this[int index] { get { return (UltraGridColumn) list[index]; } }
		public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
		public bool Exists(string key) { foreach (UltraGridColumn c in list) if (string.Equals(c.Key, key, StringComparison.OrdinalIgnoreCase)) return true; return false; }

		public int Add(string key, bool descending) { return Add(band.Columns[key], descending); }

		public int Add(UltraGridColumn column, bool descending)
		{
			column.SortIndicator = descending ? SortIndicator.Descending : SortIndicator.Ascending;
			if (!list.Contains(column)) list.Add(column);
			RefreshSort(false);
			return list.IndexOf(column);
		}

		public void Remove(UltraGridColumn column)
		{
			list.Remove(column);
			column.SortIndicator = SortIndicator.None;
			RefreshSort(false);
		}

		public void Clear()
		{
			foreach (UltraGridColumn c in list) c.SortIndicator = SortIndicator.None;
			list.Clear();
			RefreshSort(false);
		}

		/// <summary>Sorts the band's rows again by the sorted columns.</summary>
		public void RefreshSort(bool regroup)
		{
			if (band.Layout.Grid != null) band.Layout.Grid.Resort(band);
		}
	}

	// ------------------------------------------------------------ filters

	public class FilterCondition : ICloneable, ISerializable
	{
		public FilterCondition() { }

		public FilterCondition(FilterComparisionOperator comparisionOperator, object compareValue)
		{
			ComparisionOperator = comparisionOperator;
			CompareValue = compareValue;
		}

		public FilterCondition(UltraGridColumn column, FilterComparisionOperator comparisionOperator, object compareValue) : this(comparisionOperator, compareValue)
		{
			Column = column;
		}

		protected FilterCondition(SerializationInfo info, StreamingContext context)
		{
			ComparisionOperator = (FilterComparisionOperator) info.GetInt32("Operator");
			CompareValue = info.GetValue("Value", typeof(object));
		}

		public UltraGridColumn Column { get; set; }
		public FilterComparisionOperator ComparisionOperator { get; set; }
		public object CompareValue { get; set; }

		/// <summary>Whether the row's value in the condition's column meets the comparison.</summary>
		public virtual bool MeetsCriteria(UltraGridRow row)
		{
			object value = row.Cells[Column].Value;
			switch (ComparisionOperator)
			{
				case FilterComparisionOperator.Equals:				return OperatorCondition.Compare(ConditionOperator.Equals, value, CompareValue);
				case FilterComparisionOperator.NotEquals:			return OperatorCondition.Compare(ConditionOperator.NotEquals, value, CompareValue);
				case FilterComparisionOperator.LessThan:			return OperatorCondition.Compare(ConditionOperator.LessThan, value, CompareValue);
				case FilterComparisionOperator.LessThanOrEqualTo:	return OperatorCondition.Compare(ConditionOperator.LessThanOrEqualTo, value, CompareValue);
				case FilterComparisionOperator.GreaterThan:			return OperatorCondition.Compare(ConditionOperator.GreaterThan, value, CompareValue);
				case FilterComparisionOperator.GreaterThanOrEqualTo: return OperatorCondition.Compare(ConditionOperator.GreaterThanOrEqualTo, value, CompareValue);
				case FilterComparisionOperator.Match:				return OperatorCondition.Compare(ConditionOperator.Match, value, CompareValue);
				case FilterComparisionOperator.DoesNotMatch:		return !OperatorCondition.Compare(ConditionOperator.Match, value, CompareValue);
				case FilterComparisionOperator.Like:
				case FilterComparisionOperator.NotLike:
					bool like = System.Text.RegularExpressions.Regex.IsMatch(Convert.ToString(value), "^" + System.Text.RegularExpressions.Regex.Escape(Convert.ToString(CompareValue)).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
					return ComparisionOperator == FilterComparisionOperator.Like ? like : !like;
				case FilterComparisionOperator.StartsWith:			return OperatorCondition.Compare(ConditionOperator.StartsWith, value, CompareValue);
				case FilterComparisionOperator.DoesNotStartWith:	return !OperatorCondition.Compare(ConditionOperator.StartsWith, value, CompareValue);
				case FilterComparisionOperator.EndsWith:			return OperatorCondition.Compare(ConditionOperator.EndsWith, value, CompareValue);
				case FilterComparisionOperator.DoesNotEndWith:		return !OperatorCondition.Compare(ConditionOperator.EndsWith, value, CompareValue);
				case FilterComparisionOperator.Contains:			return OperatorCondition.Compare(ConditionOperator.Contains, value, CompareValue);
				case FilterComparisionOperator.DoesNotContain:		return !OperatorCondition.Compare(ConditionOperator.Contains, value, CompareValue);
				default:											return true;
			}
		}

		public virtual object Clone() { return MemberwiseClone(); }

		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Operator", (int) ComparisionOperator);
			info.AddValue("Value", CompareValue);
		}
	}

	public enum FilterLogicalOperator { And, Or }

	public class FilterConditionsCollection : IEnumerable
	{
		private readonly ArrayList list = new ArrayList();
		private readonly ColumnFilter owner;

		internal FilterConditionsCollection(ColumnFilter owner) { this.owner = owner; }

		public int Count { get { return list.Count; } }
		public FilterCondition this[int index] { get { return (FilterCondition) list[index]; } }

		public int Add(FilterCondition condition)
		{
			if (condition.Column == null) condition.Column = owner.Column;
			list.Add(condition);
			owner.Changed();
			return list.Count - 1;
		}

		public int Add(FilterComparisionOperator comparisionOperator, object compareValue)
		{
			return Add(new FilterCondition(owner.Column, comparisionOperator, compareValue));
		}

		public void Clear() { list.Clear(); owner.Changed(); }
		public void Remove(FilterCondition condition) { list.Remove(condition); owner.Changed(); }
		public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
	}

	public class ColumnFilter
	{
		internal ColumnFilter(UltraGridColumn column)
		{
			Column = column;
			FilterConditions = new FilterConditionsCollection(this);
		}

		public UltraGridColumn Column { get; private set; }
		public FilterConditionsCollection FilterConditions { get; private set; }
		public FilterLogicalOperator LogicalOperator { get; set; }

		public void ClearFilterConditions() { FilterConditions.Clear(); }

		internal bool Passes(UltraGridRow row)
		{
			if (FilterConditions.Count == 0) return true;
			foreach (FilterCondition c in FilterConditions)
			{
				bool meets = c.MeetsCriteria(row);
				if (LogicalOperator == FilterLogicalOperator.Or && meets) return true;
				if (LogicalOperator == FilterLogicalOperator.And && !meets) return false;
			}
			return LogicalOperator == FilterLogicalOperator.And;
		}

		internal void Changed()
		{
			UltraGrid grid = Column.Band.Layout.Grid;
			if (grid != null) grid.RefreshDisplay();
		}
	}

	public class ColumnFiltersCollection : IEnumerable
	{
		private readonly Hashtable filters = new Hashtable();
		private readonly UltraGridBand band;

		internal ColumnFiltersCollection(UltraGridBand band) { this.band = band; }

		public ColumnFilter this[string key] { get { return this[band.Columns[key]]; } }
		public ColumnFilter this[int index] { get { return this[band.Columns[index]]; } }

		public ColumnFilter this[UltraGridColumn column]
		{
			get
			{
				ColumnFilter f = (ColumnFilter) filters[column];
				if (f == null) filters[column] = f = new ColumnFilter(column);
				return f;
			}
		}

		public int Count { get { return filters.Count; } }

		public void ClearAllFilters()
		{
			foreach (ColumnFilter f in filters.Values) f.FilterConditions.Clear();
		}

		internal bool Passes(UltraGridRow row)
		{
			foreach (ColumnFilter f in filters.Values) if (!f.Passes(row)) return false;
			return true;
		}

		public IEnumerator GetEnumerator() { return filters.Values.GetEnumerator(); }
	}

	// ------------------------------------------------------------ selection, key mappings

	public class Selected
	{
		public SelectedRowsCollection Rows { get; } = new SelectedRowsCollection();
		public SelectedCellsCollection Cells { get; } = new SelectedCellsCollection();
		public SelectedColsCollection Columns { get; } = new SelectedColsCollection();
	}

	public class SelectedCollectionBase : IEnumerable
	{
		protected readonly ArrayList list = new ArrayList();
		internal event EventHandler Changed;
		public int Count { get { return list.Count; } }
		public void Clear() { list.Clear(); OnChanged(); }
		public IEnumerator GetEnumerator() { return ((ArrayList) list.Clone()).GetEnumerator(); }
		protected void OnChanged() { if (Changed != null) Changed(this, EventArgs.Empty); }
		internal void AddItem(object item) { if (!list.Contains(item)) { list.Add(item); OnChanged(); } }
		internal void RemoveItem(object item) { if (list.Contains(item)) { list.Remove(item); OnChanged(); } }
	}

	public class SelectedRowsCollection : SelectedCollectionBase
	{
		public UltraGridRow this[int index] { get { return (UltraGridRow) list[index]; } }
		public void Add(UltraGridRow row) { AddItem(row); }
		public void Remove(UltraGridRow row) { RemoveItem(row); }
		public bool Contains(UltraGridRow row) { return list.Contains(row); }
		public void AddRange(UltraGridRow[] rows) { foreach (UltraGridRow r in rows) AddItem(r); }
	}

	public class SelectedCellsCollection : SelectedCollectionBase
	{
		public UltraGridCell this[int index] { get { return (UltraGridCell) list[index]; } }
		public void Add(UltraGridCell cell) { AddItem(cell); }
		public void Remove(UltraGridCell cell) { RemoveItem(cell); }
		public bool Contains(UltraGridCell cell) { return list.Contains(cell); }
	}

	public class SelectedColsCollection : SelectedCollectionBase
	{
		public ColumnHeader this[int index] { get { return (ColumnHeader) list[index]; } }
		public void Add(ColumnHeader header) { AddItem(header); }
	}

	public class GridKeyActionMapping
	{
		public GridKeyActionMapping(Keys keyCode, UltraGridAction actionCode, UltraGridState stateDisallowed, UltraGridState stateRequired, SpecialKeys specialKeysDisallowed, SpecialKeys specialKeysRequired)
		{
			KeyCode = keyCode;
			ActionCode = actionCode;
			StateDisallowed = stateDisallowed;
			StateRequired = stateRequired;
			SpecialKeysDisallowed = specialKeysDisallowed;
			SpecialKeysRequired = specialKeysRequired;
		}

		public Keys KeyCode { get; set; }
		public UltraGridAction ActionCode { get; set; }
		public UltraGridState StateDisallowed { get; set; }
		public UltraGridState StateRequired { get; set; }
		public SpecialKeys SpecialKeysDisallowed { get; set; }
		public SpecialKeys SpecialKeysRequired { get; set; }
	}

	[Flags] public enum SpecialKeys { None = 0, Shift = 1, Ctrl = 2, Alt = 4, All = 7, AltCtrl = 6, ShiftAlt = 5, ShiftCtrl = 3 }

	public class GridKeyActionMappings : IEnumerable
	{
		private readonly ArrayList list = new ArrayList();
		public int Count { get { return list.Count; } }
		public GridKeyActionMapping this[int index] { get { return (GridKeyActionMapping) list[index]; } }
		public int Add(GridKeyActionMapping mapping) { list.Add(mapping); return list.Count - 1; }
		public void Remove(GridKeyActionMapping mapping) { list.Remove(mapping); }
		public void Clear() { list.Clear(); }
		public IEnumerator GetEnumerator() { return ((ArrayList) list.Clone()).GetEnumerator(); }
	}

	// ------------------------------------------------------------ UI elements of the grid

	public class UltraGridUIElement : UIElement
	{
		private readonly UltraGrid grid;
		internal UltraGridUIElement(UltraGrid grid) : base(null, grid, grid.ClientRectangle) { this.grid = grid; }
		public override Control Control { get { return grid; } }
	}

	public class RowScrollbarUIElement : UIElement
	{
		internal RowScrollbarUIElement(UIElement parent, Rectangle rect) : base(parent, null, rect) { }
	}

	public class HeaderUIElement : UIElement
	{
		internal HeaderUIElement(UIElement parent, ColumnHeader header, Rectangle rect) : base(parent, header, rect) { }
	}

	public class RowUIElement : UIElement
	{
		internal RowUIElement(UIElement parent, UltraGridRow row, Rectangle rect) : base(parent, row, rect) { }
	}

	public class CellUIElement : UIElement
	{
		internal CellUIElement(UIElement parent, UltraGridCell cell, Rectangle rect) : base(parent, cell, rect) { }
		public UltraGridCell Cell { get { return (UltraGridCell) GetContext(typeof(UltraGridCell)); } }
	}

	public class RowColRegionIntersectionUIElement : UIElement
	{
		internal RowColRegionIntersectionUIElement(UIElement parent, Rectangle rect) : base(parent, null, rect) { }
	}

	/// <summary>The grid's data area, between the grid element and its row/column region.</summary>
	public class DataAreaUIElement : UIElement
	{
		internal DataAreaUIElement(UIElement parent, Rectangle rect) : base(parent, null, rect) { }
	}

	/// <summary>The part of a row that holds its cells.</summary>
	public class RowCellAreaUIElement : UIElement
	{
		internal RowCellAreaUIElement(UIElement parent, Rectangle rect) : base(parent, null, rect) { }
	}

	internal class CellTextUIElement : TextUIElementBase
	{
		internal CellTextUIElement(UIElement parent, UltraGridCell cell, Rectangle rect, string text) : base(parent, cell, rect, text) { }
	}

	internal class CellEditorUIElement : EmbeddableUIElementBase
	{
		internal CellEditorUIElement(UIElement parent, UltraGridCell cell, Rectangle rect) : base(parent, cell, rect) { }
	}

	// ------------------------------------------------------------ events

	public delegate void InitializeLayoutEventHandler(object sender, InitializeLayoutEventArgs e);
	public delegate void CellEventHandler(object sender, CellEventArgs e);
	public delegate void BeforeCellUpdateEventHandler(object sender, BeforeCellUpdateEventArgs e);
	public delegate void AfterColPosChangedEventHandler(object sender, AfterColPosChangedEventArgs e);
	public delegate void BeforeColPosChangedEventHandler(object sender, BeforeColPosChangedEventArgs e);
	public delegate void BeforeExitEditModeEventHandler(object sender, BeforeExitEditModeEventArgs e);
	public delegate void DoubleClickCellEventHandler(object sender, DoubleClickCellEventArgs e);
	public delegate void InitializeRowEventHandler(object sender, InitializeRowEventArgs e);

	public class InitializeLayoutEventArgs : EventArgs
	{
		internal InitializeLayoutEventArgs(UltraGridLayout layout) { Layout = layout; }
		public UltraGridLayout Layout { get; private set; }
	}

	public class InitializeRowEventArgs : EventArgs
	{
		internal InitializeRowEventArgs(UltraGridRow row) { Row = row; }
		public UltraGridRow Row { get; private set; }
	}

	public class CellEventArgs : EventArgs
	{
		internal CellEventArgs(UltraGridCell cell) { Cell = cell; }
		public UltraGridCell Cell { get; private set; }
	}

	public class DoubleClickCellEventArgs : CellEventArgs
	{
		internal DoubleClickCellEventArgs(UltraGridCell cell) : base(cell) { }
	}

	public class BeforeCellUpdateEventArgs : CancelEventArgs
	{
		internal BeforeCellUpdateEventArgs(UltraGridCell cell, object newValue) { Cell = cell; NewValue = newValue; }
		public UltraGridCell Cell { get; private set; }
		public object NewValue { get; private set; }
	}

	public class BeforeExitEditModeEventArgs : CancelEventArgs
	{
		internal BeforeExitEditModeEventArgs(bool cancellingEditOperation) { CancellingEditOperation = cancellingEditOperation; }
		public bool CancellingEditOperation { get; private set; }
		public bool ForceExit { get; set; }
	}

	public enum PosChanged { Moved, Sized, Swapped, HiddenStateChanged }

	public class AfterColPosChangedEventArgs : EventArgs
	{
		internal AfterColPosChangedEventArgs(PosChanged posChanged, ColumnHeader[] headers) { PosChanged = posChanged; ColumnHeaders = headers; }
		public PosChanged PosChanged { get; private set; }
		public ColumnHeader[] ColumnHeaders { get; private set; }
	}

	public class BeforeColPosChangedEventArgs : CancelEventArgs
	{
		internal BeforeColPosChangedEventArgs(PosChanged posChanged, ColumnHeader[] headers) { PosChanged = posChanged; ColumnHeaders = headers; }
		public PosChanged PosChanged { get; private set; }
		public ColumnHeader[] ColumnHeaders { get; private set; }
	}
}
