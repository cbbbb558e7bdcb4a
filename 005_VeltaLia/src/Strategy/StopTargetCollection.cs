using System;
using System.Collections;

namespace VeltaLia.Strategy
{
    /// <summary>
    /// a collection of stop targets 
    /// </summary>
	internal class StopTargetCollection : CollectionBase
	{
        /// <summary>
		/// adds a stop target to the collection
		/// </summary>
		public void Add(StopTarget item)
		{
			// Does not check for an existing item with the same Type and FromEntry. Find and
			// Remove(type, fromEntry) act only on the first such item.
			List.Add(item);
		}
		
		/// <summary>
		/// true if the collection contains the stop target
		/// </summary>
		public bool Contains(StopTarget stopTarget)
		{
			return List.Contains(stopTarget);
		}
		
		/// <summary>
		/// returns the stopTarget with the specific fromEntry signalName
		/// </summary>
		public StopTarget Find(StopTargetType type, string fromEntry)
		{
			// Entry names are compared exactly, case-sensitive. Returns null when nothing matches.
			foreach (StopTarget stopTarget in List)
				if (stopTarget.Type == type && stopTarget.FromEntry == fromEntry)
					return stopTarget;
			return null;
		}

        /// <summary>
		/// removes a stop target
		/// </summary>
		public void Remove(StopTarget stopTarget)
		{
			List.Remove(stopTarget);
		}

        /// <summary>
		/// removes the stopTarget with the specified fromEntry signalName
		/// </summary>
		public void Remove(StopTargetType type, string fromEntry)
		{
			foreach (StopTarget stopTarget in List)
				if (stopTarget.Type == type && stopTarget.FromEntry == fromEntry)
				{
					// Returning right after the removal matters: continuing to enumerate a list
					// that has just changed would throw InvalidOperationException.
					List.Remove(stopTarget);
					return;
				}
		}

        /// <summary>
		/// accessing a stop target using indexer
		/// </summary>
		public StopTarget this[int index]
		{
			get
			{
				return ((StopTarget) List[index]);
			}
		}
	}
}
