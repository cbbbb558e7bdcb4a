namespace VeltaLia.Data
{
	/// <summary>
	/// Contains data about NewsEventHandler events.
	/// </summary>
	public class NewsEventArgsCollection : System.Collections.CollectionBase
	{	
		/// <summary>
		/// Mirrors List keyed by Id for quick duplicate checks. Add and Remove keep both in step.
		/// </summary>
		private System.Collections.Hashtable	byId	= new System.Collections.Hashtable();

		protected override void OnClearComplete()
		{
			byId.Clear();
		}

		protected override void OnRemoveComplete(int index, object value)
		{
			byId.Remove(((NewsEventArgs) value).Id);
		}

		/// <summary>
		/// Kept here so NewsEventArgs can raise the event directly.
		/// </summary>
		internal NewsEventHandler		newsEventHandler;

		internal void Add(NewsEventArgs newsEventArgs)
		{
			// Hashtable.Add throws on a repeated Id before List.Add runs, so the list is left
			// unchanged.
			byId.Add(newsEventArgs.Id, newsEventArgs);

			List.Add(newsEventArgs);
		}

		/// <summary>
		/// Gets NewsEventArgsCollection ById property.
		/// </summary>
		internal System.Collections.Hashtable ById
		{
			get	{ return byId; }
		}

		public event NewsEventHandler News
		{
			add 
			{ 
				newsEventHandler += value; 
			}
			remove 
			{ 
				newsEventHandler -= value; 
			}
		}

		/// <summary>
		/// Gets NewsEventArgsCollection NewsEventArgs at index property.
		/// </summary>
		public NewsEventArgs this[int index]
		{
			get { return (NewsEventArgs) List[index]; }
		}

		/// <summary>
		/// Returns NewsEventArgsCollection Contains(NewsEventArgs value) method.
		/// </summary>
		public bool Contains(NewsEventArgs value)	
		{
			return this.List.Contains(value);
		}

		/// <summary>
		/// Returns NewsEventArgsCollection CopyTo(NewsEventArgs[] array, int index) method.
		/// </summary>
		public void CopyTo(NewsEventArgs[] array, int index)
		{
			this.List.CopyTo(array, index);
		}

		/// <summary>
		/// Returns NewsEventArgsCollection IndexOf(NewsEventArgs value) method.
		/// </summary>
		public int IndexOf(NewsEventArgs value)	
		{
			return this.List.IndexOf(value);
		}

		/// <summary>
		/// Returns NewsEventArgsCollection Remove(NewsEventArgs value) method.
		/// </summary>
		public void Remove(NewsEventArgs value)	
		{
			List.Remove(value);
			byId.Remove(value.Id);
		}
	}
}
