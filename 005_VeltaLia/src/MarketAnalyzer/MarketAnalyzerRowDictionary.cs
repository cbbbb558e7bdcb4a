namespace VeltaLia.MarketAnalyzer
{
    #region Using declarations
    using System;
    using System.Collections;
    using VeltaLia.Cbi;
	#endregion

	/// <summary>
	/// Stores columns based on the instruments name.
	/// </summary>
	public class MarketAnalyzerRowDictionary : NTDictionary
	{
        /// <summary>
        /// Adds an instrument with its index to the dictionary.
        /// </summary>
        /// <param name="instrument">Instrument object to add to the dictionary.</param>
        /// <param name="columns">Dictionary with its columns.</param>
        /// <param name="listIndex">Index of this instrument.</param>
        public void Add(Instrument instrument, ColumnBaseDictionary columns, int listIndex)
        {
            // The FullName key must be unique, and a duplicate throws before the index lists
            // change.
            Dictionary.Add(instrument.FullName, columns);
            // An index at or past the end appends instead of being placed at listIndex, so an
            // index more than one past the end ends up at position Count. A smaller index
            // overwrites that slot.
            if (listIndex >= listIndex2Instrument.Count)
            {
                listIndex2ColumnBaseDictionary.Add(columns);
                listIndex2Instrument.Add(instrument);
            }
            else
            {
                listIndex2Instrument[listIndex] = instrument;
                listIndex2ColumnBaseDictionary[listIndex] = columns;
            }
        }

        /// <summary>
        /// Adds a slot with null entries, so a list position can exist without an instrument.
        /// </summary>
        public void Add()
        {
            listIndex2ColumnBaseDictionary.Add(null);
            listIndex2Instrument.Add(null);
        }

        /// <summary>
        /// Dictionary with columns and their values for an instrument.
        /// </summary>
        /// <value>ColumnBaseDictionary that stores columns for an instrument.</value>
        public ColumnBaseDictionary this[Instrument instrument]
        {
            // Returns null, rather than throwing, when the instrument is not present.
            get { lock (this) return Contains(instrument) ? (ColumnBaseDictionary)Dictionary[instrument.FullName] : null; }
        }

        public ArrayList ListIndex2ColumnBaseDictionary
        {
            get { return listIndex2ColumnBaseDictionary; }
        }

        public ArrayList ListIndex2Instrument
        {
            get { return listIndex2Instrument; }
        }

        /// <summary>
        /// Only the name map is copied. The clone's index lists stay empty, and the
        /// ColumnBaseDictionary values are shared with this dictionary.
        /// </summary>
        public override object Clone()
		{
			MarketAnalyzerRowDictionary clone = new MarketAnalyzerRowDictionary();
			
			foreach (object key in Dictionary.Keys)
				clone.Dictionary.Add(key, Dictionary[key]);
		 
			return clone;
		}

        /// <summary>
        /// Determines whether an instrument is contained in the dictionary.
        /// </summary>
        /// <param name="instrument">Instrument object to look for in the dictionary.</param>
        /// <returns>true if the instrument was found, otherwise false.</returns>
        public bool Contains(Instrument instrument)
        {
            return Dictionary.Contains(instrument.FullName);
        }

        #region NTDictionary Members

        /// <summary>
        /// Clearing also empties both index lists so they stay in step with the emptied dictionary.
        /// </summary>
        protected override void OnClear()
        {
            base.OnClear();
            listIndex2ColumnBaseDictionary.Clear();
            listIndex2Instrument.Clear();
        }

        #endregion

        /// <summary>
        /// Removes an instrument from the dictionary.
        /// </summary>
        /// <param name="instrument">Instrument object to remove.</param>
        public void Remove(Instrument instrument)
        {
            // The name entry is removed even when the instrument instance is not in the index
            // lists. The lists are searched by reference and stop at the first match.
            Dictionary.Remove(instrument.FullName);
            int i = 0;
            for (; i < listIndex2Instrument.Count; i++)
            {
                if (listIndex2Instrument[i] == instrument)
                    break;
            }
            if (i == listIndex2Instrument.Count)
                return;

            listIndex2Instrument.RemoveAt(i);
            listIndex2ColumnBaseDictionary.RemoveAt(i);
        }

        /// <summary>
        /// Removes a slot from the index lists only, and leaves the name map unchanged. This
        /// includes the null slots created by Add().
        /// </summary>
        public void RemoveLabel(int listIndex)
        {
            listIndex2Instrument.RemoveAt(listIndex);
            listIndex2ColumnBaseDictionary.RemoveAt(listIndex);
        }

        /// <summary>
        /// Gets a collection of dictionaries that store columns with their values for specific instruments.
        /// </summary>
        public ICollection Values
        {
            get { return Dictionary.Values; }
        }

        /// <summary>Index to ColumnBaseDictionary lookup.</summary>
        private ArrayList listIndex2ColumnBaseDictionary = new ArrayList();

        /// <summary>Index to instrument lookup.</summary>
        private ArrayList listIndex2Instrument = new ArrayList();
	}
}
