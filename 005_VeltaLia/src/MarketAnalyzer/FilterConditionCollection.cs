namespace VeltaLia.MarketAnalyzer
{
    #region Using declarations
    using System;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Drawing.Design;
    using VeltaLia.Cbi;
	using VeltaLia.Gui.Design;
	#endregion

	/// <summary>
	/// A definition for the a collection of filter conditions used by the Market Analyzer.
	/// </summary>
	[TypeConverter(typeof(FilterConditionCollectionConverter))]
	public class FilterConditionCollection : NTCollection
	{
        #region Methods

        /// <summary>
        /// Adds a FilterCondition to the collection.
        /// </summary>
        /// <param name="filterCondition">FilterCondition object to add to the collection.</param>
        public void Add(FilterCondition filterCondition)
        {
            // Duplicates and null are not rejected here. The same instance can be added more than
            // once.
            List.Add(filterCondition);
        }

        /// <summary>
        /// Returns if a FilterCondition is found in the collection.
        /// </summary>
        /// <param name="filterCondition">FilterCondition object to find.</param>
        public bool Contains(FilterCondition filterCondition)
        {
            // Looks the item up through IList, so matching uses Equals. FilterCondition does not
            // override Equals, so only the same instance matches, not an equal-valued clone.
            return ((System.Collections.IList)this).Contains(filterCondition);
        }

        /// <summary>
        /// Copies the FilterCondition collection to a new array.
        /// </summary>
        /// <param name="array">Array to copy.</param>
        /// <param name="index">Starting index.</param>
        public void CopyTo(FilterCondition[] array, int index)
        {
            ((System.Collections.ICollection)this).CopyTo(array, index);
        }

        /// <summary>
        /// Returns the index of a FilterCondition in the collection.
        /// </summary>
        /// <param name="filterCondition">FilterCondition object to find.</param>
        public int IndexOf(FilterCondition filterCondition)
        {
            // Returns -1 when the item is not found, and the first index when the item is present
            // more than once.
            return ((System.Collections.IList)this).IndexOf(filterCondition);
        }

        #endregion
        
        #region Properties

        /// <summary>
        /// Returns the item at the specified index.
        /// </summary>
        public FilterCondition this[int index]
        {
            // The cast throws if the list contains anything other than a FilterCondition.
            get { return (FilterCondition)List[index]; }
            set { List[index] = value; }
        }

        #endregion
	}
}
