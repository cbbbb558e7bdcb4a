#region Using declarations
using System;
using System.Collections;
#endregion

namespace VeltaLia.Cbi
{
	#region NTCollection
	/// <summary>
	/// CollectionBase with completion events that are marshalled through Globals.SynchronizeInvoke,
	/// so handlers run on that target rather than on the thread that changed the collection
	/// (the list sibling of NTDictionary).
	/// </summary>
	public class NTCollection : CollectionBase, ICloneable
	{
		private CollectionEventHandler clearComplete;
		private CollectionEventHandler insertComplete;
		private CollectionEventHandler removeComplete;

		/// <summary>
		/// While false, changes raise no completion events (bulk loads).
		/// </summary>
		public bool FireEvents = true;

		/// <summary>
		/// Creates a new instance of the runtime type by name, so subclasses need a public or
		/// internal parameterless constructor. Items are shared, not copied.
		/// </summary>
		public virtual object Clone()
		{
			NTCollection collection = (NTCollection) Activator.CreateInstance(GetType(), true);

			lock (this)
				foreach (object item in List)
					collection.InnerList.Add(item);

			return collection;
		}

		#region ClearComplete control
		public event CollectionEventHandler ClearComplete
		{
			add { clearComplete += value; }
			remove { clearComplete -= value; }
		}
		#endregion

		#region InsertComplete control
		public event CollectionEventHandler InsertComplete
		{
			add { insertComplete += value; }
			remove { insertComplete -= value; }
		}
		#endregion

		/// <summary>
		/// -1 and null stand for the whole collection being cleared. No single item is reported.
		/// </summary>
		protected override void OnClearComplete()
		{
			if (FireEvents && clearComplete != null)
				Globals.SynchronizeInvoke.Invoke(clearComplete, new object[] { this, new CollectionEventArgs(-1, null) });
		}

		protected override void OnInsertComplete(int index, object value)
		{
			if (FireEvents && insertComplete != null)
				Globals.SynchronizeInvoke.Invoke(insertComplete, new object[] { this, new CollectionEventArgs(index, value) });
		}

		protected override void OnRemoveComplete(int index, object value)
		{
			if (FireEvents && removeComplete != null)
				Globals.SynchronizeInvoke.Invoke(removeComplete, new object[] { this, new CollectionEventArgs(index, value) });
		}

		#region RemoveComplete control
		public event CollectionEventHandler RemoveComplete
		{
			add { removeComplete += value; }
			remove { removeComplete -= value; }
		}
		#endregion
	}
	#endregion
}
