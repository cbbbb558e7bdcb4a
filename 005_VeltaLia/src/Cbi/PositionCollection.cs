/*
 * Holds Position objects and looks them up by instrument, or by account and instrument. Each
 * lookup scans the list in order while holding a lock on the collection, and returns the first
 * match or null.
 */
using System;

namespace VeltaLia.Cbi
{
	/// <summary>
	/// Summary description for PositionCollection.
	/// </summary>
	public class PositionCollection : NTCollection
	{
		internal void Add(Position newPosition)
		{
			List.Add(newPosition);
		}

		public bool Contains(Position value)
		{
			return List.Contains(value);
		}			
		
		public void CopyTo(Position[] array, int index) 
		{
			List.CopyTo(array, index);
		}
		
		public Position FindByAccountInstrument(Account account, Instrument instrument)
		{
			lock(this)
			{
				// A position with no account matches any account; otherwise accounts match by
				// name. So two distinct Account objects named the same count as equal, and the
				// first matching entry wins.
				foreach (Position position in List)
					if ((position.Account == null || position.Account.Name == account.Name) && position.Instrument.IsEqual(instrument))
						return position;
			}

			return null;
		}

		public Position FindByInstrument(Instrument instrument)
		{
			lock(this)
			{
				foreach (Position position in List)
					if (position.Instrument.IsEqual(instrument))
						return position;
			}

			return null;
		}

		public int IndexOf(Position value)
		{
			return List.IndexOf(value);
		}

		public Position this[int index] 
		{
			get { return (Position) List[index]; }
		}
		
		internal void Remove(Position position)
		{
			List.Remove(position);
		}
	}
}
