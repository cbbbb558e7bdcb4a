/*
 * Two immutable event-argument types: one carries an integer index with an object value, the other
 * carries an object key with an object value. Both are set only through their constructors and are
 * exposed through read-only properties.
 */
using System;
using VeltaLia.Data;

namespace VeltaLia.Cbi
{
	/// <summary>
	/// Provides an integer index and object value for a collection event
	/// </summary>
	public class CollectionEventArgs : EventArgs
	{
		private int index;
		private object val;
		
		public int Index
		{
			get { return index; }
		}
		
		public CollectionEventArgs(int index, object value)
		{
			this.index = index;
			this.val = value;
		}
		
		public object Value
		{
			get { return val; }
		}
		
	}
	
	public class DictionaryEventArgs : EventArgs
	{
		private object key;
		private object val;
		
		public DictionaryEventArgs(object key, object value)
		{
			this.key = key;
			this.val = value;
		}
		
		public object Key
		{
			get { return key; }
		}
		
		public object Value
		{
			get { return val; }
		}
	}
}
