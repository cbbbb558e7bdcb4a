namespace VeltaLia.MarketAnalyzer
{
    #region Using declarations
    using System;
    using System.Collections;
    using Infragistics.Win.UltraWinGrid;
	using VeltaLia.Cbi;
	using VeltaLia.Gui.Design;
	#endregion

	/// <summary>
	/// Stores columns based on the columns name.
	/// </summary>
	public class ColumnBaseDictionary : NTDictionary
	{
        /// <summary>
        /// Adds columns to the dictionary.
        /// </summary>
        /// <param name="columnBase">ColumnBase object to add to the dictionary.</param>
		public void Add(ColumnBase columnBase)
		{
            // Only the name map is locked. The index list is updated outside the lock. Adding a
            // duplicate name throws before the row or the index list is touched.
            lock(this) Dictionary.Add(columnBase.Name, columnBase);
            columnBase.Row = this;
            // Keeps columnIndex2ColumnBase aligned with grid column indexes. Gaps are padded with
            // nulls, for example if the count is 2 and the index is 4, slots 2 and 3 get null and
            // slot 4 gets the column.
            if (columnIndex2ColumnBase.Count == columnBase.Cell.Column.Index)
                columnIndex2ColumnBase.Add(columnBase);
            else
            {
                for (int i = columnIndex2ColumnBase.Count; i < columnBase.Cell.Column.Index + 1; i++)
                    columnIndex2ColumnBase.Add(null);

                columnIndex2ColumnBase[columnBase.Cell.Column.Index] = columnBase;
            }
		}
		
		/// <summary>
		/// Determines whether a column is contained in the dictionary.
		/// </summary>
        /// <param name="columnBase">ColumnBase object to look for in the dictionary.</param>
        /// <returns>true if the ColumnBase object was found, otherwise false.</returns>
		public bool Contains(ColumnBase columnBase)
		{
			return Dictionary.Contains(columnBase.Name);
		}

        /// <summary>
        /// Removes a ColumnBase object from the dictionary.
        /// </summary>
        /// <param name="columnBase">ColumnBase object to remove.</param>
		public void Remove(ColumnBase columnBase)
		{
			lock(this) Dictionary.Remove(columnBase.Name);
            // The slot is set to null rather than removed, so positions after a removed column
            // still match grid column indexes.
            int index = columnIndex2ColumnBase.IndexOf(columnBase);
            if (index >= 0)
                columnIndex2ColumnBase[index] = null;
		}

        /// <summary>
        /// Removes a ColumnBase object with the specified name from the dictionary.
        /// </summary>
        /// <param name="name">ColumnBase object with this name is removed.</param>
		public void Remove(string name)
		{
			lock(this) if(Dictionary.Contains(name)) Dictionary.Remove(name);
            // Matching slots are set to null, so later entries keep their grid column indexes,
            // as in Remove(ColumnBase).
            for (int i = 0; i < columnIndex2ColumnBase.Count; i++)
                if (columnIndex2ColumnBase[i] != null && ((ColumnBase)columnIndex2ColumnBase[i]).Name == name)
                    columnIndex2ColumnBase[i] = null;
		}
		
		/// <summary>
		/// Gets or sets a ColumnBase specified by its name.
		/// </summary>
		public ColumnBase this[string name]
		{
			get { lock(this) return (ColumnBase)Dictionary[name];	}
			set{Dictionary[name] = value;}
		}

        /// <summary>
        /// Gets a collection of ColumnBase objects contained within this dictionary.
        /// </summary>
        public ICollection Values { get { return Dictionary.Values; } }

        /// <summary>
        /// Grid column index to ColumnBase lookup. It may contain null entries for columns that
        /// have no ColumnBase.
        /// </summary>
        internal ArrayList columnIndex2ColumnBase = new ArrayList();
        /// <summary>The UltraGridRow object belonging to the row this ColumnBaseDictionary belongs to.</summary>
		internal UltraGridRow row;
	}
}
