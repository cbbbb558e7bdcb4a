// Stand-in for Infragistics.Win.UltraWinDataSource (UltraDataSource: bands of typed columns and rows of values
// that grids bind to), which no registry serves. Only the members VeltaLia.Core calls.
using System;
using System.Collections;
using System.ComponentModel;

namespace Infragistics.Win.UltraWinDataSource
{
	public delegate void RowAddedEventHandler(object sender, RowAddedEventArgs e);

	public class RowAddedEventArgs : EventArgs
	{
		public RowAddedEventArgs(UltraDataRow row) { Row = row; }
		public UltraDataRow Row { get; private set; }
	}

	public enum DataSourceChange { Reset, RowAdded, RowRemoved, CellChanged, Schema }

	/// <summary>A table of rows in one band (with child bands) that a grid shows.</summary>
	public class UltraDataSource : Component, ISupportInitialize
	{
		private readonly UltraDataBand band;
		private readonly UltraDataRowsCollection rows;

		public UltraDataSource()
		{
			band = new UltraDataBand(this, "Band 0");
			rows = new UltraDataRowsCollection(this, band, null);
		}

		public UltraDataSource(IContainer container) : this()
		{
			if (container != null) container.Add(this);
		}

		public UltraDataBand Band { get { return band; } }
		public UltraDataRowsCollection Rows { get { return rows; } }

		public event RowAddedEventHandler RowAdded;

		/// <summary>Raised for every change, so bound grids follow the data.</summary>
		internal event Action<DataSourceChange, UltraDataRow, int> Changed;

		internal void Notify(DataSourceChange change, UltraDataRow row, int column) { Notify(change, row, column, true); }

		internal void Notify(DataSourceChange change, UltraDataRow row, int column, bool raiseEvents)
		{
			if (Changed != null) Changed(change, row, column);
			if (raiseEvents && change == DataSourceChange.RowAdded && RowAdded != null) RowAdded(this, new RowAddedEventArgs(row));
		}

		void ISupportInitialize.BeginInit() { }
		void ISupportInitialize.EndInit() { }
	}

	public class UltraDataBand
	{
		internal UltraDataBand(UltraDataSource source, string key)
		{
			Source = source;
			Key = key;
			Columns = new UltraDataColumnsCollection(this);
			ChildBands = new UltraDataBandsCollection(this);
		}

		internal UltraDataSource Source { get; private set; }
		public string Key { get; set; }
		public UltraDataColumnsCollection Columns { get; private set; }
		public UltraDataBandsCollection ChildBands { get; private set; }
	}

	public class UltraDataBandsCollection : IEnumerable
	{
		private readonly ArrayList list = new ArrayList();
		private readonly UltraDataBand owner;

		internal UltraDataBandsCollection(UltraDataBand owner) { this.owner = owner; }

		public int Count { get { return list.Count; } }
		public UltraDataBand this[int index] { get { return (UltraDataBand) list[index]; } }
		public UltraDataBand this[string key]
		{
			get
			{
				foreach (UltraDataBand b in list) if (b.Key == key) return b;
				throw new ArgumentException("No band named " + key);
			}
		}

		public UltraDataBand Add(string key)
		{
			UltraDataBand band = new UltraDataBand(owner.Source, key);
			list.Add(band);
			owner.Source.Notify(DataSourceChange.Schema, null, -1);
			return band;
		}

		public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
	}

	public class UltraDataColumn
	{
		internal UltraDataColumn(UltraDataBand band, string key, Type dataType)
		{
			Band = band;
			Key = key;
			DataType = dataType ?? typeof(string);
		}

		public UltraDataBand Band { get; private set; }
		public string Key { get; set; }
		public Type DataType { get; set; }
		public object DefaultValue { get; set; }
		public int Index { get { return Band.Columns.IndexOf(this); } }
	}

	public class UltraDataColumnsCollection : IEnumerable
	{
		private readonly ArrayList list = new ArrayList();
		private readonly UltraDataBand band;

		internal UltraDataColumnsCollection(UltraDataBand band) { this.band = band; }

		public int Count { get { return list.Count; } }
		public UltraDataColumn this[int index] { get { return (UltraDataColumn) list[index]; } }
		public UltraDataColumn this[string key] { get { int i = IndexOf(key); return i < 0 ? null : (UltraDataColumn) list[i]; } }

		public UltraDataColumn Add(string key) { return Add(key, typeof(string)); }

		public UltraDataColumn Add(string key, Type dataType)
		{
			UltraDataColumn column = new UltraDataColumn(band, key, dataType);
			list.Add(column);
			band.Source.Notify(DataSourceChange.Schema, null, -1);
			return column;
		}

		public void Clear()
		{
			list.Clear();
			band.Source.Notify(DataSourceChange.Schema, null, -1);
		}

		public int IndexOf(UltraDataColumn column) { return list.IndexOf(column); }

		public int IndexOf(string key)
		{
			for (int i = 0; i < list.Count; i++)
				if (string.Equals(((UltraDataColumn) list[i]).Key, key, StringComparison.OrdinalIgnoreCase)) return i;
			return -1;
		}

		public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
	}

	/// <summary>One row of values, one per column of its band, with child rows per child band.</summary>
	public class UltraDataRow
	{
		private readonly ArrayList values = new ArrayList();
		private Hashtable childRows;

		internal UltraDataRow(UltraDataRowsCollection owner) { Owner = owner; }

		internal UltraDataRowsCollection Owner { get; set; }
		public UltraDataBand Band { get { return Owner.Band; } }
		public UltraDataRow ParentRow { get { return Owner.ParentRow; } }
		public int Index { get { return Owner == null ? -1 : Owner.IndexOf(this); } }

		public object this[int column] { get { return GetCellValue(column); } set { SetCellValue(column, value); } }
		public object this[string column] { get { return GetCellValue(column); } set { SetCellValue(column, value); } }

		public object GetCellValue(int column)
		{
			if (column < 0 || column >= Band.Columns.Count) throw new ArgumentOutOfRangeException("column");
			if (column < values.Count && values[column] != null) return values[column];
			object def = Band.Columns[column].DefaultValue;
			return def ?? DBNull.Value;
		}

		public object GetCellValue(string column) { return GetCellValue(ColumnIndex(column)); }
		public object GetCellValue(UltraDataColumn column) { return GetCellValue(column.Index); }

		public void SetCellValue(int column, object value)
		{
			if (column < 0 || column >= Band.Columns.Count) throw new ArgumentOutOfRangeException("column");
			while (values.Count <= column) values.Add(null);
			values[column] = value == null ? DBNull.Value : ChangeType(value, Band.Columns[column].DataType);
			if (Owner != null && Owner.IndexOf(this) >= 0) Band.Source.Notify(DataSourceChange.CellChanged, this, column);
		}

		public void SetCellValue(string column, object value) { SetCellValue(ColumnIndex(column), value); }
		/// <summary>The source raises no cell-changed event, so there is nothing for the flag to suppress.</summary>
		public void SetCellValue(string column, object value, bool suppressCellDataChangedEvent) { SetCellValue(ColumnIndex(column), value); }
		public void SetCellValue(UltraDataColumn column, object value) { SetCellValue(column.Index, value); }

		public UltraDataRowsCollection GetChildRows(string band) { return GetChildRows(Band.ChildBands[band]); }
		public UltraDataRowsCollection GetChildRows(int band) { return GetChildRows(Band.ChildBands[band]); }

		public UltraDataRowsCollection GetChildRows(UltraDataBand band)
		{
			if (childRows == null) childRows = new Hashtable();
			UltraDataRowsCollection rows = (UltraDataRowsCollection) childRows[band];
			if (rows == null) childRows[band] = rows = new UltraDataRowsCollection(Band.Source, band, this);
			return rows;
		}

		private int ColumnIndex(string key)
		{
			int i = Band.Columns.IndexOf(key);
			if (i < 0) throw new ArgumentException("No column named " + key);
			return i;
		}

		internal static object ChangeType(object value, Type type)
		{
			if (value == DBNull.Value || type == null || type == typeof(object) || type.IsInstanceOfType(value)) return value;
			try
			{
				if (type.IsEnum) return value is string ? Enum.Parse(type, (string) value) : Enum.ToObject(type, value);
				if (value is IConvertible) return Convert.ChangeType(value, type, System.Globalization.CultureInfo.CurrentCulture);
			}
			catch (FormatException) { }
			catch (InvalidCastException) { }
			return value;
		}
	}

	public class UltraDataRowsCollection : IEnumerable
	{
		private readonly ArrayList list = new ArrayList();
		private readonly UltraDataSource source;

		internal UltraDataRowsCollection(UltraDataSource source, UltraDataBand band, UltraDataRow parentRow)
		{
			this.source = source;
			Band = band;
			ParentRow = parentRow;
		}

		public UltraDataBand Band { get; private set; }
		public UltraDataRow ParentRow { get; private set; }
		public int Count { get { return list.Count; } }
		public UltraDataRow this[int index] { get { return (UltraDataRow) list[index]; } }

		public UltraDataRow Add() { return Insert(list.Count, true, null); }
		public UltraDataRow Add(bool raiseEvents) { return Insert(list.Count, raiseEvents, null); }
		public UltraDataRow Add(object[] values) { return Insert(list.Count, true, values); }
		public UltraDataRow Add(bool raiseEvents, params object[] values) { return Insert(list.Count, raiseEvents, values); }
		public UltraDataRow Insert(int index) { return Insert(index, true, null); }
		public UltraDataRow Insert(int index, bool raiseEvents) { return Insert(index, raiseEvents, null); }
		public UltraDataRow Insert(int index, object[] values) { return Insert(index, true, values); }

		public UltraDataRow Insert(int index, bool raiseEvents, object[] values)
		{
			UltraDataRow row = new UltraDataRow(this);
			if (values != null)
				for (int i = 0; i < values.Length && i < Band.Columns.Count; i++)
					row.SetCellValue(i, values[i]);
			list.Insert(index, row);
			source.Notify(DataSourceChange.RowAdded, row, -1, raiseEvents);
			return row;
		}

		public void Remove(UltraDataRow row)
		{
			int index = list.IndexOf(row);
			if (index >= 0) RemoveAt(index);
		}

		public void RemoveAt(int index)
		{
			UltraDataRow row = (UltraDataRow) list[index];
			list.RemoveAt(index);
			source.Notify(DataSourceChange.RowRemoved, row, index);
		}

		public void Clear()
		{
			list.Clear();
			source.Notify(DataSourceChange.Reset, null, -1);
		}

		public int IndexOf(UltraDataRow row) { return list.IndexOf(row); }
		public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
	}
}
