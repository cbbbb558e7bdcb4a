/*
 * A dictionary on DictionaryBase that can clone itself and raises ClearComplete, InsertComplete
 * and RemoveComplete after the base class finishes each change. Each event stores its handlers in
 * a private delegate field. The matching On*Complete override checks that field for null and
 * passes it to Globals.SynchronizeInvoke.Invoke, so handlers run through that invoker and not
 * directly inside the dictionary call.
 */
#region Using declarations
using System;
using System.Collections;
#endregion

namespace VeltaLia.Cbi
{
	#region NTDictionary
	public class NTDictionary : DictionaryBase, ICloneable
	{
		private DictionaryEventHandler clearComplete;
		private DictionaryEventHandler insertComplete;
		private DictionaryEventHandler removeComplete;

		public virtual object Clone()
		{
			// The copy is built by reflection from the runtime type's full name, so a subclass
			// needs a public parameterless constructor or must override Clone. The entries are
			// then re-added, so the copy shares the same key and value objects.
			NTDictionary dictionary = (NTDictionary)this.GetType().Assembly.CreateInstance(this.GetType().FullName);

			foreach (object key in Dictionary.Keys)
				dictionary.Dictionary.Add(key, Dictionary[key]);

			return dictionary;
		}

		#region ClearComplete control
		public event DictionaryEventHandler ClearComplete
		{
			add { clearComplete += value; }
			remove { clearComplete -= value; }
		}
		#endregion

		#region InsertComplete control
		public event DictionaryEventHandler InsertComplete
		{
			add { insertComplete += value; }
			remove { insertComplete -= value; }
		}
		#endregion

		protected override void OnClearComplete()
		{
			// Clear has no single entry to report, so handlers receive -1 and null.
			if (clearComplete != null)
				Globals.SynchronizeInvoke.Invoke(clearComplete, new object[] { this, new CollectionEventArgs(-1, null) });
		}

		protected override void OnInsertComplete(object key, object value)
		{
			if (insertComplete != null)
				Globals.SynchronizeInvoke.Invoke(insertComplete, new object[] { this, new DictionaryEventArgs(key, value) });
		}

		protected override void OnRemoveComplete(object key, object value)
		{
			if (removeComplete != null)
				Globals.SynchronizeInvoke.Invoke(removeComplete, new object[] { this, new DictionaryEventArgs(key, value) });
		}

		#region RemoveComplete control
		public event DictionaryEventHandler RemoveComplete
		{
			add { removeComplete += value; }
			remove { removeComplete -= value; }
		}
		#endregion
	}
	#endregion
}
