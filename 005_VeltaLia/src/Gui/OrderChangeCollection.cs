using System;
using VeltaLia.Cbi;

namespace VeltaLia.Gui
{
	/// <summary>
	/// The order changes a screen collects (cancels and decreases) and sends together with
	/// Submit, in the order they were added.
	/// </summary>
	public class OrderChangeCollection : NTCollection, IDisposable
	{
		public void Add(OrderChange value)
		{
			List.Add(value);
		}

		public OrderChange this[int index]
		{
			get { return (OrderChange) List[index]; }
		}

		public void Dispose()
		{
			Clear();
		}

		/// <summary>
		/// Submits every change and empties the collection.
		/// </summary>
		public void Submit()
		{
			foreach (OrderChange change in List)
				change.Submit();
			Clear();
		}
	}
}
